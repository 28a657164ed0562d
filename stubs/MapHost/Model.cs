// A stand-in for the Map host, for running the add-in here: the host's drawing model, the
// features (symbology) it creates and its coordinate system, kept plainly in memory.
using System;
using System.Collections.Generic;
using Map;

namespace MapHost
{
    /// <summary>
    /// A drawing model that keeps the geometries added to it, its highlighted geometries and its
    /// references in lists. Setting a value that changes raises that value's event.
    /// </summary>
    public class Model : IModel
    {
        private ICoordinateSystem coordinateSystem;
        private double scale = 1;
        private bool useAnnotationScale;

        public Model(string name, ICoordinateSystem coordinateSystem)
        {
            Name = name;
            this.coordinateSystem = coordinateSystem;
        }

        public event EventHandler<CoordinateSystemChangedEventArgs> CoordinateSystemChanged;
        public event EventHandler<ModelEventArgs> ScaleChanged;
        public event EventHandler<ModelEventArgs> UseAnnotationScaleChanged;

        public string Name { get; }

        /// <summary>The geometries added and not removed, in the order they were added.</summary>
        public List<IGeometry> Geometries { get; } = new List<IGeometry>();

        /// <summary>The geometries highlighted since the last ClearHighLight.</summary>
        public List<IGeometry> Highlighted { get; } = new List<IGeometry>();

        /// <summary>The names of the models referenced from this one.</summary>
        public List<string> References { get; } = new List<string>();

        public ICoordinateSystem CurrentCoordinateSystem
        {
            get { return coordinateSystem; }
            set
            {
                if (coordinateSystem != value)
                {
                    coordinateSystem = value;
                    CoordinateSystemChanged?.Invoke(this, new CoordinateSystemChangedEventArgs(value));
                }
            }
        }

        public double Scale
        {
            get { return scale; }
            set
            {
                if (scale != value)
                {
                    scale = value;
                    ScaleChanged?.Invoke(this, new ModelEventArgs(this));
                }
            }
        }

        public bool UseAnnotationScale
        {
            get { return useAnnotationScale; }
            set
            {
                if (useAnnotationScale != value)
                {
                    useAnnotationScale = value;
                    UseAnnotationScaleChanged?.Invoke(this, new ModelEventArgs(this));
                }
            }
        }

        public void AddGeometry(IGeometry geometry)
        {
            Geometries.Add(geometry);
        }

        public void RemoveGeometry(IGeometry geometry)
        {
            Geometries.Remove(geometry);
        }

        public void Highlight(IGeometry geometry)
        {
            Highlighted.Add(geometry);
        }

        public void ClearHighLight()
        {
            Highlighted.Clear();
        }

        public void AddReference(string fileName, string modelName, string description)
        {
            References.Add(modelName);
        }

        public void RemoveReference(string modelName)
        {
            References.Remove(modelName);
        }
    }

    /// <summary>
    /// A coordinate system known by its EPSG code.
    /// </summary>
    public class CoordinateSystem : ICoordinateSystem
    {
        public CoordinateSystem(string epsg)
        {
            EPSG = epsg;
        }

        public string EPSG { get; }
    }

    /// <summary>
    /// The symbology that CreateFeature was given, kept as it came, with the data stored with it.
    /// </summary>
    public class Feature : IFeature
    {
        public string Level { get; set; }
        public string Name { get; set; }
        public string FillColor { get; set; }
        public string Color { get; set; }
        public double Transparency { get; set; }
        public double Priority { get; set; }
        public string LineStyle { get; set; }
        public int LineWeight { get; set; }
        public FillModeEnum FillMode { get; set; }
        public string CellName { get; set; }
        public double CellScale { get; set; }
        public string Text { get; set; }
        public string Font { get; set; }
        public string TextStyle { get; set; }
        public double TextHeight { get; set; }
        public double TextWidth { get; set; }
        public string Rotation { get; set; }
        public string Justification { get; set; }
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        public double Spacing { get; set; }
        public bool Flag1 { get; set; }
        public bool Flag2 { get; set; }
        public bool Flag3 { get; set; }
        public PatternModeEnum PatternMode { get; set; }
        public double Spacing2 { get; set; }
        public double Angle { get; set; }
        public double Angle2 { get; set; }

        public IList<IDataItem> Data { get; } = new List<IDataItem>();

        public void AddData(DataItem data)
        {
            Data.Add(data);
        }
    }
}
