/*
 * Turns named drawing commands that arrive through TalverioInterface2020's ExecFunctionEvent into
 * geometry in the host CAD scene. RegisterSingleton subscribes ExecFunction to that event and
 * UnregisterSingleton removes it; ServerPlugin calls them when the host becomes ready and when it
 * is disposed. ExecFunction serializes calls with a lock, refuses them until
 * ServerPlugin.HostReady is set, and passes Exec to SystemCallbacks.Call. Exec makes sure a scene
 * exists and dispatches on the command name to one Create method, which unpacks the boxed
 * arguments into points and vectors. Each Create method swaps the scene's active coordinate system
 * for a new CoordinateSystem while it builds, restores the previous one in a finally block, and
 * moves the new node under the main assembly when there is one.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using ISD.BaseTypes;
using ISD.CAD.Base;
using ISD.CAD.Contexts;
using ISD.CAD.Creators;
using ISD.CAD.Data;
using ISD.CAD.Interface;
using ISD.CAD.Modifiers;
using ISD.Math;
using ISD.Scripting;

namespace COMPlugin
{
    /// <summary>
    /// The actual Plugin 2019-Interface for TalverioPlugin.
    /// </summary>
    [ComVisible(false)]
    public class TalverioInterface2019
    {
        #region Fields
        /// <summary>
        /// Lock object shared by every caller of ExecFunction, so only one command is dispatched at
        /// a time and the two counters below are not advanced concurrently through that path.
        /// </summary>
        static readonly object _syncObject = new object();
        /// <summary>
        /// Running number appended to each single point's name ("point0", "point1", ...); it is
        /// static and never reset, so numbering continues across scenes for the life of the
        /// process.
        /// </summary>
        static ulong m_singlepointNr = 0;
        /// <summary>
        /// Running number for point set names ("point set 0", "point set 1", ...), advanced after
        /// each use in the same way as m_singlepointNr.
        /// </summary>
        static ulong m_pointsetNr = 0;
        #endregion

        #region Registration
        /// <summary>
        /// Registers the 2020 singleton first, then subscribes ExecFunction to its event; each call
        /// adds one more subscription, so calls must be paired with UnregisterSingleton.
        /// </summary>
        public static void RegisterSingleton()
        {
            COMPluginInterface.TalverioInterface2020.RegisterSingleton();
            COMPluginInterface.TalverioInterface2020.ExecFunctionEvent += ExecFunction;
        }
        public static void UnregisterSingleton()
        {
            // Reverses RegisterSingleton: the singleton is unregistered and the ExecFunction
            // handler is removed from the event.
            COMPluginInterface.TalverioInterface2020.UnregisterSingleton();
            COMPluginInterface.TalverioInterface2020.ExecFunctionEvent -= ExecFunction;
        }
        #endregion

        /// <summary>
        /// Entry point for every command raised through ExecFunctionEvent; args are positional, and
        /// their layout depends on name, as unpacked case by case in Exec.
        /// </summary>
        public static void ExecFunction(string name, params object[] args)
        {
            lock (_syncObject)
            {
                // HostReady is set by ServerPlugin.OnHostReady and cleared in Dispose, so a
                // command that arrives before startup or after disposal fails here with an
                // exception and never touches the scene.
                if (!ServerPlugin.HostReady)
                    throw new Exception("Host not ready");

                // Exec is wrapped in a lambda and handed to SystemCallbacks.Call while the lock is
                // still held, so the lock covers the whole call.
                SystemCallbacks.Call(() => Exec(name, args));
            }
        }
        private static void Exec(string name, params object[] args)
        {
            // A command that arrives with no active scene first gets a new scene named by a fresh
            // GUID, so every Create method below can rely on Context.ActiveScene being non-null.
            if (Context.ActiveScene == null)
                Context.NewScene(Guid.NewGuid().ToString());

            // Names are matched exactly and case-sensitively; an unknown name does nothing beyond
            // the scene creation above.
            switch (name)
            {
                // Arguments 0 to 2 are x, y and z. The (double) casts unbox, so each argument must
                // be a boxed double; a boxed int or float throws InvalidCastException, whereas the
                // counts in other cases go through Convert and accept any convertible numeric
                // type.
                case "createPoint":
                    CreatePoint(new Point3D((double)args[0], (double)args[1], (double)args[2]));
                    break;
                // args[0] is the point count and args[1] a flat x,y,z array holding at least three
                // values per point.
                case "createPoints":
                    CreatePoints(Convert.ToUInt32(args[0]), (double[])args[1]);
                    break;
                // Arguments 0 to 2 are the start point and 3 to 5 the end point.
                case "createLine":
                    CreateLine(new Point3D((double)args[0], (double)args[1], (double)args[2]), new Point3D((double)args[3], (double)args[4], (double)args[5]));
                    break;
                // Same layout as createPoints: a count, then a flat x,y,z array with three values
                // per vertex.
                case "createPolyline":
                    CreatePolyline(Convert.ToInt32(args[0]), (double[])args[1]);
                    break;
                // Three arguments: the center as a three-element array, the radius as a double,
                // and the plane normal as a three-element array.
                case "createCircle":
                    {
                        var center = (double[])args[0];
                        var radius = (double)args[1];
                        var normal = (double[])args[2];
                        CreateCircle(new Point3D(center[0], center[1], center[2]), radius,
                            new NormVector3D(normal[0], normal[1], normal[2]));
                    }
                    break;
                // A vertex count followed by a flat x,y,z array, in the same layout as
                // createPolyline.
                case "createPolygon":
                    CreatePolygon(Convert.ToInt32(args[0]), (double[])args[1]);
                    break;
                // Arguments 0 to 2 are the center and args[3] is the radius.
                case "createSphere":
                    CreateSphere(new Point3D((double)args[0], (double)args[1], (double)args[2]), (double)args[3]);
                    break;
                // Four three-element arrays: the origin, then the x, y and z edge vectors, whose
                // lengths become the box dimensions (see CreateBox).
                case "create3DBox":
                    {
                        var originXYZ = (double[])args[0];
                        var xAxis = (double[])args[1];
                        var yAxis = (double[])args[2];
                        var zAxis = (double[])args[3];
                        CreateBox(new Point3D(originXYZ[0], originXYZ[1], originXYZ[2]),
                            new Vector3D(xAxis[0], xAxis[1], xAxis[2]),
                            new Vector3D(yAxis[0], yAxis[1], yAxis[2]),
                            new Vector3D(zAxis[0], zAxis[1], zAxis[2]));
                    }
                    break;
                // Arguments 0 to 2 are the start of the axis, 3 to 5 its end, and 6 the radius.
                case "createCylinder":
                    CreateCylinder(new Point3D((double)args[0], (double)args[1], (double)args[2]),
                        new Point3D((double)args[3], (double)args[4], (double)args[5]), (double)args[6]);
                    break;
                // Point count, flat x,y,z array, quad count, then an index array holding four
                // vertex indices per quad.
                case "create3DQuadMesh":
                    Create3DQuadMesh(Convert.ToUInt32(args[0]), (double[])args[1], Convert.ToUInt32(args[2]), (int[])args[3]);
                    break;
                // Point count, flat x,y,z array of path points, then the tube radius.
                case "create3DFlexTube":
                    Create3DFlexTube(Convert.ToInt32(args[0]), (double[])args[1], (double)args[2]);
                    break;
                // Start, end and normal come as three-element arrays, and args[3] is the radius.
                case "create3DARC":
                    {
                        var startpoint = (double[])args[0];
                        var endpoint = (double[])args[1];
                        var normal = (double[])args[2];

                        Create3DARC(new Point3D(startpoint[0], startpoint[1], startpoint[2]),
                            new Point3D(endpoint[0], endpoint[1], endpoint[2]), new NormVector3D(normal[0], normal[1], normal[2]),
                            (double)args[3]);
                    }
                    break;
                // Arrays and doubles are interleaved here: args 0, 1, 2 and 4 are three-element
                // arrays (start, end, circle normal, start normal), while args 3 and 5 are doubles
                // (circle radius, bend radius).
                case "create3DBend":
                    {
                        var centerStart = (double[])args[0];
                        var centerEnd = (double[])args[1];
                        var normalCircle = (double[])args[2];
                        var normalStartP = (double[])args[4];

                        Create3DBend(new Point3D(centerStart[0], centerStart[1], centerStart[2]),
                            new Point3D(centerEnd[0], centerEnd[1], centerEnd[2]), new NormVector3D(normalCircle[0], normalCircle[1], normalCircle[2]),
                            (double)args[3], new NormVector3D(normalStartP[0], normalStartP[1], normalStartP[2]), (double)args[5]);
                    }
                    break;
                // args[0] is the vertex count, args[1] a flat x,y array with two values per
                // vertex, args[2] the extrusion length, and args 3 to 6 the origin and the x, y
                // and z axis arrays.
                case "createTranslationBody":
                    {
                        var originXYZ = (double[])args[3];
                        var xAxis = (double[])args[4];
                        var yAxis = (double[])args[5];
                        var zAxis = (double[])args[6];

                        CreateTranslationBody(Convert.ToInt32(args[0]), (double[])args[1], (double)args[2],
                            new Point3D(originXYZ[0], originXYZ[1], originXYZ[2]), 
                            new NormVector3D(xAxis[0], xAxis[1], xAxis[2]), 
                            new NormVector3D(yAxis[0], yAxis[1], yAxis[2]),
                            new NormVector3D(zAxis[0], zAxis[1], zAxis[2]));
                    }
                    break;
                // Only forces a redraw; nothing is created.
                case "redraw_scene":
                    RedrawScene();
                    break;
            }
        }

        /// <summary>
        /// Returns the single composite edge that collects all isolated points, found by the
        /// TALVERIO_POINTS attribute "1". It is created on first use, so every single point lands
        /// in one node per scene.
        /// </summary>
        private static Node GetCompositeEdgeForPoints()
        {
            Context.ActiveScene.ClearSelection();
            // If several nodes carry the attribute, the first one in Nodes is taken.
            var isolatedPoints = Context.ActiveScene.Nodes.FirstOrDefault(n => n.AttributeSet.GetValue<string>("TALVERIO_POINTS") == "1");
            // When none is found, an empty Path3D yields a new composite edge that serves as the
            // container.
            var isolatedPointsEdge = (isolatedPoints == null) ? new Path3D().CreateCompositeEdge() : isolatedPoints;
            // Tagging, naming, switching on and placing happen only for a newly created container;
            // an existing one is reused unchanged.
            if (isolatedPoints == null)
            {
                // This tag is what lets the search above find the same edge on later calls.
                isolatedPointsEdge.AttributeSet.SetValue("TALVERIO_POINTS", "1");
                isolatedPointsEdge.Name = "isolated points";
                isolatedPointsEdge.SwitchOnFeature();
                if (Context.ActiveScene.MainAssembly != null)
                {
                    isolatedPointsEdge.DisplaceTo(Context.ActiveScene.MainAssembly);
                }
            }

            return isolatedPointsEdge;
        }
        /// <summary>
        /// Adds one named point to the shared container edge instead of creating a node of its own.
        /// </summary>
        private static void CreatePoint(Point3D point)
        {
            // The caller's coordinate system is saved here and put back in finally, so points are
            // built in a fresh CoordinateSystem and the user's setting returns even if building
            // throws; every Create method below follows the same pattern.
            var oldCoorSys = Context.ActiveScene.ActiveCoorSys;
            try
            {
                Context.ActiveScene.ActiveCoorSys = new CoordinateSystem();
                var isolatedPointsEdge = GetCompositeEdgeForPoints();
                // Post-increment, so the first point is named "point0" and the counter is left at
                // 1.
                isolatedPointsEdge.Apply(new AddNamedPoint(AbsolutePointCreator.CreatePoint(point), "point" + Convert.ToString(m_singlepointNr++)));
            }
            finally
            {
                Context.ActiveScene.ActiveCoorSys = oldCoorSys;
            }
        }
        private static void CreatePoints(uint nrPoints, double[] coordinates)
        {
            var oldCoorSys = Context.ActiveScene.ActiveCoorSys;
            try
            {
                Context.ActiveScene.ActiveCoorSys = new CoordinateSystem();
                // Coordinates must hold 3 * nrPoints values, or indexing throws
                // IndexOutOfRangeException.
                Point3D[] points = new Point3D[nrPoints];
                for (int i = 0; i < nrPoints; i++)
                {
                    // Point i reads indices 3i, 3i+1 and 3i+2; for example, point 1 uses indices
                    // 3, 4 and 5.
                    points[i] = new Point3D(coordinates[3 * i], coordinates[3 * i + 1], coordinates[3 * i + 2]);
                }
                var creator = new PointCloudCreator(points);

                // The whole set becomes one part built from the point cloud, unlike CreatePoint,
                // which appends to the shared edge.
                Part newnode = Context.CreatePart(creator);
                newnode.Name = "point set " + m_pointsetNr++;
                // Without a main assembly, the node is left wherever CreatePart placed it.
                if (Context.ActiveScene.MainAssembly != null)
                {
                    newnode.DisplaceTo(Context.ActiveScene.MainAssembly);
                }
            }
            finally
            {
                Context.ActiveScene.ActiveCoorSys = oldCoorSys;
            }
        }
        private static void CreateLine(Point3D p0, Point3D p1)
        {
            var oldCoorSys = Context.ActiveScene.ActiveCoorSys;
            try
            {
                Context.ActiveScene.ActiveCoorSys = new CoordinateSystem();
                Path3D thePath = new Path3D();
                // A single straight segment becomes its own composite edge node.
                thePath.AddLineSegment(p0, p1);

                CompositeEdge newnode = thePath.CreateCompositeEdge();
                newnode.Name = "line";
                if (Context.ActiveScene.MainAssembly != null)
                {
                    newnode.DisplaceTo(Context.ActiveScene.MainAssembly);
                }
            }
            finally
            {
                Context.ActiveScene.ActiveCoorSys = oldCoorSys;
            }
        }
        private static void CreatePolyline(int nrPoints, double[] coordinates)
        {
            var oldCoorSys = Context.ActiveScene.ActiveCoorSys;
            try
            {
                Context.ActiveScene.ActiveCoorSys = new CoordinateSystem();
                Path3D thePath = new Path3D();
                // The loop starts at 1, so each pass joins point i-1 to point i. With nrPoints 3
                // there are two segments, 0→1 and 1→2, reading coordinates 0 to 8; with 0 or 1
                // points no segment is added.
                for (int i = 1; i < nrPoints; i++)
                {
                    int idx0 = 3 * (i - 1);
                    int idx1 = 3 * i;

                    Point3D p0 = new Point3D(coordinates[idx0], coordinates[idx0 + 1], coordinates[idx0 + 2]);
                    Point3D p1 = new Point3D(coordinates[idx1], coordinates[idx1 + 1], coordinates[idx1 + 2]);
                    thePath.AddLineSegment(p0, p1);
                }

                CompositeEdge newnode = thePath.CreateCompositeEdge();
                newnode.Name = "polyline";
                if (Context.ActiveScene.MainAssembly != null)
                {
                    newnode.DisplaceTo(Context.ActiveScene.MainAssembly);
                }
            }
            finally
            {
                Context.ActiveScene.ActiveCoorSys = oldCoorSys;
            }
        }
        private static void CreateCircle(Point3D center, double radius, NormVector3D normal)
        {
            var oldCoorSys = Context.ActiveScene.ActiveCoorSys;
            try
            {
                Context.ActiveScene.ActiveCoorSys = new CoordinateSystem();
                Path3D thePath = new Path3D();
                // Center, radius and normal are passed straight to AddCircle, and the result
                // becomes a closed composite edge node.
                thePath.AddCircle(center, radius, normal);

                CompositeEdge newnode = thePath.CreateCompositeEdge();
                newnode.Name = "circle";
                if (Context.ActiveScene.MainAssembly != null)
                {
                    newnode.DisplaceTo(Context.ActiveScene.MainAssembly);
                }
            }
            finally
            {
                Context.ActiveScene.ActiveCoorSys = oldCoorSys;
            }
        }
        private static void CreatePolygon(int nrPoints, double[] coordinates)
        {
            var oldCoorSys = Context.ActiveScene.ActiveCoorSys;
            try
            {
                Context.ActiveScene.ActiveCoorSys = new CoordinateSystem();
                Point3D[] points = new Point3D[nrPoints];
                for (int i = 0; i < nrPoints; i++)
                {
                    points[i] = new Point3D(coordinates[3 * i], coordinates[3 * i + 1], coordinates[3 * i + 2]);
                }
                // Indices run 0 to nrPoints-1 in order, so the face's corners follow the input
                // order of the points.
                int[] indices = new int[nrPoints];
                for (int i = 0; i < nrPoints; i++)
                {
                    indices[i] = i;
                }
                // The corner count passed here is nrPoints, so the whole index list forms one
                // polygon, whereas Create3DQuadMesh passes 4.
                var creator = new PolygonMeshCreator(points, indices, nrPoints);
                creator.Fuse = false;
                creator.Optimize = false;


                Part newnode = Context.CreatePart(creator);
                newnode.Name = "polygon";
                if (Context.ActiveScene.MainAssembly != null)
                {
                    newnode.DisplaceTo(Context.ActiveScene.MainAssembly);
                }
            }
            finally
            {
                Context.ActiveScene.ActiveCoorSys = oldCoorSys;
            }
        }
        private static void CreateSphere(Point3D point, double radius)
        {
            var oldCoorSys = Context.ActiveScene.ActiveCoorSys;
            try
            {
                Context.ActiveScene.ActiveCoorSys = new CoordinateSystem();
                // The sphere is created from its radius alone; its position comes only from the
                // translation applied below.
                var creator = new SphereCreator(radius);

                var node = Context.CreatePart(creator);

                // Casting the center to Vector3D gives its offset from the origin, and the
                // Transformation moves the sphere by that offset.
                node.Apply(new Transformation((Vector3D)point));

                if (Context.ActiveScene.MainAssembly != null)
                {
                    node.DisplaceTo(Context.ActiveScene.MainAssembly);
                }
            }
            finally
            {
                Context.ActiveScene.ActiveCoorSys = oldCoorSys;
            }

        }
        private static void CreateBox(Point3D originXYZ, Vector3D xAxis, Vector3D yAxis, Vector3D zAxis)
        {
            var oldCoorSys = Context.ActiveScene.ActiveCoorSys;
            try
            {
                Context.ActiveScene.ActiveCoorSys = new CoordinateSystem();
                // The extents are read before the Normalize calls below, and the order matters:
                // normalizing first would make every box 1×1×1. For example, an xAxis of (2,0,0)
                // gives an x extent of 2 and then becomes (1,0,0).
                var creator = new BlockCreator(new Extent((double)xAxis.Length), new Extent((double)yAxis.Length), new Extent((double)zAxis.Length));
                var node = Context.CreatePart(creator);
                node.Name = "box";
                xAxis.Normalize();
                yAxis.Normalize();
                zAxis.Normalize();
                // Read row by row, the first three columns are the unit x, y and z axes and the
                // fourth is the origin, so the block's local axes are turned onto the given
                // directions and moved to originXYZ.
                node.Apply(new Transformation(new Matrix4x4(
                            new double[] { xAxis.X, yAxis.X, zAxis.X, originXYZ.X,
                                       xAxis.Y, yAxis.Y, zAxis.Y, originXYZ.Y,
                                       xAxis.Z, yAxis.Z, zAxis.Z, originXYZ.Z,
                                               0.0, 0.0, 0.0,     1.0})));

                if (Context.ActiveScene.MainAssembly != null)
                {
                    node.DisplaceTo(Context.ActiveScene.MainAssembly);
                }

            }
            finally
            {
                Context.ActiveScene.ActiveCoorSys = oldCoorSys;
            }
        }
        private static void CreateCylinder(Point3D startPoint, Point3D endPoint, double radius)
        {
            var oldCoorSys = Context.ActiveScene.ActiveCoorSys;
            try
            {
                Context.ActiveScene.ActiveCoorSys = new CoordinateSystem();
                // The vector from start to end fixes the height; for example, (0,0,0) to (0,0,5)
                // gives a height of 5.
                Vector3D tmp = new Vector3D(startPoint, endPoint);

                var node = Context.CreatePart(new CylinderCreator(tmp.Length.Value, radius), Context.ActiveScene.MainAssembly);

                node.Name = "cylinder";
                //Zylinderachse ist (0,0,1)
                //Zylinderachse zur normalen machen
                NormVector3D P0 = new NormVector3D(tmp, false);


                //bestimme beliebige Normale dazu
                NormVector3D P1 = P0.CreateOrthogonal();

                //und das Kreuzprodukt
                Vector3D P2 = P0.OuterProduct(P1);
                // The cross product of P0 and P1 is perpendicular to both, and after normalizing,
                // P1, P2N and P0 form three mutually perpendicular unit axes.
                NormVector3D P2N = P2.NormalizedVector;

                // The third column is P0, so the cylinder's local z axis maps onto the
                // start-to-end direction with its base at startPoint; P1 and P2N take the x and y
                // columns.
                node.Apply(new Transformation(new Matrix4x4(
                            new double[] { P1.X, P2N.X, P0.X, startPoint.X,
                                       P1.Y, P2N.Y, P0.Y, startPoint.Y,
                                       P1.Z, P2N.Z, P0.Z, startPoint.Z,
                                               0.0,  0.0,  0.0,     1.0})));

                if (Context.ActiveScene.MainAssembly != null)
                {
                    node.DisplaceTo(Context.ActiveScene.MainAssembly);
                }

            }
            finally
            {
                Context.ActiveScene.ActiveCoorSys = oldCoorSys;
            }
        }
        private static void Create3DQuadMesh(uint nrPoints, double[] coordinates, uint nrQuads, int[] indices)
        {
            var oldCoorSys = Context.ActiveScene.ActiveCoorSys;
            try
            {
                Context.ActiveScene.ActiveCoorSys = new CoordinateSystem();
                Point3D[] points = new Point3D[nrPoints];
                for (int i = 0; i < nrPoints; i++)
                {
                    points[i] = new Point3D(coordinates[3 * i], coordinates[3 * i + 1], coordinates[3 * i + 2]);
                }
                // Exactly 4 * nrQuads indices are copied; any extra entries are ignored and too
                // few throw. For example, nrQuads 2 copies indices 0 to 7.
                int[] indice = new int[4 * (int)nrQuads];
                for (int i = 0; i < 4 * nrQuads; i++)
                {
                    indice[i] = indices[i];
                }
                // The corner count of 4 makes the creator read the index array as consecutive
                // groups of four point indices, one quad each.
                var creator = new PolygonMeshCreator(points, indice, 4);
                creator.Fuse = false;
                creator.Optimize = false;

                Part newnode = Context.CreatePart(creator);
                newnode.Name = "mesh";
                if (Context.ActiveScene.MainAssembly != null)
                {
                    newnode.DisplaceTo(Context.ActiveScene.MainAssembly);
                }
            }
            finally
            {
                Context.ActiveScene.ActiveCoorSys = oldCoorSys;
            }

        }
        private static void Create3DFlexTube(int nrPoints, double[] coordinates, double radius)
        {

            var oldCoorSys = Context.ActiveScene.ActiveCoorSys;
            try
            {
                Context.ActiveScene.ActiveCoorSys = new CoordinateSystem();
                // Fewer than two points cannot form a segment; returning here still runs the
                // finally block that restores the coordinate system.
                if (nrPoints < 2)
                    return;

                Path3D thePath = new Path3D();
                for (int i = 1; i < nrPoints; i++)
                {
                    // The first pass gives both endpoints; later passes give only the new end, and
                    // the segment continues from the previous end. With nrPoints 3 this gives 0→1
                    // and then a segment to point 2, read from coordinates 6 to 8.
                    if (i == 1)
                    {
                        thePath.AddLineSegment(new Point3D(coordinates[0], coordinates[1], coordinates[2]), 
                                                new Point3D(coordinates[3], coordinates[4], coordinates[5]));
                    }
                    else
                    {
                        thePath.AddLineSegment(new Point3D(coordinates[3 * i], coordinates[3 * i + 1], coordinates[3 * i + 2]));
                    }
                }

                // The path is swept with the given radius to form a tube part.
                Part newnode = Context.CreatePart(new PathSweepCreator(thePath, radius));
                newnode.Name = "Flexrohr";
                // The part is explicitly made visible in the current view.
                newnode.Properties.SetVisible(true, Context.CurrentView);
                if (Context.ActiveScene.MainAssembly != null)
                {
                    newnode.DisplaceTo(Context.ActiveScene.MainAssembly);
                }
            }
            finally
            {
                Context.ActiveScene.ActiveCoorSys = oldCoorSys;
            }
        }
        private static void Create3DARC(Point3D startP, Point3D endP, NormVector3D normal, double radius)
        {
            var oldCoorSys = Context.ActiveScene.ActiveCoorSys;
            try
            {
                Context.ActiveScene.ActiveCoorSys = new CoordinateSystem();
                Path3D thePath = new Path3D();
                // Start, end, normal and radius are passed straight to AddCircleArc; the arc
                // becomes a composite edge rather than a part.
                thePath.AddCircleArc(startP, endP, normal, radius);

                CompositeEdge newnode = thePath.CreateCompositeEdge();
                newnode.Name = "3D arc";
                if (Context.ActiveScene.MainAssembly != null)
                {
                    newnode.DisplaceTo(Context.ActiveScene.MainAssembly);
                }
            }
            finally
            {
                Context.ActiveScene.ActiveCoorSys = oldCoorSys;
            }
        }
        private static void Create3DBend(Point3D startP_circle, Point3D endP_circle, NormVector3D normal_circle, double radius_circle, NormVector3D normal_startP, double radius_bend)
        {
            var oldCoorSys = Context.ActiveScene.ActiveCoorSys;
            try
            {
                Context.ActiveScene.ActiveCoorSys = new CoordinateSystem();

                Path3D thePath = new Path3D();
                thePath.AddCircleArc(startP_circle, endP_circle, normal_circle, radius_circle);

                // The arc is built from radius_circle, and radius_bend is the sweep radius of the
                // tube that follows that arc.
                Part newnode = Context.CreatePart(new PathSweepCreator(thePath, radius_bend));

                newnode.Name = "3D Bend";

                if (Context.ActiveScene.MainAssembly != null)
                {
                    newnode.DisplaceTo(Context.ActiveScene.MainAssembly);
                }
            }
            finally
            {
                Context.ActiveScene.ActiveCoorSys = oldCoorSys;
            }
        }
        private static void CreateTranslationBody(int nrPoints, double[] polygon2D, double length, Point3D originXYZ, NormVector3D xAxis, NormVector3D yAxis, NormVector3D zAxis)
        {
            var oldCoorSys = Context.ActiveScene.ActiveCoorSys;
            try
            {
                Context.ActiveScene.ActiveCoorSys = new CoordinateSystem();
                // Fewer than three vertices cannot enclose an area, and a length below 1e-9 counts
                // as zero; returning still restores the coordinate system in finally.
                if ((nrPoints < 3)||(length < 1e-9))
                    return;

                //Create a Path2D:
                var thePath = new Path2D();
                //add linesegments or arcs using thePath.AddLineSegment or thePath.AddCircleArc.
                thePath.AddLineSegment(new Point2D(polygon2D[0], polygon2D[1]), new Point2D(polygon2D[2], polygon2D[3]));
                // Vertices 0 and 1 were joined above; from i = 2 each call extends the path to the
                // vertex at polygon2D[2i] and [2i+1]. For example, nrPoints 4 reads indices 0 to
                // 7.
                for (int i = 2; i < nrPoints; i++)
                {
                    thePath.AddLineSegment(new Point2D(polygon2D[2 * i], polygon2D[2 * i + 1]));
                }
                // Joins the last vertex back to the first, giving the closed outline the creator
                // needs.
                thePath.AddClosingSegment();
                //here the path must be closed - and must not self-intersect

                //create a translation part
                TranslationPartCreator creator = new TranslationPartCreator();
                creator.Path = thePath; //this is the Path 

                // The outline is extruded from height 0 to length in the part's local frame before
                // the transformation below places it.
                creator.StartHeight = 0.0;
                creator.EndHeight = length;

                //generate the Part
                Part newnode = Context.CreatePart(creator);

                //transform to the given coordinate system
                Context.ActiveScene.ActiveCoorSys = new CoordinateSystem();
                // Same matrix layout as CreateBox, but the axes arrive as NormVector3D and are
                // used as given, so only the placement comes from them and the size comes from the
                // outline and the length.
                newnode.Apply(new Transformation(new Matrix4x4(
                        new double[] { xAxis.X, yAxis.X, zAxis.X, originXYZ.X,
                                       xAxis.Y, yAxis.Y, zAxis.Y, originXYZ.Y,
                                       xAxis.Z, yAxis.Z, zAxis.Z, originXYZ.Z,
                                               0.0,  0.0,  0.0, 1.0 })));
                if (Context.ActiveScene.MainAssembly != null)
                {
                    newnode.DisplaceTo(Context.ActiveScene.MainAssembly);
                }
            }
            finally
            {
                Context.ActiveScene.ActiveCoorSys = oldCoorSys;
            }
        }
        private static void RedrawScene()
        {
            // Asks the context to redraw; the scene content is left unchanged.
            Context.EnforceRedraw();
        }

        /// <summary>
        /// Every method reaches the scene through this property; "as" yields null when BaseContext
        /// is not an UnconstrainedContext, and the first member access on it then throws
        /// NullReferenceException.
        /// </summary>
        private static UnconstrainedContext Context
        {
            get { return ScriptBase.BaseContext as UnconstrainedContext; }
        }
    }
}
