/*
 * Builds a polygon from a GML node as a list of rings. Each ring is marked outer or inner
 * according to the element that wraps it, covering both the outerBoundaryIs/innerBoundaryIs form
 * and the exterior/interior form. Each ring parses its own points through the parent layer's
 * transformation. After parsing, the polygon's bounding box is derived from the rings.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Map.AddIn.WFS.ViewModels;

namespace Map.AddIn.WFS.Models
{
    /// <remarks>
    /// gml:Polygon
    /// gml:Polyhedral
    /// </remarks>
    public class Polygon : Geometry, IPolygon
    {
        LayerFeatureTypeViewModel parent;
        /// <summary>
        /// Rings are kept in document order with outer and inner mixed; IsOuterBoundary tells them
        /// apart.
        /// </summary>
        IList<IShape> shapes = new List<IShape>();

        public IList<IShape> Shapes { get { return shapes; } }

        public Polygon(XmlNode node, LayerFeatureTypeViewModel parent)
            : base()
        {
            this.parent = parent;
            ParseXml(node);
            if (shapes.Count > 0)
            {
                // The box starts from copies of the first ring's corners, whatever kind that ring
                // is. Only later rings marked outer widen it; later inner rings leave it
                // unchanged.
                IPoint low = new Point(shapes[0].BoundingBox.Low.X, shapes[0].BoundingBox.Low.Y);
                IPoint high = new Point(shapes[0].BoundingBox.High.X, shapes[0].BoundingBox.High.Y);
                for (int i = 1; i < shapes.Count; i++)
                {
                    if (shapes[i].IsOuterBoundary)
                    {
                        if (shapes[i].BoundingBox.Low.X < low.X) low.X = shapes[i].BoundingBox.Low.X;
                        if (shapes[i].BoundingBox.Low.Y < low.Y) low.Y = shapes[i].BoundingBox.Low.Y;
                        if (shapes[i].BoundingBox.High.X > high.X) high.X = shapes[i].BoundingBox.High.X;
                        if (shapes[i].BoundingBox.High.Y > high.Y) high.Y = shapes[i].BoundingBox.High.Y;
                    }
                }
                box = new Box(low, high);
            }
        }

        private void ParseXml(XmlNode node)
        {
            // A boundary element is handed whole to a Shape, which finds the ring's coordinates
            // inside it; other elements are searched recursively.
            switch (node.LocalName)
            {
                case "outerBoundaryIs":         //gml:Polygon
                    shapes.Add(new Shape(node, true, parent));
                    break;
                case "innerBoundaryIs":         //gml:Polygon
                    shapes.Add(new Shape(node, false, parent));
                    break;
                case "exterior":                //gml:Polyhedral
                    shapes.Add(new Shape(node, true, parent));
                    break;
                case "interior":                //gml:Polyhedral
                    shapes.Add(new Shape(node, false, parent));
                    break;
                default:
                    foreach (XmlNode child in node.ChildNodes) ParseXml(child);
                    break;
            }
        }
        public override GeometryType Type { get { return GeometryType.Polygon; } }
    }
}
