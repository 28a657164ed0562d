// A stand-in for the Map host, for running the add-in here: the host itself, which reads its
// variables from the environment, prints messages to the console and serves the models, resources
// and transformations that the program registers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Map;
using Box = Map.AddIn.WFS.Models.Box;
using Point = Map.AddIn.WFS.Models.Point;

namespace MapHost
{
    /// <summary>
    /// A plain host: one active model, more models made by CreateModel, variables from the
    /// environment (an unset one reads as ""), messages on the console.
    /// </summary>
    public class Host : IHost
    {
        /// <summary>The view extent's variable, "minx,miny,maxx,maxy".</summary>
        public const string ExtentVariable = "MAPHOST_EXTENT";

        /// <summary>The fence extent's variable, "minx,miny,maxx,maxy".</summary>
        public const string FenceVariable = "MAPHOST_FENCE";

        /// <summary>The view extent used when MAPHOST_EXTENT is unset.</summary>
        public const string DefaultExtent = "720000,6170000,721000,6171000";

        private readonly Dictionary<string, List<IDataItem>> resources = new Dictionary<string, List<IDataItem>>();
        private bool autoRefresh;

        public Host(string fileName, ICoordinateSystem coordinateSystem)
        {
            FileName = fileName;
            ActiveModel = new Model("Default", coordinateSystem);
            Models.Add(ActiveModel);
        }

        public event EventHandler<RefreshedEventArgs> AutoRefreshed;
        public event EventHandler<RefreshedEventArgs> Refreshed;
#pragma warning disable CS0067 // This host never changes its file or its active model.
        public event EventHandler<ModelEventArgs> ModelChanged;
        public event EventHandler<ModelEventArgs> FileChanged;
#pragma warning restore CS0067

        /// <summary>Setting it raises AutoRefreshed.</summary>
        public bool AutoRefresh
        {
            get { return autoRefresh; }
            set
            {
                autoRefresh = value;
                AutoRefreshed?.Invoke(this, new RefreshedEventArgs());
            }
        }

        public IModel ActiveModel { get; }
        public IList<IModel> Models { get; } = new List<IModel>();
        public string FileName { get; }
        public IList<IScale> Scales { get; } = new List<IScale>();
        public IList<ITransformation> Transformations { get; } = new List<ITransformation>();

        /// <summary>
        /// Registers a resource that GetResourceList serves for the folder with that name and
        /// content (the content is "" except for "Cells", where it is the cell library's name).
        /// </summary>
        public void AddResource(string folderName, string folderContent, string name, string content)
        {
            string key = folderName + "|" + folderContent;
            if (!resources.ContainsKey(key))
            {
                resources[key] = new List<IDataItem>();
            }
            resources[key].Add(new DataItem(name, content, DataItemType.Node));
        }

        public IList<IDataItem> GetResourceList(IDataItem folder)
        {
            List<IDataItem> list;
            return resources.TryGetValue(folder.Name + "|" + folder.Content, out list) ? list : new List<IDataItem>();
        }

        public IModel CreateModel(string modelName)
        {
            IModel model = new Model(modelName, ActiveModel.CurrentCoordinateSystem);
            Models.Add(model);
            return model;
        }

        public void DeleteModel(string modelName)
        {
            foreach (IModel model in Models.Where(m => m.Name == modelName).ToList())
            {
                Models.Remove(model);
            }
        }

        public string ReadVariable(string name)
        {
            return Environment.GetEnvironmentVariable(name) ?? "";
        }

        public void WriteMessage(string message, string details, MessagePriority priority)
        {
            Console.WriteLine("  host message [" + priority + "] " + message);
            if (!string.IsNullOrEmpty(details))
            {
                Console.WriteLine("    details: " + details.Replace("\n", "\n    "));
            }
        }

        public void Refresh()
        {
            Refreshed?.Invoke(this, new RefreshedEventArgs());
        }

        /// <summary>
        /// Turns stored "R;G;B" text into "#RRGGBB"; any other text is returned as it is.
        /// </summary>
        public string GetColor(string rgb)
        {
            string[] parts = (rgb ?? "").Split(';');
            if (parts.Length != 3)
            {
                return rgb;
            }
            return "#" + string.Concat(parts.Select(p => byte.Parse(p.Trim(), CultureInfo.InvariantCulture).ToString("X2")));
        }

        /// <summary>The view extent from MAPHOST_EXTENT, else DefaultExtent.</summary>
        public IBox GetExtent()
        {
            return ReadBox(ExtentVariable, DefaultExtent);
        }

        /// <summary>The fence extent from MAPHOST_FENCE, else the view extent.</summary>
        public IBox GetExtentFromFence()
        {
            string view = ReadVariable(ExtentVariable);
            return ReadBox(FenceVariable, view == "" ? DefaultExtent : view);
        }

        public void Zoom(IPoint low, IPoint high)
        {
            Console.WriteLine("  host zoom to " + low.X + "," + low.Y + " - " + high.X + "," + high.Y);
        }

        public void Zoom(IPoint center, double size, bool flag)
        {
            Console.WriteLine("  host zoom to " + center.X + "," + center.Y + " size " + size);
        }

        public IFeature CreateFeature(string level, string name, string fillColor, string color,
            double transparency, double priority, string lineStyle, int lineWeight,
            FillModeEnum fillMode, string cellName, double cellScale, string text, string font,
            string textStyle, double textHeight, double textWidth, string rotation,
            string justification, double offsetX, double offsetY, double spacing,
            bool flag1, bool flag2, bool flag3, PatternModeEnum patternMode, double spacing2,
            double angle, double angle2)
        {
            return new Feature
            {
                Level = level, Name = name, FillColor = fillColor, Color = color,
                Transparency = transparency, Priority = priority, LineStyle = lineStyle,
                LineWeight = lineWeight, FillMode = fillMode, CellName = cellName,
                CellScale = cellScale, Text = text, Font = font, TextStyle = textStyle,
                TextHeight = textHeight, TextWidth = textWidth, Rotation = rotation,
                Justification = justification, OffsetX = offsetX, OffsetY = offsetY,
                Spacing = spacing, Flag1 = flag1, Flag2 = flag2, Flag3 = flag3,
                PatternMode = patternMode, Spacing2 = spacing2, Angle = angle, Angle2 = angle2
            };
        }

        /// <summary>
        /// Reads "minx,miny,maxx,maxy" from a variable, or from the given text when it is unset.
        /// </summary>
        private IBox ReadBox(string variable, string unset)
        {
            string text = ReadVariable(variable);
            double[] v = (text == "" ? unset : text).Split(',')
                .Select(s => double.Parse(s.Trim(), CultureInfo.InvariantCulture)).ToArray();
            if (v.Length != 4)
            {
                throw new FormatException(variable + " must be \"minx,miny,maxx,maxy\", not \"" + text + "\".");
            }
            return new Box(new Point(v[0], v[1]), new Point(v[2], v[3]));
        }
    }
}
