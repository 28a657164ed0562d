// Job: a feature type's features. FeatureTypeViewModel makes one feature per root attribute row;
// each feature sorts its leaves into attributes (with tag-set entries) and geometries and picks
// its unique-id attribute.
using System;
using System.Linq;
using Map.AddIn.WFS.Models;
using Map.AddIn.WFS.ViewModels;
using Xunit;

namespace Map.AddIn.WFS.Tests
{
    public class FeatureTypeTests
    {
        private const string AppNs = "urn:example:app";
        private const string GmlNs = "http://www.opengis.net/gml";

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with an empty dataset
        /// holding one service and one feature type.
        /// </summary>
        private readonly DataSetConfiguration2 source = new DataSetConfiguration2();
        private readonly DataSetConfiguration2.FeatureTypeRow featureType;

        public FeatureTypeTests()
        {
            DataSetConfiguration2.ServiceRow service = source.Service.AddServiceRow(Guid.NewGuid(), "roads", "Roads", "", "1.1.0", null, null, false, false, "", 0);
            featureType = source.FeatureType.AddFeatureTypeRow(Guid.NewGuid(), service, "app:Road", AppNs, "Road", "", "EPSG:25832");
        }

        [Fact]
        public void FeaturesSortTheirLeavesIntoAttributesAndGeometries()
        {
            // Road gets id, a nested address/street, area of type AreaType in the GML namespace,
            // geom of type PointPropertyType, and owner of type FeaturePropertyType. The
            // expectations put area among the attributes, geom among the geometries and owner in
            // neither. The GML namespace alone therefore does not make a geometry.
            DataSetConfiguration2.AttributeRow road = Add(null, "Road", "RoadType", AppNs);
            DataSetConfiguration2.AttributeRow id = Add(road, "id", "Int", AppNs);
            Add(Add(road, "address", "AddressType", AppNs), "street", "String", AppNs);
            Add(road, "area", "AreaType", GmlNs);
            Add(road, "geom", "PointPropertyType", GmlNs);
            Add(road, "owner", "FeaturePropertyType", GmlNs);
            road.UniqueId = id.Id;
            // Junction is a second root, so it becomes a second feature. GetGeometries gathers the
            // geometries of all features in feature order, giving geom, then position.
            Add(Add(null, "Junction", "JunctionType", AppNs), "position", "PointType", GmlNs);

            // The parent is passed as null; building the features needs only the feature type row.
            FeatureTypeViewModel model = new FeatureTypeViewModel(featureType, null);

            Assert.Equal(new[] { "Road", "Junction" }, model.Features.Select(f => f.Name));
            FeatureViewModel feature = model.Features[0];
            Assert.Equal(new[] { "id", "address/street", "area" }, feature.AttributeList.Select(a => a.Path));
            Assert.Equal(new[] { "geom" }, feature.Geometries.Select(a => a.Path));
            // TagSet names follow the depth rule of FeatureMember.CreateTags: address/street
            // becomes _street, while top-level leaves keep their names.
            Assert.Equal(new[] { "id", "_street", "area" }, feature.TagSet.Data.Select(d => d.Name));
            Assert.Equal(id.Id, feature.UniqueIdAttribute.Id);
            Assert.Equal(new[] { "geom", "position" }, model.GetGeometries().Select(a => a.Path));
        }

        [Fact]
        public void UniqueIdOfTheRootItselfMeansTheFeature()
        {
            DataSetConfiguration2.AttributeRow road = Add(null, "Road", "RoadType", AppNs);
            Add(road, "id", "Int", AppNs);
            Add(road, "geom", "PointPropertyType", GmlNs);
            // When UniqueId equals the root's own Id, UniqueIdAttribute is the feature view model
            // itself, not one of its attributes.
            road.UniqueId = road.Id;

            FeatureViewModel feature = Assert.Single(new FeatureTypeViewModel(featureType, null).Features);

            Assert.Same(feature, feature.UniqueIdAttribute);
        }

        /// <summary>
        /// Adds an attribute row: a root of the feature type when parent is null, else a child.
        /// </summary>
        private DataSetConfiguration2.AttributeRow Add(DataSetConfiguration2.AttributeRow parent, string name, string type, string nameSpace)
        {
            // The shared helper adds the row first; the parent link is set on the row afterwards.
            DataSetConfiguration2.AttributeRow row = ConfigurationFileTests.Attribute(source, name, type, nameSpace);
            if (parent == null)
            {
                row.FeatureTypeId = featureType.Id;
            }
            else
            {
                row.AttributeId = parent.Id;
            }
            return row;
        }
    }
}
