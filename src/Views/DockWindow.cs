/*
 * Hosts the WFS view in a dockable window kept as one static instance, which OpenWindow creates
 * only when none exists and OnClosed clears so that a later open builds a new one. The constructor
 * attaches the view with a configuration view model and then checks a licence. It reads a GUID
 * from the ADDINDK_LICENSE configuration variable, takes the product id and version from the
 * executing assembly, and logs a Start event through a client whose error event closes the window.
 * If the variable is missing, or setup throws, an error is shown and the window closes. Closing
 * detaches the window, saves settings and logs Stop when a client exists.
 */
using Bentley.MstnPlatformNET.WPF;
using System.Drawing;
using Map.AddIn.WFS.ViewModels;
using Bentley.Windowing;
using Bentley.MstnPlatformNET;
using Bentley.DgnPlatformNET;
using System;
using System.Reflection;
using addindk.License;
using System.Windows;

namespace Map.AddIn.WFS.Views
{
  class DockWindow : DockableWindow
  {
    private static DockWindow s_Window;
    private Client client;
        private string version;
        private Guid product;

        public DockWindow()
    {
      try
      {
        WfsView view = new WfsView();
        view.DataContext = new ConfigurationViewModel();
        this.Content = view;

        this.Title = "WFS Booster";
        Attach(AddIn.Instance, "wfsbooster", new System.Drawing.Size(100, 100));

                // License check
                if (ConfigurationManager.IsVariableDefined("ADDINDK_LICENSE"))
                {
                    Guid license = Guid.Parse(ConfigurationManager.GetVariable("ADDINDK_LICENSE"));
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    // The product id is the assembly's GUID attribute.
                    var attributeGuid = assembly.GetCustomAttributes(typeof(System.Runtime.InteropServices.GuidAttribute), true)[0];
                    product = Guid.Parse(((System.Runtime.InteropServices.GuidAttribute)attributeGuid).Value);

                    version = assembly.GetName().Version.ToString();

                    client = new Client(license, product);
                    client.Error += Client_Error;
                    client.Success += Client_Success;

                    client.LogEvent(product, version, "Start");
                }
                else
                {
                    MessageCenter.Instance.ShowErrorMessage("ADDINDK_LICENSE not defined", "", false);
                    this.Close();
                }
            }
      catch (Exception ex)
      {
        // Any exception in setup, including a malformed licence GUID from Guid.Parse, is
        // reported here and closes the window, as a failed licence check does.
        MessageCenter.Instance.ShowErrorMessage(ex.Message, ex.StackTrace, false);
        this.Close();
      }
    }

        private void Client_Success(string obj)
        {
            MessageCenter.Instance.ShowInfoMessage("License is valid for WFS Booster", "", false);
        }

        private void Client_Error(string obj)
        {
            MessageCenter.Instance.ShowErrorMessage("License is not valid for WFS Booster", "", false);
            Close();
        }

        protected override void OnClosed(EventArgs e)
    {
      base.OnClosed(e);

      Detach();
      Properties.Settings.Default.Save();
      // Resetting the static reference lets OpenWindow create a fresh window; without this,
      // OpenWindow would keep skipping creation.
      s_Window = null;
            // client stays null when the licence variable was missing, so no Stop event is logged
            // in that case.
            if (client != null)
            {
                client.LogEvent(product, version, "Stop");
            }
   }

    private void DockWindow_ContentCloseQuery(object sender, ContentCloseEventArgs e)
    {

    }

    public static void OpenWindow( string unparsed )
    {
      if( null == s_Window )
      {
        s_Window = new DockWindow();
        s_Window.Show();
      }
    }

    public static void CloseWindow( string unparsed )
    {
      if( null != s_Window )
      {
        s_Window.Close();
      }
    }
  }
}
