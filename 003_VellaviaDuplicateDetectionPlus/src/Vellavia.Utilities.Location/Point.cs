/*
 * Wraps an immutable X and Y with the ProjNet coordinate system they are measured in. TransformTo
 * reprojects through a shared transformation factory, and MetresFrom builds on it by moving both
 * points to WGS 1984 before a haversine calculation. Formatting depends on the unit name of the
 * first axis. Equality compares the coordinates exactly and also the coordinate system.
 */
namespace Vellavia.Utilities.Location
{
    using System;
    using ProjNet.CoordinateSystems;
    using ProjNet.CoordinateSystems.Transformations;

    /// <summary>
    /// A 2-dimensional point with an associated <see cref="CoordinateSystem"/>.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class Point : IEquatable<Point>
    {
        #region Constructors

        public Point() : this(0, 0, CoordinateSystems.Wgs1984) { }

        /// <summary>
        /// Only the first two elements are read, so extra values are ignored and a shorter array
        /// throws.
        /// </summary>
        public Point(double[] points) : this(points[0], points[1], CoordinateSystems.Wgs1984) { }

        public Point(double[] points, CoordinateSystem coord) : this(points[0], points[1], coord) { }

        public Point(double x, double y, CoordinateSystem coord)
        {
            X = x;
            Y = y;
            CoordinateSystem = coord;
        }

        #endregion

        /// <summary>
        /// The X ordinate of the point.
        /// </summary>
        public double X { get; }

        public double Y { get; }

        /// <summary>
        /// This builds a new two-element array on each read, in the form the ProjNet MathTransform
        /// expects.
        /// </summary>
        private double[] Points => new[] { X, Y };

        /// <summary>
        /// This factory is shared by every point and is used by the one-argument TransformTo.
        /// </summary>
        private static readonly CoordinateTransformationFactory Ctfac = new CoordinateTransformationFactory();

        public CoordinateSystem CoordinateSystem { get; }

        /// <summary>
        /// Transform the coordinates of the point to a different <see cref="CoordinateSystem"/>
        /// </summary>
        /// <param name="toCoordSys">The <see cref="CoordinateSystem"/> to transform to</param>
        /// <returns></returns>
        public Point TransformTo(CoordinateSystem toCoordSys)
        {
            return TransformTo(toCoordSys, Ctfac);
        }

        public Point TransformTo(CoordinateSystem toCoordSys, CoordinateTransformationFactory transformationFactory)
        {
            // Only the very same system instance skips the work. A distinct but equivalent system
            // still goes through a transformation. Returning this is harmless because the point
            // cannot change.
            if (ReferenceEquals(CoordinateSystem, toCoordSys))
            {
                return this;
            }

            var trans = transformationFactory.CreateFromCoordinateSystems(CoordinateSystem, toCoordSys);
            var newPoints = trans.MathTransform.Transform(Points);

            return new Point(newPoints, toCoordSys);
        }

        /// <summary>
        /// Calculate the metres distance from a Point
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public double MetresFrom(Point point)
        {
            // Converting both points first lets points held in different systems be compared.
            var p1 = this.TransformTo(CoordinateSystems.Wgs1984);
            var p2 = point.TransformTo(CoordinateSystems.Wgs1984);

            // Haversine equation implementation
            var longitude1 = 0.017453292519943295 * -p1.X;
            var latitude1 = 0.017453292519943295 * p1.Y;
            var longitude2 = 0.017453292519943295 * -p2.X;
            var latitude2 = 0.017453292519943295 * p2.Y;

            // This is the central angle between the points in radians.
            double dist = 2 * Math.Asin(Math.Sqrt(Math.Pow(Math.Sin((latitude1 - latitude2) / 2), 2) +
                                      Math.Cos(latitude1) *
                                      Math.Cos(latitude2) *
                                      Math.Pow(Math.Sin((longitude1 - longitude2) / 2), 2)));

            // The angle is turned back into degrees and multiplied by 111120 metres per degree of
            // arc. Two points one degree of latitude apart give 111120.
            return 111120d * dist / 0.017453292519943295;
        }

        public override string ToString()
        {
            // The value -1 means no format string, so the numbers use their default ToString.
            return ToString(-1);
        }

        /// <summary>
        /// Returns a human-formatted <see cref="string"/> of the <see cref="Point"/> in either DMS or decimal degree form,
        /// or just showing the metres, depending on the underlying coordinate system.
        /// </summary>
		/// <param name="dp">The number of decimal places to indicate</param>
        /// <returns></returns>
        public string ToString(int dp)
        {
            // For degree units, the absolute values are formatted and the hemisphere letter comes
            // from the sign, so -6.26 becomes a DMS value followed by W.
            if (CoordinateSystem.GetUnits(0).Name == "degree")
            {
                var lat = DecimalDegToDms(Math.Abs(Y), dp);
                var lat_dir = Y >= 0 ? "N" : "S";
                var longitude = DecimalDegToDms(Math.Abs(X), dp);
                var long_dir = X >= 0 ? "E" : "W";

                return $"{lat} {lat_dir} {longitude} {long_dir}";
            }

            // A value such as 2 gives the format "N2", meaning two decimals with group separators.
            var formatStr = dp == -1 ? null : "N" + dp;

            if (CoordinateSystem.GetUnits(0).Name == "metre")
            {
                var x = Math.Abs(X).ToString(formatStr);
                var x_dir = X >= 0 ? "E" : "W";
                var y = Math.Abs(Y).ToString(formatStr);
                var y_dir = Y >= 0 ? "N" : "S";

                return $"{x} {x_dir} {y} {y_dir}";
            }

            // Any other unit falls back to object.ToString, which gives the type name.
            return base.ToString();
        }

        private static string DecimalDegToDms(double deg, int dp)
        {
            // Only the seconds take the decimal places. For example, 53.3498 gives d = 53, m = 20
            // and s = (0.3498 - 0.3333) * 3600, about 59.28.
            var d = Math.Truncate(deg);
            var m = Math.Truncate((deg - d) * 60);
            var s = (deg - d - m / 60) * 3600;

            var formatStr = dp == -1 ? null : "N" + dp;

			return $"{d}\u00B0 {m}' {s.ToString(formatStr)}\"";
        }

        #region Equality members

        /// <inheritdoc />
        public bool Equals(Point other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The doubles are compared exactly. The static Equals handles null systems, so the
            // same numbers in different systems are not equal.
            return X.Equals(other.X) && Y.Equals(other.Y) && Equals(CoordinateSystem, other.CoordinateSystem);
        }

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // An exact type check means an instance of a subclass never equals a Point.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((Point)obj);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            unchecked
            {
                // The factor 397 mixes the parts, and overflow wraps inside unchecked. A null
                // system adds 0, which keeps the hash consistent with Equals.
                var hashCode = X.GetHashCode();
                hashCode = (hashCode * 397) ^ Y.GetHashCode();
                hashCode = (hashCode * 397) ^ (CoordinateSystem != null ? CoordinateSystem.GetHashCode() : 0);
                return hashCode;
            }
        }

        #endregion
    }
}
