/*
 * Backs the add-in's configuration window. It owns the typed configuration data set, builds
 * service and layer view models from its rows, and exposes commands to open, import, save and
 * start configurations and to add services and layers. The host model that layer features draw
 * into is kept in AddIn.WFSmodel. Depending on UseModel, that is either a separate model named WFS
 * referenced from the active model, or the active model itself. The choice is made in the
 * constructor and made again on host file or model changes, on a UseModel toggle and in Rens, with
 * the model event handlers moved to the new target each time. New, Open and Import first offer to
 * save unsaved changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Map.AddIn.WFS.Models;
using Map.AddIn.WFS.Commands;
namespace Map.AddIn.WFS.ViewModels
{
    public class ConfigurationViewModel : ViewModelBase, IDisposable
    {
        #region private fields
        /// <summary>
        /// Each command is created on the first read of its property and then reused, so every
        /// binding gets the same instance.
        /// </summary>
        private DelegateCommand getServiceCommand;
        private DelegateCommand postServiceCommand;
        private DelegateCommand exitCommand;
        private DelegateCommand saveAsCommand;
        private DelegateCommand saveCommand;
        private DelegateCommand openCommand;
        private DelegateCommand newCommand;
        private DelegateCommand checkForUpdateCommand;
        private DelegateCommand import100Command;
        /// <summary>
        /// Holds the whole configuration; every service and layer view model wraps one of its rows,
        /// and its HasChanges state drives CanSave and the save prompts.
        /// </summary>
        private DataSetConfiguration2 source;
        private string xml;
        private bool requiresAuthentication;
        /// <summary>
        /// Starts from the host's AutoRefresh value when the object is built and is kept in step by
        /// Host_AutoRefreshed and the UseAutoRefresh setter.
        /// </summary>
        private bool useAutoRefresh =AddIn.Host.AutoRefresh;

        /// <summary>
        /// Name looked up among the host models, created and deleted when UseModel is on; the same
        /// name is used for the reference added to the active model.
        /// </summary>
        private const string ModelName = "WFS";
        #endregion
        private DelegateCommand configScaleCommand;

        public ConfigurationViewModel()
        {
            // The host variable overrides the stored UseModel setting: "0" turns it off, "1" turns
            // it on, and any other value keeps what the settings already hold. Only the in-memory
            // setting is changed here.
            string use_model = AddIn.Host.ReadVariable("ADDINDK_WFS_USE_MODEL");
            if (use_model == "0")
            {
                Properties.Settings.Default.UseModel = false;
            }
            else if (use_model == "1")
            {
                Properties.Settings.Default.UseModel = true;
            }
   
            // Fixed separators make ZoomProcent independent of the user's culture: "." is the
            // decimal point and "," the thousands separator.
            this.nfi.NumberDecimalSeparator = ".";
            this.nfi.NumberGroupSeparator = ",";
            source = new DataSetConfiguration2();
            layers = new System.Collections.ObjectModel.ObservableCollection<LayerViewModel>();
            // The default view is the one WPF bindings to Layers use, so its SortOrder sort sets
            // the display order; items are placed as they are added, and
            // layerViewModel_PropertyChanged refreshes the view when a layer's SortOrder changes.
            icv = System.Windows.Data.CollectionViewSource.GetDefaultView(Layers);
            icv.SortDescriptions.Add(new System.ComponentModel.SortDescription("SortOrder", System.ComponentModel.ListSortDirection.Ascending));

            // These host handlers are removed again in Dispose, but only when AddIn.WFSmodel is
            // set at that time.
            AddIn.Host.AutoRefreshed += new EventHandler<RefreshedEventArgs>(Host_AutoRefreshed);
            AddIn.Host.ModelChanged += new EventHandler<ModelEventArgs>(Host_ModelChanged);
            AddIn.Host.FileChanged += new EventHandler<ModelEventArgs>(Host_FileChanged);
                // With UseModel, an existing host model named WFS is reused; otherwise one is
                // created and a reference to it is added to the active model. Without UseModel,
                // the active model is drawn into directly.
                if (UseModel)
                {
                    IModel m = null;
                    foreach(IModel model in AddIn.Host.Models)
                    {
                        if (model.Name == ModelName)
                        {
                            m=model;
                            break;
                        }
                    }
                    if (m==null)
                    {
                        m=AddIn.Host.CreateModel(ModelName);
                        AddIn.Host.ActiveModel.AddReference(AddIn.Host.FileName,ModelName,"WFS Booster");
                    }
                    AddIn.WFSmodel=m;
                    // The separate model takes the active model's coordinate system each time it
                    // is picked, so both models share one system.
                    AddIn.WFSmodel.CurrentCoordinateSystem = AddIn.Host.ActiveModel.CurrentCoordinateSystem;
                }
                else
                {
                    AddIn.WFSmodel = AddIn.Host.ActiveModel;
                    
                }
            // The three model handlers go on whichever model was picked; every later retarget
            // removes them from the old model before adding them to the new one.
            AddIn.WFSmodel.CoordinateSystemChanged += new EventHandler<CoordinateSystemChangedEventArgs>(WFSmodel_CoordinateSystemChanged);
            AddIn.WFSmodel.ScaleChanged += new EventHandler<ModelEventArgs>(WFSmodel_ScaleChanged);
            AddIn.WFSmodel.UseAnnotationScaleChanged += new EventHandler<ModelEventArgs>(WFSmodel_UseAnnotationScaleChanged);
        }

        #region public fields
        /// <summary>
        /// Zoom is a factor stored in the user settings, where 1.0 shows as "100%". Each read
        /// raises a ZoomProcent notification, so a binding that rereads Zoom also refreshes the
        /// percent text. The setter notifies only Zoom, and only when the value differs.
        /// </summary>
        public double Zoom
        {
            get
            {
                OnPropertyChanged("ZoomProcent");
                return Properties.Settings.Default.Zoom;
            }
            set
            {
                if (Properties.Settings.Default.Zoom != value)
                {
                    Properties.Settings.Default.Zoom = value;
                    OnPropertyChanged("Zoom");
                }
            }
        }

        public string ZoomProcent
        {
            get
            {
                // Example: a stored Zoom of 1.254 gives 125.4, which F0 rounds to "125%".
                return (Properties.Settings.Default.Zoom * 100).ToString("F0", nfi) + "%";
            }
            set
            {
                // Only "%" is stripped before parsing. "150%" parses to 150 and sets Zoom to 1.5;
                // "1,500" parses to 1500 and sets Zoom to 15. Text that does not parse leaves Zoom
                // unchanged, and the notification below still fires, so the box shows the stored
                // value again.
                string data = value.Replace("%", "");
                double number = 1.0;
                if (double.TryParse(data, System.Globalization.NumberStyles.Number, nfi, out number))
                {
                    Zoom = (number / 100);
                }
                OnPropertyChanged("ZoomProcent");
            }
        }

        /// <summary>
        /// Runs when the host switches file. The target model is picked again as in the
        /// constructor, and every feature is reset against it.
        /// </summary>
        private void Host_FileChanged(object sender, ModelEventArgs e)
        {
            if(AddIn.WFSmodel!=null)
            {
                // Each -= builds a new delegate, but removal matches by target and method, so it
                // detaches the handler added earlier. It has no effect if none was attached.
                // Detaching must come before AddIn.WFSmodel is replaced, or the old model would
                // keep calling this object.
                AddIn.WFSmodel.CoordinateSystemChanged -= new EventHandler<CoordinateSystemChangedEventArgs>(WFSmodel_CoordinateSystemChanged);
                AddIn.WFSmodel.ScaleChanged -= new EventHandler<ModelEventArgs>(WFSmodel_ScaleChanged);
                AddIn.WFSmodel.UseAnnotationScaleChanged -= new EventHandler<ModelEventArgs>(WFSmodel_UseAnnotationScaleChanged);
                
            }
            if (UseModel)
            {
                IModel m = null;
                foreach (IModel model in AddIn.Host.Models)
                {
                    if (model.Name == ModelName)
                    {
                        m = model;
                        break;
                    }
                }
                if (m == null)
                {
                    m = AddIn.Host.CreateModel(ModelName);
                    AddIn.Host.ActiveModel.AddReference(AddIn.Host.FileName, ModelName, "WFS Booster");
                }
                AddIn.WFSmodel = m;
                AddIn.WFSmodel.CurrentCoordinateSystem = AddIn.Host.ActiveModel.CurrentCoordinateSystem;
            }
            else
            {
                AddIn.WFSmodel = AddIn.Host.ActiveModel;
            }
            AddIn.WFSmodel.CoordinateSystemChanged += new EventHandler<CoordinateSystemChangedEventArgs>(WFSmodel_CoordinateSystemChanged);
            AddIn.WFSmodel.ScaleChanged += new EventHandler<ModelEventArgs>(WFSmodel_ScaleChanged);
            AddIn.WFSmodel.UseAnnotationScaleChanged += new EventHandler<ModelEventArgs>(WFSmodel_UseAnnotationScaleChanged);
            // Scale and UseAnnotationScale read straight from AddIn.WFSmodel, so bindings must
            // re-read them after the target changes.
            OnPropertyChanged("UseAnnotationScale");
            OnPropertyChanged("Scale");
            // Every feature drops what it holds. When the active model is the target, the
            // feature's drawn elements are deleted first. The transformation uses the coordinate
            // system of the model carried by the event.
            foreach (LayerViewModel layer in Layers)
            {
                foreach (LayerFeatureTypeViewModel featur in layer.LayerFeatures)
                {
                    if (!UseModel)
                    {
                        featur.DeleteElements();
                    }
                    featur.Clear();
                    featur.SetTransformation(e.Model.CurrentCoordinateSystem);
                }
            }
        }

        /// <summary>
        /// Retargets exactly like Host_FileChanged, but features keep their content and drawn
        /// elements and only get the new coordinate system.
        /// </summary>
        private void Host_ModelChanged(object sender, ModelEventArgs e)
        {
            if (AddIn.WFSmodel != null)
            {
                AddIn.WFSmodel.CoordinateSystemChanged -= new EventHandler<CoordinateSystemChangedEventArgs>(WFSmodel_CoordinateSystemChanged);
                AddIn.WFSmodel.ScaleChanged -= new EventHandler<ModelEventArgs>(WFSmodel_ScaleChanged);
                AddIn.WFSmodel.UseAnnotationScaleChanged -= new EventHandler<ModelEventArgs>(WFSmodel_UseAnnotationScaleChanged);

            }
            if (UseModel)
            {
                IModel m = null;
                foreach (IModel model in AddIn.Host.Models)
                {
                    if (model.Name == ModelName)
                    {
                        m = model;
                        break;
                    }
                }
                if (m == null)
                {
                    m = AddIn.Host.CreateModel(ModelName);
                    AddIn.Host.ActiveModel.AddReference(AddIn.Host.FileName, ModelName, "WFS Booster");
                }

                AddIn.WFSmodel = m;
                AddIn.WFSmodel.CurrentCoordinateSystem = AddIn.Host.ActiveModel.CurrentCoordinateSystem;
            }
            else
            {
                AddIn.WFSmodel = AddIn.Host.ActiveModel;
            }
            AddIn.WFSmodel.CoordinateSystemChanged += new EventHandler<CoordinateSystemChangedEventArgs>(WFSmodel_CoordinateSystemChanged);
            AddIn.WFSmodel.ScaleChanged += new EventHandler<ModelEventArgs>(WFSmodel_ScaleChanged);
            AddIn.WFSmodel.UseAnnotationScaleChanged += new EventHandler<ModelEventArgs>(WFSmodel_UseAnnotationScaleChanged);
            OnPropertyChanged("UseAnnotationScale");
            OnPropertyChanged("Scale");
            foreach (LayerViewModel layer in Layers)
            {
                foreach (LayerFeatureTypeViewModel featur in layer.LayerFeatures)
                {
                    featur.SetTransformation(e.Model.CurrentCoordinateSystem);
                }
            }
        }

        /// <summary>
        /// These two forward target-model changes to the bound UseAnnotationScale and Scale
        /// properties, which keep no values of their own.
        /// </summary>
        void WFSmodel_UseAnnotationScaleChanged(object sender, ModelEventArgs e)
        {
            OnPropertyChanged("UseAnnotationScale");
        }

        void WFSmodel_ScaleChanged(object sender, ModelEventArgs e)
        {
            OnPropertyChanged("Scale");
        }

        /// <summary>
        /// A coordinate system change on the target retransforms every feature of every layer with
        /// the system carried by the event.
        /// </summary>
        void WFSmodel_CoordinateSystemChanged(object sender, CoordinateSystemChangedEventArgs e)
        {
            foreach (LayerViewModel layer in Layers)
            {
                foreach (LayerFeatureTypeViewModel featur in layer.LayerFeatures)
                {
                    featur.SetTransformation(e.CoordinateSystem);
                }
            }
        }

        /// <summary>
        /// The flag and its notification follow the host only when the host value differs, so
        /// refreshes that leave AutoRefresh unchanged raise nothing.
        /// </summary>
        void Host_AutoRefreshed(object sender, RefreshedEventArgs e)
        {
            if (useAutoRefresh != AddIn.Host.AutoRefresh)
            {
                useAutoRefresh = AddIn.Host.AutoRefresh;
                OnPropertyChanged("UseAutoRefresh");
            }
        }

        public bool UseAutoRefresh
        {
            get
            {
                return useAutoRefresh;
            }
            // The local flag is set before the host value, so if the host then raises
            // AutoRefreshed, the handler finds equal values and adds no second notification.
            set
            {
                if (useAutoRefresh != value)
                {
                    useAutoRefresh = value;
                    AddIn.Host.AutoRefresh = value;
                    OnPropertyChanged("UseAutoRefresh");
                }
            }
        }

        /// <summary>
        /// UseModel lives in the user settings, so the constructor, the host handlers, Rens and
        /// this setter all read one shared value.
        /// </summary>
        public bool UseModel
        {
            get
            {
                return Map.AddIn.WFS.Properties.Settings.Default.UseModel;
            }
            set
            {
                if (Map.AddIn.WFS.Properties.Settings.Default.UseModel != value)
                {
                    Map.AddIn.WFS.Properties.Settings.Default.UseModel = value;
                    // UseModel is notified before the target changes, so anything reacting to it
                    // still sees the old AddIn.WFSmodel.
                    OnPropertyChanged("UseModel");
                    // The scale and coordinate-system handlers move from the previous WFSmodel to
                    // the new one.
                    AddIn.WFSmodel.CoordinateSystemChanged -= new EventHandler<CoordinateSystemChangedEventArgs>(WFSmodel_CoordinateSystemChanged);
                    AddIn.WFSmodel.ScaleChanged -= new EventHandler<ModelEventArgs>(WFSmodel_ScaleChanged);
                    AddIn.WFSmodel.UseAnnotationScaleChanged -= new EventHandler<ModelEventArgs>(WFSmodel_UseAnnotationScaleChanged);
                    // Uses the same find-or-create choice as the constructor, so switching on
                    // reuses an existing WFS model with whatever it already holds.
                    if (value)
                    {
                        IModel m = null;
                        foreach (IModel model in AddIn.Host.Models)
                        {
                            if (model.Name == ModelName)
                            {

                                m = model;
                                break;
                            }
                        }
                        if (m == null)
                        {
                            m = AddIn.Host.CreateModel(ModelName);
                            AddIn.Host.ActiveModel.AddReference(AddIn.Host.FileName, ModelName, "WFS Booster");
                        }
                        AddIn.WFSmodel = m;
                        AddIn.WFSmodel.CurrentCoordinateSystem = AddIn.Host.ActiveModel.CurrentCoordinateSystem;
                    }
                    else
                    {
                        AddIn.WFSmodel = AddIn.Host.ActiveModel;

                    }
                    AddIn.WFSmodel.CoordinateSystemChanged += new EventHandler<CoordinateSystemChangedEventArgs>(WFSmodel_CoordinateSystemChanged);
                    AddIn.WFSmodel.ScaleChanged += new EventHandler<ModelEventArgs>(WFSmodel_ScaleChanged);
                    AddIn.WFSmodel.UseAnnotationScaleChanged += new EventHandler<ModelEventArgs>(WFSmodel_UseAnnotationScaleChanged);
                    OnPropertyChanged("Scale");
                }
            }
        }

        public bool UseFence
        {
            get
            {
                return Map.AddIn.WFS.Properties.Settings.Default.UseFence;
            }
            set
            {
                if (Map.AddIn.WFS.Properties.Settings.Default.UseFence != value)
                {
                    Map.AddIn.WFS.Properties.Settings.Default.UseFence = value;
                    OnPropertyChanged("UseFence");
                }
            }
        }

        /// <summary>
        /// Reads and writes the target model directly, so the value follows AddIn.WFSmodel after
        /// each retarget; Host_FileChanged, Host_ModelChanged and Rens renotify it.
        /// </summary>
        public bool UseAnnotationScale
        {
            get
            {
                return AddIn.WFSmodel.UseAnnotationScale;
            }
            set
            {
                if (AddIn.WFSmodel.UseAnnotationScale!=value)
                {
                    AddIn.WFSmodel.UseAnnotationScale = value;
                    OnPropertyChanged("UseAnnotationScale");
                }
            }

        }

        public System.Windows.Input.ICommand RefreshCommand
        {
            get
            {
                if (refreshCommand == null)
                {
                    refreshCommand = new DelegateCommand(Refresh);
                }
                return refreshCommand;
            }
        }

        void Refresh()
        {
            AddIn.Host.Refresh();
            
        }

        private DelegateCommand refreshCommand;
        private DelegateCommand rensCommand;

        public System.Windows.Input.ICommand RensCommand
        {
            get
            {
                if (rensCommand == null)
                {
                    rensCommand = new DelegateCommand(Rens);
                }
                return rensCommand;
            }
        }

        /// <summary>
        /// Rebuilds the target model. With UseModel set, an existing "WFS" model is deleted,
        /// unreferenced and created again empty. Without it, the active model is the target and what
        /// each layer feature drew there is deleted. Then every feature is cleared and retransformed
        /// so the next refresh redraws into the target.
        /// </summary>
        void Rens()
        {
            if (AddIn.WFSmodel != null)
            {
                AddIn.WFSmodel.CoordinateSystemChanged -= new EventHandler<CoordinateSystemChangedEventArgs>(WFSmodel_CoordinateSystemChanged);
                AddIn.WFSmodel.ScaleChanged -= new EventHandler<ModelEventArgs>(WFSmodel_ScaleChanged);
                AddIn.WFSmodel.UseAnnotationScaleChanged -= new EventHandler<ModelEventArgs>(WFSmodel_UseAnnotationScaleChanged);

            }
            if (UseModel)
            {
                IModel m = null;
                foreach (IModel model in AddIn.Host.Models)
                {
                    if (model.Name == ModelName)
                    {
                        m = model;
                        break;
                    }
                }
                if (m == null)
                {
                    m = AddIn.Host.CreateModel(ModelName);
                    AddIn.Host.ActiveModel.AddReference(AddIn.Host.FileName, ModelName, "WFS Booster");
                }
                else
                {
                    AddIn.Host.DeleteModel(ModelName);
                    // The reference is removed after the delete and added again for the freshly
                    // created model under the same name.
                    AddIn.Host.ActiveModel.RemoveReference(ModelName);
                    m = AddIn.Host.CreateModel(ModelName);
                    AddIn.Host.ActiveModel.AddReference(AddIn.Host.FileName, ModelName, "WFS Booster");
                }
                AddIn.WFSmodel = m;
                AddIn.WFSmodel.CurrentCoordinateSystem = AddIn.Host.ActiveModel.CurrentCoordinateSystem;
            }
            else
            {
                AddIn.WFSmodel = AddIn.Host.ActiveModel;

            }
            AddIn.WFSmodel.CoordinateSystemChanged += new EventHandler<CoordinateSystemChangedEventArgs>(WFSmodel_CoordinateSystemChanged);
            AddIn.WFSmodel.ScaleChanged += new EventHandler<ModelEventArgs>(WFSmodel_ScaleChanged);
            AddIn.WFSmodel.UseAnnotationScaleChanged += new EventHandler<ModelEventArgs>(WFSmodel_UseAnnotationScaleChanged);
            OnPropertyChanged("UseAnnotationScale");
            OnPropertyChanged("Scale");
            foreach (LayerViewModel layer in Layers)
            {
                foreach (LayerFeatureTypeViewModel featur in layer.LayerFeatures)
                {
                    // DeleteElements runs only when the active model is the target; Clear runs in
                    // both modes.
                    if (!UseModel)
                    {
                        featur.DeleteElements();
                    }
                    featur.Clear();
                    // The coordinate system comes from the new target, which in model mode was
                    // copied from the active model just above.
                    featur.SetTransformation(AddIn.WFSmodel.CurrentCoordinateSystem);
                }
            }
        }

        public System.Collections.Generic.IList<IScale> Scales
        {
            get
            {
                return AddIn.Host.Scales;
            }
        }

        /// <summary>
        /// Scale belongs to the target model; the setter writes and notifies even when the value is
        /// unchanged.
        /// </summary>
        public double Scale
        {
            get
            {
                return AddIn.WFSmodel.Scale;
            }
            set
            {
                AddIn.WFSmodel.Scale = value;
                OnPropertyChanged("Scale");
            }
        }
        private DelegateCommand addLayerCommand;

        public System.Windows.Input.ICommand AddLayerCommand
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
        private ObservableCollection<LayerViewModel> layers;
        private System.ComponentModel.ICollectionView icv;

        public System.Collections.ObjectModel.ObservableCollection<LayerViewModel> Layers
        {
            get { return layers; }
        }

        /// <summary>
        /// The new row gets a fresh Guid, the name "New Layer" and the sort order from
        /// GetFirstLayerSortOrder. Adding it to source makes HasChanges true. Its PropertyChanged
        /// is hooked so that a later SortOrder edit re-sorts the list.
        /// </summary>
        private void AddLayer()
        {
            LayerViewModel layerViewModel = new LayerViewModel(source.Layer.AddLayerRow(Guid.NewGuid(), "New Layer", source.GetFirstLayerSortOrder()), this);
            layerViewModel.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(layerViewModel_PropertyChanged);
            layers.Add(layerViewModel);
        }

        void layerViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A sorted collection view places items when they are added but does not reorder them
            // when an item's property changes, so the view is refreshed by hand on SortOrder.
            if (e.PropertyName == "SortOrder")
            {
                icv.Refresh();
            }
        }
        
        public System.Windows.Input.ICommand PostServiceCommand
        {
            get
            {
                if (postServiceCommand == null)
                {
                    postServiceCommand = new DelegateCommand(PostService);
                }
                return postServiceCommand;
            }
        }

        /// <summary>
        /// POST and GET differ only in the request sent. In both, a new ServiceViewModel asks
        /// ServiceUrl for its capabilities and joins Services only after a Completed that carries
        /// no error.
        /// </summary>
        private void PostService()
        {
            ServiceViewModel serviceViewModel = new ServiceViewModel(this);
            serviceViewModel.Completed += new ServiceViewModel.CompletedEventHandler(serviceViewModel_Completed);
            serviceViewModel.GetCapabilitiesPostAsync(serviceUrl);
        }

        public System.Windows.Input.ICommand GetServiceCommand
        {
            get
            {
                if (getServiceCommand == null)
                {
                    getServiceCommand = new DelegateCommand(GetService);
                }
                return getServiceCommand;
            }
        }

        private void GetService()
        {
            ServiceViewModel serviceViewModel = new ServiceViewModel(this);
            serviceViewModel.Completed += new ServiceViewModel.CompletedEventHandler(serviceViewModel_Completed);
            serviceViewModel.GetCapabilitiesGetAsync(serviceUrl);
        }

        void serviceViewModel_Completed(object sender, CompletedEventArgs e)
        {
            // Only the first answer adds the service; Check for update raises Completed again.
            (sender as ServiceViewModel).Completed -= new ServiceViewModel.CompletedEventHandler(serviceViewModel_Completed);
            // On error, the new service is not kept, and its message and stack trace go to the
            // host as a high-priority message.
            if (e.Error == null)
            {
                services.Add(sender as ServiceViewModel);
            }
            else
            {
                AddIn.Host.WriteMessage(e.Error.Message, e.Error.StackTrace, MessagePriority.High);
            }
        }

        public System.Windows.Input.ICommand ExitCommand
        {
            get
            {
                if (exitCommand == null)
                {
                    exitCommand = new DelegateCommand(Exit);
                }
                return exitCommand;
            }
        }

        /// <summary>
        /// Raised by the Exit command; closing the window is left to the subscriber, and with none
        /// attached, Exit does nothing.
        /// </summary>
        public event Action OnExit;

        private void Exit()
        {
            if (OnExit != null)
            {
                OnExit();
            }
        }

        public System.Windows.Input.ICommand Import100Command
        {
            get
            {
                if (import100Command == null)
                {
                    import100Command = new DelegateCommand(Import100);
                }
                return import100Command;
            }
        }
        private void Import100()
        {
            // Cancel aborts, Yes saves first, and No discards the changes. If there is no existing
            // file, Yes opens the Save As dialog, and cancelling that dialog cancels the import.
            if (source.HasChanges())
            {
                switch (MessageBox.Show("Do you want to save your changes?", "You made changes", MessageBoxButton.YesNoCancel))
                {
                    case MessageBoxResult.Cancel:
                        break;
                    case MessageBoxResult.Yes:
                        if (File.Exists(AddIn.ConfigFile))
                        {
                            source.WriteXml(AddIn.ConfigFile);
                        }
                        else
                        {
                            SaveAs();
                            if (source.HasChanges())
                            {
                                // The Save As dialog was cancelled, so the changes stay.
                                break;
                            }
                        }
                        Import100ConfigFile();
                        
                        break;
                    case MessageBoxResult.No:
                        Import100ConfigFile();
                        break;
                }
            }
            else
            {
                Import100ConfigFile();
            }
        }

        /// <summary>
        /// Cancelling the file dialog leaves everything as it was. On OK, source, services and
        /// layers are emptied before reading, and ConfigFile becomes the imported path, so a later
        /// Save writes the current format over that file.
        /// </summary>
        private void Import100ConfigFile()
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            if (AddIn.ConfigFile != "")
            {
                openFileDialog.InitialDirectory = System.IO.Path.GetDirectoryName(AddIn.ConfigFile);
                openFileDialog.FileName = System.IO.Path.GetFileName(AddIn.ConfigFile);
            }
            openFileDialog.Filter = "WFS Configfile (*.xml)|*.xml";
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                source.Clear();
                DataSetConfiguration inSource = new DataSetConfiguration();
                services.Clear();
                layers.Clear();
                AddIn.ConfigFile = openFileDialog.FileName;
                
                // The 1.0.0 file is read into a separate DataSetConfiguration, and only the tables
                // and columns that the current format has by name are merged into source.
                inSource.ReadXml(openFileDialog.FileName);
                source.Merge(inSource, false, System.Data.MissingSchemaAction.Ignore);
                // Accepting the merge makes the imported data the unchanged baseline, so CanSave
                // stays false until something is edited.
                source.AcceptChanges();
                CreateViewModels();
            }
        }
        
        public System.Windows.Input.ICommand NewCommand
        {
            get
            {
                if (newCommand == null)
                {
                    newCommand = new DelegateCommand(New);
                }
                return newCommand;
            }
        }

        private void New()
        {
            if (source.HasChanges())
            {
                switch (MessageBox.Show("Do you want to save your changes?", "You made changes", MessageBoxButton.YesNoCancel))
                {
                    case MessageBoxResult.Cancel:
                        break;
                    case MessageBoxResult.Yes:
                        if (File.Exists(AddIn.ConfigFile))
                        {
                            source.WriteXml(AddIn.ConfigFile);
                        }
                        else
                        {
                            SaveAs();
                            if (source.HasChanges())
                            {
                                // The Save As dialog was cancelled, so the changes stay.
                                break;
                            }
                        }
                        NewConfiguration();
                        break;
                    case MessageBoxResult.No:
                        NewConfiguration();
                        break;
                }
            }
            else
            {
                NewConfiguration();
            }
        }
        
        /// <summary>
        /// Clear followed by AcceptChanges leaves an empty set with no pending changes. ConfigFile
        /// is kept, so a later Save writes the new configuration over the last file when that file
        /// exists.
        /// </summary>
        private void NewConfiguration()
        {
            source.Clear();
            source.AcceptChanges();
            services.Clear();
            layers.Clear();
        }

        public System.Windows.Input.ICommand OpenCommand
        {
            get
            {
                if (openCommand == null)
                {
                    openCommand = new DelegateCommand(Open);
                }
                return openCommand;
            }
        }

        private void Open()
        {
            if (source.HasChanges())
            {
                switch (MessageBox.Show("Do you want to save your changes?", "You made changes", MessageBoxButton.YesNoCancel))
                {
                    case MessageBoxResult.Cancel:
                        break;
                    case MessageBoxResult.Yes:
                        if (File.Exists(AddIn.ConfigFile))
                        {
                            source.WriteXml(AddIn.ConfigFile);
                        }
                        else
                        {
                            SaveAs();
                            if (source.HasChanges())
                            {
                                // The Save As dialog was cancelled, so the changes stay.
                                break;
                            }
                        }
                        OpenConfigFile();
                        break;
                    case MessageBoxResult.No:
                        OpenConfigFile();
                        break;
                }
            }
            else
            {
                OpenConfigFile();
            }
        }

        /// <summary>
        /// ConfigFile is set before reading, so it already names the chosen file even if reading
        /// fails.
        /// </summary>
        private void OpenConfigFile()
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            if (AddIn.ConfigFile != "")
            {
                openFileDialog.InitialDirectory = System.IO.Path.GetDirectoryName(AddIn.ConfigFile);
                openFileDialog.FileName = System.IO.Path.GetFileName(AddIn.ConfigFile);
            }
            openFileDialog.Filter = "WFS Configfile (*.xml)|*.xml";
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                AddIn.ConfigFile = openFileDialog.FileName;
                ReadConfigFile();
            }
        }

        /// <summary>
        /// The order is: empty everything, read the file, accept it as unchanged, then rebuild the
        /// view models. No ReadXml exception is caught here; if one occurs, CreateViewModels is not
        /// reached and services and layers stay empty.
        /// </summary>
        public void ReadConfigFile()
        {
            source.Clear();
            services.Clear();
            layers.Clear();
            source.ReadXml(AddIn.ConfigFile);
            source.AcceptChanges();
            CreateViewModels();
        }

        /// <summary>
        /// Services are built first because each layer feature is matched through its service: the
        /// service whose row Id equals the feature type's ServiceId, then that service's feature
        /// type with the same Id. A feature row with no match gets no view model but stays in
        /// source. For every layer feature row, the match is a nested scan over all services and
        /// their feature types.
        /// </summary>
        private void CreateViewModels()
        {
            foreach (DataSetConfiguration2.ServiceRow serviceRow in source.Service)
            {
                services.Add(new ServiceViewModel(serviceRow, this));
            }
            foreach (DataSetConfiguration2.LayerRow layerRow in source.Layer)
            {
                var layerViewModel = new LayerViewModel(layerRow, this);
                layerViewModel.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(layerViewModel_PropertyChanged);
                layers.Add(layerViewModel);
                foreach (DataSetConfiguration2.LayerFeatureTypeRow layerFeatureTypeRow in layerRow.GetLayerFeatureTypeRows())
                {
                    foreach (ServiceViewModel serviceViewModel in services)
                    {
                        if (serviceViewModel.Row.Id == layerFeatureTypeRow.FeatureTypeRow.ServiceId)
                        {
                            foreach (FeatureTypeViewModel featureTypeViewModel in serviceViewModel.FeatureTypes)
                            {
                                if (featureTypeViewModel.Row.Id == layerFeatureTypeRow.FeatureTypeId)
                                {
                                    layerViewModel.AddFeature(new LayerFeatureTypeViewModel(layerFeatureTypeRow, featureTypeViewModel, layerViewModel));
                                }
                            }
                        }
                    }
                }
            }
        }

        public System.Windows.Input.ICommand SaveCommand
        {
            get
            {
                if (saveCommand == null)
                {
                    // CanSave gives the command's enabled state: true only while source holds
                    // unsaved changes.
                    saveCommand = new DelegateCommand(Save, CanSave);
                }
                return saveCommand;
            }
        }

        /// <summary>
        /// With no existing file, Save falls back to Save As, which can be cancelled and leave the
        /// changes pending.
        /// </summary>
        private void Save()
        {
            if (File.Exists(AddIn.ConfigFile))
            {
                source.WriteXml(AddIn.ConfigFile);
                // Accepting after the write marks the data as saved, so CanSave turns false.
                source.AcceptChanges();
            }
            else
            {
                SaveAs();
            }
        }

        private bool CanSave()
        {
            return source.HasChanges();
        }

        public System.Windows.Input.ICommand SaveAsCommand
        {
            get 
            {
                if (saveAsCommand == null)
                {
                    saveAsCommand = new DelegateCommand(SaveAs);
                }
                return saveAsCommand; 
            }
        }

        /// <summary>
        /// ConfigFile changes and the changes are accepted only on OK. A cancel leaves HasChanges
        /// true, which New, Open and Import100 check to stop after a cancelled save.
        /// </summary>
        private void SaveAs()
        {
            System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            if (!string.IsNullOrEmpty(AddIn.ConfigFile))
            {
                saveFileDialog.InitialDirectory = System.IO.Path.GetDirectoryName(AddIn.ConfigFile);
                saveFileDialog.FileName = System.IO.Path.GetFileName(AddIn.ConfigFile);
            }
            saveFileDialog.Filter = "WFS Configfile (*.xml)|*.xml";
            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                AddIn.ConfigFile = saveFileDialog.FileName;
                source.WriteXml(AddIn.ConfigFile);
                source.AcceptChanges();
            }
        }

        public System.Windows.Input.ICommand CheckForUpdateCommand
        {
            get
            {
                if (checkForUpdateCommand == null)
                {
                    checkForUpdateCommand = new DelegateCommand(CheckForUpdate);
                }
                return checkForUpdateCommand;
            }
        }

        /// <summary>
        /// The log is replaced with a fresh StringBuilder before the loop, so the "Done Update"
        /// message carries only what was logged during this check.
        /// </summary>
        private void CheckForUpdate()
        {
            Logger.Log = new StringBuilder();
            foreach (ServiceViewModel serviceViewModel in services)
            {
                serviceViewModel.GetCapabilities();
            }

            AddIn.Host.WriteMessage("Done Update", Logger.Log.ToString(), MessagePriority.Low);
        }

        public DataSetConfiguration2 Source
        {
            get { return source; }
        }

        private ObservableCollection<ServiceViewModel> services = new ObservableCollection<ServiceViewModel>();

        public ObservableCollection<ServiceViewModel> Services
        {
            get { return services; }
        }

        /// <summary>
        /// ServiceUrl raises no notification; PostService and GetService read it when their command
        /// runs.
        /// </summary>
        private string serviceUrl = string.Empty;

        private System.Globalization.NumberFormatInfo nfi = new System.Globalization.NumberFormatInfo();

        public string ServiceUrl
        {
            get { return serviceUrl; }
            set { serviceUrl = value; }
        }

        /// <summary>
        /// These four setters notify on every assignment, equal values included.
        /// </summary>
        public string XML
        {
            get { return xml; }
            set
            {
                xml = value;
                OnPropertyChanged("XML");
            }
        }

        public bool RequiresAuthentication
        {
            get
            {
                return requiresAuthentication;
            }
            set
            {
                requiresAuthentication = value;
                OnPropertyChanged("RequiresAuthentication");
            }
        }

        private string userName = string.Empty;

        public string UserName
        {
            get { return userName; }
            set {
                userName = value;
                OnPropertyChanged("UserName");
            }
        }

        private string password = string.Empty;

        public string Password
        {
            get { return password; }
            set
            {
                password = value;
                OnPropertyChanged("Password");
            }
        }

        #endregion

        /// <summary>
        /// Features are disposed before the lists are cleared. The host handlers and the handlers on
        /// the WFS model are removed only when a WFS model is set.
        /// </summary>
        public void Dispose()
        {
            foreach (LayerViewModel layerViewModel in Layers)
            {
                foreach (LayerFeatureTypeViewModel layerFeatureTypeViewModel in layerViewModel.LayerFeatures)
                {
                    layerFeatureTypeViewModel.Dispose();
                }
                layerViewModel.LayerFeatures.Clear();
            }
            Layers.Clear();
            if (AddIn.WFSmodel != null)
            {
                AddIn.WFSmodel.ClearHighLight();
                AddIn.Host.AutoRefreshed -= new EventHandler<RefreshedEventArgs>(Host_AutoRefreshed);
                AddIn.Host.ModelChanged -= new EventHandler<ModelEventArgs>(Host_ModelChanged);
                AddIn.Host.FileChanged -= new EventHandler<ModelEventArgs>(Host_FileChanged);
                AddIn.WFSmodel.CoordinateSystemChanged -= new EventHandler<CoordinateSystemChangedEventArgs>(WFSmodel_CoordinateSystemChanged);
                AddIn.WFSmodel.ScaleChanged -= new EventHandler<ModelEventArgs>(WFSmodel_ScaleChanged);
                AddIn.WFSmodel.UseAnnotationScaleChanged -= new EventHandler<ModelEventArgs>(WFSmodel_UseAnnotationScaleChanged);
            }
            
        }
    }
}
