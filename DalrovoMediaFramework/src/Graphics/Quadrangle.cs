/*
 * Stores four corner points that outside code can read, while only subclasses can change them
 * through the protected setters. Width and Height are the extents of the axis-aligned bounding box
 * of the corners.
 */
using System;
using System.Diagnostics;

namespace Dalrovo.MediaFramework.Graphics
{
    public class Quadrangle
    {
        #region Fields

        private Point _point1;
        private Point _point2;
        private Point _point3;
        private Point _point4;

        #endregion

        #region Constructors

        public Quadrangle(Point point1, Point point2, Point point3, Point point4)
        {
            _point1 = point1;
            _point2 = point2;
            _point3 = point3;
            _point4 = point4;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Virtual, so a subclass can compute corners on demand before returning them.
        /// </summary>
        [DebuggerDisplay("{_point1}")]
        public virtual Point Point1
        {
            get { return _point1; }
            protected set { _point1 = value; }
        }

        [DebuggerDisplay("{_point2}")]
        public virtual Point Point2
        {
            get { return _point2; }
            protected set { _point2 = value; }
        }

        [DebuggerDisplay("{_point3}")]
        public virtual Point Point3
        {
            get { return _point3; }
            protected set { _point3 = value; }
        }

        [DebuggerDisplay("{_point4}")]
        public virtual Point Point4
        {
            get { return _point4; }
            protected set { _point4 = value; }
        }

        /// <summary>
        /// Largest X minus smallest X: corners with X values 0, 4, 4 and 0 give width 4. Reads the
        /// fields directly, so a subclass that overrides the corner getters must refresh the fields
        /// before calling this.
        /// </summary>
        public virtual float Width
        {
            get { return Math.Max(_point1.X, Math.Max(_point2.X, Math.Max(_point3.X, _point4.X))) - Math.Min(_point1.X, Math.Min(_point2.X, Math.Min(_point3.X, _point4.X))); }
        }

        public virtual float Height
        {
            get { return Math.Max(_point1.Y, Math.Max(_point2.Y, Math.Max(_point3.Y, _point4.Y))) - Math.Min(_point1.Y, Math.Min(_point2.Y, Math.Min(_point3.Y, _point4.Y))); }
        }

        #endregion

        #region Methods

        public override string ToString()
        {
            // Joins the four corners' own string forms with commas.
            return string.Join(", ", _point1, _point2, _point3, _point4);
        }

        #endregion
    }
}
