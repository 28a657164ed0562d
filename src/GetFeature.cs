/*
 * Builds the XML body of a WFS GetFeature request for one feature type and returns it as a string.
 * The constructor fixes the version written on the root. CreateXmlRequest then adds a declaration
 * and a GetFeature root in the WFS namespace carrying service, namespace-prefix and
 * schema-location attributes. It finishes with a single Query child naming the requested type.
 */
using System.Xml;
using GalaSoft.MvvmLight.Command;
using System.Windows.Forms.Integration;

namespace Map.AddIn.WFS
{
    public class GetFeature
    {
        private string version = "1.1.0";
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
            // The document is still empty here, so DocumentElement is null and InsertBefore puts
            // the declaration at the end, which is the first position.
            dom.InsertBefore(declaration, dom.DocumentElement);

            // Create the root element 
            XmlElement root = dom.CreateElement("GetFeature", "http://www.opengis.net/wfs");
            dom.AppendChild(root);

            root.SetAttribute("version", version);
            root.SetAttribute("service", "WFS");

            root.SetAttribute("xmlns", "http://www.opengis.net/wfs");
            root.SetAttribute("xmlns:ogc", "http://www.opengis.net/ogc");
            root.SetAttribute("xmlns:gml", "http://www.opengis.net/gml");
            root.SetAttribute("xmlns:gml", "http://www.opengis.net/gml");
            root.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
            // Passing a namespace URI places schemaLocation in the XML Schema instance namespace,
            // which the xmlns:xsi attribute above declares.
            root.SetAttribute("schemaLocation", "http://www.w3.org/2001/XMLSchema-instance", "http://www.opengis.net/wfs ../wfs/1.1.0/WFS.xsd");

            // create the query element
            XmlElement query = dom.CreateElement("Query", "http://www.opengis.net/wfs");

            root.AppendChild(query);
            query.SetAttribute("typeName", name);

            // InnerXml includes the declaration, so the result starts with the XML header.
            return dom.InnerXml;
        }
    }
}
