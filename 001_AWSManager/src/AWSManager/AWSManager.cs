/*
 * Builds signed GET requests that list domains, write an item's attributes or run select queries,
 * and reports results through three events. Each public request method records its kind in
 * currentRequestType and fills a parameter dictionary. GenerateSignedURL turns that dictionary
 * into a signed URL, which is sent through one shared WebClient. The completion handler is
 * attached per request and detaches itself when it runs. Because the client and the request kind
 * are shared, only one request may be in flight at a time, so check IsBusy before starting
 * another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml.Linq;
using System.Linq;
using Microsoft.Collections.Generic;


namespace AWSManager
{
    public delegate void OnListDomainsCompleted(object sender, List<string> domains, Exception Error);
    public delegate void OnPutAttributesCompleted(object sender, bool success, Exception Error);
    public delegate void OnSelectComplated(object sender, XDocument xdoc, Exception Error);

    public enum AWSRequestType
    {
        None,
        ListDomains,
        PutAttributes,
        Select
    }

    public class AWSManager
    {
        /// <summary>
        /// Read by OpenReadCompleted to choose which result handler runs; each new request
        /// overwrites it.
        /// </summary>
        private AWSRequestType currentRequestType;
        public bool IsOffline;

        private string Url = "http://sdb.amazonaws.com/";
        private string Host = "sdb.amazonaws.com";
        /// <summary>
        /// Must match the Version value set by the signer, or the element lookups by name find
        /// nothing.
        /// </summary>
        private XNamespace nspace = "http://sdb.amazonaws.com/doc/2009-04-15/";

        /// <summary>
        /// A single client serves every request; WebClient does not allow a second asynchronous
        /// operation while one is running.
        /// </summary>
        WebClient proxy = new WebClient();
        
        /// <summary>
        /// Static, so every instance signs with the same credentials.
        /// </summary>
        public static AWSSigner signer = new AWSSigner("YOUR_ACCESS_KEY_ID", "YOUR_SECRET_ACCESS_KEY");

        public AWSManager()
        {
            
        }

        public void ListDomains()
        {
            currentRequestType = AWSRequestType.ListDomains;
            // Ordinal comparison sorts keys by character code, so uppercase letters sort before
            // lowercase ones.
            SortedDictionary<string, string> paramList = new SortedDictionary<string, string>(StringComparer.Ordinal);
            string requestURI = GenerateSignedURL("ListDomains", paramList, "2");
            proxy.OpenReadCompleted += new OpenReadCompletedEventHandler(OpenReadCompleted);
            proxy.OpenReadAsync(new Uri(requestURI));
        }

        public void PutAttributes(string domain, string item, SortedDictionary<string, string> attributes)
        {
            currentRequestType = AWSRequestType.PutAttributes;
            SortedDictionary<string, string> paramValues = new SortedDictionary<string, string>();
            int attributesCount = 1;
            paramValues.Add("DomainName", domain);
            paramValues.Add("ItemName", item);
            // Attributes are numbered from 1 in enumeration order. For example, {color: red, size:
            // L} gives Attribute.1.Name=color, Attribute.1.Value=red and Attribute.1.Replace=True,
            // then the same three keys numbered 2.
            foreach (KeyValuePair<string, string> info in attributes)
            {
                paramValues.Add("Attribute." + attributesCount.ToString() + ".Name", info.Key);
                paramValues.Add("Attribute." + attributesCount.ToString() + ".Value", info.Value);
                // Replace True makes the new value overwrite the attribute's existing values
                // instead of adding to them.
                paramValues.Add("Attribute." + attributesCount.ToString() + ".Replace", "True");
                attributesCount++;
            }

            string requestURI = GenerateSignedURL("PutAttributes", paramValues, "2");
            // This handler judges success only by the transport error and never parses the
            // response body.
            proxy.OpenReadCompleted +=new OpenReadCompletedEventHandler(proxy_OpenReadCompleted);
            proxy.OpenReadAsync(new Uri(requestURI));
        }

        public bool IsBusy
        {
            get { return proxy.IsBusy; }
        }

        private void proxy_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            // Detaching with a new delegate works because delegates to the same instance method
            // compare equal; without this the handler would fire again on later requests.
            proxy.OpenReadCompleted -= new OpenReadCompletedEventHandler(proxy_OpenReadCompleted);
            if (e.Error == null)
            {
                e.Result.Dispose();
            }
            if (OnPutAttributes != null)
            {
                OnPutAttributes(this, e.Error == null, e.Error);
            }
        }

        public void Select(string selectStatement)
        {
            currentRequestType = AWSRequestType.Select;
            SortedDictionary<string, string> paramList = new SortedDictionary<string, string>(StringComparer.Ordinal);
            paramList.Add("SelectExpression", selectStatement);
            string requestURI = GenerateSignedURL("Select", paramList, "2");
            proxy.OpenReadCompleted += new OpenReadCompletedEventHandler(OpenReadCompleted);
            proxy.OpenReadAsync(new Uri(requestURI));
        }

        private void OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            proxy.OpenReadCompleted -= new OpenReadCompletedEventHandler(OpenReadCompleted);
            XDocument responseXML = null;

            // On failure responseXML stays null, and the chosen result handler receives that null
            // together with the error.
            if (e.Error == null)
            {
                responseXML = ResponseToXDocument(e);
            }

            switch (currentRequestType)
            {
                case AWSRequestType.ListDomains:
                    ListDomainsCompleted(responseXML, e.Error);
                    break;
                case AWSRequestType.PutAttributes:
                    PutAttributesCompleted(responseXML, e.Error);
                    break;
                case AWSRequestType.Select:
                    SelectComplated(responseXML, e.Error);
                    break;
            }
        }


        private void PutAttributesCompleted(XDocument xdoc, Exception Error)
        {
            bool success = true;
            if (Error == null)
            {
                // A response that arrives without a transport error can still carry an Error
                // element, which counts as failure.
                if (xdoc.Descendants(nspace + "Error").FirstOrDefault() != null)
                    success = false;
            }
            else
                success = false;

            if (OnPutAttributes != null)
            {
                OnPutAttributes(this, success, Error);
            }
        }

        private void SelectComplated(XDocument xdoc, Exception Error)
        {
            if (OnSelect != null)
            {
                OnSelect(this, xdoc, Error);
            }
        }

        private void ListDomainsCompleted(XDocument xdoc, Exception Error)
        {
            List<string> domains = new List<string>();

            // With no document the event still fires, with an empty list.
            if (xdoc != null)
            {
                // Collects every DomainName element in the response namespace, in document order.
                IEnumerable<XElement> domainNames = xdoc.Descendants(nspace + "DomainName");
                foreach (XElement dname in domainNames)
                {
                    domains.Add(dname.Value);
                }
            }
            if (OnListDomains != null)
            {
                OnListDomains(this, domains, Error);
            }
        }

        public event OnListDomainsCompleted OnListDomains;
        public event OnPutAttributesCompleted OnPutAttributes;
        public event OnSelectComplated OnSelect;

        private XDocument ResponseToXDocument(OpenReadCompletedEventArgs e)
        {
            // Parses the whole response stream, then closes it; a response stream need not know
            // its length.
            using (Stream stream = e.Result)
            {
                return XDocument.Load(stream);
            }
        }

        private string GenerateSignedURL(string actionName, SortedDictionary<string, string> paramList, string version)
        {
            string requestURI = Url;
            paramList.Add("Action", actionName);
            // Signed with the current UTC time and the same verb, host and path that the URL uses.
            // After signing, the dictionary also holds Signature, so the query string built below
            // includes it.
            signer.Sign(paramList, DateTime.Now.ToUniversalTime(), new string[] { "GET", Host, "/" });
            requestURI = requestURI + "?" + signer.CreateFormattedPostRequest(paramList);
            return requestURI;
        }

    }
}
