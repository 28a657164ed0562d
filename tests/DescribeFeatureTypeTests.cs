// Job: describe a feature type. DescribeFeatureTypeViewModel fetches a DescribeFeatureType answer
// (from a server on 127.0.0.1; the GML schema it imports is the local Data/gml.xsd) and records
// the feature type's attribute tree in the configuration.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml;
using Map.AddIn.WFS.Models;
using Xunit;

namespace Map.AddIn.WFS.Tests
{
    public class DescribeFeatureTypeTests
    {
        private const string AppNs = "urn:example:app";
        private const string GmlNs = "http://www.opengis.net/gml";

        /// <summary>
        /// xUnit builds a new instance for each test, so AddIn.Host is assigned again before every
        /// test builds its view model.
        /// </summary>
        public DescribeFeatureTypeTests()
        {
            AddIn.Host = new MapHost.Host("test.map", new MapHost.CoordinateSystem("EPSG:25832"));
        }

        [Fact]
        public void DownloadByGetRecordsTheAttributeTree()
        {
            using (LocalServer server = new LocalServer(Answer()))
            {
                // The stored Get address carries a ?map=roads query. The checks cover the verb
                // used and the attribute rows recorded.
                DataSetConfiguration2.FeatureTypeRow featureType = FeatureType(server.Address + "?map=roads", "Get", "1.1.0", "app:Road");

                DescribeFeatureTypeViewModel model = new DescribeFeatureTypeViewModel(featureType);
                model.Download();

                Assert.Null(model.Error);
                Assert.Equal("GET", server.RequestMethod);
                // The root row takes the local part of the type name (Road from app:Road), the
                // schema type RoadType and the app namespace. Its UniqueId is its own Id. Its
                // children come in schema order, and geom carries the GML namespace.
                DataSetConfiguration2.AttributeRow root = Assert.Single(featureType.GetAttributeRows());
                Assert.Equal("Road|RoadType|" + AppNs, Describe(root));
                Assert.Equal(root.Id, root.UniqueId);
                Assert.Equal(new[] { "id|Int|" + AppNs, "label|String|" + AppNs, "geom|PointPropertyType|" + GmlNs },
                    root.GetAttributeRows().Select(Describe));
            }
        }

        [Fact]
        public void DownloadByPostSendsABodyThatDeclaresThePrefix()
        {
            using (LocalServer server = new LocalServer(Answer()))
            {
                // With the Post row chosen, the test expects the request to reach the stored
                // address without its ?map=roads query. The body must be a wfs DescribeFeatureType
                // element for the service version.
                DataSetConfiguration2.FeatureTypeRow featureType = FeatureType(server.Address + "?map=roads", "Post", "1.1.0", "app:Road");

                new DescribeFeatureTypeViewModel(featureType).Download();

                Assert.Equal("POST", server.RequestMethod);
                Assert.Equal(server.Address, server.RequestUrl);
                XmlDocument body = new XmlDocument();
                body.LoadXml(server.RequestBody);
                Assert.Equal("DescribeFeatureType", body.DocumentElement.LocalName);
                Assert.Equal("http://www.opengis.net/wfs", body.DocumentElement.NamespaceURI);
                Assert.Equal("1.1.0", body.DocumentElement.GetAttribute("version"));
                Assert.Equal("http://www.opengis.net/wfs ../wfs/1.1.0/wfs.xsd", body.DocumentElement.GetAttribute("schemaLocation", "http://www.w3.org/2001/XMLSchema-instance"));
                XmlElement typeName = (XmlElement)body.DocumentElement.FirstChild;
                Assert.Equal("app:Road", typeName.InnerText);
                // The body's app:Road text means something only if the app prefix is declared.
                // GetNamespaceOfPrefix on the TypeName element checks that the declaration is in
                // scope there and names the feature type's namespace.
                Assert.Equal(AppNs, typeName.GetNamespaceOfPrefix("app"));
                Assert.Equal("Road", Assert.Single(featureType.GetAttributeRows()).Name);
            }
        }

        [Fact]
        public void TypeWithoutGmlIsDropped()
        {
            using (LocalServer server = new LocalServer(Answer()))
            {
                // The answer schema holds a Note type that the test name describes as having no
                // GML. Download ends with no Error, and the whole Attribute table stays empty.
                // Checking the table, not just the feature type's rows, also rules out rows left
                // without a parent.
                DataSetConfiguration2.FeatureTypeRow featureType = FeatureType(server.Address, "Get", "1.1.0", "app:Note");

                DescribeFeatureTypeViewModel model = new DescribeFeatureTypeViewModel(featureType);
                model.Download();

                Assert.Null(model.Error);
                Assert.Empty(featureType.Table.DataSet.Tables["Attribute"].Rows);
            }
        }

        [Fact]
        public void ChoiceTakesItsFirstMember()
        {
            using (LocalServer server = new LocalServer(Answer()))
            {
                // For Junction the test expects one child, position, typed PointType in the GML
                // namespace, with nothing below it. Only the first member of the choice is
                // recorded.
                DataSetConfiguration2.FeatureTypeRow featureType = FeatureType(server.Address, "Get", "1.1.0", "app:Junction");

                new DescribeFeatureTypeViewModel(featureType).Download();

                DataSetConfiguration2.AttributeRow root = Assert.Single(featureType.GetAttributeRows());
                DataSetConfiguration2.AttributeRow position = Assert.Single(root.GetAttributeRows());
                Assert.Equal("position|PointType|" + GmlNs, Describe(position));
                Assert.Empty(position.GetAttributeRows());
            }
        }

        [Fact]
        public void ExceptionAnswerSetsErrorAndRecordsNothing()
        {
            // The server answers with an ExceptionReport instead of a schema. Download sets Error
            // and adds no attribute rows.
            using (LocalServer server = new LocalServer("<ExceptionReport><Exception>no such type</Exception></ExceptionReport>"))
            {
                DataSetConfiguration2.FeatureTypeRow featureType = FeatureType(server.Address, "Get", "1.1.0", "app:Road");

                DescribeFeatureTypeViewModel model = new DescribeFeatureTypeViewModel(featureType);
                model.Download();

                Assert.NotNull(model.Error);
                Assert.Empty(featureType.GetAttributeRows());
            }
        }

        [Fact]
        public void DownloadAsyncAgainSendsTheNewRequestOnceTheCancelledOneEnds()
        {
            using (LocalServer server = new LocalServer(Answer()))
            {
                DataSetConfiguration2.FeatureTypeRow featureType = FeatureType(server.Address, "Get", "1.1.0", "app:Road");
                DescribeFeatureTypeViewModel model = new DescribeFeatureTypeViewModel(featureType);
                ManualResetEvent completed = new ManualResetEvent(false);
                model.Completed += m => completed.Set();

                // The second DownloadAsync follows the first at once, without waiting. The test
                // expects Completed within ten seconds, no Error, and exactly one root row, so the
                // tree is not recorded twice.
                model.DownloadAsync();
                model.DownloadAsync();

                Assert.True(completed.WaitOne(10000));
                Assert.Null(model.Error);
                Assert.Equal("Road", Assert.Single(featureType.GetAttributeRows()).Name);
            }
        }

        [Fact]
        public void DownloadAsyncReportsAFailedRequest()
        {
            // At this address the test expects the request to fail. DownloadAsync still raises
            // Completed and leaves a WebException in Error instead of throwing it.
            DataSetConfiguration2.FeatureTypeRow featureType = FeatureType("http://127.0.0.1:9/wfs", "Get", "1.1.0", "app:Road");
            DescribeFeatureTypeViewModel model = new DescribeFeatureTypeViewModel(featureType);
            ManualResetEvent completed = new ManualResetEvent(false);
            model.Completed += m => completed.Set();

            model.DownloadAsync();

            Assert.True(completed.WaitOne(10000));
            Assert.IsType<WebException>(model.Error);
        }

        [Theory]
        [InlineData("1.1.0", "&TypeName=app:Road")]
        [InlineData("2.0.0", "&TypeNames=app:Road&namespaces=xmlns(app,urn:example:app)")]
        public void KvpRequestReplacesTheStandardPairsAndFillsPlaceholders(string version, string typeNames)
        {
            // The environment variable fills the <WFS_TESTS_DFT_MAP> placeholder. The expected
            // address drops REQUEST, Version and service whatever their case, keeps map with its
            // filled value, and drops the trailing &. It then appends service=WFS, the service
            // row's version and request=DescribeFeatureType. Version 2.0.0 adds TypeNames and a
            // namespaces=xmlns(app,namespace) pair; 1.1.0 adds only TypeName.
            Environment.SetEnvironmentVariable("WFS_TESTS_DFT_MAP", "roads");
            DataSetConfiguration2.FeatureTypeRow featureType = FeatureType(
                "http://127.0.0.1/wfs?REQUEST=GetCapabilities&map=<WFS_TESTS_DFT_MAP>&Version=1.0.0&service=wms&", "Get", version, "app:Road");

            string request = new DescribeFeatureTypeViewModel(featureType).CreateKvpRequest();

            Assert.Equal("http://127.0.0.1/wfs?map=roads&service=WFS&version=" + version + "&request=DescribeFeatureType" + typeNames, request);
        }

        /// <summary>
        /// Data/DescribeFeatureType.xsd with its GML import pointing at the file Data/gml.xsd (the
        /// answer has no base address of its own). The Data folder is next to the test assembly's
        /// CodeBase, since the runner may load a shadow copy.
        /// </summary>
        private static string Answer()
        {
            // CodeBase is a file URI, and Uri.LocalPath turns it into a file path whose folder
            // holds Data.
            string data = Path.Combine(Path.GetDirectoryName(new Uri(typeof(DescribeFeatureTypeTests).Assembly.CodeBase).LocalPath), "Data");
            // AbsoluteUri gives a file: URI for gml.xsd. Placed in the import's schemaLocation, it
            // lets the schema be found without a base address.
            string gml = new Uri(Path.Combine(data, "gml.xsd")).AbsoluteUri;
            // Replace matches only the exact text schemaLocation="gml.xsd". Any other spelling in
            // the file leaves the import's location as it was.
            return File.ReadAllText(Path.Combine(data, "DescribeFeatureType.xsd")).Replace("schemaLocation=\"gml.xsd\"", "schemaLocation=\"" + gml + "\"");
        }

        /// <summary>
        /// A stored service with a GetCapabilities and a DescribeFeatureType operation, each with a
        /// Get and a Post address; the DescribeFeatureType operation's HttpId chooses the verb.
        /// </summary>
        private static DataSetConfiguration2.FeatureTypeRow FeatureType(string address, string mode, string version, string name)
        {
            DataSetConfiguration2 source = new DataSetConfiguration2();
            // Only the version argument varies here. The service row's other values are fixed,
            // with null user and password.
            DataSetConfiguration2.ServiceRow service = source.Service.AddServiceRow(Guid.NewGuid(), "roads", "Roads", "", version, null, null, false, false, "", 0);
            foreach (string operationName in new[] { "GetCapabilities", "DescribeFeatureType" })
            {
                DataSetConfiguration2.OperationRow operation = source.Operation.AddOperationRow(Guid.NewGuid(), service, operationName, Guid.Empty);
                foreach (string httpMode in new[] { "Get", "Post" })
                {
                    // Only the DescribeFeatureType operation gets the address under test. The
                    // GetCapabilities rows point elsewhere, so a request built from the wrong
                    // operation would not reach the LocalServer.
                    string resource = operationName == "DescribeFeatureType" ? address : "http://127.0.0.1:9/unused?";
                    DataSetConfiguration2.HTTPRow http = source.HTTP.AddHTTPRow(Guid.NewGuid(), operation, httpMode, resource);
                    // HttpId takes the Id of the HTTP row whose mode equals the mode argument.
                    // With "Get" or "Post" exactly one row matches; any other value leaves
                    // Guid.Empty.
                    if (httpMode == mode)
                    {
                        operation.HttpId = http.Id;
                    }
                }
            }
            // The name is used both as the type name and as the title, in the app namespace.
            return source.FeatureType.AddFeatureTypeRow(Guid.NewGuid(), service, name, AppNs, name, "", "EPSG:25832");
        }

        private static string Describe(DataSetConfiguration2.AttributeRow row)
        {
            // Joining name, type and namespace with | lets one Assert.Equal compare all three
            // fields of each row.
            return row.Name + "|" + row.Type + "|" + row.NameSpace;
        }
    }
}
