/*
 * Binds one theme row for editing and keeps a host feature that describes how the theme draws. The
 * constructor writes defaults into null spacing, pattern and angle columns, maps the stored fill
 * and pattern numbers to enums, picks the level and asks the host to create the feature. After
 * that, the properties read and write the row directly and raise change notifications, but
 * HostFeature is not rebuilt. Colours become brushes through the host's colour lookup, and the
 * colour dialogs store a pick as R;G;B text. Option lists come from the shared LookUp instance.
 */
using System.Collections.Generic;
using Map.AddIn.WFS.Commands;
using Map.AddIn.WFS.Models;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace Map.AddIn.WFS.ViewModels
{
    public class ThemeViewModel : ViewModelBase
    {
        private DataSetConfiguration2.ThemeRow row;
        private ThemeGroupViewModel themeGroup;
        private DelegateCommand fillCommand;
        private DelegateCommand strokeCommand;
        private DelegateCommand removeThemeCommand;

        public ThemeViewModel(DataSetConfiguration2.ThemeRow row, ThemeGroupViewModel themeGroup)
        {
            this.row = row;
            this.themeGroup = themeGroup;
            // NoFill is the fallback, so a FillMode outside 0 to 2 keeps it.
            FillModeEnum fillMode = FillModeEnum.NoFill;
            // Only nulls are replaced: spacing 0.1, pattern mode 0, angles 45 and -45. Existing
            // values, zero included, are kept, and these writes land in the row.
            if (row.IsSpacingNull())
                row.Spacing = 0.1;
            if (row.IsSpacing2Null())
                row.Spacing2 = 0.1;
            if (row.IsPatternModeNull())
                row.PatternMode = 0;
            if (row.IsAngleNull())
                row.Angle = 45;
            if (row.IsAngle2Null())
                row.Angle2 = -45;
            string level;
            switch (FillMode)
            {
                case 0:
                    fillMode = FillModeEnum.NoFill;
                    break;
                case 1:
                    fillMode = FillModeEnum.Filled;
                    break;
                case 2:
                    fillMode = FillModeEnum.Opaque;
                    break;
                default:
                    break;
            }
            // The level defaults to the theme name and is replaced only by a Level column that is
            // non-null and non-empty. For example, Name "Roads" with Level "" gives "Roads".
            level = Name;
            if (!row.IsLevelNull())
                if (!string.IsNullOrEmpty(row.Level))
                    level = row.Level;

            // A PatternMode outside 0 to 3 keeps None.
            PatternModeEnum patternMode = PatternModeEnum.None;
            switch (PatternMode)
            {
                case 0:
                    patternMode = PatternModeEnum.None;
                    break;
                case 1:
                    patternMode = PatternModeEnum.Hatch;
                    break;
                case 2:
                    patternMode = PatternModeEnum.Arrow;
                    break;
                case 3:
                    patternMode = PatternModeEnum.Field;
                    break;
                default:
                    break;
            }
            // Every value is read once through the properties below, so later edits change the row
            // but not this feature. Justification goes as the text of its number, so 7 becomes
            // "7", and the three false arguments are fixed.
            this.HostFeature = AddIn.Host.CreateFeature(level, "", FillColor, Color, Transparency, Priority, LineStyle, LineWeight, fillMode, CellName, CellScale, Text, Font, TextStyle, TextHeight, TextWidth, Rotation, Justification.ToString(), OffsetX, OffsetY, Spacing, false, false, false, patternMode, Spacing2, Angle, Angle2);
            // The style feature's first data item, when there is one, is added to this feature's
            // data as well.
            if (themeGroup.Style.HostFeature.Data.Count > 0)
                this.HostFeature.Data.Add(themeGroup.Style.HostFeature.Data[0]);
        }

        /// <summary>
        /// Built once in the constructor; the property setters below never touch it.
        /// </summary>
        public IFeature HostFeature{get; set;}

        //Priperty 

        public ThemeGroupViewModel ThemeGroup { get { return themeGroup; } }

        public string Name
        {
            get { return row.Name; }
            set 
            {
                // Most string setters here ignore null, so a binding cannot store null through
                // them, while the numeric setters write any value.
                if (value != null)
                {
                    row.Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public string Level
        {
            get { return row.Level; }
            set 
            { 
                if (value != null)
                {
                    row.Level = value;
                    OnPropertyChanged("Level");
                }
            }
        }

        public string Value
        {
            get { return row.Value; }
            set
            {
                if (value != null)
                {
                    row.Value = value;
                    OnPropertyChanged("Value");
                }
            }
        }

        public string Minimum
        {
            get { return row.Minimum; }
            set
            {
                if (value != null)
                {
                    row.Minimum = value;
                    OnPropertyChanged("Minimum");
                }
            }
        }

        public string Maximum
        {
            get { return row.Maximum; }
            set
            {
                if (value != null)
                {
                    row.Maximum = value;
                    OnPropertyChanged("Maximum");
                }
            }
        }

        public string Color
        {
            get { return row.Color; }
            set 
            { 
                if (value != null)
                {
                    row.Color = value;
                    // Stroke is derived from Color, so its change is announced too, ahead of Color
                    // itself.
                    OnPropertyChanged("Stroke");
                    OnPropertyChanged("Color");
                }
            }
        }

        public Brush Stroke
        {
            get
            {
                // Computed on each read from the current Color text, with nothing cached.
                return GetBrush(Color);
            }
        }

        public Brush Fill
        {
            get
            {
                return GetBrush(FillColor);
            }
        }

        public string FillColor
        {
            get { return row.FillColor; }
            set
            {
                if (value != null)
                {
                    row.FillColor = value;
                    OnPropertyChanged("FillColor");
                    // Fill is announced after FillColor because it is derived from it.
                    OnPropertyChanged("Fill");
                }
            }
        }

        /// <summary>
        /// A fixed display thickness that is not stored in the row.
        /// </summary>
        public double StrokeThickness { get { return 2; } }

        //FillMode
        public int FillMode
        {
            get { return row.FillMode; }
            set 
            { 
                row.FillMode = value;
                OnPropertyChanged("FillMode");
            }
        }

        public int PatternMode
        {
            get { return row.PatternMode; }
            set
            {
                row.PatternMode = value;
                OnPropertyChanged("PatternMode");
            }
        }

        public string LineStyle
        {
            get { return row.LineStyle; }
            set 
            { 
                if (value != null)
                {
                    row.LineStyle = value;
                    OnPropertyChanged("LineStyle");
                }
            }
        }

        public int LineWeight
        {
            get { return row.LineWeight; }
            set 
            { 
                row.LineWeight = value;
                OnPropertyChanged("LineWeight");
            }
        }

        public double Transparency
        {
            get { return row.Transparency; }
            set 
            { 
                row.Transparency = value;
                OnPropertyChanged("Transparency");
            }
        }

        public double Priority
        {
            get { return row.Priority; }
            set 
            { 
                row.Priority = value;
                OnPropertyChanged("Priority");
            }
        }

        public string CellName
        {
            get { return row.CellName; }
            set 
            { 
                if (value != null)
                {
                    row.CellName = value;
                    OnPropertyChanged("CellName");
                }
            }
        }

        public double CellScale
        {
            get { return row.CellScale; }
            set 
            { 
                row.CellScale = value;
                OnPropertyChanged("CellScale");
            }
        }

        public List<LookUp.FillMode> FillModes {
            get
            {
                // Every theme binds to the same shared lists from LookUp.Instance.
                return LookUp.Instance.FillModes;
            }
        }

        public List<LookUp.FillMode> PatternModes
        {
            get
            {
                return LookUp.Instance.PatternModes;
            }
        }

        public ObservableCollection<LineStyleViewModel> LineStyles
        {
            get 
            {
                return LookUp.Instance.LineStyles;
            }
        }

        public ObservableCollection<LineWeightViewModel> LineWeights
        {
            get 
            {
                return LookUp.Instance.LineWeights;
            }
        }

        public string TextStyle
        {
            get { return row.TextStyle; }
            set 
            {
                if (value != null)
                {
                    row.TextStyle = value;
                    OnPropertyChanged("TextStyle");
                }
            }
        }

        public List<string> TextStyles
        {
            get
            {
                return LookUp.Instance.TextStyles;
            }
        }
        //Font
        public string Font
        {
            get { return row.Font; }
            set 
            {
                if (value != null)
                {
                    row.Font = value;
                    OnPropertyChanged("Font");
                }
            }
        }

        public ObservableCollection<FontViewModel> Fonts
        {
            get
            {
                return LookUp.Instance.Fonts;
            }
        }

        //Justification
        public int Justification
        {
            get { return row.Justification; }
            set 
            { 
                row.Justification = value;
                OnPropertyChanged("Justification");
            }
        }

        public ObservableCollection<JustificationViewModel> Justifications
        {
            get
            {
                return LookUp.Instance.Justifications;
            }
        }

        public string Rotation
        {
            get { return row.Rotation; }
            set 
            { 
                // Unlike most string setters here there is no null check, so a null from the
                // binding goes into the row; Text behaves the same way.
                row.Rotation = value;
                OnPropertyChanged("Rotation");
            }
        }
        //Text
        public string Text
        {
            get { return row.Text; }
            set 
            { 
                row.Text = value;
                OnPropertyChanged("Text");
            }
        }

        public double TextHeight
        {
            get { return row.TextHeight; }
            set 
            { 
                row.TextHeight = value;
                OnPropertyChanged("TextHeight");
            }
        }

        public double TextWidth
        {
            get { return row.TextWidth; }
            set 
            { 
                row.TextWidth = value;
                OnPropertyChanged("TextWidth");
            }
        }

        public double OffsetX
        {
            get { return row.OffsetX; }
            set 
            { 
                row.OffsetX = value;
                OnPropertyChanged("OffsetX");
            }
        }

        public double OffsetY
        {
            get { return row.OffsetY; }
            set 
            { 
                row.OffsetY = value;
                OnPropertyChanged("OffsetY");
            }
        }

        public double Spacing
        {
            get { return row.Spacing; }
            set 
            { 
                row.Spacing = value;
                OnPropertyChanged("Spacing");
            }
        }

        public double Spacing2
        {
            get { return row.Spacing2; }
            set 
            { 
                row.Spacing2 = value;
                OnPropertyChanged("Spacing2");
            }
        }

        public double Angle
        {
            get { return row.Angle; }
            set 
            { 
                row.Angle = value;
                OnPropertyChanged("Angle");
            }
        }

        public double Angle2
        {
            get { return row.Angle2; }
            set 
            { 
                row.Angle2 = value;
                OnPropertyChanged("Angle2");
            }
        }

        /// <summary>
        /// Gives callers the wrapped row itself, so changes made through it skip the notifications
        /// these setters raise.
        /// </summary>
        public DataSetConfiguration2.ThemeRow Row { get { return row; } }
        //Color
        private System.Drawing.Color GetColor(string rgb)
        {
            System.Drawing.ColorConverter converter = new System.Drawing.ColorConverter();
            return (System.Drawing.Color)converter.ConvertFromString(AddIn.Host.GetColor(rgb));
        }
        /// <summary>
        /// The same host conversion, parsed instead by the WPF ColorConverter into a new
        /// SolidColorBrush on every call.
        /// </summary>
        public Brush GetBrush(string rgb)
        {
            var b = new SolidColorBrush((Color)ColorConverter.ConvertFromString(AddIn.Host.GetColor(rgb)));
            return b;
        }
        //FillColor
        public ICommand FillCommand
        {
            get 
            {
                // Created on first read and reused afterwards.
                if (fillCommand == null)
                    fillCommand = new DelegateCommand(DoFillColor);

                return fillCommand;
            }
        }
        //LineColor
        public ICommand StrokeCommand
        {
            get 
            {
                if (strokeCommand == null)
                    strokeCommand = new DelegateCommand(DoLineColor);
                
                return strokeCommand;
            }
        }
        //FillColor
        private void DoFillColor()
        {
            // Opens a modal WinForms colour dialog preset to the current fill.
            System.Windows.Forms.ColorDialog dialog = new System.Windows.Forms.ColorDialog();
            dialog.Color = GetColor(FillColor);
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Saved as decimal R;G;B, so red 255, green 128 and blue 0 give "255;128;0", and
                // the alpha channel is dropped. The setter raises FillColor and Fill.
                FillColor = dialog.Color.R.ToString() + ";" + dialog.Color.G.ToString() + ";" + dialog.Color.B.ToString();
                OnPropertyChanged("Fill");
            }
            // Disposed whether OK or Cancel was chosen.
            dialog.Dispose();
        }

        private void DoLineColor()
        {
            // Works like DoFillColor, applied to the line colour and Stroke.
            System.Windows.Forms.ColorDialog dialog = new System.Windows.Forms.ColorDialog();
            dialog.Color = GetColor(Color);
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Color = dialog.Color.R.ToString() + ";" + dialog.Color.G.ToString() + ";" + dialog.Color.B.ToString();
                OnPropertyChanged("Stroke");
            }
            dialog.Dispose();
        }
        //RemoveThemeCommand
        public ICommand RemoveThemeCommand
        {
            get
            {
                if (removeThemeCommand == null)
                    removeThemeCommand = new DelegateCommand(RemoveTheme);

                return removeThemeCommand;
            }
        }
        

        private void RemoveTheme()
        {
            // Removes the row from the theme table first, then drops this view model from its
            // group's Themes so the bound list updates; HostFeature is left as it is.
            ThemeGroup.Style.LayerFeatureType.Layer.Parent.Source.Theme.RemoveThemeRow(row);
            ThemeGroup.Themes.Remove(this);
        }
    }

}
