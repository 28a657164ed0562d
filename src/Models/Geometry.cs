/*
 * Shared state for geometry objects: a host feature for drawing and one for theming, child
 * geometries, a bounding box for subclasses to fill, display flags and a per-instance Guid. Theme
 * changes go out through ThemeChanged with the geometry itself as the argument. The drawing
 * feature is only marked as present through HasFeature.
 */
using System;
using System.Collections.Generic;

namespace Map.AddIn.WFS.Models
{
    public abstract class Geometry : IGeometry
    {
        protected IFeature geometryFeature;
        protected IFeature themeFeature;
        /// <summary>
        /// Only subclasses can fill this, since BoundingBox has no setter, so it stays null unless
        /// one does.
        /// </summary>
        protected IBox box;
        protected IList<IGeometry> geometries = new List<IGeometry>();
        protected bool visible = true;
        protected bool useTheme;
        protected bool isSelected;
        protected bool hasFeature;
        /// <summary>
        /// A fresh Guid for each instance, unless a caller overwrites it through ID.
        /// </summary>
        private Guid id = Guid.NewGuid();
        protected bool isTransient;

        public event EventHandler<GeometryEventArgs> ThemeChanged;
        public event EventHandler<GeometryEventArgs> DataChanged;

        public IDataItem Data { get; set; }

        public IFeature GeometryFeature
        {
            get
            {
                return geometryFeature;
            }
            set
            {
                geometryFeature = value;
                // HasFeature becomes true on any assignment, null included, and nothing here
                // resets it.
                hasFeature = true;
            }
        }

        public IFeature ThemeFeature
        {
            get
            {
                return themeFeature;
            }
            set
            {
                // Compares references, so assigning the same object raises nothing, while any
                // other value, null included, notifies ThemeChanged listeners synchronously.
                if (themeFeature != value)
                {
                    themeFeature = value;
                    if (ThemeChanged != null)
                        ThemeChanged(this, new AGeoemtryEventArgs(this));
                }
            }
        }

        public abstract GeometryType Type { get; }

        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; }
        }

        public bool UseTheme
        {
            get { return useTheme; }
            set 
            {
                useTheme = value;
            }
        }

        public IBox BoundingBox
        {
            get { return box; }
        }

        /// <summary>
        /// Raises ThemeChanged even when no theme was set, unlike the ThemeFeature setter.
        /// </summary>
        public void ClearTheme()
        {
            themeFeature = null;
            if (ThemeChanged != null)
                ThemeChanged(this, new AGeoemtryEventArgs(this));
        }

        public Guid ID
        {
            get { return id; }
            set { id = value; }
        }

        public IList<IGeometry> Geometries
        {
            get
            {
                return geometries;
            }
            set
            {
                geometries = value;
            }
        }

        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                visible = value;
            }
        }


        public bool HasFeature
        {
            get { return hasFeature; }
        }

        public bool IsTransient
        {
            get
            {
                return isTransient;
            }
            set
            {
                isTransient = value;
            }
        }
    }

    /// <summary>
    /// Event arguments that hand back the geometry they were built with; Geometry passes itself for
    /// both theme notifications.
    /// </summary>
    public class AGeoemtryEventArgs : GeometryEventArgs
    {
        private IGeometry geometry;

        public AGeoemtryEventArgs(IGeometry geometry)
        {
            this.geometry = geometry;
        }

        public override IGeometry Geometry
        {
            get
            {
                return geometry;
            }
        }
    }
}
