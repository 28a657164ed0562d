/*
 * Wraps one feature-type row for binding: each editable property reads and writes the row
 * directly, then raises a change notification. The constructor turns the row's SRS child rows and
 * attribute child rows into SRSViewModel and FeatureViewModel children. GetGeometries gathers
 * geometry attributes across those features. Other code signals removal through NotifyRemove,
 * which raises Removed with this instance.
 */
using System;
using System.Collections.Generic;
using static Map.AddIn.WFS.Models.DataSetConfiguration2;
using System.Collections.ObjectModel;

namespace Map.AddIn.WFS.ViewModels
{
    public class FeatureTypeViewModel : ViewModelBase
    {
        private FeatureTypeRow row;
        private ObservableCollection<SRSViewModel> srs = new ObservableCollection<SRSViewModel>();
        private ObservableCollection<FeatureViewModel> features = new ObservableCollection<FeatureViewModel>();
        private ServiceViewModel service;

        /// <summary>
        /// Every attribute row of this feature type becomes a FeatureViewModel that is given this
        /// instance, in the order the row returns them.
        /// </summary>
        public FeatureTypeViewModel(FeatureTypeRow row, ServiceViewModel service)
        {
            this.row = row;
            this.service = service;

            foreach (SRSRow rowSRS in row.GetSRSRows())
            {
                srs.Add(new SRSViewModel(rowSRS));
            }

            foreach (AttributeRow attributeRow in row.GetAttributeRows())
            {
                features.Add(new FeatureViewModel(attributeRow, this));
            }
        }

        public ServiceViewModel Service { get { return service; } }
        public FeatureTypeRow Row { get { return row; } }
        public Guid Id { get { return row.Id; } set { row.Id = value; OnPropertyChanged("Id"); } }
        public string Name { get { return row.Name; } set { row.Name = value; OnPropertyChanged("Name"); } }
        public string NameSpace { get { return row.NameSpace; } set { row.NameSpace = value; OnPropertyChanged("NameSpace"); } }
        public string Title { get { return row.Title; } set { row.Title = value; OnPropertyChanged("Title"); } }
        public string Abstract { get { return row.Abstract; } set { row.Abstract = value; OnPropertyChanged("Abstract"); } }
        public string DefaultSRS { get { return row.DefaultSRS; } set { row.DefaultSRS = value; OnPropertyChanged("DefaultSRS"); } }
        public ObservableCollection<SRSViewModel> SRS { get { return srs; } }
        public ObservableCollection<FeatureViewModel> Features { get { return features; } }

        /// <summary>
        /// Nothing happens when no handler is attached to Removed.
        /// </summary>
        public void NotifyRemove()
        {
            if (Removed != null)
            {
                Removed(this);
            }
        }

        /// <summary>
        /// Concatenates each feature's Geometries list, in Features order, into a new list, so
        /// callers can change the result without touching the features' own lists.
        /// </summary>
        public List<AttributeViewModel> GetGeometries()
        {
            List<AttributeViewModel> geometries = new List<AttributeViewModel>();

            foreach (FeatureViewModel feature in features)
            {
                geometries.AddRange(feature.Geometries);
            }

            return geometries;
        }

        public event Action<FeatureTypeViewModel> Removed;
    }
}
