// Stand-in for the Map host's add-in contract (Map.AddInView): the interface that the host's
// add-ins implement. The host calls Initialize, then GetUI to show the panel, then Dispose.
using System;
using System.Windows;

namespace Map.AddInView
{
    public interface IAddIn : IDisposable
    {
        void Initialize(IHost host);

        FrameworkElement GetUI();
    }
}
