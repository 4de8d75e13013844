/*
 * A quadrangle whose corners are moved, scaled, flipped and rotated lazily. Each transform method
 * only records its parameter relative to a saved snapshot of the corners and marks the shape
 * dirty. Reading any corner, Width, Height or Center runs DoTransformation, which rebuilds the
 * corners from that snapshot and caches them in the base class. SaveState bakes the current result
 * into a new snapshot and clears the flips, scale and in-place rotation, so later transforms start
 * from there.
 */
using System;
using System.Diagnostics;

namespace Dalrovo.MediaFramework.Graphics
{
    public sealed class MutableQuadrangle : Quadrangle
    {
        #region Fields

        /// <summary>
        /// Corners and centre as of the last SaveState; every recomputation starts from these, so
        /// transforms do not pile up between saves.
        /// </summary>
        private Point _preTransform1;
        private Point _preTransform2;
        private Point _preTransform3;
        private Point _preTransform4;
        private Point _preTransformCenter;

        private Point _cachedCenter;
        private bool _isDirty;

        /// <summary>
        /// Pending transform parameters, which replace rather than accumulate: ScaleBy(2,2) called
        /// twice still scales by 2, and RotateTo sets an absolute angle relative to the snapshot.
        /// </summary>
        private Point _newCenter;
        private Size _scale;
        private bool _flipHorizontally;
        private bool _flipVertically;
        private float _inplaceRotation;
        private Point _rotateAroundAnchor;
        private float _rotateAroundRadians;

        #endregion

        #region Constructors

        public MutableQuadrangle(Point point1, Point point2, Point point3, Point point4)
            : base(point1, point2, point3, point4)
        {
            _isDirty = false;
            // Takes the first snapshot and sets scale to Size.One. Without it, the snapshot fields
            // keep their defaults, and the first transform would rebuild from those instead of the
            // given corners. DoTransformation returns at once here because nothing is dirty.
            SaveState();
        }

        #endregion

        #region Cached Properties (from Quadrangle)

        [DebuggerDisplay("{((Quadrangle)this).Point1}")]
        public override Point Point1
        {
            get
            {
                // Brings the cached corners up to date before the base getter reads them.
                DoTransformation();
                return base.Point1;
            }
        }

        [DebuggerDisplay("{((Quadrangle)this).Point2}")]
        public override Point Point2
        {
            get
            {
                DoTransformation();
                return base.Point2;
            }
        }

        [DebuggerDisplay("{((Quadrangle)this).Point3}")]
        public override Point Point3
        {
            get
            {
                DoTransformation();
                return base.Point3;
            }
        }

        [DebuggerDisplay("{((Quadrangle)this).Point4}")]
        public override Point Point4
        {
            get
            {
                DoTransformation();
                return base.Point4;
            }
        }

        [DebuggerDisplay("{((Quadrangle)this).Width}")]
        public override float Width
        {
            get
            {
                // Needed because the base Width reads the private corner fields directly, not the
                // overridden properties.
                DoTransformation();
                return base.Width;
            }
        }

        [DebuggerDisplay("{((Quadrangle)this).Height}")]
        public override float Height
        {
            get
            {
                DoTransformation();
                return base.Height;
            }
        }

        #endregion

        #region Properties

        [DebuggerDisplay("{_cachedCenter}")]
        public Point Center
        {
            get
            {
                DoTransformation();
                return _cachedCenter;
            }
        }

        /// <summary>
        /// Returns the centre of the axis-aligned bounding box, not the average of the corners:
        /// (0,0),(4,0),(4,2),(0,2) gives (2,1).
        /// </summary>
        private static Point CalculateCenter(Point point1, Point point2, Point point3, Point point4)
        {
            float maxX = Math.Max(point1.X, Math.Max(point2.X, Math.Max(point3.X, point4.X)));
            float maxY = Math.Max(point1.Y, Math.Max(point2.Y, Math.Max(point3.Y, point4.Y)));
            float minX = Math.Min(point1.X, Math.Min(point2.X, Math.Min(point3.X, point4.X)));
            float minY = Math.Min(point1.Y, Math.Min(point2.Y, Math.Min(point3.Y, point4.Y)));

            return new Point((minX + maxX) / 2, (minY + maxY) / 2);
        }

        #endregion

        #region Methods

        public void MoveTo(Point position)
        {
            _newCenter = position;
            _isDirty = true;
        }

        public void ScaleBy(Size scale)
        {
            _scale = scale;
            _isDirty = true;
        }

        public void FlipHorizontally()
        {
            // Toggles, so two calls cancel each other.
            _flipHorizontally = !_flipHorizontally;
            _isDirty = true;
        }

        public void FlipVertically()
        {
            _flipVertically = !_flipVertically;
            _isDirty = true;
        }

        public void RotateTo(float radians)
        {
            // Marks the shape dirty only on a real change, unlike MoveTo and ScaleBy, which always
            // do.
            if (_inplaceRotation != radians)
            {
                _inplaceRotation = radians;
                _isDirty = true;
            }
        }

        public void RotateAround(Point anchor, float radians)
        {
            if (_rotateAroundAnchor != anchor || _rotateAroundRadians != radians)
            {
                _rotateAroundAnchor = anchor;
                _rotateAroundRadians = radians;
                _isDirty = true;
            }
        }

        private void DoTransformation()
        {
            if (!_isDirty)
            {
                return;
            }

            Point pt1 = _preTransform1;
            Point pt2 = _preTransform2;
            Point pt3 = _preTransform3;
            Point pt4 = _preTransform4;

            Point oldCenter = _preTransformCenter;

            // Flips, in-place rotation and scaling all pivot on the snapshot centre, before the
            // shape is moved.
            if (_flipHorizontally)
            {
                pt1 = pt1.FlipHorizontally(oldCenter);
                pt2 = pt2.FlipHorizontally(oldCenter);
                pt3 = pt3.FlipHorizontally(oldCenter);
                pt4 = pt4.FlipHorizontally(oldCenter);
            }

            if (_flipVertically)
            {
                pt1 = pt1.FlipVertically(oldCenter);
                pt2 = pt2.FlipVertically(oldCenter);
                pt3 = pt3.FlipVertically(oldCenter);
                pt4 = pt4.FlipVertically(oldCenter);
            }

            if (_inplaceRotation != 0)
            {
                pt1 = pt1.RotateAround(oldCenter, _inplaceRotation);
                pt2 = pt2.RotateAround(oldCenter, _inplaceRotation);
                pt3 = pt3.RotateAround(oldCenter, _inplaceRotation);
                pt4 = pt4.RotateAround(oldCenter, _inplaceRotation);
            }

            if (_scale != Size.One)
            {
                // Offsets from the centre are multiplied per axis: point (4,2) about centre (2,1)
                // scaled by (2,2) becomes (2,1)*(2,2)+(2,1) = (6,3).
                Point scale = _scale.ToPoint();
                pt1 = ((pt1 - oldCenter) * scale) + oldCenter;
                pt2 = ((pt2 - oldCenter) * scale) + oldCenter;
                pt3 = ((pt3 - oldCenter) * scale) + oldCenter;
                pt4 = ((pt4 - oldCenter) * scale) + oldCenter;
            }

            // Zero unless MoveTo was called since the last SaveState, because SaveState sets the
            // move target to the snapshot centre.
            Point translateVector = _newCenter - oldCenter;
            pt1 += translateVector;
            pt2 += translateVector;
            pt3 += translateVector;
            pt4 += translateVector;

            // Applied after the move, so the anchor is taken in final coordinates.
            if (_rotateAroundRadians != 0)
            {
                pt1 = pt1.RotateAround(_rotateAroundAnchor, _rotateAroundRadians);
                pt2 = pt2.RotateAround(_rotateAroundAnchor, _rotateAroundRadians);
                pt3 = pt3.RotateAround(_rotateAroundAnchor, _rotateAroundRadians);
                pt4 = pt4.RotateAround(_rotateAroundAnchor, _rotateAroundRadians);
            }

            // Caches the centre actually reached; _newCenter stays the move target, so the next
            // recomputation starts again from it and a rotation about an anchor is applied once.
            _cachedCenter = CalculateCenter(pt1, pt2, pt3, pt4);
            base.Point1 = pt1;
            base.Point2 = pt2;
            base.Point3 = pt3;
            base.Point4 = pt4;
            _isDirty = false;
        }

        public void SaveState()
        {
            // Bakes any pending transforms into the corners first, so the new snapshot includes
            // them.
            DoTransformation();

            // Recomputed here because DoTransformation only sets the cached centre when it had
            // work to do, which it does not on the first call from the constructor.
            _cachedCenter = CalculateCenter(base.Point1, base.Point2, base.Point3, base.Point4);

            _preTransform1 = base.Point1;
            _preTransform2 = base.Point2;
            _preTransform3 = base.Point3;
            _preTransform4 = base.Point4;
            _preTransformCenter = _cachedCenter;
            _newCenter = _cachedCenter;

            _scale = Size.One;
            _flipHorizontally = false;
            _flipVertically = false;
            _inplaceRotation = 0;
            _isDirty = false;
        }

        #endregion
    }
}
