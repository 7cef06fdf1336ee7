using System;
using System.Diagnostics.CodeAnalysis;

namespace Garnotix.Common
{
	/// <summary>
	/// Represents a two-dimensional polygon
	/// </summary>
	public class PolygonD2 : ShapeD2
    {
		#region Private Members
        /// <summary>
        /// A closed polygon adds the segment from the last point back to the first to length, hit
        /// testing and walking.
        /// </summary>
        private bool	m_closed;
		/// <summary>
		/// Cached, and recomputed by Length when PointsChanged is set.
		/// </summary>
		private double	m_length;

		#endregion Private Members

        ///<summary>Constructor</summary>
        ///<param name="points">Array of points that are the vertices</param>
		///<param name="closed">Is this polygon a closed polygon of an open polyline?</param>
	    [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "System.ArgumentException.#ctor(System.String,System.String)")]
	    [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods")]
	    public PolygonD2(PointD2[] points, bool closed) : base(points)
		{
			// A single point is allowed; it has zero length.
			if (points.Length == 0)
				throw new ArgumentException("array is empty", "points");
			m_closed = closed;
		}

        /// <summary>
        /// Length of the polygon segments
        /// </summary>
        public double Length
        {
            get
            {
                if (PointsChanged)
                    CalculateLength();
                return m_length;
            }
        }

        /// <summary>
        /// is the point inside the shape? (partial because polygon may not be closed)
        /// </summary>
        /// <param name="point">point to check</param>
        /// <returns>True if point is inside the shape or on the boundary</returns>
        public override bool PointInside(PointD2 point)
        {
			// Open polylines and shapes with fewer than three vertices never contain a point.
			if (!m_closed || this.PointCount < 3)
				return(false);

		    PointD2 q = this.GetPoint(this.PointCount - 1);
		    // Winding-number test by quadrants around the point: 0 right-above, 1 left-above, 2
		    // left-below, 3 right-below. An equal x counts as left and an equal y as below.
		    int previousQuadrant = (q.X > point.X ? 0 : 1) ^ (q.Y > point.Y ? 0 : 3);

		    int windnum=0;
		    for (int i=0; i<this.PointCount; i++) {
		      PointD2 p = this.GetPoint(i);

		      int quadrant = (p.X > point.X ? 0 : 1) ^ (p.Y > point.Y ? 0 : 3);
			  int diffquad = quadrant - previousQuadrant;
		      // Each edge's quadrant step is brought into the range -1 to 2 quarter turns.
		      if (diffquad == 3) diffquad = -1;
		      if (diffquad <= -2) diffquad += 4;
		      // A step of 2 skips a quadrant. The sign of the cross product of the edge and the
		      // point tells which way round it passes, turning it into -2 when needed.
		      if (diffquad ==  2 && (q.X-p.X)*(point.Y-p.Y)-(point.X-p.X)*(q.Y-p.Y)>0)
		        diffquad = -2;
		      windnum += diffquad;

		      q = p;
		      previousQuadrant = quadrant;
		    }

		    // The sum counts quarter turns, four per winding, so any nonzero total means inside.
		    return(windnum != 0);
	    }

        /// <summary>
        /// Lie the point on the shapes line?
        /// </summary>
        /// <param name="point">point to check</param>
        /// <param name="maxDistance">maximum distance</param>
        /// <returns>True if point is on the shapes border</returns>
        public override bool PointOnLine(PointD2 point, double maxDistance)
        {
            // The first point is tested on its own so a one-point polygon, which has no segments,
            // can still be hit.
            if (point.Distance(this.GetPoint(0)) <= maxDistance)
                return(true);

            for(int i = 0; i < this.PointCount - 1; i++)
            {
                if (LineD2.PointOnLine(point, this.GetPoint(i), this.GetPoint(i+1), maxDistance))
                    return(true);
            }
            return(m_closed &&
                LineD2.PointOnLine(point,
                this.GetPoint(this.PointCount-1), this.GetPoint(0),
                maxDistance));
        }

        /// <summary>
        /// moves the shape by the specified distance
        /// </summary>
        /// <param name="distance">distance</param>
        public override void MoveBy(PointD2 distance)
        {
            if (!distance.IsZero)
            {
                for (int index = 0; index < this.Points.Length; index++)
                {
                    this.Points[index] += distance;
                }
            }
        }

        /// <summary>
        /// returns the Point at the given distance
        /// From first point to second point
        /// </summary>
        /// <param name="distance">distance</param>
        /// <returns>Point at distance</returns>
        public override PointD2? GetPointOnLine(double distance)
        {
            // Exactly the full length ends at the first point when closed, otherwise at the last.
            if (distance == Length)
                return this.Points[m_closed ? 0 : Points.Length - 1];

            int i;
            double lineLength;
            for (i = 0; i < this.Points.Length - 1; i++)
            {
                // A zero or negative distance returns the segment's start, so negative input
                // yields the first point.
                if (distance <= 0)
                    return this.Points[i];

                lineLength = this.Points[i].Distance(this.Points[i + 1]);
                if (distance < lineLength)
                {
                    // Fraction along the segment: 3 on a segment of length 4 gives 0.75.
                    distance = distance / lineLength;
                    return this.Points[i] +
                        distance * (this.Points[i + 1] - this.Points[i]);
                }
                distance -= lineLength;
            }

            // Beyond the end of an open polyline there is no point.
            if (!m_closed)
                return null;

            //connect last and first point
            PointD2 lastPoint = this.Points[this.Points.Length - 1];
            lineLength = lastPoint.Distance(this.Points[0]);
            if (distance < lineLength)
            {
                distance = distance / lineLength;
                return lastPoint + distance * (this.Points[0] - lastPoint);
            }

            //hmmm, this should not happen!
            return this.Points[0];
        }

        /// <summary>
        /// calculate the size of the polygon segments
        /// </summary>
        private void CalculateLength()
        {
            m_length = 0;
            for (int i = 0; i < this.Points.Length - 1; i++)
            {
                m_length += Points[i].Distance(Points[i + 1]);
            }
            if (m_closed)
            {
                m_length += Points[Points.Length - 1].Distance(Points[0]);
            }

            PointsChanged = false;
        }
	}
}
