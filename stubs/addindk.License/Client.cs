// Stand-in for the licence client that Views/DockWindow uses, which asks a licence server whether
// a product may run. There is no licence server and no key here, so every request is refused:
// LogEvent always raises Error, and Success is never raised.
using System;

namespace addindk.License
{
    public class Client
    {
        private readonly Guid license;

        public Client(Guid license, Guid product)
        {
            this.license = license;
        }

        public event Action<string> Error;

        /// <summary>Never raised: this client has no success path.</summary>
        public event Action<string> Success
        {
            add { }
            remove { }
        }

        /// <summary>Reports an event of the product; always answered with Error.</summary>
        public void LogEvent(Guid product, string version, string eventName)
        {
            Error?.Invoke("Licence " + license + " refused for product " + product + " " + version
                + " (" + eventName + "): no licence server");
        }
    }
}
