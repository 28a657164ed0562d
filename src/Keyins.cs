/*
 * Static key-in handlers that open or close the single dock window and pass the unparsed key-in
 * text along.
 */
using Bentley.MstnPlatformNET;
using Map.AddIn.WFS.Views;

namespace Map.AddIn.WFS
{
    class Keyins
    {
        public static void Open(string unparsed)
        {
            DockWindow.OpenWindow(unparsed);
        }

        public static void Close(string unparsed)
        {
            DockWindow.CloseWindow(unparsed);
        }
    }
}
