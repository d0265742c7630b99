// Stand-in for Inventor's transient geometry, transient B-rep bodies and body definitions, as the add-in calls them.
using System;
using System.Collections.Generic;

namespace Inventor
{
    public class Point
    {
        public Point(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public override string ToString() => FormattableString.Invariant($"({X:0.###}, {Y:0.###}, {Z:0.###})");
    }

    public class Point2d
    {
        public Point2d(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
        public override string ToString() => FormattableString.Invariant($"({X:0.###}, {Y:0.###})");
    }

    public class UnitVector
    {
        public UnitVector(double[] v)
        {
            double length = Math.Sqrt(Vec.Dot(v, v));
            X = v[0] / length; Y = v[1] / length; Z = v[2] / length;
        }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        internal double[] ToArray() => new[] { X, Y, Z };
    }

    public class Plane
    {
        public Plane(Point point1, Point point2, Point point3) { Points = new[] { point1, point2, point3 }; }
        public Point[] Points { get; }
    }

    public class LineSegment
    {
        public LineSegment(Point startPoint, Point endPoint) { StartPoint = startPoint; EndPoint = endPoint; }
        public Point StartPoint { get; }
        public Point EndPoint { get; }
    }

    public class TransientGeometry
    {
        public Point CreatePoint(double x, double y, double z) => new Point(x, y, z);
        public Point2d CreatePoint2d(double x, double y) => new Point2d(x, y);
        public UnitVector CreateUnitVector(double x, double y, double z) => new UnitVector(new[] { x, y, z });
        public Plane CreatePlaneByThreePoints(Point point1, Point point2, Point point3) => new Plane(point1, point2, point3);
        public LineSegment CreateLineSegment(Point startPoint, Point endPoint) => new LineSegment(startPoint, endPoint);
    }

    /// <summary>A body keeps the shape it was made as and what it was made from.</summary>
    public class SurfaceBody
    {
        public SurfaceBody(string shape, params object[] inputs) { Shape = shape; Inputs = inputs; }
        public string Shape { get; }
        public object[] Inputs { get; }
    }

    public class TransientBRep
    {
        public SurfaceBody CreateSolidSphere(Point center, double radius) => new SurfaceBody("sphere", center, radius);
        /// <summary>
        /// This stub drops the extra argument and keeps only the two points and three radii,
        /// whereas Inventor uses that argument as the major axis direction of an elliptical
        /// section.
        /// </summary>
        public SurfaceBody CreateSolidCylinderCone(Point startPoint, Point endPoint, double radius1, double radius2, double radius3, object extra) => new SurfaceBody("cylinder/cone", startPoint, endPoint, radius1, radius2, radius3);
        public SurfaceBodyDefinition CreateSurfaceBodyDefinition() => new SurfaceBodyDefinition();
    }

    /// <summary>A list whose Add() makes, keeps and returns a new item.</summary>
    public class Definitions<T> : List<T> where T : new()
    {
        public T Add()
        {
            T item = new T();
            Add(item);
            return item;
        }
    }

    public class SurfaceBodyDefinition
    {
        public Definitions<LumpDefinition> LumpDefinitions { get; } = new Definitions<LumpDefinition>();
        public VertexDefinitions VertexDefinitions { get; } = new VertexDefinitions();
        public EdgeDefinitions EdgeDefinitions { get; } = new EdgeDefinitions();
        public SurfaceBody CreateTransientSurfaceBody(out NameValueMap errors)
        {
            // This stub never reports errors and checks nothing in the definition, unlike
            // Inventor, which builds and validates the topology and lists problems in errors.
            errors = new NameValueMap();
            return new SurfaceBody("faces", this);
        }
    }

    public class LumpDefinition
    {
        public Definitions<FaceShellDefinition> FaceShellDefinitions { get; } = new Definitions<FaceShellDefinition>();
    }

    public class FaceShellDefinition
    {
        public FaceDefinitions FaceDefinitions { get; } = new FaceDefinitions();
    }

    public class FaceDefinitions : List<FaceDefinition>
    {
        /// <summary>
        /// This stub ignores reversed and keeps the face in its surface's own orientation, whereas
        /// Inventor uses the flag to flip the face.
        /// </summary>
        public FaceDefinition Add(Plane surface, bool reversed)
        {
            FaceDefinition face = new FaceDefinition(surface);
            Add(face);
            return face;
        }
    }

    public class FaceDefinition
    {
        public FaceDefinition(Plane surface) { Surface = surface; }
        public Plane Surface { get; }
        public Definitions<EdgeLoopDefinition> EdgeLoopDefinitions { get; } = new Definitions<EdgeLoopDefinition>();
    }

    public class EdgeLoopDefinition
    {
        public EdgeUseDefinitions EdgeUseDefinitions { get; } = new EdgeUseDefinitions();
    }

    public class EdgeUseDefinitions : List<EdgeDefinition>
    {
        /// <summary>
        /// This stub ignores reversed, whereas Inventor uses it to set which way the edge is run in
        /// the loop.
        /// </summary>
        public void Add(EdgeDefinition edge, bool reversed) => Add(edge);
    }

    public class VertexDefinitions : List<VertexDefinition>
    {
        public VertexDefinition Add(Point point)
        {
            VertexDefinition vertex = new VertexDefinition(point);
            Add(vertex);
            return vertex;
        }
    }

    public class VertexDefinition
    {
        public VertexDefinition(Point point) { Point = point; }
        public Point Point { get; }
    }

    public class EdgeDefinitions : List<EdgeDefinition>
    {
        public EdgeDefinition Add(VertexDefinition startVertex, VertexDefinition endVertex, LineSegment curve)
        {
            EdgeDefinition edge = new EdgeDefinition(startVertex, endVertex, curve);
            Add(edge);
            return edge;
        }
    }

    public class EdgeDefinition
    {
        public EdgeDefinition(VertexDefinition startVertex, VertexDefinition endVertex, LineSegment curve) { StartVertex = startVertex; EndVertex = endVertex; Curve = curve; }
        public VertexDefinition StartVertex { get; }
        public VertexDefinition EndVertex { get; }
        public LineSegment Curve { get; }
    }

    internal static class Vec
    {
        public static double[] Of(Point p) => new[] { p.X, p.Y, p.Z };
        public static double[] Sub(Point a, Point b) => Sub(Of(a), Of(b));
        public static double[] Sub(double[] a, double[] b) => new[] { a[0] - b[0], a[1] - b[1], a[2] - b[2] };
        public static double[] Scale(double[] a, double s) => new[] { a[0] * s, a[1] * s, a[2] * s };
        public static double Dot(double[] a, double[] b) => a[0] * b[0] + a[1] * b[1] + a[2] * b[2];
        public static double[] Cross(double[] a, double[] b) => new[] { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] };
    }
}
