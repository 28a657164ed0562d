/*
 * Holds a single 2D or 3D position, either given directly or parsed from a GML node. The XML
 * constructor searches the subtree for a coordinates or pos element and reads x and y from its
 * text. It then applies the parent layer's transformation when one is present and sets a zero-size
 * bounding box at the result. The coordinate constructors set neither a parent nor a box.
 */
using System.Globalization;
using System.Xml;
using Map.AddIn.WFS.ViewModels;

namespace Map.AddIn.WFS.Models
{
    /// <remarks>
    /// gml:Point
    /// gml:PointProperty
    /// </remarks>
    public class Point : Geometry, IPoint
    {
        private double x;
        private double y;
        private double z;
        private LayerFeatureTypeViewModel parent;
        /// <summary>
        /// This culture-independent number format is configured only by the XML constructor, which
        /// is the only constructor that parses.
        /// </summary>
        NumberFormatInfo nfi = new NumberFormatInfo();

        public Point(double x, double y)
            : base()
        {
            this.x = x;
            this.y = y;
        }

        public Point(double x, double y, double z)
            : base()
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public Point(XmlNode node, LayerFeatureTypeViewModel parent)
            : base()
        {
            this.parent = parent;
            nfi.NumberDecimalSeparator = ".";
            nfi.NumberGroupSeparator = ",";
            ParseXml(node);
        }

        private void ParseXml(XmlNode node)
        {
            // Any other element is searched recursively until a coordinate element is found.
            if (node.LocalName == "coordinates" || //gml:Point
                node.LocalName == "pos")           //gml:PointProperty
            {
                foreach (XmlNode child in node.ChildNodes)
                {
                    if (child.NodeType == XmlNodeType.Text)
                    {
                        // Empty fields from indentation, line breaks or doubled separators are
                        // dropped, as in pretty-printed GML.
                        string[] coord = child.Value.Split(new char[] { ',', ' ', '\t', '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
                        // Only the first two values are read, so a third value is ignored and Z
                        // stays 0; "1.5,2.5" and "1.5 2.5" both give (1.5, 2.5).
                        x = System.Convert.ToDouble(coord[0], nfi);
                        y = System.Convert.ToDouble(coord[1], nfi);
                        IPoint p = new Point(x, y);
                        if (parent.Transformation != null) parent.Transformation.FeatureToMap(ref p);
                        x = p.X;
                        y = p.Y;
                        // The box has equal low and high corners. If several text nodes are
                        // present, the last one sets the final values.
                        box = new Box(p, p);
                    }
                }
            }
            else
            {
                foreach (XmlNode child in node.ChildNodes) ParseXml(child);
            }
        }

        /// <summary>
        /// The setters let Line, Shape and the box-building loops widen low and high corners in
        /// place.
        /// </summary>
        public double X { get { return x; } set { x = value; } }
        public double Y { get { return y; } set { y = value; } }
        public override GeometryType Type { get { return GeometryType.Point; } }
        public double Z { get { return z; } set { z = value; } }
    }
}
