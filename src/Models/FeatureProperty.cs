/*
 * Parses a GML feature element into a tree in which each element becomes a FeatureProperty. Each
 * one holds its local name, an id taken from id or fid attributes, its text content, nested child
 * properties, and a geometry built from a GML child. The constructor recurses into child elements
 * and passes the same layer view model down; CreateGml then hands that view model to each geometry
 * constructor. The parameterless constructor leaves everything empty for callers to fill.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Map.AddIn.WFS.ViewModels;

namespace Map.AddIn.WFS.Models
{
    //FeatureProperty
    public class FeatureProperty
    {
        private List<FeatureProperty> featureProperties = new List<FeatureProperty>();

       
        public string Id { get; set; }

        /// <summary>
        /// The public setter can replace the whole child list, not just its contents.
        /// </summary>
        public List<FeatureProperty> FeatureProperties { get { return featureProperties; } set { featureProperties = value; } }
        
        public string Name { get; set; }

        public IGeometry Geometry { get; set; }

        public string Content { get; set; }
        private LayerFeatureTypeViewModel parent;
        
        public FeatureProperty()
        { }

        public FeatureProperty(XmlNode node, LayerFeatureTypeViewModel parent)
        {
            this.parent = parent;
            Name = node.LocalName;
            
            // The parent element's id or fid is read first, so a property takes its feature's
            // identifier. An id or fid on the node itself is read next and overrides it, and when
            // both appear on one element the later attribute in document order wins.
            foreach (XmlAttribute att in node.ParentNode.Attributes)
            {
                if (att.LocalName == "id" || att.LocalName == "fid")
                { Id = att.Value;}
            }

            foreach (XmlAttribute att in node.Attributes)
            {
                if (att.LocalName == "id" || att.LocalName == "fid")
                { Id = att.Value; }
            }
            // Comment nodes are skipped, text or CDATA becomes Content, and if there are several
            // such nodes the last one wins. Of the other nodes only elements are read, so preserved
            // white space is skipped as well.
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType != XmlNodeType.Comment)
                {
                    if (child.NodeType == XmlNodeType.Text || child.NodeType == XmlNodeType.CDATA)
                    {
                        Content = child.Value;
                    }
                    else if (child.NamespaceURI.StartsWith("http://www.opengis.net/gml") && node.ParentNode.LocalName != "featureMember" && node.ParentNode.LocalName != "featureMembers" && node.ParentNode.LocalName != "member")
                    {
                        // Reached for a child in a GML namespace when this node is not a direct
                        // member of a feature collection. For example, gml:Point under a property
                        // element becomes Geometry, while a feature element directly under
                        // featureMember keeps its GML children as sub-properties. With several
                        // such children the last one wins, and a name that CreateGml does not list
                        // sets null.
                        Geometry = CreateGml(child);
                    }
                    else if (child.NodeType == XmlNodeType.Element)
                    {
                        // The same layer view model goes down every level, so geometry found at
                        // any depth receives it.
                        FeatureProperty node1 = new FeatureProperty(child, parent);
                        featureProperties.Add(node1);
                    }
                }
            }
        }

        /// <summary>
        /// Maps the GML local name to a geometry class and returns null for unlisted names. Multi
        /// and Curve names map to the multi classes, and Surface maps to a single polygon.
        /// </summary>
        private IGeometry CreateGml(XmlNode node)
        {
            IGeometry result = null;
            switch (node.LocalName)
            {
                case "Polygon":
                    result = new Polygon(node, (parent as LayerFeatureTypeViewModel));
                    break;
                case "Point":
                    result = new Point(node, parent as LayerFeatureTypeViewModel);
                    break;
                case "MultiPolygon":
                    result = new MultiPolygon(node, parent as LayerFeatureTypeViewModel);
                    break;
                case "LineString":
                    result = new Line(node, parent as LayerFeatureTypeViewModel);
                    break;
                case "MultiLineString":
                    result = new MultiLine(node, parent as LayerFeatureTypeViewModel);
                    break;
                case "MultiGeometry":
                    // MultiGeometry is typed by the first child of its first member: LineString
                    // gives MultiLine and Polygon gives MultiPolygon. Anything else gives null,
                    // including a first child that is a text node and so has no children.
                    if (node.HasChildNodes)
                    {
                        if (node.FirstChild.HasChildNodes)
                        {
                            if (node.FirstChild.FirstChild.LocalName == "LineString")
                                result = new MultiLine(node, parent as LayerFeatureTypeViewModel);

                            if (node.FirstChild.FirstChild.LocalName == "Polygon")
                                result = new MultiPolygon(node, parent as LayerFeatureTypeViewModel);

                        }
                    }
                    break;
                case "MultiSurface":
                    result = new MultiPolygon(node, parent as LayerFeatureTypeViewModel);
                    break;
                case "surfaceProperty":
                    result = new MultiPolygon(node, parent as LayerFeatureTypeViewModel);
                    break;
                case "Surface":
                    result = new Polygon(node, parent as LayerFeatureTypeViewModel);
                    break;
                case "MultiCurve":
                    result = new MultiLine(node, parent as LayerFeatureTypeViewModel);
                    break;
                case "Curve":
                    result = new MultiLine(node, parent as LayerFeatureTypeViewModel);
                    break;
            }
            return result;
        }

        /// <summary>
        /// CreateTags in FeatureMember splits this on '/'; nothing in this class sets it.
        /// </summary>
        public string Path { get; set; }

        public string FullPath { get; set; }
    }

}
