/*
 * Presents one configuration layer row together with the feature-type view models under it, and
 * keeps the layer-level state in step with those children. AddFeature subscribes to each child's
 * PropertyChanged, and item_PropertyChanged folds child changes into the layer: it refreshes the
 * sorted view, derives a three-state Checked, averages Progress and recomputes Enabled as "any
 * child enabled". Setting Checked on the layer pushes the value down to enabled children while a
 * flag mutes their events, and then recomputes the layer state once. Name and SortOrder write
 * through to the row, and Remove detaches the layer from both the parent's source table and its
 * Layers list.
 */
using System;
using System.Diagnostics.Contracts;
using System.Collections.Generic;
using System.Linq;
using Map.AddIn.WFS.Commands;
using System.Windows.Input;
using System.AddIn.Pipeline;
using Map.AddIn.WFS.Models;
using System.Collections.ObjectModel;
using System.Windows.Data;
using Map.AddInView;
using System.ComponentModel;

namespace Map.AddIn.WFS.ViewModels
{
    public class LayerViewModel : ViewModelBase
    {
        #region Fields
        private DataSetConfiguration2.LayerRow row;
        private DelegateCommand removeCommand;
        /// <summary>
        /// Default view over LayerFeatures, sorted ascending by each feature's SortOrder; controls
        /// bound through the default view see this order.
        /// </summary>
        private ICollectionView icv;
        /// <summary>
        /// True only while the Checked setter pushes a value down to the features, so their Checked
        /// events don't each recompute the layer state.
        /// </summary>
        private bool FeatureCheckedFromLayer = false;
        #endregion

        #region Constructor
        public LayerViewModel(DataSetConfiguration2.LayerRow row, ConfigurationViewModel parent)
        {
            this.row = row;
            Parent = parent;
            layerFeatures = new ObservableCollection<LayerFeatureTypeViewModel>();
            
            icv = CollectionViewSource.GetDefaultView(LayerFeatures);
            icv.SortDescriptions.Add(new SortDescription("SortOrder", ListSortDirection.Ascending));
            // A new layer starts unchecked, at zero progress and disabled; it becomes enabled once
            // an enabled feature is added or a feature's Enabled changes.
            _Checked = false;
            _Progress = 0;
            _Enabled = false;
        }
        #endregion

        #region Public Properties
        public ConfigurationViewModel Parent { get; private set; }
        /// <summary>
        /// Gets or sets the progress for this layer viewmodel, this is the progress for all its child featuretypes
        /// divided by the number of checked featuretypes
        /// </summary>
        public double Progress
        {
            get
            {
                return _Progress;
            }
            set
            {
                if (_Progress != value)
                {
                    // A NaN arrives from the Progress case when no feature is checked, because 0 /
                    // 0f is NaN; it is stored as 0.
                    if (double.IsNaN(value))
                    {
                        _Progress = 0;
                    }
                    else
                    {
                        _Progress = value;
                    }
                    OnPropertyChanged("Progress");
                }
            }
        }
        private double _Progress;
        /// <summary>
        /// Gets a collection of LayerFeatureTypeViewModels
        /// </summary>
        public ObservableCollection<LayerFeatureTypeViewModel> LayerFeatures { get { return layerFeatures; } }
        /// <summary>
        /// Gets the underlying row
        /// </summary>
        public DataSetConfiguration2.LayerRow Row { get { return row; } }
        /// <summary>
        /// removes a <see cref="LayerFeatureTypeViewModel"/> from the LayerFeatures
        /// </summary>
        /// <param name="item"></param>
        public void RemoveFeature(LayerFeatureTypeViewModel item)
        {
            layerFeatures.Remove(item);
            // Unsubscribing stops the removed item from driving this layer's Checked, Progress and
            // Enabled.
            item.PropertyChanged -= item_PropertyChanged;
        }
        /// <summary>
        /// Adds a <see cref="LayerFeatureTypeViewModel"/> to the LayerFeatures
        /// </summary>
        /// <param name="item"></param>
        public void AddFeature(LayerFeatureTypeViewModel item)
        {
            layerFeatures.Add(item);
            // This subscription is what lets item_PropertyChanged keep the layer state in step;
            // here Enabled can only be raised, never lowered.
            item.PropertyChanged += item_PropertyChanged;
            if (item.Enabled)
            {
                Enabled = true;
            }
        }        
        private void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "SortOrder":
                    // Changing an item's SortOrder does not re-sort the view by itself, so the
                    // view is refreshed.
                    icv.Refresh();
                    break;
                case "Checked":
                    // Feature changes made by the layer itself are skipped; the layer folds them
                    // in once all are made.
                    if (FeatureCheckedFromLayer)
                    {
                        return;
                    }
                    // Example: features checked, checked and unchecked set both flags, which gives
                    // null; all checked gives true; none checked, or no features at all, gives
                    // false. The field is set directly, so the setter doesn't push the result back
                    // down to the features.
                    bool ch = false;
                    bool unch = false;
                    foreach (LayerFeatureTypeViewModel item in layerFeatures)
                    {
                        if (item.Checked)
                        {
                            ch = true;
                        }
                        else
                        {
                            unch = true;
                        }
                    }
                    if (ch && unch)
                    {
                        _Checked = default(bool?);
                    }
                    else if (ch && !unch)
                    {
                        _Checked = true;
                    }
                    else
                    {
                        _Checked = false;
                    }
                    OnPropertyChanged("Checked");
                    break;
                case "Progress":
                    // Only checked features count: checked features at 0.5 and 1.0 plus an
                    // unchecked one at 0.2 give 1.5 / 2 = 0.75.
                    double progress = 0;
                    int count = 0;
                    foreach (LayerFeatureTypeViewModel item in LayerFeatures)
                    {
                        if (item.Checked)
                        {
                            count++;
                            progress += item.Progress;
                        }
                    }
                    Progress = progress / (float)count;
                    break;
                case "Enabled":
                    // Recomputed from scratch, so the layer is enabled when any feature is and
                    // disabled when none is.
                    Enabled = false;
                    foreach (LayerFeatureTypeViewModel item in LayerFeatures)
                    {
                        if (item.Enabled)
                        {
                            Enabled = true;
                        }
                    }
                    break;                
            }
        }
        /// <summary>
        /// Gets or sets a value wether LayerFeatureTypeViewModels contained in this viewmodel are enabled
        /// </summary>
        public bool Enabled
        {
            get
            {
                return _Enabled;
            }
            set
            {
                if (_Enabled != value)
                {
                    _Enabled = value;
                    OnPropertyChanged("Enabled");
                }
            }
        }
        private ObservableCollection<LayerFeatureTypeViewModel> layerFeatures;
        private bool? _Checked;
        /// <summary>
        /// Gets the value wether this layer is chcked, or null if it partialy is checked
        /// </summary>
        public bool? Checked
        {
            get
            {
                return _Checked;
            }
            set
            {
                if (_Checked != value)
                {
                    _Checked = value;
                    OnPropertyChanged("Checked");
                    // A null value is only announced; there is no single state to push down to the
                    // features.
                    if (_Checked != null)
                    {
                        bool c = _Checked.Value;
                        FeatureCheckedFromLayer = true;
                        foreach (var item in LayerFeatures)
                        {
                            // Disabled features keep their own Checked value, so the recomputation
                            // below can still give null; for example, setting true while one
                            // disabled feature is unchecked ends as null.
                            if (item.Enabled)
                            {
                                item.Checked = c;
                            }
                        }
                        FeatureCheckedFromLayer = false;
                        // Runs the Checked case once with the flag cleared; the sender is not used
                        // there.
                        item_PropertyChanged(this, new PropertyChangedEventArgs("Checked"));
                    }
                }
            }
        }
        private bool _Enabled;        
        /// <summary>
        /// Gets or sets the name of this layer
        /// </summary>
        public string Name
        {
            get
            {
                return row.Name;
            }
            set
            {
                row.Name = value;
                OnPropertyChanged("Name");
            }
        }
        /// <summary>
        /// Gets or sets the sortorder
        /// </summary>
        public int SortOrder
        {
            get
            {
                return row.SortOrder;
            }
            set
            {
                // Written to the row first and then announced, so listeners that read SortOrder on
                // the event see the new value.
                row.SortOrder = value;
                OnPropertyChanged("SortOrder");
            }
        }        

        #endregion

        #region Commands

        public ICommand RemoveCommand
        {
            get
            {
                if (removeCommand == null)
                {
                    // Created on first request and reused afterwards, so every binding shares one
                    // command instance.
                    removeCommand = new DelegateCommand(Remove);
                }
                return removeCommand;
            }
        }

        private void Remove()
        {
            // Its features are unchecked and released first. The row is removed from the source
            // table next, then the view model from the parent's list.
            foreach (var item in LayerFeatures)
            {
                item.Checked = false;
                item.Dispose();
            }
            // Parent must be set, because both the source table and the Layers list are reached
            // through it.
            Parent.Source.Layer.RemoveLayerRow(this.row);
            Parent.Layers.Remove(this);
        }
        #endregion
    }
}
