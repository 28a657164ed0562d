/*
 * Wraps a single Geometry that is set once in the constructor and then exposed only through a
 * getter; a null argument is stored unchanged.
 */
namespace Map.AddIn.WFS.Models
{
    public class GeoemtryEventArgs
    {
        private Geometry geometry;

        public GeoemtryEventArgs(Geometry geometry)
        {
            this.geometry = geometry;
        }
        public Geometry Geometry
        {
            get
            {
                return geometry;
            }
        }
    }
}
