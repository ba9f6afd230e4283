/*
 * The library's example. Sends one request and prints what its event reports:
 *   domains                          lists the domains
 *   put DOMAIN ITEM name=value ...   stores an item's attributes
 *   select "EXPRESSION"              prints each item's name and attributes
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml.Linq;
using AWSManager;

namespace Example
{
    class Program
    {
        /// <summary>
        /// Wires a handler onto each of the three events before starting exactly one request, then
        /// blocks until that request's handler has run. The exit code is 2 for bad usage, 1 when
        /// the handler reported an exception and 0 otherwise.
        /// </summary>
        static int Main(string[] args)
        {
            AWSManager.AWSManager aws = new AWSManager.AWSManager();
            // A manual-reset event stays signalled once set, so WaitOne below returns even if the
            // handler fires before the main thread gets there.
            ManualResetEvent done = new ManualResetEvent(false);
            // Written by whichever handler runs, before it calls Set, so the main thread reads it
            // only after WaitOne has returned.
            Exception error = null;

            aws.OnListDomains += delegate(object sender, List<string> domains, Exception Error)
            {
                foreach (string domain in domains)
                {
                    Console.WriteLine(domain);
                }
                error = Error;
                done.Set();
            };
            aws.OnPutAttributes += delegate(object sender, bool success, Exception Error)
            {
                Console.WriteLine(success ? "stored" : "not stored");
                error = Error;
                done.Set();
            };
            aws.OnSelect += delegate(object sender, XDocument xdoc, Exception Error)
            {
                if (xdoc != null)
                {
                    // The item name is read from each Item's first child element, and each
                    // Attribute's first two children are read as name then value, giving lines
                    // like p1 name=Tom score=12.
                    foreach (XElement item in xdoc.DescendentsWithNamespace("Item"))
                    {
                        string line = (item.FirstNode as XElement).Value;
                        foreach (XElement attribute in item.DescendentsWithNamespace("Attribute"))
                        {
                            XElement name = attribute.FirstNode as XElement;
                            line += " " + name.Value + "=" + (name.NextNode as XElement).Value;
                        }
                        Console.WriteLine(line);
                    }
                }
                error = Error;
                done.Set();
            };

            // A missing or unknown command, or a wrong argument count for a known one, falls
            // through to the usage message.
            string command = args.Length > 0 ? args[0] : "";
            if (command == "domains" && args.Length == 1)
            {
                aws.ListDomains();
            }
            else if (command == "put" && args.Length >= 3)
            {
                SortedDictionary<string, string> attributes = new SortedDictionary<string, string>();
                for (int index = 3; index < args.Length; index++)
                {
                    // Splits at the first '=', so a value may itself contain '=': a=b=c stores a
                    // with value b=c, and a repeated name keeps its last value.
                    int equals = args[index].IndexOf('=');
                    attributes[args[index].Substring(0, equals)] = args[index].Substring(equals + 1);
                }
                aws.PutAttributes(args[1], args[2], attributes);
            }
            else if (command == "select" && args.Length == 2)
            {
                aws.Select(args[1]);
            }
            else
            {
                Console.Error.WriteLine("usage: domains | put DOMAIN ITEM name=value ... | select \"EXPRESSION\"");
                return 2;
            }

            done.WaitOne();
            if (error != null)
            {
                Console.Error.WriteLine(error.Message);
                return 1;
            }
            return 0;
        }
    }
}
