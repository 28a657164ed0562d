/*
 * Holds one shared pair of configuration datasets behind a single static instance, which callers
 * read or replace through DS and DS2.
 */
using Map.AddIn.WFS.Models;

namespace Map.AddIn.WFS.DAL
{
    public sealed class Configuration
    {
        /// <summary>
        /// Created once when the type initializes, and the private constructor makes this the only
        /// instance.
        /// </summary>
        public static readonly Configuration Instance = new Configuration();
        private DataSetConfiguration _DS = new DataSetConfiguration();
        private DataSetConfiguration2 _DS2 = new DataSetConfiguration2();

        private Configuration()
        { }
        public DataSetConfiguration DS
        {
            get
            {
                return _DS;
            }
            set
            {
                // A replacement is seen by every later reader of Instance, while objects already
                // holding rows keep the rows they have.
                _DS = value;
            }
        }
        public DataSetConfiguration2 DS2
        {
            get
            {
                return _DS2;
            }
            set
            {
                _DS2 = value;
            }
        }
    }
}
