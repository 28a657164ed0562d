/*
 * Connects a WFS configuration screen to the host: Initialize stores the host and this instance in
 * static fields, builds the configuration view model and loads its settings file if one exists.
 * GetUI binds that view model to a view, and Dispose releases it and saves the settings.
 * Initialize must run before GetUI or Dispose, since both use CVM.
 */
using System;
using System.IO;
using Map.AddInView;
using System.AddIn;
using System.AddIn.Pipeline;
using System.Windows;
using System.Windows.Forms;
using Map.AddIn.WFS.Views;
using Map.AddIn.WFS.ViewModels;
using System.Xml.Serialization;

namespace Map.AddIn.WFS
{
    [AddIn("WFS Booster", Version = "1.3.0.6"), QualificationData("Isolation", "CurrentAppDomain"), QualificationData("GUID", "f187dcb6-26ed-4927-9355-9381059d8447")]
    public class AddIn : IAddIn
    {
        public static IHost Host;

        /// <summary>
        /// The running add-in, set in Initialize.
        /// </summary>
        public static AddIn Instance;

        public static string ConfigFile;

        // reference to the WFS model
        public static IModel WFSmodel;

        public Map.AddIn.WFS.ViewModels.ConfigurationViewModel CVM { get; set; }

        public void Initialize(IHost host)
        {
            try
            {
                Host = host;
                Instance = this;
                CVM = new Map.AddIn.WFS.ViewModels.ConfigurationViewModel();

                // If the host variable is empty, a default path under the common application data
                // folder is used instead.
                ConfigFile = Host.ReadVariable("ADDINDK_WFS_CONFIG");
                if (ConfigFile == "")
                {
                    ConfigFile = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData)
                        + @"\Tvilum\" + "WfsConfig.xml";                    
                }
                // When the file is missing, the view model is left unloaded rather than raising an
                // error.
                if (File.Exists(ConfigFile))
                {
                    CVM.ReadConfigFile();
                }
            }
            catch (Exception ex)
            {
                // Errors are sent to the host as high-priority messages and are not rethrown.
                Host.WriteMessage(ex.Message, ex.StackTrace, MessagePriority.High);
            }

        }

        public System.Windows.FrameworkElement GetUI()
        {
            // Each call creates a new view, but every view shares the same view model.
            return new WfsView { DataContext = CVM};
        }
        
        public void Dispose()
        {
            CVM.Dispose();
            Map.AddIn.WFS.Properties.Settings.Default.Save();
        }

    }

}
