/*
 * Builds the flattened views a feature needs from one attribute row. A recursive walk over the
 * attribute tree marks each node as belonging to this feature. It sorts every leaf into either the
 * plain attribute list, with a matching empty tag-set entry, or the geometry list. The unique-id
 * attribute is then looked up by id in the attribute list; when none matches, the feature itself
 * is used.
 */
using System;
using static Map.AddIn.WFS.Models.DataSetConfiguration2;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace Map.AddIn.WFS.ViewModels
{
    public class FeatureViewModel : AttributeViewModel
    {
        private AttributeViewModel uniqueIdAttribute;
        private DataItem tagSet;
        private ObservableCollection<AttributeViewModel> attributeList = new ObservableCollection<AttributeViewModel>();
        private List<AttributeViewModel> geometries = new System.Collections.Generic.List<AttributeViewModel>();

        public FeatureViewModel(AttributeRow row, FeatureTypeViewModel featureType)
            : base(row)
        {
            this.FeatureType = featureType;
            tagSet = new DataItem(Name, "", DataItemType.Tag);
            // This default is kept when the row has no UniqueId or when no attribute in
            // AttributeList has that id.
            uniqueIdAttribute = this;
            foreach (AttributeViewModel attribute in Attributes)
            {
                BuildAttributeLists(attribute);
            }

            if (!row.IsUniqueIdNull())
            {
                foreach (AttributeViewModel attribute in AttributeList)
                {
                    if (attribute.Id == row.UniqueId)
                    {
                        uniqueIdAttribute = attribute;
                        break;
                    }
                }
            }
        }

        public FeatureTypeViewModel FeatureType { get; private set; }
        public AttributeViewModel UniqueIdAttribute { get { return uniqueIdAttribute; } }
        public ObservableCollection<AttributeViewModel> AttributeList { get { return attributeList; } }
        public DataItem TagSet { get { return tagSet; } }
        /// <summary>
        /// The setter writes the row first, then points UniqueIdAttribute at the first attribute
        /// with that id. If none matches, the previous attribute stays.
        /// </summary>
        public Guid UniqueId
        {
            get { return Row.UniqueId; }
            set
            {
                Row.UniqueId = value;
                foreach (AttributeViewModel attribute in AttributeList)
                {
                    if (attribute.Id == value)
                    {
                        uniqueIdAttribute = attribute;
                        break;
                    }
                }
                OnPropertyChanged("UniqueId");
            }
        }
        public List<AttributeViewModel> Geometries { get { return geometries; } }

        /// <summary>
        /// Leaves outside the GML namespace, plus GML leaves of type AreaType, become attributes.
        /// Other GML leaves become geometries unless their type is FeaturePropertyType, in which
        /// case they are dropped.
        /// </summary>
        private void BuildAttributeLists(AttributeViewModel attribute)
        {
            attribute.Feature = this;
            if (attribute.Attributes.Count == 0)
            {
                if (!attribute.NameSpace.StartsWith("http://www.opengis.net/gml") || (attribute.NameSpace.StartsWith("http://www.opengis.net/gml") && attribute.Type == "AreaType"))
                {
                    attributeList.Add(attribute);
                    // The tag name is one underscore per separator in the path, followed by the
                    // last segment. For example, "a/b/c" splits into 3 parts, the loop runs for i
                    // = 1 and 2, and the result is "__c".
                    string[] names = attribute.Path.Split('/');
                    string name = "";
                    if (names.Length > 0)
                    {
                        for (int i = 1; i < names.Length; i++)
                        {
                            name += "_";
                        }
                        name += names[names.Length - 1];
                    }
                    tagSet.Data.Add(new DataItem(name, "", DataItemType.Attribute));
                }
                else
                {
                    if (attribute.Type != "FeaturePropertyType")
                        geometries.Add(attribute);
                }
            }
            else
            {
                foreach (AttributeViewModel child in attribute.Attributes)
                {
                    BuildAttributeLists(child);
                }
            }
        }
    }
}
