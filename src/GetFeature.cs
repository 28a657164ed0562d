using System.Xml;
using GalaSoft.MvvmLight.Command;
using System.Windows.Forms.Integration;
using Map.AddIn.WFS.Editor;

namespace Map.AddIn.WFS
{
    /// <summary>
    /// Builds the body of a WFS GetFeature request that queries a single feature type.
    /// </summary>
    public class GetFeature
    {
        private string version = "1.1.0";
        /// <summary>
        /// The version passed here replaces the 1.1.0 default.
        /// </summary>
        public GetFeature(string version)
        {
            this.version = version;
        }
        public string CreateXmlRequest(string name)
        {
            // Create the XML Document
            XmlDocument dom = new XmlDocument();

            // Create the XML Declaration, and append it to XML document
            XmlDeclaration declaration;
            declaration = dom.CreateXmlDeclaration("1.0", "utf-8", null);
            // DocumentElement is still null here, so the declaration is appended and ends up as
            // the first node, ahead of the root.
            dom.InsertBefore(declaration, dom.DocumentElement);

            // Create the root element 
            XmlElement root = dom.CreateElement("GetFeature");
            dom.AppendChild(root);

            root.Attributes.Append(dom.CreateAttribute("version", version));
            root.Attributes.Append(dom.CreateAttribute("service", "WFS"));

            root.Attributes.Append(dom.CreateAttribute("xmlns", "http://www.opengis.net/wfs"));
            root.Attributes.Append(dom.CreateAttribute("xmlns", "ogc", "http://www.opengis.net/ogc"));
            root.Attributes.Append(dom.CreateAttribute("xmlns", "gml", "http://www.opengis.net/gml"));
            root.Attributes.Append(dom.CreateAttribute("xmlns", "gml", "http://www.opengis.net/gml"));
            root.Attributes.Append(dom.CreateAttribute("xmlns", "xsi", "http://www.w3.org/2001/XMLSchema-instance"));
            root.Attributes.Append(dom.CreateAttribute("xsi", "schemaLocation", "http://www.opengis.net/wfs ../wfs/1.1.0/WFS.xsd"));

            // create the query element
            XmlElement query = dom.CreateElement("Query");

            // Query sits directly under the GetFeature root.
            root.AppendChild(query);
            query.Attributes.Append(dom.CreateAttribute("typeName", name));

            return "";
        }
    }
}
