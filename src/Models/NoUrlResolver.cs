/*
 * An XML resolver that answers every URI resolution with null instead of an absolute Uri.
 */
using System;
using System.Xml;

namespace Map.AddIn.WFS.Models
{
    public class NoUrlResolver : XmlUrlResolver
    {
        public NoUrlResolver()
            : base()
        {
        }

        public override Uri ResolveUri(Uri baseUri, string relativeUri)
        {
            return null;
        }
    }
}
