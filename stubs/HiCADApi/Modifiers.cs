// Stand-in for the HiCAD API's ISD.CAD.Modifiers: changes applied to a node.
using ISD.CAD.Data;
using ISD.Math;

namespace ISD.CAD.Modifiers
{
    public abstract class Modifier
    {
    }

    public class AddNamedPoint : Modifier
    {
        public AddNamedPoint(AbsolutePoint point, string name)
        {
            Point = point;
            Name = name;
        }

        public AbsolutePoint Point { get; }

        public string Name { get; }
    }

    public class Transformation : Modifier
    {
        public Transformation(Matrix4x4 matrix)
        {
            Matrix = matrix;
        }

        /// <summary>
        /// A translation by the vector.
        /// </summary>
        public Transformation(Vector3D translation)
            : this(new Matrix4x4(new double[] { 1.0, 0.0, 0.0, translation.X, 0.0, 1.0, 0.0, translation.Y, 0.0, 0.0, 1.0, translation.Z, 0.0, 0.0, 0.0, 1.0 }))
        {
        }

        /// <summary>
        /// A translation by the point's position vector.
        /// </summary>
        public Transformation(Point3D position)
            : this((Vector3D)position)
        {
        }

        public Matrix4x4 Matrix { get; }
    }
}
