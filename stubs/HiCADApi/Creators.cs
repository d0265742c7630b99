// Stand-in for the HiCAD API's ISD.CAD.Creators: the builders of points and parts.
using ISD.BaseTypes;
using ISD.CAD.Base;
using ISD.CAD.Data;
using ISD.Math;

namespace ISD.CAD.Creators
{
    public abstract class Creator
    {
    }

    public static class AbsolutePointCreator
    {
        public static AbsolutePoint CreatePoint(Point3D point)
        {
            return new AbsolutePoint(point);
        }
    }

    public class PointCloudCreator : Creator
    {
        public PointCloudCreator(Point3D[] points)
        {
            Points = points;
        }

        public Point3D[] Points { get; }
    }

    public class PolygonMeshCreator : Creator
    {
        public PolygonMeshCreator(Point3D[] points, int[] indices, int verticesPerFace)
        {
            Points = points;
            Indices = indices;
            VerticesPerFace = verticesPerFace;
        }

        public Point3D[] Points { get; }

        public int[] Indices { get; }

        public int VerticesPerFace { get; }

        public bool Fuse { get; set; }

        public bool Optimize { get; set; }
    }

    public class SphereCreator : Creator
    {
        public SphereCreator(double radius)
        {
            Radius = radius;
        }

        public double Radius { get; }
    }

    public class BlockCreator : Creator
    {
        public BlockCreator(OrientedExtent x, OrientedExtent y, OrientedExtent z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public OrientedExtent X { get; }

        public OrientedExtent Y { get; }

        public OrientedExtent Z { get; }
    }

    public class CylinderCreator : Creator
    {
        public CylinderCreator(double height, double radius)
        {
            Height = height;
            Radius = radius;
        }

        public double Height { get; }

        public double Radius { get; }
    }

    public class PathSweepCreator : Creator
    {
        public PathSweepCreator(Path3D path, double radius)
        {
            Path = path;
            Radius = radius;
        }

        public Path3D Path { get; }

        public double Radius { get; }
    }

    public class TranslationPartCreator : Creator
    {
        public Path2D Path { get; set; }

        public double StartHeight { get; set; }

        public double EndHeight { get; set; }
    }
}
