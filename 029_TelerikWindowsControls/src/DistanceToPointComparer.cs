using System;
using System.Collections.Generic;
using System.Windows;
using Telerik.Windows.Diagrams.Core;

namespace Telerik.Windows.Controls
{
	/// <summary>
	/// Compares two points using distance to a reference point.
	/// </summary>
	public class DistanceToPointComparer : IComparer<Point>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DistanceToPointComparer"/> class.
		/// </summary>
		public DistanceToPointComparer(Point referencePoint)
		{
            this.ReferencePoint = referencePoint;
		}

		/// <summary>
		/// Gets or sets the reference point.
		/// </summary>
		/// <value>The reference point.</value>
		public Point ReferencePoint { get; set; }

		/// <summary>
		/// Compares two points and returns a value indicating whether one is less than, equal to, or greater than the other.
		/// </summary>
		/// <param name="x">The first point.</param>
		/// <param name="y">The second point.</param>
		/// <returns>A signed integer that indicates the relative values of x and y, as shown in the following table.
		/// Value
		/// Meaning
		/// Less than zero
		/// x is less than y.
		/// Zero
		/// x equals y.
		/// Greater than zero
		/// x is greater than y.
		/// </returns>
		public int Compare(Point x, Point y)
		{
			// Exactly equal points are equal without computing any distance.
			if (x == y)
			{
				return 0;
			}

			double xDist, yDist;

			Vector delta = Utils.Delta(this.ReferencePoint, x);
			// Squared lengths give the same order as distances without a square root. Example:
			// with the reference at (0,0), (3,4) gives 25 and (0,6) gives 36, so the result is -1.
			xDist = delta.LengthSquared;

			yDist = Utils.Delta(this.ReferencePoint, y).LengthSquared;

		    // The tolerance applies to squared distances, so nearly equidistant points compare as
		    // equal.
		    if (Math.Abs(xDist - yDist) < Utils.Epsilon)
			{
				return 0;
			}

			if (xDist < yDist)
			{
				return -1;
			}

			return 1;
		}
	}
}
