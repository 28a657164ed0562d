// Stand-in for the few MicroStation SDK (Bentley) types that Views/DockWindow.cs and Keyins.cs
// use: a docked WPF window, the message center, configuration variables and a close event.
// There is no MicroStation here: messages go to the console, variables come from the process
// environment, and docking does nothing.
using System;

namespace Bentley.MstnPlatformNET.WPF
{
    /// <summary>
    /// A WPF window that MicroStation docks. Attach and Detach do nothing here.
    /// </summary>
    public class DockableWindow : System.Windows.Window
    {
        public void Attach(object addIn, string id, System.Drawing.Size size)
        {
        }

        public void Detach()
        {
        }
    }
}

namespace Bentley.Windowing
{
    public class ContentCloseEventArgs : EventArgs
    {
    }
}

namespace Bentley.MstnPlatformNET
{
    /// <summary>
    /// Shows messages to the user; here they are written to the console.
    /// </summary>
    public class MessageCenter
    {
        public static MessageCenter Instance { get; } = new MessageCenter();

        public void ShowErrorMessage(string message, string details, bool alert)
        {
            Console.Error.WriteLine("Error: " + message + (string.IsNullOrEmpty(details) ? "" : " " + details));
        }

        public void ShowInfoMessage(string message, string details, bool alert)
        {
            Console.WriteLine(message + (string.IsNullOrEmpty(details) ? "" : " " + details));
        }
    }
}

namespace Bentley.DgnPlatformNET
{
    /// <summary>
    /// Configuration variables, read from the process environment.
    /// </summary>
    public static class ConfigurationManager
    {
        public static bool IsVariableDefined(string name)
        {
            return Environment.GetEnvironmentVariable(name) != null;
        }

        public static string GetVariable(string name)
        {
            return Environment.GetEnvironmentVariable(name) ?? "";
        }
    }
}
