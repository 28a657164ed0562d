namespace Map.AddIn.WFS.Models
{
    /// <summary>
    /// Members number from zero in declaration order; reordering or inserting one changes any
    /// integer already stored.
    /// </summary>
    public enum GeometryType
    {
        Point, Line, MultiLine, Shape, Polygon, MultiPolygon, Curve, Annotation, Data, Tag, Geometry
    }

    public enum DataItemType
    {
        TagSet, Tag, Data, Resource, XData, FeatureLink, DatabaseLink
    }

    public enum FillModeEnum
    { Filled, NotFilled, OutLined }

    public enum PatternModeEnum
    { None, Cell, Hatch, Crosshatch }

    public enum AnnotationContractType
    {
        Text,
        Tag
    }
}
