/*
 * Wraps an attribute row of the dataset configuration as a bindable tree node. Each node builds
 * its children recursively from the row's child attribute rows, so the whole subtree exists once
 * the root is built. Id, Name, Type, NameSpace and Documentation read and write the row directly.
 * Path and FullPath are computed once, at construction, from the parent chain.
 */
using System;
using System.Collections.ObjectModel;
using Map.AddIn.WFS.Models;

namespace Map.AddIn.WFS.ViewModels
{
    public class AttributeViewModel:ViewModelBase
    {
        private ObservableCollection<AttributeViewModel> attributes = new ObservableCollection<AttributeViewModel>();
        private DataSetConfiguration2.AttributeRow row;
        /// <summary>
        /// Root node: FullPath starts at the row's own name and Path is empty, so the root's name
        /// is left out of every Path below it.
        /// </summary>
        public AttributeViewModel(DataSetConfiguration2.AttributeRow row)
        {
            this.row = row;
            fullPath = row.Name;
            path = "";
            foreach (var item in row.GetAttributeRows())
            {
                attributes.Add(new AttributeViewModel(item,this));
            }
        }
        /// <summary>
        /// Child node. Example: under root "Road", child "geom" gets Path "geom" and FullPath
        /// "Road/geom", and its child "pos" gets Path "geom/pos" and FullPath "Road/geom/pos".
        /// </summary>
        public AttributeViewModel(DataSetConfiguration2.AttributeRow row,AttributeViewModel parent)
        {
            this.row = row;
            // The empty-path check is what keeps a leading slash off the Path of the root's direct
            // children.
            if (parent.path == "")
            {
                path = row.Name;
            }
            else {
                path = parent.Path+"/" + row.Name;
            }
            fullPath = parent.FullPath + "/" + row.Name;
            foreach (var item in row.GetAttributeRows())
            {
                attributes.Add(new AttributeViewModel(item,this));
            }
        }

        public Guid Id
        {
            get { return row.Id; }
            set { row.Id = value; OnPropertyChanged("Id"); }
        }

        public string Name
        {
            get { return row.Name; }
            // Setting Name leaves Path and FullPath as they are, and so do the paths of the
            // children.
            set { row.Name = value; OnPropertyChanged("Name"); }
        }
        
        public string Type
        {
            get { return row.Type; }
            set { row.Type = value; OnPropertyChanged("Type"); }
        }

        public string NameSpace
        {
            get { return row.NameSpace; }
            set { row.NameSpace = value; OnPropertyChanged("NameSpace"); }
        }

        public string Documentation
        {
            get { return row.Documentation; }
            set { row.Documentation = value; OnPropertyChanged("Documentation"); }
        }
        private string path;
        public string Path
        {
            get
            {
                return path;
            }
            set
            {
                path = value;
            }
        }
        private string fullPath;
        public string FullPath
        {
            get
            {
                return fullPath;
            }
            set
            {
                fullPath = value;
                OnPropertyChanged("FullPath");
            }
        }

        public FeatureViewModel Feature { get; set; }

        /// <summary>
        /// Exposes the wrapped row itself, so callers can reach row data that has no property here.
        /// </summary>
        public DataSetConfiguration2.AttributeRow Row
        {
            get
            {
                return row;
            }
        }

        public ObservableCollection<AttributeViewModel> Attributes
        {
            get
            {
                return attributes;
            }
        }
    }
}
