/*
 * Turns one parsed feature into DataItem trees: a flat tag list built from FeaturePropertiesList,
 * and a nested user-data tree built from the inherited FeatureProperties hierarchy. The two
 * outputs draw on different lists, so filling one does not feed the other. Model, the layer type
 * and the cache entry are only stored here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Map.AddIn.WFS.ViewModels;

namespace Map.AddIn.WFS.Models
{
    public class FeatureMember : FeatureProperty
    {
        public IModel Model { get; set; }
        
        private List<FeatureProperty> featurePropertiesList = new List<FeatureProperty>();

        public LayerFeatureTypeViewModel LayerFeatureType { get; set; }
        public FeatureCacheViewModel Feature { get; set; }
        //FratureProperties
        public List<FeatureProperty> FeaturePropertiesList
        {
            get
            {
                return featurePropertiesList;
            }
        }

        private List<FeatureProperty> geometries = new List<FeatureProperty>();

        public List<FeatureProperty> Geometries
        {
            get
            {
                return geometries;
            }
        }

        /// <summary>
        /// Flattens each property's Path to one underscore per extra segment plus the last segment.
        /// For example, "a/b/c" splits into three parts and gives "__c"; "c" gives "c", "" gives
        /// "", and "a/c" and "b/c" both give "_c". A null Path throws at Split.
        /// </summary>
        public DataItem CreateTags()
        {
            DataItem node = new DataItem(Name, "", DataItemType.Node);
            foreach (FeatureProperty fp in featurePropertiesList)
            {
                string[] p = fp.Path.Split('/');
                string path = "";
                if (p.Length > 0)
                {
                    for (int i = 1; i < p.Length; i++)
                    {
                        path = path + "_";
                    }
                    path = path + p[p.Length - 1];
                }

                node.Data.Add(new DataItem(path, fp.Content, DataItemType.Tag));
            }
            return node;
        }

        /// <summary>
        /// The root carries the feature Id under gmlid ahead of the nested properties, which follow
        /// in list order.
        /// </summary>
        public DataItem CreateUserData()
        {
            DataItem node = new DataItem(Name, "", DataItemType.UserData);
            node.Data.Add(new DataItem("gmlid", Id, DataItemType.UserData));
            if (this.FeatureProperties.Count() > 0)
            {
                foreach (FeatureProperty fp in this.FeatureProperties)
                {
                    node.Data.Add(CreateUserData(fp));
                }
            }
            return node;
        }

        /// <summary>
        /// Recurses depth first. A property with children becomes a node with no content that holds
        /// their items, so its own Content is not carried over. A leaf keeps its Content.
        /// </summary>
        private DataItem CreateUserData(FeatureProperty node)
        {
            if (node.FeatureProperties.Count() > 0)
            {
                DataItem node1 = new DataItem(node.Name, "", DataItemType.UserData);
                foreach (FeatureProperty f in node.FeatureProperties)
                {
                    node1.Data.Add(CreateUserData(f));
                }
                return node1;
            }
            else
            {
                return new DataItem(node.Name, node.Content, DataItemType.UserData);
            }
        }
    }

}
