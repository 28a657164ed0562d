/*
 * Collects every LineString and LineStringSegment found anywhere under a GML node as a separate
 * Line, then derives one 2D bounding box covering all of them. Each Line does its own coordinate
 * parsing and transformation through the shared parent layer.
 */
using System.Collections.Generic;
using System.Xml;
using Map.AddIn.WFS.ViewModels;

namespace Map.AddIn.WFS.Models
{
    public class MultiLine : Geometry, IMultiLine
    {
        private LayerFeatureTypeViewModel parent;
        private IList<ILine> lines = new List<ILine>();

        public IList<ILine> Lines { get { return lines; } }

        public MultiLine(XmlNode node, LayerFeatureTypeViewModel parent)
            : base()
        {
            this.parent = parent;
            ParseXml(node);
            if (lines.Count > 0)
            {
                // Starts from copies of the first line's box corners, so that line's own box is
                // not modified, and then widens the corners with each later line.
                IPoint low = new Point(lines[0].BoundingBox.Low.X, lines[0].BoundingBox.Low.Y);
                IPoint high = new Point(lines[0].BoundingBox.High.X, lines[0].BoundingBox.High.Y);
                for (int i = 1; i < lines.Count; i++)
                {
                    if (lines[i].BoundingBox.Low.X < low.X) low.X = lines[i].BoundingBox.Low.X;
                    if (lines[i].BoundingBox.Low.Y < low.Y) low.Y = lines[i].BoundingBox.Low.Y;
                    if (lines[i].BoundingBox.High.X > high.X) high.X = lines[i].BoundingBox.High.X;
                    if (lines[i].BoundingBox.High.Y > high.Y) high.Y = lines[i].BoundingBox.High.Y;
                }
                box = new Box(low, high);
            }
        }

        private void ParseXml(XmlNode node)
        {
            // A matched element becomes one Line and is not searched further, so line elements
            // nested inside it are not added a second time.
            switch (node.LocalName)
            {
                case "LineString": 
                    lines.Add(new Line(node, parent)); 
                    break;
                case "LineStringSegment":
                    lines.Add(new Line(node, parent)); 
                    break;
                default:
                    foreach (XmlNode child in node.ChildNodes) ParseXml(child);
                    break;
            }
        }
        public override GeometryType Type { get { return GeometryType.MultiLine; } }
    }
}
