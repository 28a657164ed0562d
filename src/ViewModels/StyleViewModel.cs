/*
 * Turns one style row into an editable, bindable style, and during construction also into a host
 * feature. The constructor finds the row's geometry among the feature type's geometries, fills
 * unset row columns with defaults, and maps stored integer codes to fill and pattern enums. It
 * then calls the host to create the feature, attaching the geometry's feature tag set when
 * attributes are saved as a tag set. Most properties read and write the row directly and also
 * raise related notifications such as Stroke and Fill. Commands open colour dialogs, remove the
 * style, or add a theme group to both the data table and this view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media;
using Map.AddIn.WFS.Commands;
using static Map.AddIn.WFS.Models.DataSetConfiguration2;
using System.Collections.ObjectModel;
using System.Windows;

namespace Map.AddIn.WFS.ViewModels
{
    public class StyleViewModel : ViewModelBase
    {
        /// <summary>
        /// Most data properties below read or write this row directly, so an edit lands in the row
        /// at once.
        /// </summary>
        private StyleRow row;
        private AttributeViewModel currentGeometry;
        private DelegateCommand fillCommand, strokeCommand, removeStyleCommand, addThemeGroupCommand;

        public LayerFeatureTypeViewModel LayerFeatureType { get; private set; }
        public bool IsCustomText { get; private set; }

        /// <summary>
        /// The ShowAs choices offered for binding, filled at the end of the constructor.
        /// </summary>
        List<string> showAss = new List<string>();
        ObservableCollection<ThemeGroupViewModel> themeGroups = new ObservableCollection<ThemeGroupViewModel>();
        ObservableCollection<StyleViewModel> styles = new ObservableCollection<StyleViewModel>();
        ObservableCollection<AttributeViewModel> geometries = new ObservableCollection<AttributeViewModel>();

        /// <summary>
        /// The steps run in a fixed order: geometries are gathered and resolved before the text
        /// check that uses them, and defaults are written before the property reads that are passed
        /// to CreateFeature.
        /// </summary>
        public StyleViewModel(StyleRow row, LayerFeatureTypeViewModel layerFeatureType)
        {
            this.IsCustomText = true;
            this.LayerFeatureType = layerFeatureType;
            this.row = row;

            foreach (AttributeViewModel i in LayerFeatureType.FeatureType.GetGeometries())
            {
                geometries.Add(i);
            }

            // When the row has no geometry yet, the first geometry found is stored in the row, so
            // the loop that follows resolves it.
            if (row.IsGeometryNull() && geometries.Count > 0)
                row.Geometry = geometries[0].Id;

            // currentGeometry stays null when there are no geometries or when the row names a
            // geometry that is not in the list. In that case the text check and the tag-set step
            // below are skipped.
            foreach (AttributeViewModel geometry in geometries)
            {
                if (!row.IsGeometryNull() && geometry.Id == row.Geometry)
                {
                    currentGeometry = geometry;
                    break;
                }
            }

            if (currentGeometry != null)
            {
                // Text counts as custom only when it is neither "<None>" nor equal to the Path of
                // any attribute of the geometry's feature. A Text equal to one of those paths
                // clears the flag.
                foreach (AttributeViewModel att in currentGeometry.Feature.AttributeList)
                {
                    if (row.Text == "<None>" || att.Path == row.Text)
                    {
                        IsCustomText = false;
                    }
                }
            }

            // The defaults are written into the row itself, so they stay with the row and are what
            // CreateFeature receives; columns that already hold values are left alone.
            if (row.IsSpacingNull()) row.Spacing = 0.1;
            if (row.IsSpacing2Null()) row.Spacing2 = 0.1;
            if (row.IsPatternModeNull()) row.PatternMode = 0;
            if (row.IsAngleNull()) row.Angle = 45;
            if (row.IsAngle2Null()) row.Angle2 = -45;
            if (row.IsTextStyleNull()) row.TextStyle = "<None>";
            if (row.IsFontNull()) row.Font = "Arial";

            //Fill mode
            FillModeEnum fillMode = FillModeEnum.Constant;
            // FillMode values 0, 1 and 2 map to Constant, Hollow and Opaque; any other stored
            // value keeps Constant.
            switch (this.FillMode)
            {
                case 0:
                    fillMode = FillModeEnum.Constant;
                    break;
                case 1:
                    fillMode = FillModeEnum.Hollow;
                    break;
                case 2:
                    fillMode = FillModeEnum.Opaque;
                    break;
            }

            //Level
            string level = this.Name;
            // The level falls back to the style name when the row's level is null or empty; for
            // example, Level "" with Name "Roads" gives "Roads".
            if (!row.IsLevelNull() && !String.IsNullOrEmpty(row.Level))
            {
                level = row.Level;
            }

            //Pattern Mode
            PatternModeEnum patternMode = PatternModeEnum.None;
            // PatternMode values 0 to 3 map to None, Dot, Line and Grid; any other value stays
            // None.
            switch (this.PatternMode)
            {
                case 0:
                    patternMode = PatternModeEnum.None;
                    break;
                case 1:
                    patternMode = PatternModeEnum.Dot;
                    break;
                case 2:
                    patternMode = PatternModeEnum.Line;
                    break;
                case 3:
                    patternMode = PatternModeEnum.Grid;
                    break;
            }

            //Assign Host
            IHost host = AddIn.Host;

            //Building Host Feature
            this.HostFeature = host.CreateFeature(level, "", this.FillColor, this.Color, this.Transparency, this.Priority, this.LineStyle, this.LineWeight, fillMode, this.CellName, this.CellScale,
                this.Text, this.Font, this.TextStyle, this.TextHeight, this.TextWidth, this.Rotation, this.Justification.ToString(), this.OffsetX, this.OffsetY, this.Spacing, false, false, false, patternMode, this.Spacing2, this.Angle, this.Angle2);

            // Saving as TagSet adds the tag set of the resolved geometry's feature; with no resolved
            // geometry there is none to add.
            if (this.LayerFeatureType.SaveAttributes == "TagSet" && this.currentGeometry != null)
            {
                // The DataItem passed is the one that FeatureViewModel.TagSet holds, not a new one
                // built here.
                DataItem TagSet = this.currentGeometry.Feature.TagSet;
                this.HostFeature.AddData(TagSet);
            }

            // Each theme group row of this style becomes a child view model that is given this
            // style.
            foreach (ThemeGroupRow themeGroup in this.row.GetThemeGroupRows())
            {
                this.themeGroups.Add(new ThemeGroupViewModel(themeGroup, this));
            }

            this.showAss.Add("Polygon");
            this.showAss.Add("Line");
            this.showAss.Add("Point");
            this.showAss.Add("Text");
        }

        public ObservableCollection<StyleViewModel> Styles { get { return styles; } }
        public ObservableCollection<ThemeGroupViewModel> ThemeGroups { get { return themeGroups; } }
        public IFeature HostFeature { get; set; }
        /// <summary>
        /// String setters in this class ignore null and leave the row unchanged.
        /// </summary>
        public string Name { get { return row.Name; } set { if (value != null) { row.Name = value; OnPropertyChanged("Name"); } } }
        public string Level { get { return row.Level; } set { if (value != null) { row.Level = value; OnPropertyChanged("Level"); } } }
        /// <summary>
        /// Changing Color also raises Stroke, because Stroke is computed from Color on each read;
        /// FillColor likewise raises Fill.
        /// </summary>
        public string Color { get { return row.Color; } set { if (value != null) { row.Color = value; OnPropertyChanged("Color"); OnPropertyChanged("Stroke"); } } }
        public string Description { get; set; }
        /// <summary>
        /// A new brush is built on every read by converting the stored colour string through the
        /// host.
        /// </summary>
        public Brush Stroke { get { return GetBrush(this.Color); } }
        public Brush Fill { get { return GetBrush(this.FillColor); } }
        public string FillColor { get { return row.FillColor; } set { if (value != null) { row.FillColor = value; OnPropertyChanged("Fill"); OnPropertyChanged("FillColor"); } } }
        /// <summary>
        /// A fixed width for the stroke preview; it is not stored in the row.
        /// </summary>
        public double StrokeThickness { get { return 2; } }
        public int FillMode { get { return row.FillMode; } set { row.FillMode = value; OnPropertyChanged("FillMode"); } }
        public int PatternMode { get { return row.PatternMode; } set { row.PatternMode = value; OnPropertyChanged("PatternMode"); } }
        public string LineStyle { get { return row.LineStyle; } set { if (value != null) { row.LineStyle = value; OnPropertyChanged("LineStyle"); } } }
        public int LineWeight { get { return row.LineWeight; } set { row.LineWeight = value; OnPropertyChanged("LineWeight"); } }
        public double Transparency { get { return row.Transparency; } set { row.Transparency = value; OnPropertyChanged("Transparency"); } }
        public double Priority { get { return row.Priority; } set { row.Priority = value; OnPropertyChanged("Priority"); } }

        public string CellName { get { return row.CellName; } set { if (value != null) { row.CellName = value; OnPropertyChanged("CellName"); } } }
        public double CellScale { get { return row.CellScale; } set { row.CellScale = value; OnPropertyChanged("CellScale"); } }
        public List<Map.AddIn.WFS.ViewModels.LookUp.FillMode> FillModes { get { return LookUp.Instance.FillModes; } }
        public List<Map.AddIn.WFS.ViewModels.LookUp.FillMode> PatternModes { get { return LookUp.Instance.PatternModes; } }
        public ObservableCollection<AttributeViewModel> Geometries
        {
            get
            {
                return geometries;
            }
        }

        /// <summary>
        /// Both branches store the new id and point currentGeometry at the last matching entry in
        /// Geometries; with no match, the previous geometry stays current. Setting the id that is
        /// already stored raises no notifications.
        /// </summary>
        public Guid Geometry
        {
            get
            {
                return row.Geometry;
            }
            set
            {
                if (row.IsGeometryNull())
                {
                    row.Geometry = value;
                    foreach (AttributeViewModel i in geometries)
                    {
                        if (i.Id == value)
                        {
                            currentGeometry = i;
                        }
                    }
                    OnPropertyChanged("Geometry");
                    OnPropertyChanged("CurrentGeometry");
                }
                else if (row.Geometry != value)
                {
                    row.Geometry = value;
                    foreach (AttributeViewModel i in geometries)
                    {
                        if (i.Id == value)
                        {
                            currentGeometry = i;
                        }
                    }
                    OnPropertyChanged("Geometry");
                    OnPropertyChanged("CurrentGeometry");
                }
            }
        }

        public AttributeViewModel CurrentGeometry { get { return currentGeometry; } }

        public System.Collections.ObjectModel.ObservableCollection<LineStyleViewModel> LineStyles { get { return Map.AddIn.WFS.ViewModels.LookUp.Instance.LineStyles; } }
        public System.Collections.ObjectModel.ObservableCollection<LineWeightViewModel> LineWeights { get { return Map.AddIn.WFS.ViewModels.LookUp.Instance.LineWeights; } }

        public StyleRow Row { get { return row; } }
        public string TextStyle { get { return row.TextStyle; } set { if (value != null) { row.TextStyle = value; OnPropertyChanged("TextStyle"); } } }
        public double Spacing { get { return row.Spacing; } set { row.Spacing = value; OnPropertyChanged("Spacing"); } }
        public double Spacing2 { get { return row.Spacing2; } set { row.Spacing2 = value; OnPropertyChanged("Spacing2"); } }

        public double Angle { get { return row.Angle; } set { row.Angle = value; OnPropertyChanged("Angle"); } }
        public double Angle2 { get { return row.Angle2; } set { row.Angle2 = value; OnPropertyChanged("Angle2"); } }

        public List<string> TextStyles { get { return LookUp.Instance.TextStyles; } }

        public string Font
        {
            get { return row.Font; }
            set
            {
                if (value != null) { row.Font = value; OnPropertyChanged("Font"); }
            }
        }
        public System.Collections.ObjectModel.ObservableCollection<FontViewModel> Fonts { get { return Map.AddIn.WFS.ViewModels.LookUp.Instance.Fonts; } }
        public int Justification { get { return row.Justification; } set { row.Justification = value; OnPropertyChanged("Justification"); } }
        public System.Collections.ObjectModel.ObservableCollection<JustificationViewModel> Justifications { get { return Map.AddIn.WFS.ViewModels.LookUp.Instance.Justifications; } }
        /// <summary>
        /// Unlike the other string setters, Rotation and Text reject only the empty string, so a
        /// null value is written to the row.
        /// </summary>
        public string Rotation { get { return row.Rotation; } set { if (value != "") { row.Rotation = value; OnPropertyChanged("Rotation"); } } }
        public string Text
        {
            get
            {
                return row.Text;
            }
            set
            {
                if (value != "") { row.Text = value; OnPropertyChanged("Text"); }
            }
        }
        public double TextHeight { get { return row.TextHeight; } set { row.TextHeight = value; OnPropertyChanged("TextHeight"); } }
        public double TextWidth { get { return row.TextWidth; } set { row.TextWidth = value; OnPropertyChanged("TextWidth"); } }
        public double OffsetX { get { return row.OffsetX; } set { row.OffsetX = value; OnPropertyChanged("OffsetX"); } }
        public double OffsetY { get { return row.OffsetY; } set { row.OffsetY = value; OnPropertyChanged("OffsetY"); } }

        /// <summary>
        /// AddIn.Host.GetColor translates the stored colour string into text the converter can
        /// parse. This method yields a WinForms colour for the dialog, and GetBrush below yields a
        /// WPF brush for binding.
        /// </summary>
        private System.Drawing.Color GetColor(string rgb)
        {
            System.Drawing.ColorConverter colorConverter = new System.Drawing.ColorConverter();
            return (System.Drawing.Color)colorConverter.ConvertFromString(AddIn.Host.GetColor(rgb));
        }

        public Brush GetBrush(string rgb)
        {
            return new SolidColorBrush((Color)ColorConverter.ConvertFromString(AddIn.Host.GetColor(rgb)));
        }

        public ICommand FillCommand
        {
            get
            {
                if (fillCommand == null)
                {
                    fillCommand = new DelegateCommand(DoFillColor);
                }
                return fillCommand;
            }
        }

        public ICommand StrokeCommand
        {
            get
            {
                if (strokeCommand == null)
                {
                    strokeCommand = new DelegateCommand(DoLineColor);
                }
                return strokeCommand;
            }
        }

        /// <summary>
        /// The dialog starts from the current fill colour. On OK, the choice is stored as decimal
        /// "R;G;B" channels (R 255, G 165, B 0 gives "255;165;0") through the FillColor setter, so
        /// the Fill and FillColor notifications are raised. Cancel leaves the colour unchanged.
        /// </summary>
        private void DoFillColor()
        {
            System.Windows.Forms.ColorDialog colorDialog = new System.Windows.Forms.ColorDialog();
            colorDialog.Color = GetColor(FillColor);
            if (colorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                FillColor = colorDialog.Color.R.ToString() + ";" + colorDialog.Color.G.ToString() + ";" + colorDialog.Color.B.ToString();
                OnPropertyChanged("Fill");
            }
            colorDialog.Dispose();
        }

        /// <summary>
        /// Works like the fill dialog but for the line colour, which is stored through Color so
        /// Stroke is refreshed.
        /// </summary>
        private void DoLineColor()
        {
            System.Windows.Forms.ColorDialog colorDialog = new System.Windows.Forms.ColorDialog();
            colorDialog.Color = GetColor(Color);
            if (colorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Color = colorDialog.Color.R.ToString() + ";" + colorDialog.Color.G.ToString() + ";" + colorDialog.Color.B.ToString();
                OnPropertyChanged("Stroke");
            }
            colorDialog.Dispose();
        }

        public ICommand RemoveStyleCommand
        {
            get
            {
                if (removeStyleCommand == null)
                {
                    removeStyleCommand = new DelegateCommand(RemoveStyle);
                }
                return removeStyleCommand;
            }
        }

        /// <summary>
        /// The row is removed from the Style table first, then this view model is removed from the
        /// owning layer feature type's Styles collection.
        /// </summary>
        private void RemoveStyle()
        {
            this.LayerFeatureType.Layer.Parent.Source.Style.RemoveStyleRow(this.row);
            this.LayerFeatureType.Styles.Remove(this);
        }

        public ICommand AddThemeGroupCommand
        {
            get
            {
                if (addThemeGroupCommand == null)
                {
                    addThemeGroupCommand = new DelegateCommand(AddThemeGroup);
                }
                return addThemeGroupCommand;
            }
        }

        /// <summary>
        /// The new row gets a fresh Guid and is linked to this style through StyleId before it is
        /// added to the ThemeGroup table. The view model is added last, once the row is in the
        /// table.
        /// </summary>
        private void AddThemeGroup()
        {
            ThemeGroupRow themeGroupRow = this.LayerFeatureType.Layer.Parent.Source.ThemeGroup.NewThemeGroupRow();
            themeGroupRow.Id = Guid.NewGuid();
            themeGroupRow.StyleId = this.row.Id;
            themeGroupRow.Name = "New Theme Group";
            this.LayerFeatureType.Layer.Parent.Source.ThemeGroup.AddThemeGroupRow(themeGroupRow);
            this.themeGroups.Add(new ThemeGroupViewModel(themeGroupRow, this));
        }

        /// <summary>
        /// Setting ShowAs also raises the four ShowAs notifications so each panel's visibility is
        /// read again.
        /// </summary>
        public string ShowAs
        {
            get
            {
                return row.ShowAs;
            }
            set
            {
                if (value != null)
                {
                    row.ShowAs = value;
                    OnPropertyChanged("ShowAs");
                    OnPropertyChanged("ShowAsPolygon");
                    OnPropertyChanged("ShowAsLine");
                    OnPropertyChanged("ShowAsPoint");
                    OnPropertyChanged("ShowAsText");
                }
            }
        }

        /// <summary>
        /// Visible when the style has no theme groups or when any group's Mode differs from 2;
        /// collapsed only when every group has Mode 2.
        /// </summary>
        public Visibility ShowStyle
        {
            get
            {
                if (row.GetThemeGroupRows().Length > 0)
                {
                    foreach (ThemeGroupRow themeGroup in row.GetThemeGroupRows())
                    {
                        if (themeGroup.Mode != 2)
                            return Visibility.Visible;
                    }
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Visible only when at least one theme group has Mode 2. With modes 2 and 0, both this and
        /// ShowStyle are visible; with only Mode 2 groups, only this one is.
        /// </summary>
        public Visibility ShowThemeGroup
        {
            get
            {
                if (row.GetThemeGroupRows().Length > 0)
                {
                    foreach(ThemeGroupRow themeGroup in row.GetThemeGroupRows())
                    {
                        if (themeGroup.Mode == 2)
                            return Visibility.Visible;
                    }
                }
                return Visibility.Collapsed;
            }
        }

        public List<string> ShowAss
        {
            get { return showAss; }
        }

        /// <summary>
        /// Each ShowAs visibility is Visible only when the row's ShowAs equals its own text
        /// exactly, including case, so at most one of the four is visible at a time.
        /// </summary>
        public Visibility ShowAsPolygon
        {
            get
            {
                if ("Polygon" == row.ShowAs)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public Visibility ShowAsLine
        {
            get
            {
                if ("Line" == row.ShowAs)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }
        public Visibility ShowAsPoint
        {
            get
            {
                if ("Point" == row.ShowAs)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }
        public Visibility ShowAsText
        {
            get
            {
                if ("Text" == row.ShowAs)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }
    }
}
