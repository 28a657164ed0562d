// Stand-in for the Map host's add-in contract (Map.AddInView): the interface that the host's
// add-ins implement. The host calls Initialize, then the add-in's GetUI for its panel, then
// Dispose. GetUI returns a WPF element, so it is not declared here: a contract member that names
// a WPF type would keep every add-in class from loading where WPF is missing (under Mono).
using System;

namespace Map.AddInView
{
    public interface IAddIn : IDisposable
    {
        void Initialize(IHost host);
    }
}
