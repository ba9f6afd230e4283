/*
 * Runs AWSManager's ListDomains, PutAttributes and Select against a local python3 server that
 * SimpleDbStandIn starts once for the whole collection, with the domains RappinCat and Scores.
 * Each helper hooks a TaskCompletionSource onto the matching event, starts the request and awaits
 * the event's arguments for at most 30 seconds, so a handler that never fires fails the test
 * instead of hanging it. Tests that need a refused or failed request swap the process-wide default
 * proxy or the static signer and restore it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Xml.Linq;
using AWSManager;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts stubs/simpledb.py on a free port and points the process's default proxy at it.
    /// </summary>
    public class SimpleDbStandIn : IDisposable
    {
        public readonly WebProxy Proxy;
        private readonly Process server;

        public SimpleDbStandIn()
        {
            // Binding to port 0 lets the OS pick an unused port, which is released right away so
            // the script can bind it.
            int port = FreePort();
            string script = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/simpledb.py"));
            ProcessStartInfo start = new ProcessStartInfo("python3");
            start.ArgumentList.Add(script);
            foreach (string argument in new[] { "--port", port.ToString(), "--domain", "RappinCat", "--domain", "Scores" })
                start.ArgumentList.Add(argument);
            start.RedirectStandardOutput = true;
            server = Process.Start(start);
            // Blocks until the script writes its first line of output, so requests go out only
            // after that point.
            server.StandardOutput.ReadLine();

            Proxy = new WebProxy("http://127.0.0.1:" + port);
            WebRequest.DefaultWebProxy = Proxy;
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // Runs once after the last test in the collection; waiting for exit makes sure the
            // process is gone before the run ends.
            server.Kill();
            server.WaitForExit();
        }
    }

    /// <summary>
    /// Parallel runs are off because tests change process-wide state, namely the default proxy and
    /// the static signer, which other tests would otherwise see mid-change.
    /// </summary>
    [CollectionDefinition("SimpleDB", DisableParallelization = true)]
    public class SimpleDbCollection : ICollectionFixture<SimpleDbStandIn>
    {
    }

    [Collection("SimpleDB")]
    public class SimpleDbTests
    {
        private const string HallOfFameSelect = "select name, locale, score FROM RappinCat WHERE score > '0' order by score desc limit 50";
        private readonly SimpleDbStandIn standIn;
        /// <summary>
        /// xUnit creates a new test class instance per test, so handlers added by one test's
        /// helpers never reach another test.
        /// </summary>
        private readonly AWSManager.AWSManager aws = new AWSManager.AWSManager();

        public SimpleDbTests(SimpleDbStandIn standIn)
        {
            this.standIn = standIn;
        }

        private Task<(List<string> domains, Exception error)> ListDomains()
        {
            TaskCompletionSource<(List<string>, Exception)> done = new TaskCompletionSource<(List<string>, Exception)>();
            // Every helper call adds one more handler to the same instance; TrySetResult lets
            // handlers whose task is already complete return quietly, where SetResult would throw.
            aws.OnListDomains += (sender, domains, error) => done.TrySetResult((domains, error));
            aws.ListDomains();
            return done.Task.WaitAsync(TimeSpan.FromSeconds(30));
        }

        private Task<(bool success, Exception error)> Put(string domain, string item, string name, string score)
        {
            TaskCompletionSource<(bool, Exception)> done = new TaskCompletionSource<(bool, Exception)>();
            aws.OnPutAttributes += (sender, success, error) => done.TrySetResult((success, error));
            SortedDictionary<string, string> attributes = new SortedDictionary<string, string>();
            attributes.Add("name", name);
            attributes.Add("score", score);
            attributes.Add("locale", "US");
            aws.PutAttributes(domain, item, attributes);
            return done.Task.WaitAsync(TimeSpan.FromSeconds(30));
        }

        private Task<(XDocument xdoc, Exception error)> Select(string expression)
        {
            TaskCompletionSource<(XDocument, Exception)> done = new TaskCompletionSource<(XDocument, Exception)>();
            aws.OnSelect += (sender, xdoc, error) => done.TrySetResult((xdoc, error));
            aws.Select(expression);
            return done.Task.WaitAsync(TimeSpan.FromSeconds(30));
        }

        [Fact]
        public async Task ListDomainsGivesTheStandInsDomains()
        {
            var (domains, error) = await ListDomains();

            Assert.Null(error);
            Assert.Equal(new[] { "RappinCat", "Scores" }, domains);
        }

        [Fact]
        public async Task SelectGivesThePutItemsOrderedByScore()
        {
            // Scores are zero-padded to nine digits because SimpleDB compares values as strings,
            // and padding makes text order match numeric order. The fourth put gives p1 a higher
            // score, and the expected rows show only 000000200 for it.
            Assert.True((await Put("RappinCat", "p1", "Tom", "000000012")).success);
            Assert.True((await Put("RappinCat", "p2", "Ann", "000000100")).success);
            Assert.True((await Put("RappinCat", "p3", "Bob", "000000003")).success);
            Assert.True((await Put("RappinCat", "p1", "Tom", "000000200")).success);

            var (xdoc, error) = await Select(HallOfFameSelect);

            Assert.Null(error);
            List<string> rows = new List<string>();
            foreach (XElement item in xdoc.DescendentsWithNamespace("Item"))
            {
                Dictionary<string, string> values = item.DescendentsWithNamespace("Attribute")
                    .ToDictionary(attribute => (attribute.FirstNode as XElement).Value, attribute => (attribute.FirstNode.NextNode as XElement).Value);
                rows.Add((item.FirstNode as XElement).Value + " " + values["name"] + " " + values["score"] + " " + values["locale"]);
            }
            Assert.Equal(new[] { "p1 Tom 000000200 US", "p2 Ann 000000100 US", "p3 Bob 000000003 US" }, rows);
        }

        [Fact]
        public async Task AMalformedSelectComesBackWithItsErrorAndNoDocument()
        {
            var (xdoc, error) = await Select("select from where");

            Assert.Null(xdoc);
            // A rejected request arrives as a WebException whose response carries status 400,
            // together with a null document.
            Assert.Equal(HttpStatusCode.BadRequest, ((HttpWebResponse)Assert.IsType<WebException>(error).Response).StatusCode);
        }

        [Fact]
        public async Task PuttingToAnUnknownDomainReportsFailure()
        {
            var (success, error) = await Put("Nowhere", "p1", "Tom", "000000012");

            Assert.False(success);
            Assert.NotNull(error);
        }

        [Fact]
        public async Task AWrongSecretKeyIsRefused()
        {
            // The signer is static and so shared by every AWSManager, which is why it is saved and
            // put back in the finally block whether or not the asserts pass.
            AWSSigner signer = AWSManager.AWSManager.signer;
            AWSManager.AWSManager.signer = new AWSSigner("YOUR_ACCESS_KEY_ID", "wrong");
            try
            {
                var (domains, error) = await ListDomains();

                Assert.Empty(domains);
                Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)Assert.IsType<WebException>(error).Response).StatusCode);
            }
            finally
            {
                AWSManager.AWSManager.signer = signer;
            }
        }

        [Fact]
        public async Task WithNothingListeningListDomainsReportsTheError()
        {
            // A port found free just now has nothing listening, so the connection fails and the
            // error arrives through the event.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + SimpleDbStandIn.FreePort());
            try
            {
                var (domains, error) = await ListDomains();

                Assert.Empty(domains);
                Assert.IsType<WebException>(error);
            }
            finally
            {
                WebRequest.DefaultWebProxy = standIn.Proxy;
            }
        }
    }
}
