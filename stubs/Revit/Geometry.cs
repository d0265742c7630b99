// Stand-in for Revit's geometry types (Autodesk.Revit.DB): points, curves, planes, transforms, meshes.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        public static XYZ Zero { get { return new XYZ(0, 0, 0); } }

        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public double this[int i] { get { return i == 0 ? X : i == 1 ? Y : i == 2 ? Z : throw new IndexOutOfRangeException(); } }

        public double GetLength() { return Math.Sqrt(DotProduct(this)); }
        public XYZ Normalize() { return Multiply(1.0 / GetLength()); }
        public XYZ Multiply(double f) { return new XYZ(X * f, Y * f, Z * f); }
        public double DotProduct(XYZ v) { return X * v.X + Y * v.Y + Z * v.Z; }
        public XYZ CrossProduct(XYZ v) { return new XYZ(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X); }

        public static XYZ operator +(XYZ a, XYZ b) { return new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static XYZ operator -(XYZ a, XYZ b) { return new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static XYZ operator -(XYZ a) { return a.Multiply(-1); }
        public static XYZ operator *(XYZ a, double f) { return a.Multiply(f); }
        public static XYZ operator *(double f, XYZ a) { return a.Multiply(f); }
    }

    public abstract class GeometryObject { }

    public abstract class Curve : GeometryObject { }

    public class Line : Curve
    {
        private readonly XYZ[] m_ends;

        private Line(XYZ p0, XYZ p1) { m_ends = new[] { p0, p1 }; }

        /// <summary>
        /// Takes any two points, even equal ones, unlike Revit's Line.CreateBound, which throws
        /// when the points are too close together to form a line.
        /// </summary>
        public static Line CreateBound(XYZ p0, XYZ p1) { return new Line(p0, p1); }

        public XYZ Direction { get { return (m_ends[1] - m_ends[0]).Normalize(); } }

        public XYZ GetEndPoint(int index) { return m_ends[index]; }
    }

    public class Arc : Curve
    {
        private Arc(XYZ center, double radius, XYZ normal) { Center = center; Radius = radius; Normal = normal; }

        public XYZ Center { get; }
        public double Radius { get; }
        public XYZ Normal { get; }

        public static Arc Create(Plane plane, double radius, double startAngle, double endAngle)
        {
            // The start and end angles are ignored here, unlike Revit, which builds the arc
            // between those angles on the plane.
            return new Arc(plane.Origin, radius, plane.Normal);
        }

        /// <summary>The circle through both end points and the point on the arc.</summary>
        public static Arc Create(XYZ end0, XYZ end1, XYZ pointOnArc)
        {
            XYZ a = end0 - pointOnArc;
            XYZ b = end1 - pointOnArc;
            XYZ n = a.CrossProduct(b);
            XYZ center = pointOnArc + (a.DotProduct(a) * b - b.DotProduct(b) * a).CrossProduct(n) * (0.5 / n.DotProduct(n));
            return new Arc(center, (end0 - center).GetLength(), n.Normalize());
        }
    }

    public class CurveLoop
    {
        internal readonly List<Curve> m_curves;

        private CurveLoop(IList<Curve> curves) { m_curves = new List<Curve>(curves); }

        /// <summary>
        /// Copies the curves without any check, unlike Revit's CurveLoop.Create, which throws when
        /// the curves do not join end to end.
        /// </summary>
        public static CurveLoop Create(IList<Curve> curves) { return new CurveLoop(curves); }
    }

    public class Plane
    {
        private Plane(XYZ origin, XYZ normal) { Origin = origin; Normal = normal.Normalize(); }

        public XYZ Origin { get; }
        public XYZ Normal { get; }

        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin) { return new Plane(origin, normal); }

        public static Plane CreateByOriginAndBasis(XYZ origin, XYZ basisX, XYZ basisY) { return new Plane(origin, basisX.CrossProduct(basisY)); }
    }

    public class Transform
    {
        private Transform(XYZ origin, XYZ basisX, XYZ basisY, XYZ basisZ) { Origin = origin; BasisX = basisX; BasisY = basisY; BasisZ = basisZ; }

        public static Transform Identity { get { return new Transform(XYZ.Zero, new XYZ(1, 0, 0), new XYZ(0, 1, 0), new XYZ(0, 0, 1)); } }

        public XYZ Origin { get; }
        public XYZ BasisX { get; }
        public XYZ BasisY { get; }
        public XYZ BasisZ { get; }
    }

    public class Outline
    {
        public Outline(XYZ minimumPoint, XYZ maximumPoint) { MinimumPoint = minimumPoint; MaximumPoint = maximumPoint; }

        public XYZ MinimumPoint { get; }
        public XYZ MaximumPoint { get; }
    }

    /// <summary>Faces given as point loops.</summary>
    public class Mesh : GeometryObject
    {
        internal Mesh(List<List<XYZ>> faces) { Faces = faces; }

        public IList<List<XYZ>> Faces { get; }
    }

    public class TessellatedFace
    {
        internal readonly List<XYZ> m_points;

        /// <summary>
        /// The material id is ignored here, whereas Revit keeps it as the face's material.
        /// </summary>
        public TessellatedFace(IList<XYZ> loop, ElementId materialId) { m_points = new List<XYZ>(loop); }
    }

    public enum TessellatedShapeBuilderTarget { AnyGeometry, Solid, Mesh }

    public enum TessellatedShapeBuilderFallback { Mesh, Salvage, Abort }

    public class TessellatedShapeBuilder
    {
        private readonly List<List<XYZ>> m_faces = new List<List<XYZ>>();
        private TessellatedShapeBuilderResult m_result;

        public TessellatedShapeBuilderTarget Target { get; set; }
        public TessellatedShapeBuilderFallback Fallback { get; set; }
        public ElementId GraphicsStyleId { get; set; }

        public void OpenConnectedFaceSet(bool isSolid) { }
        public void AddFace(TessellatedFace face) { m_faces.Add(face.m_points); }
        public void CloseConnectedFaceSet() { }

        /// <summary>Hands the faces back as one mesh.</summary>
        public void Build() { m_result = new TessellatedShapeBuilderResult(new Mesh(new List<List<XYZ>>(m_faces))); }

        /// <summary>
        /// Target and fallback are only stored, and the result is always one mesh. Revit builds a
        /// solid when the target asks for one.
        /// </summary>
        public TessellatedShapeBuilderResult Build(TessellatedShapeBuilderTarget target, TessellatedShapeBuilderFallback fallback, ElementId graphicsStyleId)
        {
            Target = target;
            Fallback = fallback;
            GraphicsStyleId = graphicsStyleId;
            Build();
            return m_result;
        }

        public TessellatedShapeBuilderResult GetBuildResult() { return m_result; }

        /// <summary>The side faces of the loops moved by distance along direction, one quad per curve.</summary>
        public static MeshFromGeometryOperationResult CreateMeshByExtrusion(IList<CurveLoop> loops, XYZ direction, double distance, ElementId materialId)
        {
            var faces = new List<List<XYZ>>();
            XYZ offset = direction * distance;
            foreach (CurveLoop loop in loops)
                foreach (Line line in loop.m_curves)
                    faces.Add(new List<XYZ> { line.GetEndPoint(0), line.GetEndPoint(1), line.GetEndPoint(1) + offset, line.GetEndPoint(0) + offset });
            return new MeshFromGeometryOperationResult(new Mesh(faces));
        }
    }

    public class TessellatedShapeBuilderResult
    {
        private readonly Mesh m_mesh;

        internal TessellatedShapeBuilderResult(Mesh mesh) { m_mesh = mesh; }

        public IList<GeometryObject> GetGeometricalObjects() { return new List<GeometryObject> { m_mesh }; }
    }

    public class MeshFromGeometryOperationResult
    {
        private readonly Mesh m_mesh;

        internal MeshFromGeometryOperationResult(Mesh mesh) { m_mesh = mesh; }

        public Mesh GetMesh() { return m_mesh; }
    }
}
