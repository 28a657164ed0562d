// Stand-in for the Map host's add-in contract (Map.AddInView): the geometry types that an add-in
// hands to the host's models, as far as the WFS add-in uses them.
using System;
using System.Collections.Generic;

namespace Map
{
    /// <summary>
    /// The kind of a geometry. The GeometryType_ names are other names for Point, MultiLine and
    /// MultiPolygon.
    /// </summary>
    public enum GeometryType
    {
        Point,
        Line,
        MultiLine,
        Shape,
        Polygon,
        MultiPolygon,
        Annotation,
        GeometryType_Point = Point,
        GeometryType_MultiLineString = MultiLine,
        GeometryType_MultiPolygon = MultiPolygon
    }

    public interface IGeometry
    {
        GeometryType Type { get; }
        IBox BoundingBox { get; }
        IList<IGeometry> Geometries { get; }
        IDataItem Data { get; set; }
        IFeature GeometryFeature { get; set; }
        IFeature ThemeFeature { get; set; }
        bool UseTheme { get; set; }
    }

    public interface IPoint : IGeometry
    {
        double X { get; set; }
        double Y { get; set; }
    }

    public interface IBox
    {
        IPoint Low { get; }
        IPoint High { get; }
    }

    public interface ILine : IGeometry
    {
    }

    /// <summary>
    /// A closed ring of a polygon.
    /// </summary>
    public interface IShape : IGeometry
    {
        bool IsOuterBoundary { get; }
    }

    public interface IPolygon : IGeometry
    {
    }

    public interface IMultiLine : IGeometry
    {
        IList<ILine> Lines { get; }
    }

    public interface IMultiPolygon : IGeometry
    {
        IList<IPolygon> Polygons { get; }
    }

    public interface IAnnotation : IGeometry
    {
    }

    public abstract class GeometryEventArgs : EventArgs
    {
        public abstract IGeometry Geometry { get; }
    }
}
