/*
 * Represents one closed ring of points, built either as the five-point ring of a given box or by
 * parsing a GML ring subtree. The XML path collects points from coordinates, pos and posList
 * elements in document order. Each point passes through the parent layer's transformation when one
 * is set, and a 2D bounding box is then derived from the points. The caller supplies the outer or
 * inner flag, and the ring only stores it.
 */
using System.Collections.Generic;
using System.Xml;
using System.Globalization;
using Map.AddIn.WFS.ViewModels;

namespace Map.AddIn.WFS.Models
{
    /// <remarks>
    /// gml:LinearRing
    /// </remarks>
    public class Shape : Geometry, IShape
    {
        /// <summary>
        /// True for an outer boundary; the box constructor always sets it.
        /// </summary>
        bool isOuterBoundary;
        NumberFormatInfo nfi = new NumberFormatInfo();
        LayerFeatureTypeViewModel parent;
        IList<IPoint> points = new List<IPoint>();

        public IList<IPoint> Points { get { return points; } }

        /// <summary>
        /// Closes the ring by repeating the first corner: a box from (0,0) to (2,1) gives (0,0),
        /// (0,1), (2,1), (2,0), (0,0). The given box object itself becomes this ring's box, and no
        /// parent is set.
        /// </summary>
        public Shape(IBox box)
            : base()
        {
            isOuterBoundary = true;
            points.Add(new Point(box.Low.X, box.Low.Y));
            points.Add(new Point(box.Low.X, box.High.Y));
            points.Add(new Point(box.High.X, box.High.Y));
            points.Add(new Point(box.High.X, box.Low.Y));
            points.Add(new Point(box.Low.X, box.Low.Y));
            this.box = box;
        }

        public Shape(XmlNode node, bool isOuterBoundary, LayerFeatureTypeViewModel parent)
            : base()
        {
            this.parent = parent;
            // This culture-independent number format must be ready before parsing starts.
            nfi.NumberDecimalSeparator = ".";
            nfi.NumberGroupSeparator = ",";
            this.isOuterBoundary = isOuterBoundary;
            ParseXml(node);
            // If no points were found, no box is assigned.
            if (points.Count > 0)
            {
                // These are copies of the first point, so widening the corners does not change
                // stored points. Example: (0,0), (4,1) and (2,3) give low (0,0) and high (4,3).
                IPoint low = new Point(points[0].X, points[0].Y);
                IPoint high = new Point(points[0].X, points[0].Y);
                for (int i = 1; i < points.Count; i++)
                {
                    if (points[i].X < low.X) low.X = points[i].X;
                    if (points[i].Y < low.Y) low.Y = points[i].Y;
                    if (points[i].X > high.X) high.X = points[i].X;
                    if (points[i].Y > high.Y) high.Y = points[i].Y;
                }
                box = new Box(low, high);
            }
        }
        private void ParseXml(XmlNode node)
        {
            // A matched coordinate element is consumed whole; other elements, such as ring or
            // boundary wrappers, are searched recursively.
            switch (node.LocalName)
            {
                case "coordinates":         //gml:Ring
                    AddPoints(node);
                    break;
                case "pos":                 //gml:LinearRing
                    AddPoint(node);
                    break;
                case "posList":             //gml:LinearRing
                    AddPoints(node);
                    break;
                default:
                    foreach (XmlNode child in node.ChildNodes) ParseXml(child);
                    break;
            }
        }

        /// <summary>
        /// Adds one point from a pos element's text, split on whitespace, reading only the first
        /// two values. Each pos element in a ring adds one more point in order.
        /// </summary>
        public void AddPoint(XmlNode node)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Text)
                {
                    string[] coord = child.Value.Split(new char[] { ' ', '\t', '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
                    double x = System.Convert.ToDouble(coord[0], nfi);
                    double y = System.Convert.ToDouble(coord[1], nfi);
                    IPoint point = new Point(x, y);
                    // The transformation may replace the point through the reference, so the
                    // stored point is its result.
                    if (parent.Transformation != null) parent.Transformation.FeatureToMap(ref point);
                    points.Add(point);
                }
            }
        }

        private void AddPoints(XmlNode node)
        {
            // srsDimension gives the count of numbers per posList position; a missing value, an
            // unparsable value or any value below 2 becomes 2.
            int dimension = 2;
            foreach (XmlAttribute attribute in node.Attributes)
                if (attribute.Name == "srsDimension")
                    int.TryParse(attribute.Value, out dimension);
            if (dimension < 2) dimension = 2;

            foreach (XmlNode child in node.ChildNodes)
            {
                // Only text children are read, so comments and other node types are skipped.
                if (child.NodeType == XmlNodeType.Text)
                {
                    if (node.LocalName == "posList")
                    {
                        // Numbers are read in groups of the dimension, and an incomplete trailing
                        // group is dropped. With dimension 2, "0 0 4 0 4 3 0 0" gives four points.
                        string[] coord = child.Value.Split(new char[] { ' ', ',', '\t', '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries); ;
                        for (int i = 0; i + dimension <= coord.Length; i += dimension)
                        {
                            double x = System.Convert.ToDouble(coord[i], nfi);
                            double y = System.Convert.ToDouble(coord[i + 1], nfi);
                            double z = 0;
                            // Only dimension 3 fills z; for larger dimensions, the step skips the
                            // extra values.
                            if (dimension == 3) z = System.Convert.ToDouble(coord[i + 2], nfi);
                            IPoint point = new Point(x, y, z);
                            if (parent.Transformation != null) parent.Transformation.FeatureToMap(ref point);
                            points.Add(point);
                        }
                    }
                    else if (node.LocalName == "coordinates")
                    {
                        // Tuples are separated by whitespace and hold commas inside. A tuple of
                        // three values fills z, and any other length keeps z at 0.
                        string[] pairs = child.Value.Split(new char[] { ' ', '\t', '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
                        foreach (string pair in pairs)
                        {
                            string[] coord = pair.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
                            double x = System.Convert.ToDouble(coord[0], nfi);
                            double y = System.Convert.ToDouble(coord[1], nfi);
                            double z = 0;
                            if (coord.Length == 3) z = System.Convert.ToDouble(coord[2], nfi);
                            IPoint point = new Point(x, y, z);
                            if (parent.Transformation != null) parent.Transformation.FeatureToMap(ref point);
                            points.Add(point);
                        }
                    }
                }
            }
        }

        public bool IsOuterBoundary { get { return isOuterBoundary; } }
        public override GeometryType Type { get { return GeometryType.Shape; } }
    }
}
