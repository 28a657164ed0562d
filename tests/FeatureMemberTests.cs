// Job: attributes saved with drawn elements. A FeatureMember built from a GetFeature answer, as
// WfsParser builds it, gives the element's TagSet (CreateTags) or UserData (CreateUserData).
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Map.AddIn.WFS.Models;
using Xunit;

namespace Map.AddIn.WFS.Tests
{
    public class FeatureMemberTests
    {
        /// <summary>
        /// The answer mixes a comment, whitespace-preserving mixed content and a CDATA section. The
        /// expected entries show that the comment and the spaces between address's children give no
        /// entries, and that the CDATA text is kept as is, with &amp; and &lt;.
        /// </summary>
        private const string Answer =
            "<wfs:FeatureCollection xmlns:wfs='http://www.opengis.net/wfs' xmlns:gml='http://www.opengis.net/gml' xmlns:app='urn:example:app'>" +
            "<gml:featureMember><app:Road gml:id='Road.7'>" +
            "<app:id>7</app:id><!-- surveyed 2019 -->" +
            "<app:address xml:space='preserve'> <app:street>Main Street</app:street> <app:no>12</app:no></app:address>" +
            "<app:label><![CDATA[A7 & <B7>]]></app:label>" +
            "</app:Road></gml:featureMember></wfs:FeatureCollection>";

        [Fact]
        public void TagsNameEachAttributeByItsDepthAndLastName()
        {
            // Tags are flat and hold only leaves, in document order. Each name is prefixed with
            // one underscore per level below the feature's direct children: id stays id, while
            // address/street becomes _street. The address node has no tag of its own.
            DataItem tags = Member().CreateTags();

            Assert.Equal("Road", tags.Name);
            Assert.Equal(DataItemType.Node, tags.Type);
            Assert.Equal(new[] { "id=7", "_street=Main Street", "_no=12", "label=A7 & <B7>" }, Entries(tags.Data));
            Assert.All(tags.Data.Cast<DataItem>(), d => Assert.Equal(DataItemType.Tag, d.Type));
        }

        [Fact]
        public void UserDataKeepsTheNestingAfterTheGmlId()
        {
            // UserData first gives the gml:id as gmlid, then the children in document order.
            // address is an entry with empty content whose own Data holds street and no.
            DataItem data = Member().CreateUserData();

            Assert.Equal("Road", data.Name);
            Assert.Equal(new[] { "gmlid=Road.7", "id=7", "address=", "label=A7 & <B7>" }, Entries(data.Data));
            Assert.Equal(new[] { "street=Main Street", "no=12" }, Entries(((DataItem)data.Data[2]).Data));
            Assert.All(data.Data.Cast<DataItem>(), d => Assert.Equal(DataItemType.UserData, d.Type));
        }

        /// <summary>
        /// The member for the answer's feature, built as WfsParser.ParseResult and its
        /// BuildAttributeList build it (they need a layer's feature cache, a WPF-bound class).
        /// </summary>
        private static FeatureMember Member()
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(Answer);
            // DocumentElement.FirstChild.FirstChild is the app:Road element inside
            // gml:featureMember. It is read as a top property with no parent.
            FeatureProperty property = new FeatureProperty(document.DocumentElement.FirstChild.FirstChild, null);
            FeatureMember member = new FeatureMember();
            member.Id = property.Id;
            member.Name = property.Name;
            member.FeatureProperties = property.FeatureProperties;
            member.Path = "";
            foreach (FeatureProperty child in member.FeatureProperties)
            {
                AddLeaves(member, child, "");
            }
            return member;
        }

        private static void AddLeaves(FeatureMember member, FeatureProperty property, string parentPath)
        {
            // A path is the names from the top property down, joined by "/", with a top-level
            // property taking its bare name.
            property.Path = parentPath == "" ? property.Name : parentPath + "/" + property.Name;
            // Only leaves enter FeaturePropertiesList, but the recursion runs for every property,
            // so branch nodes get a Path too.
            if (property.FeatureProperties.Count == 0)
            {
                member.FeaturePropertiesList.Add(property);
            }
            foreach (FeatureProperty child in property.FeatureProperties)
            {
                AddLeaves(member, child, property.Path);
            }
        }

        private static IEnumerable<string> Entries(IEnumerable<IDataItem> items)
        {
            // Turning each item into Name=Content lets one Assert.Equal compare names, values and
            // order.
            return items.Select(d => d.Name + "=" + d.Content);
        }
    }
}
