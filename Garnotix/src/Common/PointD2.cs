/*
 * A mutable value type for a 2D point or vector, with componentwise arithmetic and exact equality.
 * The operators build new values from the fields. Equals and IsZero both go through ==, so all
 * three agree on which points are equal.
 */
using System;

namespace Garnotix.Common
{
    /// <summary>
    /// A point (or a distance vector) in a 2d coordinate system.
    /// </summary>
    public struct PointD2
    {
        /// <summary>
        /// The origin (0, 0).
        /// </summary>
        public static readonly PointD2 Zero = default(PointD2);

        private double m_x;
        private double m_y;

        public PointD2(double x, double y)
        {
            m_x = x;
            m_y = y;
        }

        public double X
        {
            get { return m_x; }
            // Because this is a struct, setting X or Y on a copy, such as one returned by a
            // property, leaves the original point unchanged.
            set { m_x = value; }
        }

        public double Y
        {
            get { return m_y; }
            set { m_y = value; }
        }

        public bool IsZero
        {
            // The comparison with (0, 0) is exact, so a point at (1e-12, 0) is not zero.
            get { return this == Zero; }
        }

        /// <summary>
        /// The Euclidean distance to the passed point.
        /// </summary>
        public double Distance(PointD2 point)
        {
            // The differences are taken field by field; for example, (5, 7) against (2, 3) passes
            // 3 and 4.
            return MathEx.EuclideanNorm(m_x - point.m_x, m_y - point.m_y);
        }

        public static PointD2 operator +(PointD2 first, PointD2 second)
        {
            return new PointD2(first.m_x + second.m_x, first.m_y + second.m_y);
        }

        public static PointD2 operator -(PointD2 first, PointD2 second)
        {
            return new PointD2(first.m_x - second.m_x, first.m_y - second.m_y);
        }

        public static PointD2 operator *(double factor, PointD2 point)
        {
            return new PointD2(factor * point.m_x, factor * point.m_y);
        }

        public static PointD2 operator /(PointD2 point, double divisor)
        {
            // Double division never throws: a divisor of 0 turns (2, 0) into (+infinity, NaN).
            return new PointD2(point.m_x / divisor, point.m_y / divisor);
        }

        public static bool operator ==(PointD2 first, PointD2 second)
        {
            return first.m_x == second.m_x && first.m_y == second.m_y;
        }

        public static bool operator !=(PointD2 first, PointD2 second)
        {
            return !(first == second);
        }

        public override bool Equals(object obj)
        {
            // Returns false for null or for any boxed value that is not a PointD2, so the cast
            // cannot fail.
            return obj is PointD2 && this == (PointD2)obj;
        }

        public override int GetHashCode()
        {
            return m_x.GetHashCode() ^ m_y.GetHashCode();
        }
    }
}
