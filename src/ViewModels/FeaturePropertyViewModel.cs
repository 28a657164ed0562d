/*
 * Models one node in a tree of feature properties, with a name, text content, an optional
 * geometry, child properties and a Parent link. The path, root and leaf queries all walk this tree
 * recursively: GetPath and GetRoot climb Parent links, and GetAttributes descends through
 * FeatureProperties. CreateTags flattens the leaves into a tag-set DataItem that has one attribute
 * entry per leaf.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace Map.AddIn.WFS.ViewModels
{
    public class FeaturePropertyViewModel : ViewModelBase
    {
        private string id, name, content;
        private IGeometry geometry;
        private ObservableCollection<FeaturePropertyViewModel> featureProperties = new ObservableCollection<FeaturePropertyViewModel>();
        private FeaturePropertyViewModel parent;

        public FeatureViewModel Feature { get; set; }

        public FeaturePropertyViewModel Parent 
        {
            get { return parent; }
            set
            {
                parent = value;
                OnPropertyChanged("Parent");
            }
        }

        public string Id 
        {
            get { return id; }
            set
            {
                id = value;
                OnPropertyChanged("Id");
            }
        }

        public string Name 
        {
            get { return name; }
            set
            {
                name = value;
                OnPropertyChanged("Name");
            }
        }

        public string Content 
        {
            get { return content; }
            set
            {
                content = value;
                OnPropertyChanged("Content");
            }
        }

        public IGeometry Geometry 
        {
            get { return geometry; }
            set
            {
                geometry = value;
                OnPropertyChanged("Geometry");
            }
        }

        public string GetPath()
        {
            return Root(this);
        }

        /// <summary>
        /// Builds the path from the top down by recursing to the root first, so a root named "Road"
        /// with a child "Width" gives "/Road/Width". The Parent chain must end at a node whose
        /// Parent is null.
        /// </summary>
        private string Root(FeaturePropertyViewModel attribute)
        {
            if (attribute.Parent == null)
            {
                return "/" + attribute.Name;
            }
            else
                return Root(attribute.Parent) + "/" + attribute.Name;
        }

        public ObservableCollection<FeaturePropertyViewModel> FeatureProperties { get { return featureProperties; } }

        public FeaturePropertyViewModel GetRoot()
        {
            return FindRoot(this);
        }

        private FeaturePropertyViewModel FindRoot(FeaturePropertyViewModel child)
        {
            if (child.Parent == null)
            {
                return child;
            }
            else
            {
                return FindRoot(child.Parent);
            }
        }

        public List<FeaturePropertyViewModel> GetAttributes()
        {
            List<FeaturePropertyViewModel> attributes = new List<FeaturePropertyViewModel>();
            attributes.AddRange(FindAttributes(this));
            return attributes;
        }

        /// <summary>
        /// A leaf is a node with no children and no geometry, and it returns only itself. A node
        /// with children returns its descendants' leaves in child order, never itself. A childless
        /// node that holds a geometry contributes nothing.
        /// </summary>
        private List<FeaturePropertyViewModel> FindAttributes(FeaturePropertyViewModel item)
        {
            List<FeaturePropertyViewModel> attributes = new List<FeaturePropertyViewModel>();
            if(item.FeatureProperties.Count == 0 && item.geometry == null)
            {
                attributes.Add(item);
            }
            else
            {
                foreach(FeaturePropertyViewModel child in item.FeatureProperties)
                {
                    attributes.AddRange(FindAttributes(child));
                }
            }
            return attributes;
        }

        /// <summary>
        /// The tag set is named after this node and gets one Attribute item per leaf, carrying that
        /// leaf's Name and Content. If this node is itself a leaf, it becomes the only entry.
        /// </summary>
        public DataItem CreateTags()
        {
            DataItem tagSet = new DataItem(Name, "", DataItemType.Tag);
            List<FeaturePropertyViewModel> attributes = GetAttributes();
            foreach(FeaturePropertyViewModel attribute in attributes)
            {
                tagSet.Data.Add(new DataItem(attribute.Name, attribute.Content, DataItemType.Attribute));
            }
            return tagSet;
        }
    }
}
