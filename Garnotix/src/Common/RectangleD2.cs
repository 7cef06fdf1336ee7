using System;
using System.Diagnostics.CodeAnalysis;

namespace Garnotix.Common
{
    /// <summary>
    /// a rectangle in a two-dimensional coordinate system with width and length
    /// </summary>
    public class RectangleD2 : ShapeD2
    {
        /// <summary>
        /// Cached from the two corners, which may be given in any order. The cache is valid only
        /// while PointsChanged is false.
        /// </summary>
        PointD2 m_minimum;
        PointD2 m_maximum;
        PointD2 m_center;
        
        /// <summary>
        /// constructor with array of two PointD2D
        /// </summary>
        /// <param name="points">array of points</param>
	    [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "System.ArgumentException.#ctor(System.String,System.String)")]
	    [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods")]
	    public RectangleD2(PointD2[] points) : base(points)
        {
            // Exactly two opposite corners are required.
            if (points.Length != 2)
            {
                throw new ArgumentException("array must have size 2", "points");
            }
        }

        /// <summary>
        /// constructor with points for upper left and lower right point
        /// </summary>
        /// <param name="upperLeft">upper left point of the rectangle</param>
        /// <param name="lowerRight">lower right point of the rectangle</param>
        public RectangleD2(PointD2 upperLeft, PointD2 lowerRight):
            base(new PointD2[] {upperLeft, lowerRight})
        {
        }

        /// <summary>
        /// is the point inside the rectangle?
        /// </summary>
        /// <param name="point">point to check</param>
        /// <returns>True if point is inside the shape or on the boundary</returns>
        public override bool PointInside(PointD2 point)
        {
            // Minimum is read through the property first, which refreshes the cache before the
            // fields below are used directly.
            if (point.X < this.Minimum.X) return false;
            if (point.X > m_maximum.X) return false;
            if (point.Y < m_minimum.Y) return false;
            if (point.Y > m_maximum.Y) return false;

            return true;
        }

        /// <summary>
        /// Lie the point on the shapes line?
        /// </summary>
        /// <param name="point">point to check</param>
        /// <param name="maxDistance">maximum distance</param>
        /// <returns>True if point is on the shapes border</returns>
        public override bool PointOnLine(PointD2 point, double maxDistance)
        {
            //ausserhalb des Rechtecks => false
            if (point.X < this.Minimum.X - maxDistance) return false;
            // As in PointInside, the Minimum read above refreshes the fields used here.
            if (point.X > m_maximum.X + maxDistance) return false;
            if (point.Y < m_minimum.Y - maxDistance) return false;
            if (point.Y > m_maximum.Y + maxDistance) return false;

            // Within the rectangle grown by maxDistance, this is true when the point is within
            // maxDistance of any edge. For 0..10 with maxDistance 1, (5, 0.5) is on the line and
            // (5, 5) is not.
            return (point.X <= m_minimum.X + maxDistance || point.X >= m_maximum.X - maxDistance ||
                point.Y <= m_minimum.Y + maxDistance || point.Y >= m_maximum.Y - maxDistance);
        }

        /// <summary>
        /// not supported for rectangles
        /// </summary>
        /// <param name="distance">distance</param>
        /// <returns>Point at distance</returns>
        public override PointD2? GetPointOnLine(double distance)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Get the lower left point of the rectangle.
        /// </summary>
        public PointD2 Minimum
        {
            get
            {
                if (PointsChanged)
                    CalculateMinMaxCenter();
                return m_minimum;
            }
        }

        /// <summary>
        /// Get the upper right point of the rectangle.
        /// </summary>
        public PointD2 Maximum
        {
            get
            {
                if (PointsChanged)
                    CalculateMinMaxCenter();
                return m_maximum;
            }
        }

        /// <summary>
        /// Setable center point of the rectangle.
        /// </summary>
        public PointD2 Center
        {
            get
            {
                if (PointsChanged)
                    CalculateMinMaxCenter();
                return m_center;
            }
            set
            {
                // Moves by the offset from the current center: going from (5,5) to (7,5) shifts by
                // (2,0).
                MoveBy(value - this.Center);
            }
        }

        /// <summary>
        /// Calculate the minimum and maximum and also the center
        /// </summary>
        private void CalculateMinMaxCenter()
        {
            // Sorts each axis separately, so any two opposite corners give the same minimum and
            // maximum.
            int index = Points[0].X < Points[1].X ? 0 : 1;
            m_minimum.X = Points[index].X;
            m_maximum.X = Points[1-index].X;

            index = Points[0].Y < Points[1].Y ? 0 : 1;
            m_minimum.Y = Points[index].Y;
            m_maximum.Y = Points[1 - index].Y;

            m_center = (Points[0] + Points[1]) / 2.0;

            PointsChanged = false;
        }
    }
}
