/*
 * Builds a multi-polygon geometry from a GML node by gathering every Polygon or Surface element
 * beneath it, each parsed into a Polygon with the same parent layer. The bounding box is then set
 * to the union of the polygons' boxes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using Map.AddIn.WFS.ViewModels;

namespace Map.AddIn.WFS.Models
{
    public class MultiPolygon : Geometry, IMultiPolygon
    {
        /// <summary>
        /// Filled by ParseXml during construction and exposed through Polygons.
        /// </summary>
        IList<IPolygon> polygons = new List<IPolygon>();
        private LayerFeatureTypeViewModel parent;

        public MultiPolygon(XmlNode node, LayerFeatureTypeViewModel parent)
        {
            this.parent = parent;
            ParseXml(node);
            // With no polygons found, the inherited box is left unchanged.
            if (polygons.Count > 0)
            {
                // New points are built from the first box's corners, so widening them leaves that
                // box unchanged. Example: boxes (0,0)-(2,2) and (1,-1)-(3,1) give (0,-1)-(3,2).
                IPoint min = new Point(polygons[0].BoundingBox.Low.X, polygons[0].BoundingBox.Low.Y);
                IPoint max = new Point(polygons[0].BoundingBox.High.X, polygons[0].BoundingBox.High.Y);
                for (int i = 1; i < polygons.Count; i++)
                {
                    if (polygons[i].BoundingBox.Low.X < min.X)
                    {
                        min.X = polygons[i].BoundingBox.Low.X;
                    }
                    if (polygons[i].BoundingBox.Low.Y < min.Y)
                    {
                        min.Y = polygons[i].BoundingBox.Low.Y;
                    }
                    if (polygons[i].BoundingBox.High.X > max.X)
                    {
                        max.X = polygons[i].BoundingBox.High.X;
                    }
                    if (polygons[i].BoundingBox.High.Y > max.Y)
                    {
                        max.Y = polygons[i].BoundingBox.High.Y;
                    }
                }
                box = new  Box(min,max);
            }
        }

        void ParseXml(XmlNode node)
        {
            // Matching uses the local name only, so a Polygon or Surface in any namespace is
            // taken; a matched node is not searched further, and every other node is walked
            // recursively.
            switch (node.LocalName)
            {
                case "Polygon":
                    polygons.Add(new Polygon(node,parent));
                    break;
                case "Surface":
                    polygons.Add(new Polygon(node, parent));
                    break;
                default:
                    foreach (XmlNode childNode in node.ChildNodes)
                    {
                        ParseXml(childNode);
                    }
                    break;
            }
        }

        public IList<IPolygon> Polygons { get { return polygons; } }

        public override GeometryType Type
        {
            get
            {
                return GeometryType.MultiPolygon;
            }
        }
    }
}
