// Job: GetFeature.CreateXmlRequest(typeName), the public helper that gives a one-query GetFeature
// POST body.
using System.Xml;
using Xunit;

namespace Map.AddIn.WFS.Tests
{
    public class GetFeatureTests
    {
        [Fact]
        public void XmlRequestHasOneQueryForTheType()
        {
            XmlDocument body = new XmlDocument();
            // The constructor takes the version, and CreateXmlRequest the type name. The body is
            // checked as parsed XML, so prefixes for wfs and attribute order are free. ogc, gml
            // and xsi, however, must be declared on the root, and the 1.1.0 schemaLocation names
            // WFS.xsd in capitals.
            body.LoadXml(new GetFeature("1.1.0").CreateXmlRequest("app:Road"));

            XmlElement root = body.DocumentElement;
            Assert.Equal("GetFeature", root.LocalName);
            Assert.Equal("http://www.opengis.net/wfs", root.NamespaceURI);
            Assert.Equal("1.1.0", root.GetAttribute("version"));
            Assert.Equal("WFS", root.GetAttribute("service"));
            Assert.Equal("http://www.opengis.net/ogc", root.GetNamespaceOfPrefix("ogc"));
            Assert.Equal("http://www.opengis.net/gml", root.GetNamespaceOfPrefix("gml"));
            Assert.Equal("http://www.w3.org/2001/XMLSchema-instance", root.GetNamespaceOfPrefix("xsi"));
            Assert.Equal("http://www.opengis.net/wfs ../wfs/1.1.0/WFS.xsd", root.GetAttribute("schemaLocation", "http://www.w3.org/2001/XMLSchema-instance"));
            // The root must have exactly one child node, and it must be an element. Whitespace or
            // a second query would fail here.
            XmlElement query = Assert.IsType<XmlElement>(Assert.Single(root.ChildNodes));
            Assert.Equal("Query", query.LocalName);
            Assert.Equal("http://www.opengis.net/wfs", query.NamespaceURI);
            Assert.Equal("app:Road", query.GetAttribute("typeName"));
        }
    }
}
