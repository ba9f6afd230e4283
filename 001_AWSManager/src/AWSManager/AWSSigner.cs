/*
 * Signs query requests for the database using signature version 2. Sign stamps the fixed protocol
 * keys onto a sorted parameter dictionary, and Canonicalize joins the verb, host, path and encoded
 * query into the text to sign. An HMAC-SHA1 of that text under the secret key is then added back
 * as the Signature parameter. The same query-string builder produces both the signed text and the
 * final URL, so the server can rebuild identical bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using Microsoft.Collections.Generic;

namespace AWSManager
{
    public class AWSSigner
    {
        private string accessKeyID;
        private string secretKey;
        private string version;

        public AWSSigner(string accessKeyID, string secretKey)
        {
            this.accessKeyID = accessKeyID;
            this.secretKey = secretKey;
            version = "2";
        }

        public void Sign(SortedDictionary<string, string> paramList, DateTime date, string[] requestInfo)
        {
            // Dictionary Add throws if a key is already present, so each dictionary must go
            // through Sign only once and must not already hold these keys.
            paramList.Add("Version", "2009-04-15");
            paramList.Add("AWSAccessKeyId", accessKeyID);
            paramList.Add("SignatureVersion", version);
            paramList.Add("SignatureMethod", "HmacSHA1");
            // The sortable "s" pattern has no fraction or zone, so milliseconds and the Z suffix
            // are appended by hand; callers must pass a UTC time.
            paramList.Add("Timestamp", date.ToString("s") + ".000Z");
                
            string sigStr = Canonicalize(paramList, requestInfo);
            // Added only after canonicalizing, so the signature is never part of the text it
            // signs.
            paramList.Add("Signature", GenerateSigniture(sigStr));
        }

        public string Canonicalize(SortedDictionary<string, string> paramList, string[] requestInfo)
        {
            
            string verb = requestInfo[0];
            string endpoint = requestInfo[1].ToLower();
            string requestURI = requestInfo[2];
            // Each of the three parts ends in a newline: GET, the host and / give
            // "GET\nsdb.amazonaws.com\n/\n", followed by the query.
            string output = verb + "\n" + endpoint + "\n" + requestURI + "\n";
            output += CreateFormattedPostRequest(paramList);
            return output;
        }

        public string CreateFormattedPostRequest(SortedDictionary<string, string> values)
        {
            StringBuilder formedValues = new StringBuilder();

            // Values are already sorted by SortedDictionary.
            int count = 0;
            foreach (KeyValuePair<string, string> info in values)
            {
                // The access key pair is moved to the front with its own trailing ampersand; every
                // other pair gets one unless it is the dictionary's last entry.
                if (info.Key == "AWSAccessKeyId")
                {
                    formedValues.Insert(0, string.Format("{0}={1}&", UrlEncode(info.Key, false), UrlEncode(info.Value, false)));
                }
                else
                {
                    formedValues.AppendFormat("{0}={1}", UrlEncode(info.Key, false), UrlEncode(info.Value, false));
                    if (count != values.Count - 1)
                    {
                        formedValues.Append("&");
                    }
                }

                count++;
            }

            return formedValues.ToString();

        }

        public static byte[] StringToAscii(string s)
        {
            byte[] retval = new byte[s.Length];
            for (int ix = 0; ix < s.Length; ++ix)
            {
                char ch = s[ix];
                // Characters above 0x7F become '?', so the result always has exactly one byte per
                // character.
                if (ch <= 0x7f) retval[ix] = (byte)ch;
                else retval[ix] = (byte)'?';
            }
            return retval;
        }

        public static string sign(string data, string key, string signatureMethod)
        {
            try
            {
                HMACSHA1 hmacsha1 = new HMACSHA1();
                hmacsha1.Key = AWSSigner.StringToAscii(key);
                hmacsha1.Initialize();

                byte[] rawHmac = hmacsha1.ComputeHash(AWSSigner.StringToAscii(data));
                return Convert.ToBase64String(rawHmac, 0, rawHmac.Length);
                
            }
            catch (Exception)
            {
                return "";
            }
        }

        private string GenerateSigniture(string str)
        {
            return sign(str, secretKey, "");
        }

        public string UrlEncode(string data, bool path)
        {
            StringBuilder encoded = new StringBuilder();

            string unreservedChars = String.Concat(
                "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789-_.~",
                (path ? "/" : "")
            );

            // Works on UTF-8 bytes, so a non-ASCII character yields one escape per byte: é becomes
            // %C3%A9, and a space becomes %20.
            char[] charArray = Encoding.UTF8.GetBytes(data).Select(b => (char)b).ToArray();
            foreach (char symbol in charArray)
            {


                // Only letters, digits and -_.~ pass through unescaped, plus / when path is true;
                // escapes use uppercase hex.
                if (unreservedChars.IndexOf(symbol) != -1)
                {
                    encoded.Append(symbol);
                }
                else
                {
                    encoded.Append("%" + string.Format("{0:X2}", (int)symbol));
                }
            }

            return encoded.ToString();
        }
    }
}
