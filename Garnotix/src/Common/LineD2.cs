using System;
using System.Diagnostics.CodeAnalysis;

namespace Garnotix.Common
{
    //! Class representing a straight line segment in the plane.
	public class LineD2:ShapeD2
	{
		/// <summary>
		/// Cached value, valid only while PointsChanged is false.
		/// </summary>
		private Double m_length;

		//! Constructor for a line defined by two points.
		//! \param points The points of the line.
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId="System.ArgumentException.#ctor(System.String,System.String)")]
		[SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods")]
		public LineD2(PointD2[] points):base(points)
		{
			// The base constructor has already run with the array when this check throws.
			if(points.Length != 2)
				throw new ArgumentException("array must have size 2", "points");
		}

		//! The distance between the start and end points of the line.
		public Double Length
		{
			get{ if(PointsChanged) CalculateLength(); return(m_length);}
		}

		//! Tests if the passed point is inide the line.
		//! \param point The point which is tested.
		public override Boolean PointInside(PointD2 point)
		{
			// A segment encloses no area, so this is always false.
			return(false);
		}

		//! Tests if the passed point is on the line.
		//! \param point The point which is tested.
		//! \param maxDistance The maximum distance between the position of the passed point
		//! and the line. Is the distance lower than the maximum distance the point is
		//! considered to be on the line.
		[SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId="OnLine")]
		public override Boolean PointOnLine(PointD2 point, Double maxDistance)
		{
			return(PointOnLine(point, GetPoint(0), GetPoint(1), maxDistance));
		}

		//! Tests if the passed point is on the line defined by the start and end points.
		//! \param point The point which is tested.
		//! \param pointStart The start point of the line.
		//! \param pointEnd The end point of the line.
		//! \param maxDistance The maximum distance between the position of the passed point
		//! and the line. Is the distance lower than the maximum distance the point is
		//! considered to be on the line.
		[SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", MessageId="OnLine")]
		public static Boolean PointOnLine(PointD2 point, PointD2 pointStart, 
			PointD2 pointEnd, Double maxDistance)
		{
			// Shift to screen origin.
			point -= pointStart;
			// PointD2 is a value type, so these shifts change only the local copies, and the start
			// ends up at the origin.
			pointEnd -= pointStart;

			// A zero-length segment would give a zero normal vector and a division by zero, so it
			// is treated as a single point.
			if(pointEnd.IsZero == true)
				return(point.Distance(PointD2.Zero) <= maxDistance);

			// Normalize the line rotated 90° to the origin.
			PointD2 normalVector = new PointD2(pointEnd.Y, -pointEnd.X);
			normalVector /= normalVector.Distance(PointD2.Zero);

			// Calculate the position of the point relative to the line.
			Double normalDistance = Math.Abs((point.X) * normalVector.X + (point.Y) * normalVector.Y);
			// This is the perpendicular distance to the infinite line through both points.
			if(normalDistance > maxDistance)
				return(false);

			// Check, if the point is not left the line segment.
			Double axisDistance = MathEx.Sqr(pointEnd.X) + MathEx.Sqr(pointEnd.Y);
			// Projection parameter: 0 at the start and 1 at the end. For example, with end (4,0)
			// and point (2,1), it is 8/16 = 0.5.
			Double scalarProduct = ((point.X * pointEnd.X) + (point.Y * pointEnd.Y)) / axisDistance;
			if(scalarProduct >= 0.0 && scalarProduct <= 1.0)
				return(true);

			// the point still counts if it is near one of the end points
			return(point.Distance(PointD2.Zero) <= maxDistance || point.Distance(pointEnd) <= maxDistance);
		}

		//! \sa ShapeD2
		public override void MoveBy(PointD2 distance)
		{
			// foreach point(there are only two points)
			Points[0] += distance;
			Points[1] += distance;
		}

		//! \sa ShapeD2
		public override PointD2? GetPointOnLine(Double distance)
		{
			if(distance < 0.0)
				return(null);
			// Returns the start point even when the line has zero length.
			if(distance == 0.0)
				return(Points[0]);

			if(Length == 0.0)
				return(null);

			// Converts the distance to a fraction of the segment. For example, 2 on a length of 5
			// gives 0.4.
			distance /= Length;
			if(distance > 1.0)
				return(null);

			return(Points[0] + distance * (Points[1] - Points[0]));
		}

		private void CalculateLength()
		{
			m_length = GetPoint(0).Distance(GetPoint(1));
			PointsChanged = false;
		}
    }
}
