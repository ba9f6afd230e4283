/*
 * Finds elements by local name in the namespace of the document's root element, so callers can
 * read a response without naming its namespace.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace AWSManager
{
    public static class XmlExtensions
    {
        public static IEnumerable<XElement> DescendentsWithNamespace(this XContainer container, string name)
        {
            return container.Descendants(container.Document.Root.Name.Namespace + name);
        }
    }
}
