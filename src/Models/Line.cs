/*
 * Builds a line geometry from a GML node by searching its subtree for coordinates, pos and posList
 * elements and parsing each into points in document order. When the parent layer has a
 * transformation, each point is passed through it before being stored. The constructor parses
 * first and then derives a 2D bounding box from the collected points, so the box reflects
 * transformed coordinates. MultiLine creates one Line for each line or segment element it finds.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Map.AddIn.WFS.ViewModels;

namespace Map.AddIn.WFS.Models
{
    /// <remarks>
    /// gml:LineString
    /// gml:Lineal
    /// gml:Line
    /// gml:LineStringSegment 
    /// </remarks>
    public class Line : Geometry, ILine
    {
        /// <summary>
        /// Sets "." as the decimal point so that coordinate parsing does not depend on the current
        /// culture; the constructor configures it before ParseXml runs.
        /// </summary>
        private NumberFormatInfo nfi = new NumberFormatInfo();
        private LayerFeatureTypeViewModel parent;
        /// <summary>
        /// Holds the points in the order they appear in the XML, after any transformation.
        /// </summary>
        private IList<IPoint> points = new List<IPoint>();

        public IList<IPoint> Points { get { return points; } }

        public Line(XmlNode node, LayerFeatureTypeViewModel parent)
            : base()
        {
            this.parent = parent;
            nfi.NumberDecimalSeparator = ".";
            nfi.NumberGroupSeparator = ",";
            // Parsing must come first, because the box loop below reads the filled list.
            ParseXml(node);
            // If no points were found, no box is assigned here.
            if (points.Count > 0)
            {
                // These are fresh copies of the first point, so widening low and high through
                // their setters leaves the stored point unchanged. Example: (3,1), (1,4) and (2,2)
                // give low (1,1) and high (3,4); Z is ignored.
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
            // A matched coordinate element is consumed whole. Any other element is searched
            // recursively, so wrappers such as segment elements are reached at any depth.
            switch (node.LocalName)
            {
                case "coordinates":         //gml:LineString
                    AddPoints(node);
                    break; 
                case "pos":                 //gml:LineStringSegment
                    AddPoint(node);
                    break;
                case "posList":             //gml:LineStringSegment 
                    AddPoints(node);
                    break;
                default:
                    foreach (XmlNode child in node.ChildNodes) ParseXml(child);
                    break;
            }
        }

        /// <summary>
        /// Reads one position from a pos element. Its text is split on whitespace only, the first
        /// two values become x and y, and any further value is ignored, so "1.5 2.5" adds (1.5,
        /// 2.5).
        /// </summary>
        private void AddPoint(XmlNode node)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Text)
                {
                    string[] coord = child.Value.Split(new char[] { ' ', '\t', '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
                    double x = System.Convert.ToDouble(coord[0], nfi);
                    double y = System.Convert.ToDouble(coord[1], nfi);
                    IPoint point = new Point(x, y);
                    // The transformation receives the point by reference and may replace it, so
                    // the stored point is whatever it leaves behind.
                    if (parent.Transformation != null) parent.Transformation.FeatureToMap(ref point);
                    points.Add(point);
                }
            }
        }

        private void AddPoints(XmlNode node)
        {
            // srsDimension sets how many numbers make up one posList position. A missing value, an
            // unparsable value (which TryParse turns into 0) or any value below 2 all become 2.
            int dimension = 2;
            foreach (XmlAttribute attribute in node.Attributes)
                if (attribute.Name == "srsDimension")
                    int.TryParse(attribute.Value, out dimension);
            if (dimension < 2) dimension = 2;

            foreach (XmlNode child in node.ChildNodes)
            {
                if (node.LocalName == "posList")
                {
                    // posList text is a flat run of numbers separated by whitespace or commas,
                    // read in steps of the dimension, and an incomplete trailing group is dropped.
                    // With dimension 3, "1 2 5 3 4 6" gives (1,2,5) and (3,4,6).
                    string[] coord = child.Value.Split(new char[] { ' ', ',', '\t', '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries); ;
                    for (int i = 0; i + dimension <= coord.Length; i+=dimension)
                    {
                        double x = System.Convert.ToDouble(coord[i], nfi);
                        double y = System.Convert.ToDouble(coord[i + 1], nfi);
                        double z = 0;
                        // Only dimension 3 fills z; with a larger dimension, the step skips the
                        // extra values and z stays 0.
                        if (dimension == 3) z = System.Convert.ToDouble(coord[i + 2], nfi);
                        IPoint point = new Point(x, y, z);
                        if (parent.Transformation != null) parent.Transformation.FeatureToMap(ref point);
                        points.Add(point);
                    }
                }
                else if (node.LocalName == "coordinates")
                {
                    // coordinates text holds tuples separated by whitespace, with commas inside
                    // each tuple, so "1,2 3,4,7" gives (1,2,0) and (3,4,7). A tuple with four or
                    // more values keeps only x and y.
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

        public override GeometryType Type { get { return GeometryType.Line; } }
    }
}
