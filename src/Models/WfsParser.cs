/*
 * Turns a WFS feature response into feature members queued on the matching feature caches of the
 * layer model. ParseResult loads the response, reports any service exception texts as host
 * warnings, and builds a FeatureProperty tree for each feature element. Every cache whose feature
 * name matches gets its own FeatureMember over that tree. BuildAttributeList then flattens the
 * tree into attributes and geometries, sets path strings, and picks the member Id from the unique
 * id attribute.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Map.AddIn.WFS.ViewModels;
using System.Runtime.CompilerServices;
using System.Net.Cache;
using System.Web;

namespace Map.AddIn.WFS.Models
{
    public class WfsParser
    {
        /// <summary>
        /// The layer view model supplies the feature caches to match against and is passed on to
        /// property parsing.
        /// </summary>
        private LayerFeatureTypeViewModel model;

        public WfsParser(LayerFeatureTypeViewModel model)
        {
            this.model = model;
        }

        /// <summary>
        /// Returns how many members were created. An element matching no cache adds none, and an
        /// element matching several caches counts once per cache.
        /// </summary>
        public int ParseResult(byte[] buffer)
        {
            List<FeatureMember> featureMembers = new List<FeatureMember>();
            Stream stream = new MemoryStream(buffer);
            XmlDocument xmlDocument = new XmlDocument();
            // With no resolver, the document loads without fetching external entities or DTDs.
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(stream);
            XmlNode featureCollection = xmlDocument.DocumentElement;
            // Only direct children of the root are examined, so exceptions or members nested
            // deeper are not seen.
            foreach (XmlNode featureMember in featureCollection.ChildNodes)
            {
                // Each text child of an ExceptionText element is written to the host as a warning,
                // and processing continues with the remaining root children.
                if (featureMember.LocalName == "Exception")
                {
                    foreach (XmlNode node in featureMember.ChildNodes)
                    {
                        if (node.LocalName == "ExceptionText")
                        {
                            foreach (XmlNode child in node.ChildNodes)
                            {
                                if (child.NodeType == XmlNodeType.Text)
                                {
                                    AddIn.Host.WriteMessage(child.Value, "", MessagePriority.Warning);
                                }
                            }
                        }
                    }
                }
                else if (featureMember.LocalName == "featureMember" ||
                        featureMember.LocalName == "featureMembers" ||
                        featureMember.LocalName == "member")
                {
                    // Each child of a member wrapper is treated as one feature; featureMembers can
                    // hold several.
                    foreach (XmlNode node in featureMember.ChildNodes)
                    {
                        List<FeatureMember> previousFeatureMembers = new List<FeatureMember>();
                        // 1. Feature Properties
                        FeatureProperty featureProperty = new FeatureProperty(node, model);
                        // 2. FeatureMembers
                        foreach (FeatureCacheViewModel featureCacheViewModel in model.Features)
                        {
                            // Members created for several matching caches share the same
                            // FeatureProperties list and property objects.
                            if (featureCacheViewModel.Feature.Name == featureProperty.Name)
                            {
                                FeatureMember prevFeatureMember = new FeatureMember();
                                previousFeatureMembers.Add(prevFeatureMember);
                                prevFeatureMember.Feature = featureCacheViewModel;
                                prevFeatureMember.Id = featureProperty.Id;
                                prevFeatureMember.Name = featureProperty.Name;
                                prevFeatureMember.FeatureProperties = featureProperty.FeatureProperties;
                            }
                        }
                        foreach (FeatureMember prevFeatureMember in previousFeatureMembers)
                        {
                            // Path stays empty at the root so that child paths start with their
                            // own name, while FullPath starts with the feature name.
                            prevFeatureMember.Path = "";
                            prevFeatureMember.FullPath = prevFeatureMember.Name;
                            foreach (FeatureProperty prevFeatureProperty in prevFeatureMember.FeatureProperties)
                            {
                                // This must run before the member is queued, because it fills the
                                // attribute and geometry lists and may replace Id.
                                BuildAttributeList(prevFeatureMember, prevFeatureProperty, prevFeatureMember);
                            }
                            featureMembers.Add(prevFeatureMember);
                            // The cache's queue and Total counter both grow across calls; nothing
                            // here clears them.
                            prevFeatureMember.Feature.FeatureMembers.Enqueue(prevFeatureMember);
                            prevFeatureMember.Feature.Total++;
                        }
                    }
                }
            }
            stream.Close();
            return featureMembers.Count();
        }

        /// <summary>
        /// Assigns paths down the property tree and sorts its leaves. Path is relative to the
        /// feature, while FullPath includes the feature name. For feature "road" with "info"
        /// containing "id", info gets "info" and "road/info", and id gets "info/id" and
        /// "road/info/id".
        /// </summary>
        private void BuildAttributeList(FeatureMember featureMember, FeatureProperty featureProperty, 
            FeatureProperty parent)
        {
            if (parent.Path == "") featureProperty.Path = featureProperty.Name;
            else featureProperty.Path = parent.Path + "/" + featureProperty.Name;
            featureProperty.FullPath = parent.FullPath + "/" + featureProperty.Name;

            // Only leaves are stored; a property with children contributes only through those
            // children.
            if (featureProperty.FeatureProperties.Count == 0)
            {
                if (featureProperty.Geometry == null)
                {
                    featureMember.FeaturePropertiesList.Add(featureProperty);
                    // A leaf whose path equals the feature type's unique id attribute path
                    // supplies the member Id, replacing the one copied from the property.
                    if (featureProperty.Path == featureMember.Feature.Feature.UniqueIdAttribute.Path)
                    {
                        featureMember.Id = featureProperty.Content;
                    }
                }
                else
                {
                    // Leaves that hold a geometry go to Geometries instead of the attribute list.
                    featureMember.Geometries.Add(featureProperty);
                }
            }
            else
            {
                foreach (FeatureProperty prevFeatureProperty in featureProperty.FeatureProperties)
                {
                    BuildAttributeList(featureMember, prevFeatureProperty, featureProperty);
                }
            }
        }

        private List<FeatureMember> ReArange(FeatureProperty featureProperty, FeatureProperty parent)
        {
            List<FeatureMember> featureMembersList = new List<FeatureMember>();
            foreach (FeatureCacheViewModel featureCacheViewModel in model.Features)
            {
                if (featureCacheViewModel.Feature.Name == featureProperty.Name)
                {
                    FeatureMember featureMember = new FeatureMember();
                    featureMembersList.Add(featureMember);
                    featureMember.Feature = featureCacheViewModel;
                    featureMember.Id = featureProperty.Id;
                    featureMember.Name = featureProperty.Name;
                    featureMember.FeatureProperties = featureProperty.FeatureProperties;
                    parent.FeatureProperties.Remove(featureProperty);
                }
            }
            foreach (FeatureProperty previousFeatureProperty in featureProperty.FeatureProperties)
                featureMembersList.AddRange(ReArange(previousFeatureProperty, featureProperty));
            return featureMembersList;
        }
    }
}
