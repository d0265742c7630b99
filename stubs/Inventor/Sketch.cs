// Stand-in for Inventor's 3D sketches and planar sketches with their entities, ground constraints and profiles, as the add-in calls them.
using System;
using System.Collections.Generic;

namespace Inventor
{
    public class Sketches3D : NamedList<Sketch3D>
    {
        public Sketches3D() : base(s => s.Name) { }
        public Sketch3D Add()
        {
            Sketch3D sketch = new Sketch3D();
            Add(sketch);
            return sketch;
        }
    }

    public class Sketch3D
    {
        public string Name { get; set; }
        public SketchLines3D SketchLines3D { get; } = new SketchLines3D();
        public SketchCircles3D SketchCircles3D { get; } = new SketchCircles3D();
        public SketchArcs3D SketchArcs3D { get; } = new SketchArcs3D();
        public SketchPoints3D SketchPoints3D { get; } = new SketchPoints3D();
        public GeometricConstraints3D GeometricConstraints3D { get; } = new GeometricConstraints3D();
    }

    public class SketchEntity3D { }

    public class SketchPoint3D : SketchEntity3D
    {
        public SketchPoint3D(Point geometry) { Geometry = geometry; }
        public Point Geometry { get; }
    }

    public class SketchLine3D : SketchEntity3D
    {
        public SketchLine3D(SketchPoint3D startSketchPoint, SketchPoint3D endSketchPoint) { StartSketchPoint = startSketchPoint; EndSketchPoint = endSketchPoint; }
        public SketchPoint3D StartSketchPoint { get; }
        public SketchPoint3D EndSketchPoint { get; }
        public Point StartPoint => StartSketchPoint.Geometry;
        public Point EndPoint => EndSketchPoint.Geometry;
        public double Length => Math.Sqrt(Vec.Dot(Vec.Sub(EndPoint, StartPoint), Vec.Sub(EndPoint, StartPoint)));
    }

    /// <summary>A circle through three points, kept as those points.</summary>
    public class SketchCircle3D : SketchEntity3D
    {
        public SketchCircle3D(Point point1, Point point2, Point point3) { Points = new[] { point1, point2, point3 }; }
        public Point[] Points { get; }
    }

    public class SketchArc3D : SketchEntity3D
    {
        public SketchArc3D(Point startPoint, Point midPoint, Point endPoint) { StartPoint = startPoint; MidPoint = midPoint; EndPoint = endPoint; }
        public Point StartPoint { get; }
        public Point MidPoint { get; }
        public Point EndPoint { get; }
    }

    public class SketchLines3D : List<SketchLine3D>
    {
        /// <summary>Each end is a Point, which gets a new sketch point, or a sketch point, which the line shares.</summary>
        public SketchLine3D AddByTwoPoints(object startPoint, object endPoint, bool flag, object option = null)
        {
            SketchLine3D line = new SketchLine3D(startPoint as SketchPoint3D ?? new SketchPoint3D((Point)startPoint), endPoint as SketchPoint3D ?? new SketchPoint3D((Point)endPoint));
            Add(line);
            return line;
        }
    }

    public class SketchCircles3D : List<SketchCircle3D>
    {
        public SketchCircle3D AddByThreePoints(Point point1, Point point2, Point point3)
        {
            SketchCircle3D circle = new SketchCircle3D(point1, point2, point3);
            Add(circle);
            return circle;
        }
    }

    public class SketchArcs3D : List<SketchArc3D>
    {
        public SketchArc3D AddByThreePoints(Point startPoint, Point midPoint, Point endPoint)
        {
            SketchArc3D arc = new SketchArc3D(startPoint, midPoint, endPoint);
            Add(arc);
            return arc;
        }
    }

    public class SketchPoints3D : List<SketchPoint3D>
    {
        /// <summary>
        /// This stub ignores flag, whereas Inventor reads it when it places the point.
        /// </summary>
        public SketchPoint3D Add(Point point, bool flag)
        {
            SketchPoint3D sketchPoint = new SketchPoint3D(point);
            Add(sketchPoint);
            return sketchPoint;
        }
    }

    /// <summary>The entities grounded in the sketch.</summary>
    public class GeometricConstraints3D : List<SketchEntity3D>
    {
        /// <summary>
        /// Inventor's AddGround returns the new ground constraint, but this stub returns nothing
        /// and only records the entity.
        /// </summary>
        public void AddGround(SketchEntity3D entity) => Add(entity);
    }

    public class PlanarSketches : List<PlanarSketch>
    {
        public PlanarSketch Add(WorkPlane plane)
        {
            PlanarSketch sketch = new PlanarSketch(plane);
            Add(sketch);
            return sketch;
        }
    }

    public class PlanarSketch
    {
        public PlanarSketch(WorkPlane plane) { Plane = plane; Profiles = new Profiles(this); }
        public WorkPlane Plane { get; }
        public SketchLines SketchLines { get; } = new SketchLines();
        public SketchCircles SketchCircles { get; } = new SketchCircles();
        public SketchArcs SketchArcs { get; } = new SketchArcs();
        public GeometricConstraints GeometricConstraints { get; } = new GeometricConstraints();
        public Profiles Profiles { get; }

        /// <summary>The model point projected onto the sketch plane, in the plane's axes.</summary>
        public Point2d ModelToSketchSpace(Point point)
        {
            double[] d = Vec.Sub(point, Plane.Origin);
            return new Point2d(Vec.Dot(d, Plane.XAxis.ToArray()), Vec.Dot(d, Plane.YAxis.ToArray()));
        }
    }

    public class SketchEntity { }

    public class SketchPoint : SketchEntity
    {
        public SketchPoint(Point2d geometry) { Geometry = geometry; }
        public Point2d Geometry { get; }
    }

    public class SketchLine : SketchEntity
    {
        public SketchLine(SketchPoint startSketchPoint, SketchPoint endSketchPoint) { StartSketchPoint = startSketchPoint; EndSketchPoint = endSketchPoint; }
        public SketchPoint StartSketchPoint { get; }
        public SketchPoint EndSketchPoint { get; }
    }

    public class SketchCircle : SketchEntity
    {
        public SketchCircle(Point2d center, double radius) { CenterSketchPoint = new SketchPoint(center); Radius = radius; }
        public SketchPoint CenterSketchPoint { get; }
        public double Radius { get; }
    }

    public class SketchArc : SketchEntity
    {
        public SketchArc(Point2d center, Point2d startPoint, Point2d endPoint) { CenterSketchPoint = new SketchPoint(center); StartSketchPoint = new SketchPoint(startPoint); EndSketchPoint = new SketchPoint(endPoint); }
        public SketchPoint CenterSketchPoint { get; }
        public SketchPoint StartSketchPoint { get; }
        public SketchPoint EndSketchPoint { get; }
    }

    public class SketchLines : List<SketchLine>
    {
        /// <summary>Each end is a sketch point, kept and shared, or a 2D point that becomes a new one.</summary>
        public SketchLine AddByTwoPoints(object startPoint, object endPoint)
        {
            SketchLine line = new SketchLine(startPoint as SketchPoint ?? new SketchPoint((Point2d)startPoint), endPoint as SketchPoint ?? new SketchPoint((Point2d)endPoint));
            Add(line);
            return line;
        }
    }

    public class SketchCircles : List<SketchCircle>
    {
        public SketchCircle AddByCenterRadius(Point2d center, double radius)
        {
            SketchCircle circle = new SketchCircle(center, radius);
            Add(circle);
            return circle;
        }
    }

    public class SketchArcs : List<SketchArc>
    {
        public SketchArc AddByCenterStartEndPoint(Point2d center, Point2d startPoint, Point2d endPoint)
        {
            SketchArc arc = new SketchArc(center, startPoint, endPoint);
            Add(arc);
            return arc;
        }
    }

    /// <summary>The entities grounded in the sketch.</summary>
    public class GeometricConstraints : List<SketchEntity>
    {
        /// <summary>
        /// Inventor's AddGround returns the new ground constraint, but this stub returns nothing
        /// and only records the entity.
        /// </summary>
        public void AddGround(SketchEntity entity) => Add(entity);
    }

    public class Profiles : List<Profile>
    {
        private readonly PlanarSketch m_sketch;
        public Profiles(PlanarSketch sketch) { m_sketch = sketch; }
        /// <summary>
        /// This stub ignores combine and makes a profile even from an empty or open sketch, unlike
        /// Inventor, which finds the closed loops and fails when there are none.
        /// </summary>
        public Profile AddForSolid(bool combine = true)
        {
            Profile profile = new Profile(m_sketch);
            Add(profile);
            return profile;
        }
    }

    /// <summary>A profile keeps the sketch whose entities bound it.</summary>
    public class Profile
    {
        public Profile(PlanarSketch sketch) { Sketch = sketch; }
        public PlanarSketch Sketch { get; }
    }
}
