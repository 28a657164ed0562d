// Job: the GetCapabilities requests of a stored service. ServiceViewModel builds the GET address
// (CreateKvpRequest) and the POST body (CreateXmlRequest) for the service's version.
using System;
using System.Xml;
using Map.AddIn.WFS.Models;
using Map.AddIn.WFS.ViewModels;
using Xunit;

namespace Map.AddIn.WFS.Tests
{
    public class ServiceRequestTests
    {
        public ServiceRequestTests()
        {
            // xUnit builds a new instance for each test, so AddIn.Host is set again before each
            // ServiceViewModel is made.
            AddIn.Host = new MapHost.Host("test.map", new MapHost.CoordinateSystem("EPSG:25832"));
        }

        [Fact]
        public void KvpRequestReplacesRequestAndServiceAndFillsPlaceholders()
        {
            // The environment variable fills the <WFS_TESTS_SERVICE_KEY> placeholder in the
            // address.
            Environment.SetEnvironmentVariable("WFS_TESTS_SERVICE_KEY", "k1");

            // The expected address drops REQUEST and SERVICE despite their case and values, and
            // keeps key and map in their order. It then appends service=WFS, the row's version
            // 2.0.0 and request=GetCapabilities.
            string request = Service("2.0.0").CreateKvpRequest("http://127.0.0.1/wfs?REQUEST=GetFeature&key=<WFS_TESTS_SERVICE_KEY>&SERVICE=wms&map=roads");

            Assert.Equal("http://127.0.0.1/wfs?key=k1&map=roads&service=WFS&version=2.0.0&request=GetCapabilities", request);
        }

        [Theory]
        [InlineData("1.0.0", "http://127.0.0.1/wfs?VERSION=1.1.0&map=roads", "http://127.0.0.1/wfs?VERSION=1.1.0&map=roads&service=WFS&request=GetCapabilities")]
        public void KvpRequestKeepsTheAddressVersionElseTheServiceVersion(string version, string address, string expected)
        {
            // When the address already carries VERSION, the test expects it kept unchanged and no
            // version pair appended, so the service's own 1.0.0 is not used.
            Assert.Equal(expected, Service(version).CreateKvpRequest(address));
        }

        [Theory]
        [InlineData("1.0.0", "http://www.opengis.net/wfs ../wfs/1.0.0/WFS-basic.xsd")]
        [InlineData("1.1.0", "http://www.opengis.net/wfs ../wfs/1.1.0/wfs.xsd")]
        [InlineData("2.0.0", "")]
        public void XmlRequestHasTheSchemaLocationOfItsVersion(string version, string schemaLocation)
        {
            XmlDocument body = new XmlDocument();
            // The schemaLocation depends on the version. For 2.0.0 the expected value is empty,
            // which GetAttribute also returns when the attribute is absent, so that case passes
            // either way.
            body.LoadXml(Service(version).CreateXmlRequest());

            XmlElement root = body.DocumentElement;
            Assert.Equal("GetCapabilities", root.LocalName);
            Assert.Equal("http://www.opengis.net/wfs", root.NamespaceURI);
            Assert.Equal(version, root.GetAttribute("version"));
            Assert.Equal("WFS", root.GetAttribute("service"));
            Assert.Equal(schemaLocation, root.GetAttribute("schemaLocation", "http://www.w3.org/2001/XMLSchema-instance"));
        }

        /// <summary>
        /// A view model over a stored service row, as the configuration makes one (its parent, the
        /// configuration view model, is WPF-bound and not needed for requests).
        /// </summary>
        private static ServiceViewModel Service(string version)
        {
            DataSetConfiguration2 source = new DataSetConfiguration2();
            // Only the version differs between calls. The null parent stands in for the
            // configuration view model.
            DataSetConfiguration2.ServiceRow row = source.Service.AddServiceRow(Guid.NewGuid(), "roads", "Roads", "", version, null, null, false, false, "", 0);
            return new ServiceViewModel(row, null);
        }
    }
}
