/*
 * Receives named drawing commands with loosely typed argument arrays and turns each one into a
 * geometry object in the active CAD scene. RegisterSingleton subscribes ExecFunction to the
 * COMPluginInterface.TalverioInterface2016 event. ExecFunction serializes calls on a lock, refuses
 * them until ServerPlugin reports the host ready, and passes Exec to SystemCallbacks.Call. Exec
 * makes a scene if none is active, unpacks the arguments and calls one builder. Every builder
 * swaps the scene's active coordinate system for a fresh CoordinateSystem, restores the saved one
 * in a finally block, and moves the result under the main assembly when there is one.
 */
using ISD.CAD.Contexts;
using ISD.CAD.Creators;
using ISD.CAD.Data;
using ISD.CAD.Interface;
using ISD.CAD.Modifiers;
using ISD.Math;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using ISD.CAD.Base;

namespace COMPlugin
{
    [ComVisible(false)]
    public class TalverioInterface2018
    {
		#region call interface functions

        /// <summary>
        /// Registers the singleton first and then subscribes ExecFunction, so each raised
        /// ExecFunctionEvent reaches a builder; ServerPlugin.OnHostReady calls this.
        /// </summary>
        public static void RegisterSingleton()
        {
            COMPluginInterface.TalverioInterface2016.RegisterSingleton();
            COMPluginInterface.TalverioInterface2016.ExecFunctionEvent += new COMPluginInterface.TalverioInterface2016.ExecFunctionHandler(ExecFunction);
		}

        /// <summary>
        /// Undoes RegisterSingleton. Removing a newly made delegate for the same static method
        /// detaches the one added there, because delegates with equal target and method compare
        /// equal.
        /// </summary>
        public static void UnregisterSingleton()
        {
            COMPluginInterface.TalverioInterface2016.UnregisterSingleton();
            COMPluginInterface.TalverioInterface2016.ExecFunctionEvent -= new COMPluginInterface.TalverioInterface2016.ExecFunctionHandler(ExecFunction);
		}

        /// <summary>
        /// The lock lets only one caller at a time check readiness and hand a command on. Before
        /// ServerPlugin.OnHostReady has run, or after the plugin is disposed, the call throws
        /// instead of touching the scene.
        /// </summary>
        public static void ExecFunction(String name, params object[] args)
        {
            lock (_syncObject)
            {
                if (!ServerPlugin.HostReady) throw new Exception("Host not ready");

                // Exec is wrapped in a lambda so that SystemCallbacks.Call receives a
                // parameterless delegate; the lock is held until Call returns.
                SystemCallbacks.Call(() => { Exec(name, args); });
            }
        }

        /// <summary>
        /// Dispatches on the exact, case-sensitive command name, and an unknown name falls to the
        /// default case and does nothing. Arguments cast with (double) must arrive as boxed doubles
        /// or the cast throws InvalidCastException. Counts go through Convert and accept any
        /// convertible numeric type.
        /// </summary>
        private static void Exec(String name, params object[] args)
        {
            // Ensures every builder below has an ActiveScene to read; the new scene is named with
            // a fresh GUID string.
            if(Context.ActiveScene == null) Context.NewScene(Guid.NewGuid().ToString());

            // select functionality
            switch (name)
            {
                case "createPoint":
                    // args[0..2] are x, y and z.
                    CreatePoint(new Point3D((double)args[0], (double)args[1], (double)args[2]));
                    break;
                case "createPoints":
                    // args[0] is the point count and args[1] a flat array holding three
                    // coordinates per point.
                    CreatePoints(Convert.ToUInt32(args[0]), (double[])args[1]);
                    break;
                case "createLine":
                    // Six scalars: args[0..2] give the start point and args[3..5] the end point.
                    CreateLine(new Point3D((double)args[0], (double)args[1], (double)args[2]), 
                        new Point3D((double)args[3], (double)args[4], (double)args[5]));
                    break;
                case "createPolyline":
                    CreatePolyline(Convert.ToInt32(args[0]), (double[])args[1]);
                    break;
                case "createCircle":
                    // Center and normal arrive as three-element arrays, with the scalar radius
                    // between them, unlike the scalar-only commands above.
                    double[] c = (double[])args[0];
                    double r = (double)args[1];
                    double[] n = (double[])args[2];
                    CreateCircle(new Point3D(c[0], c[1], c[2]), r, new NormVector3D(n[0], n[1], n[2]));
                    break;
                case "createPolygon":
                    CreatePolygon(Convert.ToInt32(args[0]), (double[])args[1]);
                    break;
                case "createSphere":
                    CreateSphere(new Point3D((double)args[0], (double)args[1], (double)args[2]), (double)args[3]);
                    break;
                case "create3DBox":
                    // args[0] is the box origin and args[1..3] are three edge vectors; CreateBox
                    // uses their lengths as the size and their directions as the orientation.
                    double[] pOrigin = (double[])args[0];
                    double[] pXAxis = (double[])args[1];
                    double[] pYAxis = (double[])args[2];
                    double[] pZAxis = (double[])args[3];
                    CreateBox(new Point3D(pOrigin[0], pOrigin[1], pOrigin[2]),
                        new Vector3D(pXAxis[0], pXAxis[1], pXAxis[2]), new Vector3D(pYAxis[0], pYAxis[1], pYAxis[2]),
                        new Vector3D(pZAxis[0], pZAxis[1], pZAxis[2]));
                    break;
                case "createCylinder":
                    // The cylinder axis runs from args[0..2] to args[3..5]; args[6] is the radius.
                    CreateCylinder(new Point3D((double)args[0], (double)args[1], (double)args[2]), 
                        new Point3D((double)args[3], (double)args[4], (double)args[5]), (double)args[6]);
                    break;
                case "create3DQuadMesh":
                    // args[0] is the vertex count, args[1] the flat coordinates, args[2] the quad
                    // count and args[3] four vertex indices per quad.
                    Create3DQuadMesh(Convert.ToUInt32(args[0]), (double[])args[1], Convert.ToUInt32(args[2]), (int[])args[3]);
                    break;
                case "create3DFlexTube":
                    // args[0] is the point count, args[1] the flat coordinates of the path and
                    // args[2] the sweep radius.
                    Create3DFlexTube(Convert.ToInt32(args[0]), (double[])args[1], (double)args[2]);
                    break;
                case "create3DARC":
                    // The arc runs from args[0] to args[1] around normal args[2], with args[3] as
                    // its radius.
                    double[] start = (double[])args[0];
                    double[] end = (double[])args[1];
                    double[] norm = (double[])args[2];
                    Create3DARC(new Point3D(start[0], start[1], start[2]), new Point3D(end[0], end[1], end[2]), new NormVector3D(norm[0], norm[1], norm[2])
                        , (double)args[3]);
                    break;
                case "create3DBend":
                    double[] startc = (double[])args[0];
                    double[] endc = (double[])args[1];
                    double[] normc = (double[])args[2];
                    // args[3] is the arc radius and args[5] the sweep radius, so the second normal
                    // sits between them at args[4].
                    double[] normb = (double[])args[4];
                    Create3DBend(new Point3D(startc[0], startc[1], startc[2]), new Point3D(endc[0], endc[1], endc[2]), new NormVector3D(normc[0], normc[1], normc[2]), (double)args[3],
                         new NormVector3D(normb[0], normb[1], normb[2]), (double)args[5]);
                    break;
                case "createTranslationBody":
                    // args[0..2] are the outline point count, the flat u/v coordinates and the
                    // extrusion length; args[3..6] are the origin and the three axes of the frame
                    // the body is placed in.
                    double[] origin = (double[])args[3];
                    double[] pxAxis = (double[])args[4];
                    double[] pyAxis = (double[])args[5];
                    double[] pzAxis = (double[])args[6];
                    CreateTranslationBody(Convert.ToInt32(args[0]), (double[])args[1], (double)args[2],
                        new Point3D(origin[0], origin[1], origin[2]),
                        new NormVector3D(pxAxis[0], pxAxis[1], pxAxis[2]), new NormVector3D(pyAxis[0], pyAxis[1], pyAxis[2]),
                        new NormVector3D(pzAxis[0], pzAxis[1], pzAxis[2]));
                    break;
                case "redraw_scene":
                    // The only command that creates nothing, yet it still gets a new scene from
                    // the check above when none is active.
                    RedrawScene();
                    break;
                default: break;
            }
        }
		
		#endregion
        #region implementation
        /// <summary>
        /// Shared by all ExecFunction calls; it is private, so no other code can take this lock.
        /// </summary>
        private static readonly object _syncObject = new object();

        /// <summary>
        /// Running counters for naming single points and point sets. Nothing in this class resets
        /// them, so numbering continues across scenes.
        /// </summary>
        private static ulong m_singlepointNr = 0;
        private static ulong m_pointsetNr = 0;
 
        /// <summary>
        /// All single points share one composite edge, found by its TALVERIO_POINTS attribute, so
        /// repeated createPoint calls add to it instead of making new nodes.
        /// </summary>
        static Node GetCompositeEdgeForPoints()
        {
            Context.ActiveScene.ClearSelection();
            // find a node, composed of points.
            var node = Context.ActiveScene.Nodes.FirstOrDefault(n => n.AttributeSet.GetValue<string>("TALVERIO_POINTS") == "1");
            // On the first call, or once the tagged node is gone from the scene, a new empty
            // composite edge is made and tagged so that later lookups find it instead of creating
            // another.
            if (node == null)
            {
                node = new Path3D().CreateCompositeEdge();
                node.AttributeSet.SetValue("TALVERIO_POINTS", "1");
                node.Name = "isolated points";
                // Only a newly made node gets SwitchOnFeature; a node found by the lookup is
                // returned as it is.
                node.SwitchOnFeature();
                if (Context.ActiveScene.MainAssembly != null)
                    node.DisplaceTo(Context.ActiveScene.MainAssembly);
            }
            return node;
        }

        /// <summary>
        /// Adds one named point to the shared points node instead of creating a separate object.
        /// The counter is read before it is incremented, so the first point is named point0, the
        /// next point1, and so on.
        /// </summary>
        static void CreatePoint(Point3D point)
        {
            var coorSys = Context.ActiveScene.ActiveCoorSys; // save original cs
            try
            {
                Context.ActiveScene.ActiveCoorSys = new CoordinateSystem(); // set to original coordinate system
                var node = GetCompositeEdgeForPoints();
                AbsolutePoint absPoint = AbsolutePointCreator.CreatePoint(point);
                node.Apply(new AddNamedPoint(absPoint, "point" + System.Convert.ToString(m_singlepointNr++)));
            } // done for
            finally
            {
                // Runs both on success and on an exception, so a failed creation never leaves the
                // scene in the reset coordinate system; every builder ends this way.
                Context.ActiveScene.ActiveCoorSys = coorSys;
            }
      
        }

        /// <summary>
        /// Builds one point-cloud part. Coordinates are read in triples: with nrPoints 2 the array
        /// is x0, y0, z0, x1, y1, z1, and point i uses indices 3i to 3i+2. The array therefore
        /// needs at least 3 * nrPoints entries.
        /// </summary>
        static void CreatePoints(UInt32 nrPoints, double[] coordinates)
        {
            var coorSys = Context.ActiveScene.ActiveCoorSys; // save original cs
            try
            {
                Context.ActiveScene.ActiveCoorSys = new CoordinateSystem(); // set to original coordinate system
                Point3D[] points = new Point3D[nrPoints];
                int i;
                for (i = 0; i < nrPoints; i++) points[i] = new Point3D(coordinates[3 * i], coordinates[3 * i + 1], coordinates[3 * i + 2]);
                PointCloudCreator creator = new PointCloudCreator(points);
                Part part = Context.CreatePart(creator);
                // The post-increment names the first set "point set 0".
                part.Name = "point set " + m_pointsetNr++;
                if (Context.ActiveScene.MainAssembly != null)
                    part.DisplaceTo(Context.ActiveScene.MainAssembly);
            } // done for
            finally
            {
                Context.ActiveScene.ActiveCoorSys = coorSys;
            }

        }

        /// <summary>
        /// A single straight segment, wrapped as a composite edge named line.
        /// </summary>
        static void CreateLine(Point3D p0, Point3D p1)
        {
            var coorSys = Context.ActiveScene.ActiveCoorSys; // save original cs
            try
            {
                Context.ActiveScene.ActiveCoorSys = new CoordinateSystem(); // set to original coordinate system
                // create line
                Path3D path = new Path3D();
                path.AddLineSegment(p0, p1);
                CompositeEdge edge = path.CreateCompositeEdge();
                edge.Name = "line";
                if (Context.ActiveScene.MainAssembly != null)
                    edge.DisplaceTo(Context.ActiveScene.MainAssembly);
            }  // done for
            finally
            {
                Context.ActiveScene.ActiveCoorSys = coorSys;
            }
        }

        static void CreatePolyline(Int32 nrPoints, double[] coordinates)
        {
            var coorSys = Context.ActiveScene.ActiveCoorSys; // save original cs
            try
            {
                Context.ActiveScene.ActiveCoorSys = new CoordinateSystem(); // set to original coordinate system
                // create line
                Path3D path = new Path3D();
                int i, id1, id2;
                // Joins consecutive points: with nrPoints 3, i takes the values 1 and 2, adding
                // the segments 0 to 1 and 1 to 2.
                for (i = 1; i < nrPoints; i++)
                {
                    id1 = 3 * (i - 1);
                    id2 = 3 * i;
                    Point3D p1 = new Point3D(coordinates[id1], coordinates[id1 + 1], coordinates[id1 + 2]);
                    Point3D p2 = new Point3D(coordinates[id2], coordinates[id2 + 1], coordinates[id2 + 2]);
                    path.AddLineSegment(p1, p2);
                }
                CompositeEdge edge = path.CreateCompositeEdge();
                edge.Name = "polyline";
                if (Context.ActiveScene.MainAssembly != null)
                    edge.DisplaceTo(Context.ActiveScene.MainAssembly);
            }  // done for
            finally
            {
                Context.ActiveScene.ActiveCoorSys = coorSys;
            }
        }

        /// <summary>
        /// A full circle given by center, radius and plane normal, wrapped as a composite edge
        /// named circle.
        /// </summary>
        static void CreateCircle(Point3D center, double radius, NormVector3D normal)
        {
            var coorSys = Context.ActiveScene.ActiveCoorSys; // save original cs
            try
            {
                Context.ActiveScene.ActiveCoorSys = new CoordinateSystem(); // set to original coordinate system
                // create circle
                Path3D path = new Path3D();
                path.AddCircle(center, radius, normal);
                CompositeEdge edge = path.CreateCompositeEdge();
                edge.Name = "circle";
                if (Context.ActiveScene.MainAssembly != null)
                    edge.DisplaceTo(Context.ActiveScene.MainAssembly);
            }  // done for
            finally
            {
                Context.ActiveScene.ActiveCoorSys = coorSys;
            }
        }

        /// <summary>
        /// Turns all nrPoints points into one polygon. The index list is simply 0 to nrPoints - 1
        /// in input order, and nrPoints is also passed as the per-polygon vertex count.
        /// </summary>
        static void CreatePolygon(Int32 nrPoints, double[] coordinates)
        {
            var coorSys = Context.ActiveScene.ActiveCoorSys; // save original cs
            try
            {
                Context.ActiveScene.ActiveCoorSys = new CoordinateSystem(); // set to original coordinate system
                Point3D[] points = new Point3D[nrPoints]; 
                int[] indices = new int[nrPoints];
                int i;
                for (i = 0; i < nrPoints; i++) points[i] = new Point3D(coordinates[3 * i], coordinates[3 * i + 1], coordinates[3 * i + 2]);
                for (i = 0; i < nrPoints; i++) indices[i] = i;
                PolygonMeshCreator creator = new PolygonMeshCreator(points, indices, nrPoints);
                creator.Fuse     = false;
                creator.Optimize = false;
                Part part  = Context.CreatePart(creator);
                part.Name = "polygon";
                if (Context.ActiveScene.MainAssembly != null)
                    part.DisplaceTo(Context.ActiveScene.MainAssembly);
            }  // done for
            finally
            {
                Context.ActiveScene.ActiveCoorSys = coorSys;
            }
        }

        /// <summary>
        /// The sphere is created at its default position and then moved by a transformation built
        /// from the center point.
        /// </summary>
        static void CreateSphere(Point3D point, double radius)
        {
            var coorSys = Context.ActiveScene.ActiveCoorSys; // save original cs
            try
            {
                Context.ActiveScene.ActiveCoorSys = new CoordinateSystem(); // set to original coordinate system
                Part part = Context.CreatePart(new SphereCreator(radius));
                part.Apply(new Transformation(point));
                if (Context.ActiveScene.MainAssembly != null)
                    part.DisplaceTo(Context.ActiveScene.MainAssembly);
            }  // done for
            finally
            {
                Context.ActiveScene.ActiveCoorSys = coorSys;
            }
        }

        /// <summary>
        /// The block size comes from the lengths of the three edge vectors; their directions become
        /// the part's orientation and originXYZ its position.
        /// </summary>
        static void CreateBox(Point3D originXYZ, Vector3D xAxis, Vector3D yAxis, Vector3D zAxis)
        {
            var coorSys = Context.ActiveScene.ActiveCoorSys; // save original cs
            try
            {
                Context.ActiveScene.ActiveCoorSys = new CoordinateSystem(); // set to original coordinate system
                // Lengths must be read here, before Normalize, because afterwards each vector has
                // length 1. For example, an xAxis of (2, 0, 0) gives a block width of 2 and is
                // then turned into (1, 0, 0).
                Part part = Context.CreatePart(new BlockCreator(xAxis.Length, yAxis.Length, zAxis.Length));
                part.Name = "box";
                xAxis.Normalize();
                yAxis.Normalize();
                zAxis.Normalize();
                // The sixteen values come in groups of four. Each of the first three groups holds
                // the X, then Y, then Z component of the x, y and z axes, followed by that
                // coordinate of the origin; the last group is 0, 0, 0, 1.
                part.Apply(new Transformation(new Matrix4x4(new double[] { xAxis.X, yAxis.X, zAxis.X, originXYZ.X, xAxis.Y, yAxis.Y, zAxis.Y, originXYZ.Y, xAxis.Z, yAxis.Z, zAxis.Z, originXYZ.Z, 0.0, 0.0, 0.0, 1.0 })));
                if (Context.ActiveScene.MainAssembly != null)
                    part.DisplaceTo(Context.ActiveScene.MainAssembly);
            }  // done for
            finally
            {
                Context.ActiveScene.ActiveCoorSys = coorSys;
            }
        }

        /// <summary>
        /// The height is the distance between the two points; the part is then rotated and moved so
        /// that its frame starts at startPoint.
        /// </summary>
        static void CreateCylinder(Point3D startPoint, Point3D endPoint, double radius)
        {
            var coorSys = Context.ActiveScene.ActiveCoorSys; // save original cs
            try
            {
                Context.ActiveScene.ActiveCoorSys = new CoordinateSystem(); // set to original coordinate system
                // The vector from startPoint to endPoint; its length becomes the cylinder height.
                Vector3D axis = new Vector3D(startPoint, endPoint);
                Part part = Context.CreatePart(new CylinderCreator(axis.Length.Value, radius), Context.ActiveScene.MainAssembly);
                part.Name = "cylinder";
                NormVector3D direction = new NormVector3D(axis, false);
                // A perpendicular to the axis, plus the cross product of the axis with it, gives
                // x, y and the axis direction as a right-handed orthonormal frame.
                NormVector3D xAxis = direction.CreateOrthogonal();
                Vector3D _yAxis = direction.OuterProduct(xAxis);
                NormVector3D yAxis = _yAxis.NormalizedVector;
                // Same layout as in CreateBox, with the axis direction in the third slot of each
                // group and startPoint as the translation, so local Z maps onto the start-to-end
                // direction.
                part.Apply(new Transformation(new Matrix4x4(new double[] { xAxis.X, yAxis.X, direction.X, startPoint.X, xAxis.Y, yAxis.Y, direction.Y, startPoint.Y, xAxis.Z, yAxis.Z, direction.Z, startPoint.Z, 0.0, 0.0, 0.0, 1.0 })));
                if (Context.ActiveScene.MainAssembly != null)
                    part.DisplaceTo(Context.ActiveScene.MainAssembly);
            }  // done for
            finally
            {
                Context.ActiveScene.ActiveCoorSys = coorSys;
            }
        }

        /// <summary>
        /// Quads share vertices through an index list. With nrQuads 2, the first 8 entries of
        /// indices are copied, four per quad, each naming a point by its position among the
        /// coordinate triples.
        /// </summary>
        static void Create3DQuadMesh(UInt32 nrPoints, double[] coordinates, UInt32 nrQuads, int[] indices)
        {
            var coorSys = Context.ActiveScene.ActiveCoorSys; // save original cs
            try
            {
                Context.ActiveScene.ActiveCoorSys = new CoordinateSystem(); // set to original coordinate system
                Point3D[] points = new Point3D[nrPoints]; 
                int[] lindices = new int[4*nrQuads];
                int i;
                for (i = 0; i < nrPoints; i++) points[i] = new Point3D(coordinates[3 * i], coordinates[3 * i + 1], coordinates[3 * i + 2]);
                for (i = 0; i < 4*nrQuads; i++) lindices[i] = indices[i];
                // The per-polygon vertex count is 4 here, whereas CreatePolygon passes its whole
                // point count.
                PolygonMeshCreator creator = new PolygonMeshCreator(points,lindices,4);
                creator.Fuse     = false;
                creator.Optimize = false;
                Part part  = Context.CreatePart(creator);
                part.Name = "mesh";
                if (Context.ActiveScene.MainAssembly != null)
                    part.DisplaceTo(Context.ActiveScene.MainAssembly);
            }  // done for
            finally
            {
                Context.ActiveScene.ActiveCoorSys = coorSys;
            }
        }

        /// <summary>
        /// Builds a swept part along the polyline through the points, with radius passed to
        /// PathSweepCreator.
        /// </summary>
        static void Create3DFlexTube(Int32 nrPoints, double[] coordinates, double radius)
        {
            var coorSys = Context.ActiveScene.ActiveCoorSys; // save original cs
            try
            {
                Context.ActiveScene.ActiveCoorSys = new CoordinateSystem(); // set to original coordinate system
                // Fewer than two points make no segment, so nothing is created; the finally block
                // still restores the coordinate system.
                if (nrPoints < 2) return;
                Path3D path = new Path3D();
                for (int i = 1; i < nrPoints; i++)
                {
                    // Only the first segment names both endpoints; later calls pass one point each
                    // and continue from the previous end. With nrPoints 3, that gives the segments
                    // 0 to 1 and 1 to 2.
                    if (i == 1)
                        path.AddLineSegment(new Point3D(coordinates[0], coordinates[1], coordinates[2]),
                            new Point3D(coordinates[3], coordinates[4], coordinates[5]));
                    else
                        path.AddLineSegment(new Point3D(coordinates[3 * i], coordinates[3 * i + 1],
                            coordinates[3 * i + 2]));
                }
                Part part = Context.CreatePart(new PathSweepCreator(path, radius));
                part.Name = "Flexrohr";
                // Visibility is set explicitly for the current view, which no other builder does.
                part.Properties.SetVisible(true, Context.CurrentView);
                if (Context.ActiveScene.MainAssembly != null)
                    part.DisplaceTo(Context.ActiveScene.MainAssembly);
            }  // done for
            finally
            {
                Context.ActiveScene.ActiveCoorSys = coorSys;
            }
        }

        /// <summary>
        /// An arc between two points in the plane given by the normal, wrapped as a composite edge.
        /// </summary>
        static void Create3DARC(Point3D startP, Point3D endP, NormVector3D normal, double radius)
        {
            var coorSys = Context.ActiveScene.ActiveCoorSys; // save original cs
            try
            {
                Context.ActiveScene.ActiveCoorSys = new CoordinateSystem(); // set to original coordinate system
                Path3D path = new Path3D();
                // ArcType.Minimal chooses which of the possible arcs between the two points is
                // built.
                path.AddCircleArc(startP, endP, normal, radius, ISD.CAD.Base.ArcType.Minimal);
                CompositeEdge edge = path.CreateCompositeEdge();
                edge.Name = "3D arc";
                if (Context.ActiveScene.MainAssembly != null)
                    edge.DisplaceTo(Context.ActiveScene.MainAssembly);
            }  // done for
            finally
            {
                Context.ActiveScene.ActiveCoorSys = coorSys;
            }
        }

        /// <summary>
        /// An arc built as in Create3DARC becomes the sweep path, and radius_bend is passed as the
        /// sweep radius, giving a bent tube part.
        /// </summary>
        static void Create3DBend(Point3D startP_circle, Point3D endP_circle, NormVector3D normal_circle, double radius_circle,
            NormVector3D normal_startP, double radius_bend)
        {
            var coorSys = Context.ActiveScene.ActiveCoorSys; // save original cs
            try
            {
                Context.ActiveScene.ActiveCoorSys = new CoordinateSystem(); // set to original coordinate system
                Path3D path = new Path3D();
                path.AddCircleArc(startP_circle, endP_circle, normal_circle, radius_circle, ISD.CAD.Base.ArcType.Minimal);
                Part part = Context.CreatePart(new PathSweepCreator(path, radius_bend));
                part.Name = "3D Bend";
                if (Context.ActiveScene.MainAssembly != null)
                    part.DisplaceTo(Context.ActiveScene.MainAssembly);
            }  // done for
            finally
            {
                Context.ActiveScene.ActiveCoorSys = coorSys;
            }
        }

        /// <summary>
        /// Extrudes a closed 2D outline from height 0 to length and places the result in the frame
        /// given by originXYZ and the three axes.
        /// </summary>
        static void CreateTranslationBody(Int32 nrPoints, double[] polygon2D, double length, Point3D originXYZ, NormVector3D xAxis, NormVector3D yAxis, NormVector3D zAxis)
        {
            var coorSys = Context.ActiveScene.ActiveCoorSys; // save original cs
            try
            {
                Context.ActiveScene.ActiveCoorSys = new CoordinateSystem(); // set to original coordinate system
                // Fewer than three points cannot enclose an area, and lengths below 1e-9 count as
                // zero; in either case the method creates nothing.
                if (nrPoints >= 3 && length >= 1.0E-9)
                {
                    Path2D path2D = new Path2D();
                    // polygon2D holds u, v pairs, so point i sits at 2i and 2i+1. This call names
                    // points 0 and 1, the loop continues from point 2, and AddClosingSegment
                    // finishes the outline; with nrPoints 3 that gives a triangle.
                    path2D.AddLineSegment(new Point2D(polygon2D[0], polygon2D[1]), new Point2D(polygon2D[2], polygon2D[3]));
                    for (int i = 2; i < nrPoints; i++)
                        path2D.AddLineSegment(new Point2D(polygon2D[2 * i], polygon2D[2 * i + 1]));
                    path2D.AddClosingSegment();
					var creator = new TranslationPartCreator();
                    creator.Path = path2D;
                    creator.StartHeight = 0; 
                    creator.EndHeight = length;
                    Part part = Context.CreatePart(creator);
                    // The coordinate system is reset once more before the transformation; the
                    // finally block still restores the caller's saved one afterwards.
                    Context.ActiveScene.ActiveCoorSys = new CoordinateSystem(); // set to original coordinate system
					
                    // and apply the local coordinate system
                    part.Apply(new Transformation(new Matrix4x4(new double[] { xAxis.X, yAxis.X, zAxis.X, originXYZ.X, xAxis.Y, yAxis.Y, zAxis.Y, originXYZ.Y, xAxis.Z, yAxis.Z, zAxis.Z, originXYZ.Z, 0.0, 0.0, 0.0, 1.0 })));
					
                    if (Context.ActiveScene.MainAssembly != null)
                        part.DisplaceTo(Context.ActiveScene.MainAssembly);
                } 
            }  // done for
            finally
            {
                Context.ActiveScene.ActiveCoorSys = coorSys;
            }
        }
		
        /// <summary>
        /// A redraw happens only on request through redraw_scene; none of the builders call it.
        /// </summary>
        static void RedrawScene()
        {
            Context.EnforceRedraw();
        }

        /// <summary>
        /// Read afresh on each use; the as cast yields null when the script base context is not an
        /// UnconstrainedContext.
        /// </summary>
        static ISD.CAD.Contexts.UnconstrainedContext Context
        {
            get { return ISD.Scripting.ScriptBase.BaseContext as ISD.CAD.Contexts.UnconstrainedContext; }
        }
		
#endregion
	}
}
