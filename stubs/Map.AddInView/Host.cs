// Stand-in for the Map host's add-in contract (Map.AddInView): the host, its drawing models,
// features, data items, coordinate systems and events, as far as the WFS add-in uses them.
using System;
using System.Collections.Generic;

namespace Map
{
    public enum MessagePriority
    {
        None,
        Low,
        Warning,
        High,
        Error,
        Critical
    }

    /// <summary>
    /// The kind of a data item. DataItem_Folder is another name for folder.
    /// </summary>
    public enum DataItemType
    {
        folder = 0,
        DataItem_Folder = folder,
        Node,
        Attribute,
        Tag,
        UserData
    }

    /// <summary>
    /// Fill modes, numbered as the styles store them; the names that callers give to one number
    /// share it.
    /// </summary>
    public enum FillModeEnum
    {
        NoFill = 0,
        Constant = NoFill,
        FillMode_None = NoFill,
        Filled = 1,
        Hollow = Filled,
        Opaque = 2
    }

    /// <summary>
    /// Pattern modes, numbered as the styles store them; the names that callers give to one
    /// number share it.
    /// </summary>
    public enum PatternModeEnum
    {
        None = 0,
        PatternMode_SameLineWidth = None,
        Dot = 1,
        Hatch = Dot,
        Line = 2,
        Arrow = Line,
        Grid = 3,
        Field = Grid
    }

    /// <summary>
    /// The running host: its models, variables, messages, resources and view.
    /// </summary>
    public interface IHost
    {
        event EventHandler<RefreshedEventArgs> AutoRefreshed;
        event EventHandler<RefreshedEventArgs> Refreshed;
        event EventHandler<ModelEventArgs> ModelChanged;
        event EventHandler<ModelEventArgs> FileChanged;

        bool AutoRefresh { get; set; }
        IModel ActiveModel { get; }
        IList<IModel> Models { get; }
        string FileName { get; }
        IList<IScale> Scales { get; }
        IList<ITransformation> Transformations { get; }

        IModel CreateModel(string modelName);
        void DeleteModel(string modelName);
        string ReadVariable(string name);
        void WriteMessage(string message, string details, MessagePriority priority);
        void Refresh();

        /// <summary>The colour text (for example "#RRGGBB") of a stored colour.</summary>
        string GetColor(string rgb);

        IBox GetExtent();
        IBox GetExtentFromFence();
        IList<IDataItem> GetResourceList(IDataItem folder);
        void Zoom(IPoint low, IPoint high);
        void Zoom(IPoint center, double size, bool flag);

        /// <summary>
        /// A drawing feature (symbology) for geometries. flag1, flag2 and flag3 are false at
        /// every caller.
        /// </summary>
        IFeature CreateFeature(string level, string name, string fillColor, string color,
            double transparency, double priority, string lineStyle, int lineWeight,
            FillModeEnum fillMode, string cellName, double cellScale, string text, string font,
            string textStyle, double textHeight, double textWidth, string rotation,
            string justification, double offsetX, double offsetY, double spacing,
            bool flag1, bool flag2, bool flag3, PatternModeEnum patternMode, double spacing2,
            double angle, double angle2);
    }

    /// <summary>
    /// A drawing model that geometries are added to.
    /// </summary>
    public interface IModel
    {
        event EventHandler<CoordinateSystemChangedEventArgs> CoordinateSystemChanged;
        event EventHandler<ModelEventArgs> ScaleChanged;
        event EventHandler<ModelEventArgs> UseAnnotationScaleChanged;

        string Name { get; }
        ICoordinateSystem CurrentCoordinateSystem { get; set; }
        double Scale { get; set; }
        bool UseAnnotationScale { get; set; }

        void AddGeometry(IGeometry geometry);
        void RemoveGeometry(IGeometry geometry);
        void Highlight(IGeometry geometry);
        void ClearHighLight();
        void AddReference(string fileName, string modelName, string description);
        void RemoveReference(string modelName);
    }

    /// <summary>
    /// The symbology that the host draws a geometry with, and the data stored with it.
    /// </summary>
    public interface IFeature
    {
        IList<IDataItem> Data { get; }

        void AddData(DataItem data);
    }

    public interface IDataItem
    {
        string Name { get; }
        string Content { get; }
    }

    /// <summary>
    /// A named value with child items: a folder of resources, or data stored with an element.
    /// </summary>
    public class DataItem : IDataItem
    {
        public DataItem(string name, string content, DataItemType type)
        {
            Name = name;
            Content = content;
            Type = type;
        }

        public string Name { get; }
        public string Content { get; }
        public DataItemType Type { get; }
        public IList<IDataItem> Data { get; } = new List<IDataItem>();
    }

    public interface ICoordinateSystem
    {
        /// <summary>The EPSG code, as "EPSG:1234".</summary>
        string EPSG { get; }
    }

    /// <summary>
    /// Converts points between a feature's coordinate system and the map's.
    /// </summary>
    public interface ITransformation
    {
        ICoordinateSystem MapCoordinateSystem { get; }
        ICoordinateSystem FeatureCoordinateSystem { get; }

        void FeatureToMap(ref IPoint point);
        void MapToFeature(ref IPoint point);
    }

    /// <summary>
    /// An entry of the host's scale list.
    /// </summary>
    public interface IScale
    {
        string Name { get; }
        double Value { get; }
    }

    public class RefreshedEventArgs : EventArgs
    {
    }

    public class ModelEventArgs : EventArgs
    {
        public ModelEventArgs(IModel model)
        {
            Model = model;
        }

        public IModel Model { get; }
    }

    public class CoordinateSystemChangedEventArgs : EventArgs
    {
        public CoordinateSystemChangedEventArgs(ICoordinateSystem coordinateSystem)
        {
            CoordinateSystem = coordinateSystem;
        }

        public ICoordinateSystem CoordinateSystem { get; }
    }
}
