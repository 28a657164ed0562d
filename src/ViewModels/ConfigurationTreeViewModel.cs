/*
 * Keeps an observable list of layer view models and shows it through the default WPF collection
 * view, sorted ascending by each layer's SortOrder property. The handler below re-sorts the view
 * when a layer reports a SortOrder change. AddLayerCommand is created on first read.
 */
using System;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;
using Map.AddIn.WFS.Commands;
using static Map.AddIn.WFS.Models.DataSetConfiguration2;
using System.Collections.ObjectModel;

namespace Map.AddIn.WFS.ViewModels
{
    public class ConfigurationTreeViewModel : ViewModelBase
    {
        DelegateCommand addLayerCommand;

        ObservableCollection<LayerViewModel> layers;
        ICollectionView icv;

        public ConfigurationTreeViewModel()
        {
            layers = new ObservableCollection<LayerViewModel>();
            // Bindings to Layers use this same default view, so the sort added here applies
            // wherever the collection is shown.
            icv = CollectionViewSource.GetDefaultView(Layers);
            icv.SortDescriptions.Add(new SortDescription("SortOrder", ListSortDirection.Ascending));
        }

        public ICommand AddLayerCommand
        {
            get
            {
                if (addLayerCommand == null)
                {
                    addLayerCommand = new DelegateCommand(AddLayer);
                }
                return addLayerCommand;
            }
        }

        public ObservableCollection<LayerViewModel> Layers
        {
            get
            {
                return layers;
            }
        }

        private void AddLayer()
        {

        }

        /// <summary>
        /// A sort description is not re-applied when an item's property changes, so Refresh is
        /// needed to move a layer whose SortOrder changed. Other property names are ignored.
        /// </summary>
        private void layerViewModel_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SortOrder")
            {
                icv.Refresh();
            }
        }
    }
}
