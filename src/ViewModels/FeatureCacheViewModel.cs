/*
 * Turns parsed WFS feature members into map geometry and into an attribute table for a list view.
 * Callers fill the FeatureMembers queue, set Total and call ParseResult, which schedules
 * CreateElement on the dispatcher that built this object. CreateElement drains the queue in
 * batches, caches each new member by Id, applies label and theme styles from the parent layer and
 * adds the geometries to the WFS model, rescheduling itself until the queue is empty. Selecting a
 * table row zooms to and highlights that member's geometries, and Delete removes them from the
 * model again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Windows.Controls;
using Map.AddIn.WFS.Models;
using System.Windows.Data;
using System.Windows.Threading;
using System.Globalization;
namespace Map.AddIn.WFS.ViewModels
{
    public class FeatureCacheViewModel : ViewModelBase
    {
        public event Action<string,FeatureCacheViewModel> SelectedRowChanged;
        public FeatureViewModel Feature { get; set; }
        public LayerFeatureTypeViewModel Parent { get; set; }
        private DataTable featurePropertyData = new DataTable();
        private SortedDictionary<string, FeaturePropertyViewModel> data = new SortedDictionary<string, FeaturePropertyViewModel>();
        public Queue<FeatureMember> FeatureMembers { get; set; }
        /// <summary>
        /// Members already processed, keyed by Id; it keeps a feature from being drawn twice and
        /// lets SelectedRow find a member from its GMLID cell.
        /// </summary>
        private Dictionary<string, FeatureMember> cache = new Dictionary<string, FeatureMember>();
        public FeatureCacheViewModel(LayerFeatureTypeViewModel parent,FeatureViewModel feature)
        {
            // Rotation values are parsed with this fixed format, so "12.5" reads as 12.5 whatever
            // the machine's culture is.
            nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";
            nfi.NumberGroupSeparator = ",";
            IsBusy = false;
            this.Total = 0;
            // Captured so that every batch runs on the thread that constructed this object and its
            // GridView.
            this.currentDispatcher = Dispatcher.CurrentDispatcher;
            this.FeatureMembers = new Queue<FeatureMember>();
            this.Feature = feature;
            this.Parent = parent;
            featurePropertyDescription = new GridView();
            featurePropertyData = new DataTable();
            // GMLID holds the member Id; SelectedRow uses it as the key into cache.
            var row = new DataColumn("GMLID");
            featurePropertyData.Columns.Add(row);
            foreach (var item in feature.AttributeList)
            {
                var gvc = new GridViewColumn();
                var header = item.Path;
                // Underscores are doubled so that WPF does not take them as access-key markers and
                // drop them from the header.
                gvc.Header = header.Replace("_","__");
                // The binding indexes the row by the undoubled path, which is the DataTable column
                // name.
                gvc.DisplayMemberBinding = new Binding("[" + header + "]");
                featurePropertyDescription.Columns.Add(gvc);
                row = new DataColumn(header);
                // Two attributes can share a Path, so a duplicate column is skipped, while the
                // GridView still gets one column per attribute.
                if (!featurePropertyData.Columns.Contains(header))
                {
                    featurePropertyData.Columns.Add(row);
                }
            }
        }
        /// <summary>
        /// Resets the counter and queues the first batch; the work itself runs later on the
        /// captured dispatcher, so this returns before any member is processed, and the catch
        /// covers only the scheduling.
        /// </summary>
        public void ParseResult()
        {
            try
            {
                IsBusy = true;

                _Current = 0;
                currentDispatcher.BeginInvoke(DispatcherPriority.Normal,
                   new NextElementDelegate(CreateElement));
            }
            catch (Exception ex)
            {
                AddIn.Host.WriteMessage(ex.Message, ex.StackTrace, MessagePriority.High);
            }
        }
        public bool IsBusy { get; set; }
        /// <summary>
        /// Counts members dequeued since ParseResult, including duplicates and ones that failed,
        /// and drives Progress.
        /// </summary>
        private int _Current;
        public delegate void NextElementDelegate();
        private void CreateElement()
        {
            
            if (FeatureMembers.Count > 0)
            {
                // One percent of Total per call. Example: Total 2500 gives step 25. With Total
                // under 100, step is 0, but the do-while body still runs once, so each call
                // handles a single member.
                int step = Total / 100;
                int count = 0;
                do
                {
                    try
                    {
                        count++;
                        var featureMember = FeatureMembers.Dequeue();
                        // A member whose Id was seen before is dequeued and counted but otherwise
                        // dropped.
                        if (!cache.ContainsKey(featureMember.Id))
                        {
                            featureMember.Model = AddIn.WFSmodel;
                            cache.Add(featureMember.Id, featureMember);
                            featureMember.Feature.SetData(featureMember);

                            // Each geometry is matched against every style of the parent layer by
                            // FullPath. A matching style either labels it or styles the geometry
                            // itself.
                            foreach (var geometry in featureMember.Geometries)
                            {
                                // Stays true unless a matching style's theme test returns false;
                                // with several matching styles, the last one decides.
                                var useAttributeDependendTheme = true;
                                foreach (var style in Parent.Styles)
                                {
                                    if (style.CurrentGeometry.FullPath == geometry.FullPath)
                                    {
                                        // Any text other than "<None>" makes this a label style;
                                        // the text is either fixed, when IsCustomText is set, or
                                        // an attribute path that is resolved below.
                                        if (style.Text != "<None>")
                                        {
                                            //使用标签
                                            var annotation = new Annotation();
                                            if (style.IsCustomText)
                                            {
                                                annotation.Content = style.Text;
                                            }
                                            else
                                            {
                                                annotation.Content = "";
                                            }
                                            foreach (var attribute in featureMember.FeaturePropertiesList)
                                            {
                                                //如果有路径匹配,则以该路径的内容代替标签内容
                                                if (attribute.Path == style.Text)
                                                {
                                                    annotation.Content = attribute.Content;
                                                }
                                                // Rotation comes from the attribute at the style's
                                                // Rotation path; text that does not parse leaves a
                                                // rotation of 0.
                                                if (attribute.Path == style.Rotation)
                                                {
                                                    double rotation = 0;
                                                    double.TryParse(attribute.Content,NumberStyles.Number,nfi, out rotation);
                                                    annotation.Rotation = rotation;
                                                }
                                            }
                                            // An empty result (no custom text and no matching
                                            // attribute, or an empty value) adds no label and
                                            // leaves the theme flag unchanged.
                                            if (!string.IsNullOrEmpty(annotation.Content))
                                            {
                                                annotation.GeometryFeature = style.HostFeature;
                                                SetData(annotation, featureMember);
                                                useAttributeDependendTheme = SetTheme(featureMember, style, annotation);
                                                if (geometry.Geometry.Type == GeometryType.GeometryType_MultiLineString)
                                                {
                                                    //如果是多线,则将该标签分散化给每一条线
                                                    foreach (var line in (geometry.Geometry as IMultiLine).Lines)
                                                    {
                                                        var annotation2 = new Annotation();
                                                        annotation2.Content = annotation.Content;
                                                        annotation2.Rotation = annotation.Rotation;
                                                        // Example: a line whose box runs from (0,0) to
                                                        // (10,4) gets its label at (5,2).
                                                        annotation2.Origin = new Point((line.BoundingBox.High.X + line.BoundingBox.Low.X) / 2, (line.BoundingBox.High.Y + line.BoundingBox.Low.Y) / 2, 0);
                                                        annotation2.GeometryFeature = annotation.GeometryFeature;
                                                        annotation2.ThemeFeature = annotation.ThemeFeature;
                                                        annotation2.UseTheme = annotation.UseTheme;
                                                        annotation2.Data = annotation.Data;
                                                        line.Geometries.Add(annotation2);
                                                    }
                                                }
                                                else if (geometry.Geometry.Type == GeometryType.GeometryType_MultiPolygon)
                                                {
                                                    // Each polygon part gets its own copy at the centre
                                                    // of its bounding box; the first annotation only
                                                    // serves as the template, and the copies share its
                                                    // Data object.
                                                    foreach (var polygon in (geometry.Geometry as IMultiPolygon).Polygons)
                                                    {
                                                        var annotation2 = new Annotation();
                                                        annotation2.Content = annotation.Content;
                                                        annotation2.Rotation = annotation.Rotation;
                                                        annotation2.Origin = new Point((polygon.BoundingBox.High.X + polygon.BoundingBox.Low.X) / 2, (polygon.BoundingBox.High.Y + polygon.BoundingBox.Low.Y) / 2, 0);
                                                        annotation2.GeometryFeature = annotation.GeometryFeature;
                                                        annotation2.ThemeFeature = annotation.ThemeFeature;
                                                        annotation2.UseTheme = annotation.UseTheme;
                                                        annotation2.Data = annotation.Data;
                                                        polygon.Geometries.Add(annotation2);
                                                    }
                                                }
                                                else
                                                {
                                                    // A single geometry gets the one annotation at the
                                                    // centre of its bounding box, added to its own child
                                                    // list.
                                                    annotation.Origin = new Point((geometry.Geometry.BoundingBox.High.X + geometry.Geometry.BoundingBox.Low.X) / 2, (geometry.Geometry.BoundingBox.High.Y + geometry.Geometry.BoundingBox.Low.Y) / 2, 0);
                                                    geometry.Geometry.Geometries.Add(annotation);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            //不使用标签
                                            geometry.Geometry.GeometryFeature = style.HostFeature;
                                            // Without a label, the geometry itself takes the
                                            // style's feature, the attribute data and the theme.
                                            SetData(geometry.Geometry, featureMember);
                                            useAttributeDependendTheme = SetTheme(featureMember, style, geometry.Geometry);
                                        }
                                    }
                                }
                                // Geometries that no style matched, or whose theme test passed,
                                // are added to the model; the others are kept out.
                                if (useAttributeDependendTheme)
                                {
                                    AddIn.WFSmodel.AddGeometry(geometry.Geometry);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        AddIn.Host.WriteMessage(ex.Message,ex.StackTrace,MessagePriority.High);
                    }
                    _Current++;
                } while (count < step && FeatureMembers.Count > 0);
                // Example: 250 of 1000 members handled gives a Progress of 25.
                Progress = (float)_Current / (float)Total * 100;
                // SystemIdle priority lets input and rendering run between batches, so the UI
                // stays responsive while a large result loads.
                currentDispatcher.BeginInvoke(DispatcherPriority.SystemIdle,
                   new NextElementDelegate(CreateElement));
            }
            else
            {
                // The queue is empty, so the run ends here; Total is reset for the next load.
                this.Total = 0;
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Looks for the first checked by-attribute theme group whose ValuePath matches a top-level
        /// property of the member. If a theme value equals the property content, that theme is
        /// applied and the result is true. If none matches, the group mode decides. Example:
        /// ValuePath "type", themes "road" and "rail", and content "river" give false, unless the
        /// mode is all-conditions. Groups that match no property, and exceptions, give true.
        /// </summary>
        private bool SetTheme(FeatureMember featureMember, StyleViewModel style, IGeometry geometry)
        {
            try
            {
                foreach (ThemeGroupViewModel group in style.ThemeGroups)
                {
                    foreach (var featureProperty in featureMember.FeatureProperties)
                    {
                        if (featureProperty.Path == group.ValuePath && group.IsChecked && group.ThemeGroupType == (int)ThemeGroupTypeEnum.by_attribute)
                        {
                            foreach (var theme in group.Themes)
                            {
                                if (featureProperty.Content == theme.Value)
                                {
                                    geometry.ThemeFeature = theme.HostFeature;
                                    geometry.UseTheme = true;
                                    return true;
                                }
                            }
                            if (group.ThemeGroupMode == (int)ThemeGroupModeEnum.group_is_true_if_all_conditions_are_true)
                            {
                                return true;
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            catch(Exception ex){
                AddIn.Host.WriteMessage(ex.Message, ex.StackTrace, MessagePriority.High);
            }
            return true;
        }
        NumberFormatInfo nfi;
        /// <summary>
        /// Parent.SaveAttributes picks how attributes are attached: as user data, as tags, or not
        /// at all; any other value also leaves Data unset.
        /// </summary>
        private void SetData(IGeometry geometry, FeatureMember featureMember)
        {
            switch (Parent.SaveAttributes)
            {
                case "UserData":
                    geometry.Data = featureMember.CreateUserData();
                    break;
                case "TagSet":
                    geometry.Data = featureMember.CreateTags();
                    break;
                case "No":
                    break;
            }
        }
        private DataRowView selectedRow;

        public DataTable FeaturePropertyData
        {
            get
            {
                return featurePropertyData;
            }
        }

        /// <summary>
        /// Setting a row zooms to its member and highlights it. The row's GMLID must be a key of
        /// cache, because the indexer throws otherwise.
        /// </summary>
        public DataRowView SelectedRow
        {
            get
            {
                return selectedRow;
            }
            set
            {
                selectedRow = value;
                OnPropertyChanged("SelectedRow");
                if (selectedRow != null)
                {
                    var id = selectedRow.Row["GMLID"].ToString();
                    FeatureMember f = cache[id];
                    var geometries = f.Geometries;
                    if (geometries.Count > 0)
                    {
                        // Unions the bounding boxes of all geometries of the feature to get the
                        // zoom extent, starting from copies so the first geometry's box stays.
                        var lp = new Point(geometries[0].Geometry.BoundingBox.Low.X, geometries[0].Geometry.BoundingBox.Low.Y);
                        var hp = new Point(geometries[0].Geometry.BoundingBox.High.X, geometries[0].Geometry.BoundingBox.High.Y);
                        if (geometries.Count > 1)
                        {
                            for (int i = 1; i < geometries.Count; i++)
                            {

                                if (geometries[i].Geometry.BoundingBox.Low.X < lp.X)
                                {
                                    lp.X = geometries[i].Geometry.BoundingBox.Low.X;
                                }
                                if (geometries[i].Geometry.BoundingBox.Low.Y < lp.Y)
                                {
                                    lp.Y = geometries[i].Geometry.BoundingBox.Low.Y;
                                }
                                if (geometries[i].Geometry.BoundingBox.High.X > hp.X)
                                {
                                    hp.X = geometries[i].Geometry.BoundingBox.High.X;
                                }
                                if (geometries[i].Geometry.BoundingBox.High.Y > hp.Y)
                                {
                                    hp.Y = geometries[i].Geometry.BoundingBox.High.Y;
                                }
                            }
                        }
                        // The zoom option (1 = 100 %) scales the box about its centre.
                        double zoom = Properties.Settings.Default.Zoom;
                        // Example: a box 100 wide with zoom 1.2 gives dx 10, so the view spans -10
                        // to 110; zoom 1 leaves it as is, and a zoom below 1 shrinks it.
                        double dx = (hp.X - lp.X) * (zoom - 1) / 2;
                        double dy = (hp.Y - lp.Y) * (zoom - 1) / 2;
                        lp.X -= dx;
                        lp.Y -= dy;
                        hp.X += dx;
                        hp.Y += dy;
                        // A point has no useful extent, so the view is centred on it instead,
                        // with a size of 10 scaled by the zoom option.
                        if (geometries[0].Geometry.Type == GeometryType.GeometryType_Point)
                        {
                            // Only the first geometry's type is checked, so when a point comes
                            // first, the view centres on it even if other geometries follow.
                            var p = geometries[0].Geometry as IPoint;
                            AddIn.Host.Zoom(p, 10 * zoom, false);
                        }
                        else
                        {
                            AddIn.Host.Zoom(lp, hp);
                        }
                        // Every geometry of the member is highlighted, not only the one used for
                        // the zoom.
                        foreach (var item in f.Geometries)
                        {
                            AddIn.WFSmodel.Highlight(item.Geometry);
                        }
                    }
                }
            }
        }

        public GridView FeaturePropertyDescription
        {
            get
            {
                return featurePropertyDescription;
            }
        }
        private GridView featurePropertyDescription;

        public double Progress
        {
            get
            {
                return _Progress;
            }
            set
            {
                _Progress = value;
                OnPropertyChanged("Progress");
            }
        }
        private Dispatcher currentDispatcher;
        private double _Progress;
        public int Total { get; set; }

        /// <summary>
        /// Empties the table, queue and cache without removing drawn geometry, so the same Ids
        /// would be processed and drawn again on the next load.
        /// </summary>
        public void ClearCache() {
            featurePropertyData.Clear();
            FeatureMembers.Clear();
            cache.Clear();
            Total = 0;
        }
        /// <summary>
        /// Drops only the pending members; processed ones stay cached, drawn and listed, and a
        /// batch already scheduled finds the queue empty and ends the run.
        /// </summary>
        public void Clear()
        {
            FeatureMembers.Clear();
            Total = 0;
        }

        /// <summary>
        /// Like ClearCache, but it first removes each cached member's geometries from the model
        /// stored on that member.
        /// </summary>
        public void Delete() {
            featurePropertyData.Clear();
            FeatureMembers.Clear();
            Total = 0;
            foreach (var featureMember in cache.Values)
            {
                foreach (var geometry in featureMember.Geometries)
                {
                    featureMember.Model.RemoveGeometry(geometry.Geometry);
                }
            }
            cache.Clear();
        }

        /// <summary>
        /// Adds one table row per member, keyed by its Id, then fills the property columns,
        /// descending through nested properties.
        /// </summary>
        public void SetData(FeatureMember featureMember)
        {
            DataRow row = featurePropertyData.NewRow();
            row.SetField("GMLID", featureMember.Id);
            featurePropertyData.Rows.Add(row);
            foreach (var featureProperty in featureMember.FeatureProperties)
            {
                SetData(row, featureProperty);
            }
        }
        /// <summary>
        /// Each property writes to the column named by its own Path. Properties that share a path
        /// are joined with a blank line, so "A" then "B" gives "A\n\nB". A path with no column
        /// throws inside the try, which logs it and skips that property and its children.
        /// </summary>
        private void SetData(DataRow row, FeatureProperty item)
        {
            try
            {
                if (item.Content != null)
                {
                    var current_value = row[item.Path].ToString();
                    if (current_value == "")
                    {
                        row.SetField(item.Path, item.Content);
                    }
                    else
                    {
                        row.SetField(item.Path, current_value + "\n\n" + item.Content);
                    }
                }
                foreach (var item2 in item.FeatureProperties)
                {
                    SetData(row, item2);
                }
            }
            catch(Exception ex){
                AddIn.Host.WriteMessage(ex.Message, ex.StackTrace, MessagePriority.High);
            }
        }
    }
}
