using System;
using System.Diagnostics.CodeAnalysis;

namespace Garnotix.Common
{
    /// <summary>
    /// A shape in a 2d coordinate system.
    /// The shape is defined by several points.
    /// </summary>
    public abstract class ShapeD2
    {
        // The points
        private PointD2[] m_points;

        // This is set if something changed, the result values have to be
        // recalculated
        private bool m_pointsChanged;

        /// <summary>
        /// Checks if a point is located inside or on the shape.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns><value>true</value> if the point is inside the shape, <value>false</value> otherwise.</returns>
        public abstract bool PointInside(PointD2 point);

        /// <summary>
        /// Checks if a point is on the line that defines the shape.
        /// The point does not have to be on exactly on the line (e.g. coming from mouse input). Therefore the distance
        /// to the line can be specified. If the point is closer than this distance, <value>true</value> will be returned.
        /// </summary>
        /// <param name="point">The point to check.</param>
        /// <param name="maxDistance">Maximum distance.</param>
        /// <returns><value>true</value> if the point is one (or inside), <value>false</value> otherwise.</returns>
        [SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly",
            MessageId = "OnLine")]
        public abstract bool PointOnLine(PointD2 point, double maxDistance);

        
        /// <summary>
        /// Returns the point reached after walking the given distance along the outline.
        /// </summary>
        public abstract PointD2? GetPointOnLine(double distance);

        // Creates a shape with the given points
        protected ShapeD2(PointD2[] points)
        {
            if(points == null)
            {
                throw new ArgumentNullException("points");
            }
            // The array is kept, not copied, so changes the caller makes to it later also change
            // the shape without setting the changed flag.
            m_points = points;
            m_pointsChanged = true;
        }

        /// <summary>
        /// The number of points that defines the shape.
        /// </summary>
        public int PointCount
        {
            get { return m_points.Length; }
        }

        /// <summary>
        /// <value>true</value> if something changed, the data values have to be recalculated.
        /// </summary>
        protected bool PointsChanged
        {
            get { return m_pointsChanged; }
            set { m_pointsChanged = value; }
        }

        /// <summary>
        /// Sets one of the defining points of the shape.
        /// </summary>
        /// <param name="index">The index of the point.</param>
        /// <param name="point">The point.</param>
        public void SetPoint(int index, PointD2 point)
        {
            // Equal points are skipped so that unchanged values do not force the derived values to
            // be recalculated.
            if(point != m_points[index])
            {
                m_points[index] = point;
                m_pointsChanged = true;
            }
        }

        /// <summary>
        /// Sets all points.
        /// </summary>
        /// <param name="points">The points.</param>
        public void SetPoints(PointD2[] points)
        {
            // Stores the array as given, with no null check and no check of its length.
            m_points = points;
            m_pointsChanged = true;
        }

        /// <summary>
        /// Returns one of the defining points of the shape.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>The point.</returns>
        public PointD2 GetPoint(int index)
        {
            return m_points[index];
        }

        /// <summary>
        /// Returns all defining points.
        /// </summary>
        /// <returns>Array with all points.</returns>
        [SuppressMessage("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods")]
        public PointD2[] GetPoints()
        {
            // A copy is returned so callers cannot change the points without the changed flag
            // being set.
            return (PointD2[])m_points.Clone();
        }

        /// <summary>
        /// Moves the shape.
        /// </summary>
        /// <param name="distance">The distance.</param>
        public virtual void MoveBy(PointD2 distance)
        {
            if(!distance.IsZero)
            {
                for(int index = 0; index < m_points.Length; index++)
                {
                    m_points[index] += distance;
                }
                m_pointsChanged = true;
            }
        }

        /// <summary>
        /// The array of the points. Useful for derived classes.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1721:PropertyNamesShouldNotMatchGetMethods")]
        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        protected PointD2[] Points
        {
            get { return m_points;}
        }
    }
    /// <summary>
    /// A circle given by three points on its circumference; center, radius and length are computed
    /// lazily from the points.
    /// </summary>
    public class CircleD2 : ShapeD2
    {
        private double m_radius;
        private PointD2 m_center;
        private double m_length;
        [SuppressMessage("Microsoft.Globalization",
            "CA1303:DoNotPassLiteralsAsLocalizedParameters",
            MessageId = "System.ArgumentException.#ctor(System.String,System.String)")]
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods")]
        public CircleD2(PointD2[] points)
            : base(points)
        {
            // The base constructor runs first, so a null array throws ArgumentNullException before
            // this length check.
            if(points.Length != 3)
            {
                throw new ArgumentException("array must have size 3", "points");
            }
        }
        /// <summary>
        /// The radius of the circle.
        /// </summary>
        public double Radius
        {
            get
            {
                if (PointsChanged)
                    UpdateDataValues();
                return m_radius;
            }
            set 
            {
                // Scales each point about the center by the ratio of new to old radius; going from
                // radius 2 to 6 moves every point three times as far out. With an old radius of 0
                // the points all lie on the center, so they are spread a third of a turn apart.
                var f = value / Radius;
                for (var i = 0; i < 3; i++)
                    Points[i] = m_radius == 0
                        ? m_center + value * new PointD2(Math.Cos(i * 2 * Math.PI / 3), Math.Sin(i * 2 * Math.PI / 3))
                        : m_center + f * (Points[i] - m_center);
                // The center stays; the length follows the new radius.
                m_radius = value;
                m_length = 2 * Math.PI * value;
            }
        }

        /// <summary>
        /// The center of the circle.
        /// </summary>
        public PointD2 Center
        {
            get 
            {
                if (PointsChanged)
                    UpdateDataValues();
                return m_center;
            }
            set
            {
                // Reading Center first makes the center current before the shift is taken from it.
                var distance = value - Center;
                for(var i = 0; i < 3; i++)
                    Points[i] += distance;
                // Only the center is stored; radius and length stay valid because a shift does not
                // change them.
                m_center = value;
            }
        }

        /// <summary>
        /// The circumference of the circle.
        /// </summary>
        public double Length
        {
            get
            {
                if (PointsChanged)
                    UpdateDataValues();
                return m_length;
            }
        }

        /// <summary>
        /// Checks if a point is located inside or on the shape.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <returns><value>true</value> if the point is inside the shape, <value>false</value> otherwise.</returns>
        public override bool PointInside(PointD2 point)
        {
            return Center.Distance(point) <= Radius;
        }

        /// <summary>
        /// Checks if a point is on the line that defines the shape.
        /// The point does not have to be on exactly on the line (e.g. coming from mouse input). Therefore the distance
        /// to the line can be specified. If the point is closer than this distance, <value>true</value> will be returned.
        /// </summary>
        /// <param name="point">The point to check.</param>
        /// <param name="maxDistance">Maximum distance.</param>
        /// <returns><value>true</value> if the point is on the line, <value>false</value> otherwise.</returns>
        public override bool PointOnLine(PointD2 point, double maxDistance)
        {
            return Math.Abs(Center.Distance(point) - Radius) <= maxDistance;
        }

        /// <summary>
        /// Moves the circle.
        /// </summary>
        /// <param name="distance">The distance.</param>
        public override void MoveBy(PointD2 distance)
        {
            // The center is shifted together with the points instead of being recomputed; if it
            // was never computed yet, the changed flag is still set, so the next read recalculates
            // it.
            if(!distance.IsZero)
            {
                Points[0] += distance;
                Points[1] += distance;
                Points[2] += distance;
                m_center += distance;
            }
        }

        /// <summary>
        /// Returns the points on the circumference.
        /// </summary>
        /// <param name="angle">The angle in radian.</param>
        /// <returns>The point on the circumference.</returns>
        public PointD2 GetPointOnLineRadian(double angle)
        {
            var center = Center;
            // The angle is measured from the positive X axis; an angle of 0 gives the point at
            // center plus (Radius, 0).
            return new PointD2(center.X + Radius * Math.Cos(angle), Center.Y + Radius * Math.Sin(angle));
        }

        public PointD2 GetPointOnLineDegree(double angle)
        {
            return GetPointOnLineRadian(angle * Math.PI / 180.0);
        }

        /// <summary>
        /// The distance along the arc is turned into an angle in radians; with radius 5, a distance
        /// of 5 gives 1 radian.
        /// </summary>
        public override PointD2? GetPointOnLine(double distance)
        {
            // A circle with zero radius returns its center so that the division below never
            // divides by zero.
            if (Radius == 0)
                return Center;
            return GetPointOnLineRadian(distance / Radius);
        }
        // Calculates the resulting values
        private void UpdateDataValues()
        {
            var b = Points[0];
            var c = Points[1];
            var d = Points[2];

            // Twice the signed area of the triangle b, c, d; zero means the three points lie on
            // one line or some of them coincide.
            var ta = (b.X - c.X) * (d.Y - c.Y) + (b.Y - c.Y) * (c.X - d.X);
            if(ta != 0.0)
            {
                // ta is the factor along the perpendicular of c and d that leads from their
                // midpoint to the circumcenter.
                ta = ((b.X - c.X) * (b.X - d.X) + (b.Y - c.Y) * (b.Y - d.Y)) / 2.0 / ta;
            }
            else
            {
                // When two points coincide, ta stays 0, so the center is the midpoint of two
                // distinct points, which gives a circle through both.
                if(b == c || c == d || d == b)
                {
                    if(c == d)
                    {
                        // When c equals d, d is replaced by b so the midpoint lies between two
                        // different points.
                        d = b;
                    }
                }
                else
                {
                    // Three distinct points on one line have no finite circle; a large fixed
                    // factor pushes the center far out along the perpendicular instead.
                    ta = 10000.0;
                }
            }
            m_center.X = (c.X + d.X) / 2 + ta * (d.Y - c.Y);
            m_center.Y = (c.Y + d.Y) / 2 + ta * (c.X - d.X);
            m_radius = m_center.Distance(b);
            m_length = 2 * Math.PI * m_radius;
            PointsChanged = false;
        }
    }       
}
