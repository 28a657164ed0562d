using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Map.AddIn.WFS.Models;
using Map.AddIn.WFS.ViewModels;

namespace Map.AddIn.WFS.Views
{
    /// <summary>
    /// The add-in's panel; its DataContext is the ConfigurationViewModel.
    /// </summary>
    public partial class WfsView : UserControl
    {
        public WfsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Puts the chosen service feature type into the chosen layer, as a new LayerFeatureType
        /// row placed after the layer's other entries. A feature type with no attribute rows yet is
        /// described first, and its view model in the service gets a feature for each new root
        /// attribute row, so that the layer entry gets its features and its styles their geometries.
        /// </summary>
        private void AddToLayer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                FeatureTypeViewModel featureType = (FeatureTypeViewModel)FeatureTypeList.SelectedItem;
                LayerViewModel layer = (LayerViewModel)LayerList.SelectedItem;
                if (featureType.Row.GetAttributeRows().Length == 0)
                {
                    DescribeFeatureTypeViewModel describe = new DescribeFeatureTypeViewModel(featureType.Row);
                    describe.Download();
                    // A response that does not parse is kept in Error, not thrown.
                    if (describe.Error != null)
                    {
                        AddIn.Host.WriteMessage(describe.Error.Message, describe.Error.StackTrace, MessagePriority.High);
                        return;
                    }
                    foreach (DataSetConfiguration2.AttributeRow attributeRow in featureType.Row.GetAttributeRows())
                    {
                        featureType.Features.Add(new FeatureViewModel(attributeRow, featureType));
                    }
                }
                int sortOrder = layer.LayerFeatures.Select(f => f.SortOrder).DefaultIfEmpty(-1).Max() + 1;
                DataSetConfiguration2.LayerFeatureTypeRow row = layer.Parent.Source.LayerFeatureType.AddLayerFeatureTypeRow(Guid.NewGuid(), layer.Row, featureType.Row, featureType.Name, sortOrder, "No");
                layer.AddFeature(new LayerFeatureTypeViewModel(row, featureType, layer));
            }
            catch (Exception ex)
            {
                AddIn.Host.WriteMessage(ex.Message, ex.StackTrace, MessagePriority.High);
            }
        }

        /// <summary>
        /// Selects a row of LayerList or LayerFeatureList when focus goes into it.
        /// </summary>
        private void ListBoxItem_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            ((ListBoxItem)sender).IsSelected = true;
        }
    }
}
