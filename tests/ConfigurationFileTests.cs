// Job: the configuration file. The DataSetConfiguration2 that the program saves with WriteXml and
// opens with ReadXml, and the sort order that puts a new layer first.
using System;
using System.Data;
using System.IO;
using System.Linq;
using Map.AddIn.WFS.Models;
using Xunit;

namespace Map.AddIn.WFS.Tests
{
    public class ConfigurationFileTests
    {
        [Fact]
        public void WrittenConfigurationReadsBackWhole()
        {
            DataSetConfiguration2 source = new DataSetConfiguration2();
            // AddServiceRow takes its values in the column order of the Service table. Passing a
            // parent row such as service, operation or featureType to a later Add call sets that
            // child's foreign key, so the child can be reached from the parent after reading.
            DataSetConfiguration2.ServiceRow service = source.Service.AddServiceRow(Guid.NewGuid(), "roads", "Roads", "The roads", "2.0.0", "user", "secret", true, true, "id", 500);
            DataSetConfiguration2.FeatureTypeRow featureType = source.FeatureType.AddFeatureTypeRow(Guid.NewGuid(), service, "app:Road", "urn:example:app", "Road", "", "EPSG:25832");
            source.SRS.AddSRSRow(featureType, "EPSG:4326", true);
            // The operation starts with Guid.Empty as HttpId and is pointed at the Get row only
            // once both HTTP rows exist. The Post row is added first, so the later check that the
            // chosen row is "Get" would fail if the choice were lost and a row were picked by
            // position.
            DataSetConfiguration2.OperationRow operation = source.Operation.AddOperationRow(Guid.NewGuid(), service, "GetFeature", Guid.Empty);
            source.HTTP.AddHTTPRow(Guid.NewGuid(), operation, "Post", "http://127.0.0.1/wfs");
            operation.HttpId = source.HTTP.AddHTTPRow(Guid.NewGuid(), operation, "Get", "http://127.0.0.1/wfs?").Id;
            // Attribute rows are created with no parent. The root gets FeatureTypeId, and a
            // UniqueId equal to its own Id. The geom row becomes the root's child by taking the
            // root's Id as its AttributeId.
            DataSetConfiguration2.AttributeRow road = Attribute(source, "Road", "RoadType", "urn:example:app");
            road.FeatureTypeId = featureType.Id;
            road.UniqueId = road.Id;
            Attribute(source, "geom", "PointPropertyType", "http://www.opengis.net/gml").AttributeId = road.Id;
            DataSetConfiguration2.LayerRow layer = source.Layer.AddLayerRow(Guid.NewGuid(), "Roads", 0);
            DataSetConfiguration2.LayerFeatureTypeRow feature = source.LayerFeatureType.AddLayerFeatureTypeRow(Guid.NewGuid(), layer, featureType, "app:Road", 0, "TagSet");
            // Style and Theme rows are filled field by field and then added. Any column not set
            // keeps its DataTable default.
            DataSetConfiguration2.StyleRow style = source.Style.NewStyleRow();
            style.Id = Guid.NewGuid();
            style.FeatureId = feature.Id;
            style.Name = "Main roads";
            style.Color = "255;0;0";
            source.Style.AddStyleRow(style);
            DataSetConfiguration2.ThemeGroupRow group = source.ThemeGroup.AddThemeGroupRow(Guid.NewGuid(), style, "By class", 0, 1, "/class", true);
            DataSetConfiguration2.ThemeRow theme = source.Theme.NewThemeRow();
            theme.Id = Guid.NewGuid();
            theme.ThemeGroupId = group.Id;
            theme.Value = "motorway";
            source.Theme.AddThemeRow(theme);
            // A fresh Guid in the name keeps repeated or parallel runs from sharing a file. The
            // finally block removes the file even when WriteXml or ReadXml throws.
            string file = Path.Combine(Path.GetTempPath(), "WfsConfig-" + Guid.NewGuid() + ".xml");

            DataSetConfiguration2 read = new DataSetConfiguration2();
            try
            {
                source.WriteXml(file);
                read.ReadXml(file);
            }
            finally
            {
                File.Delete(file);
            }

            // Each table is compared row by row through ItemArray, in order. A lost or changed
            // column value, or a reordered row, fails the test. Looking up read.Tables by the
            // source table's name relies on both datasets sharing one schema.
            foreach (DataTable table in source.Tables)
            {
                Assert.Equal(table.Rows.Cast<DataRow>().Select(r => r.ItemArray), read.Tables[table.TableName].Rows.Cast<DataRow>().Select(r => r.ItemArray));
            }
            // The relations are also walked on the read copy: service to operation to the HTTP row
            // named by HttpId, feature type to SRS and to the attribute tree, and layer to layer
            // feature type to style to theme group to theme.
            DataSetConfiguration2.ServiceRow readService = read.Service.Cast<DataSetConfiguration2.ServiceRow>().Single();
            DataSetConfiguration2.OperationRow readOperation = readService.GetOperationRows().Single();
            Assert.Equal("Get", readOperation.GetHTTPRows().Single(h => h.Id == readOperation.HttpId).Mode);
            DataSetConfiguration2.FeatureTypeRow readFeatureType = readService.GetFeatureTypeRows().Single();
            Assert.Equal("EPSG:4326", readFeatureType.GetSRSRows().Single().Name);
            Assert.Equal("geom", readFeatureType.GetAttributeRows().Single().GetAttributeRows().Single().Name);
            DataSetConfiguration2.LayerFeatureTypeRow readFeature = read.Layer.Cast<DataSetConfiguration2.LayerRow>().Single().GetLayerFeatureTypeRows().Single();
            // Assert.Same shows that the parent lookup of the read layer feature type returns the
            // FeatureTypeRow object of the read dataset. This means the foreign key resolved
            // inside that dataset.
            Assert.Same(readFeatureType, readFeature.FeatureTypeRow);
            Assert.Equal("motorway", readFeature.GetStyleRows().Single().GetThemeGroupRows().Single().GetThemeRows().Single().Value);
        }

        [Fact]
        public void FirstLayerSortOrderPutsANewLayerFirst()
        {
            DataSetConfiguration2 source = new DataSetConfiguration2();

            foreach (string name in new[] { "first", "second", "third" })
            {
                // Each layer takes GetFirstLayerSortOrder() at the moment it is added. Sorting
                // ascending must give third, second, first, so each call must return a value below
                // those already in the table.
                source.Layer.AddLayerRow(Guid.NewGuid(), name, source.GetFirstLayerSortOrder());
            }

            Assert.Equal(new[] { "third", "second", "first" }, source.Layer.Cast<DataSetConfiguration2.LayerRow>().OrderBy(l => l.SortOrder).Select(l => l.Name));
        }

        /// <summary>
        /// Adds an attribute row as DescribeFeatureTypeViewModel does, with no parent yet.
        /// </summary>
        internal static DataSetConfiguration2.AttributeRow Attribute(DataSetConfiguration2 source, string name, string type, string nameSpace)
        {
            // The row is added to the table before it is returned. A caller that then sets
            // FeatureTypeId or AttributeId edits a row already in the dataset. Documentation is
            // given an empty string rather than left unset.
            DataSetConfiguration2.AttributeRow row = source.Attribute.NewAttributeRow();
            row.Id = Guid.NewGuid();
            row.Name = name;
            row.Type = type;
            row.NameSpace = nameSpace;
            row.Documentation = "";
            source.Attribute.AddAttributeRow(row);
            return row;
        }
    }
}
