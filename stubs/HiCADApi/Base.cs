// Stand-in for the HiCAD API's ISD.CAD.Base: 2D and 3D paths of segments.
using System.Collections.Generic;
using ISD.CAD.Data;
using ISD.Math;
using ISD.Scripting;

namespace ISD.CAD.Base
{
    public enum ArcType
    {
        Minimal
    }

    public class LineSegment3D
    {
        public LineSegment3D(Point3D start, Point3D end)
        {
            Start = start;
            End = end;
        }

        public Point3D Start { get; }

        public Point3D End { get; }
    }

    public class Circle3D
    {
        public Circle3D(Point3D center, double radius, NormVector3D normal)
        {
            Center = center;
            Radius = radius;
            Normal = normal;
        }

        public Point3D Center { get; }

        public double Radius { get; }

        public NormVector3D Normal { get; }
    }

    public class CircleArc3D
    {
        public CircleArc3D(Point3D start, Point3D end, NormVector3D normal, double radius, ArcType arcType)
        {
            Start = start;
            End = end;
            Normal = normal;
            Radius = radius;
            ArcType = arcType;
        }

        public Point3D Start { get; }

        public Point3D End { get; }

        public NormVector3D Normal { get; }

        public double Radius { get; }

        public ArcType ArcType { get; }
    }

    public class Path3D
    {
        private Point3D _end;

        /// <summary>
        /// LineSegment3D, CircleArc3D and Circle3D, in the order they were added.
        /// </summary>
        public List<object> Segments { get; } = new List<object>();

        public void AddLineSegment(Point3D start, Point3D end)
        {
            Segments.Add(new LineSegment3D(start, end));
            _end = end;
        }

        /// <summary>
        /// Continues the path from its current end.
        /// </summary>
        public void AddLineSegment(Point3D end)
        {
            AddLineSegment(_end, end);
        }

        public void AddCircle(Point3D center, double radius, NormVector3D normal)
        {
            Segments.Add(new Circle3D(center, radius, normal));
        }

        public void AddCircleArc(Point3D start, Point3D end, NormVector3D normal, double radius, ArcType arcType = ArcType.Minimal)
        {
            Segments.Add(new CircleArc3D(start, end, normal, radius, arcType));
            _end = end;
        }

        /// <summary>
        /// A composite edge along this path, added to the active scene.
        /// </summary>
        public CompositeEdge CreateCompositeEdge()
        {
            var edge = new CompositeEdge(this);
            ScriptBase.BaseContext.ActiveScene.Nodes.Add(edge);
            return edge;
        }
    }

    public class Path2D
    {
        private Point2D _end;

        /// <summary>
        /// Line segments as pairs of start and end point.
        /// </summary>
        public List<Point2D[]> Segments { get; } = new List<Point2D[]>();

        public void AddLineSegment(Point2D start, Point2D end)
        {
            Segments.Add(new[] { start, end });
            _end = end;
        }

        /// <summary>
        /// Continues the path from its current end.
        /// </summary>
        public void AddLineSegment(Point2D end)
        {
            AddLineSegment(_end, end);
        }

        /// <summary>
        /// Joins the current end back to the start of the first segment.
        /// </summary>
        public void AddClosingSegment()
        {
            AddLineSegment(Segments[0][0]);
        }
    }
}
