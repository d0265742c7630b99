// Stand-in for the HiCAD API's ISD.Math: points, vectors and matrices, computed for real.
using ISD.BaseTypes;

namespace ISD.Math
{
    public class Point2D
    {
        public Point2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }

        public double Y { get; }
    }

    public class Point3D
    {
        public Point3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }

        /// <summary>
        /// The point's position vector.
        /// </summary>
        public static explicit operator Vector3D(Point3D point)
        {
            return new Vector3D(point.X, point.Y, point.Z);
        }
    }

    public class Vector3D
    {
        public Vector3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// The vector from one point to another.
        /// </summary>
        public Vector3D(Point3D from, Point3D to)
            : this(to.X - from.X, to.Y - from.Y, to.Z - from.Z)
        {
        }

        public double X { get; private set; }

        public double Y { get; private set; }

        public double Z { get; private set; }

        public Extent Length
        {
            get { return new Extent(System.Math.Sqrt(X * X + Y * Y + Z * Z)); }
        }

        public NormVector3D NormalizedVector
        {
            get { return new NormVector3D(this, false); }
        }

        /// <summary>
        /// Scales this vector to length 1.
        /// </summary>
        public void Normalize()
        {
            double length = Length.Value;
            X /= length;
            Y /= length;
            Z /= length;
        }
    }

    /// <summary>
    /// A vector of length 1.
    /// </summary>
    public class NormVector3D
    {
        public NormVector3D(double x, double y, double z)
            : this(new Vector3D(x, y, z), false)
        {
        }

        /// <summary>
        /// Takes the vector's direction; its components are divided by its length unless
        /// isNormalized says it already has length 1.
        /// </summary>
        public NormVector3D(Vector3D vector, bool isNormalized)
        {
            double length = isNormalized ? 1.0 : vector.Length.Value;
            X = vector.X / length;
            Y = vector.Y / length;
            Z = vector.Z / length;
        }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }

        /// <summary>
        /// A unit vector perpendicular to this one.
        /// </summary>
        public NormVector3D CreateOrthogonal()
        {
            // Crossed with an axis that is far from parallel to this vector.
            var axis = System.Math.Abs(X) < 0.5 ? new NormVector3D(1.0, 0.0, 0.0) : new NormVector3D(0.0, 1.0, 0.0);
            return OuterProduct(axis).NormalizedVector;
        }

        /// <summary>
        /// The cross product this x other.
        /// </summary>
        public Vector3D OuterProduct(NormVector3D other)
        {
            return new Vector3D(Y * other.Z - Z * other.Y, Z * other.X - X * other.Z, X * other.Y - Y * other.X);
        }
    }

    public class Matrix4x4
    {
        /// <summary>
        /// The 16 entries row by row.
        /// </summary>
        public Matrix4x4(double[] values)
        {
            Values = values;
        }

        public double[] Values { get; }
    }
}
