/*
 * A geometry that carries text: a name, the content, a rotation, an anchor point and an annotation
 * kind. Type always reports Annotation, so code that switches on Type can tell it apart from other
 * Geometry subclasses.
 */
using System;

namespace Map.AddIn.WFS.Models
{
    public class Annotation : Geometry, IAnnotation, IGeometry
    {
        private string name;
        private string content;
        private double rotation;
        /// <summary>
        /// The anchor for the text, which stays null until it is set because nothing here creates a
        /// default.
        /// </summary>
        private IPoint origin;
        private AnnotationContractType annotationType;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Content
        {
            get { return content; }
            set { content = value; }
        }

        public double Rotation
        {
            get { return rotation; }
            set { rotation = value; }
        }

        public IPoint Origin
        {
            get { return origin; }
            set { origin = value; }
        }

        /// <summary>
        /// A fixed value that cannot be changed per instance, unlike the settable members.
        /// </summary>
        public override GeometryType Type
        {
            get
            {
                return GeometryType.Annotation;
            }
        }

        public AnnotationContractType AnnotationType
        {
            get
            {
                return annotationType;
            }
            set
            {
                annotationType = value;
            }
        }
    }
}
