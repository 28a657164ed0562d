/*
 * Plain data holder that pairs a coordinate system's name, EPSG code and description, all set by
 * the constructor and changeable later through the properties.
 */
namespace Map.AddIn.WFS.Models
{
    public class CoordinateSystem
    {
        private string name;
        private string epsg;
        private string description;

        public CoordinateSystem(string name, string epsg, string description)
        {
            this.name = name;
            this.epsg = epsg;
            this.description = description;
        }

        public string Name { get => name; set => name = value; }
        public string EPSG { get => epsg; set => epsg = value; }
        public string Description { get => description; set => description = value; }
    }
}
