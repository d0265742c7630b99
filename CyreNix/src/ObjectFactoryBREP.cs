/*
 * Turns geometric primitives, given as flat coordinate arrays, into solid geometry in the active
 * Inventor part document. prepare must run first: it caches the document, its component definition
 * and the application's transient geometry, B-rep and object factories in fields, and returns
 * false as soon as one is missing; cleanUp drops them again. There are two ways of building.
 * Polygons, quad meshes and boxes are assembled face by face into a transient surface body from
 * planes, vertices and line-segment edges, then added as a non-parametric base feature with solid
 * output. Spheres, cylinders, tubes, bends and translation bodies are drawn as sketches on work
 * planes and then revolved, extruded or swept with a join operation.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Media.Media3D;

namespace CyreNix
{
    /// <summary>
    /// Overrides the base class's prepare, cleanUp and create callbacks. Every non-empty create
    /// method reads the objects cached by prepare and returns early when a field it needs is null.
    /// </summary>
    class ObjectFactoryBREP : ObjectFactoryBaseClass
    {
        /// <summary>
        /// prepare assigns this only for part documents and leaves it unchanged for an assembly.
        /// Every non-empty create method returns without output while it is null.
        /// </summary>
        Inventor.PartDocument m_partDoc;
        /// <summary>
        /// Read by reflection in prepare from either a part or an assembly document. The create
        /// methods take the part's definition from m_partDoc instead.
        /// </summary>
        Inventor.ComponentDefinition m_ComponentDef;
        /// <summary>
        /// Supplies the transient points, unit vectors, planes and line segments that every builder
        /// uses.
        /// </summary>
        Inventor.TransientGeometry m_transGeom;
        /// <summary>
        /// Supplies the SurfaceBodyDefinition objects that the polygon, mesh and box builders fill.
        /// </summary>
        Inventor.TransientBRep m_TransBRep;
        /// <summary>
        /// Creates the name-value map and the object collection needed to turn a surface body into
        /// a base feature.
        /// </summary>
        Inventor.TransientObjects m_TransientObjects;

        /// <summary>
        /// Caches the active document and the application's factories for the create methods.
        /// Returns false on a null application, no active document, a document that is neither a
        /// part nor an assembly, or any null factory. Fields assigned before the failing check stay
        /// set, so a false result can leave the object partly prepared.
        /// </summary>
        public override bool prepare(ref Inventor.Application app)
        {
            if (app == null)
            {
                return false;
            }

            Inventor.Document doc = app.ActiveDocument;
            if (doc == null)
            {
                return false;
            }

            Type documentType = null;
            // Only part and assembly documents are accepted. The matching runtime type is kept so
            // the shared ComponentDefinition property can be read below.
            if (doc.DocumentType == Inventor.DocumentTypeEnum.kPartDocumentObject)
            {
                documentType = typeof(Inventor.PartDocument);
                this.m_partDoc = (Inventor.PartDocument)doc;
            }
            else if (doc.DocumentType == Inventor.DocumentTypeEnum.kAssemblyDocumentObject)
            {
                documentType = typeof(Inventor.AssemblyDocument);
            }
            else
            {
                return false;
            }

            // The property is looked up on the concrete interface type chosen above and invoked by
            // reflection on the document, so one code path serves both document kinds.
            var docCompDefinition = documentType.GetProperty("ComponentDefinition");
            m_ComponentDef = (Inventor.ComponentDefinition)docCompDefinition.GetValue(doc, null);
            if (m_ComponentDef == null)
            {
                return false;
            }

            // Each factory is fetched and null-checked in turn; the first missing one ends prepare
            // with false.
            m_transGeom = app.TransientGeometry;
            if (m_transGeom == null)
            {
                return false;
            }

            m_TransBRep = app.TransientBRep;
            if (m_TransBRep == null)
            {
                return false;
            }

            m_TransientObjects = app.TransientObjects;
            if (m_TransientObjects == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Releases every cached reference and always returns true. Afterwards each non-empty
        /// create method hits its null check and returns until prepare succeeds again.
        /// </summary>
        public override bool cleanUp()
        {
            m_partDoc = null;
            m_ComponentDef = null;
            m_transGeom = null;
            m_TransBRep = null;
            m_TransientObjects = null;
            return true;
        }

        public override void createLine(double[] p0, double[] p1)
        {
        }

        public override void createCircle(double[] p0, double[] p1, double[] p2)
        {

        }

        public override void createPoint(double[] vertexXYZ)
        {

        }

        public override void createPoints(uint nrVertices, double[] verticesXYZ)
        {
        }

        public override void createPolyLine(uint nrPoints, double[] vertexCoordinates)
        {
        }

        /// <summary>
        /// Builds one planar face bounded by a closed loop of nrPoints vertices and adds it to the
        /// part as a base feature. The vertices are read as consecutive x, y, z triples from
        /// verticesXYZ, so the array needs at least 3 * nrPoints values.
        /// </summary>
        public override void createPolygon(uint nrPoints, double[] verticesXYZ)
        {
            // Fewer than three points cannot give the plane used below, so nothing is created.
            if (nrPoints < 3) return;

            // Needs a part document and all three factories; after cleanUp or a failed prepare the
            // method returns silently.
            if (m_partDoc == null || m_transGeom == null || m_TransBRep == null || m_TransientObjects == null)
            {
                return;
            }

            // One lump with one face shell receives the face. Vertices and edges are registered on
            // the body definition itself, and the face's edge loop refers to them.
            Inventor.SurfaceBodyDefinition surfBodyDef = m_TransBRep.CreateSurfaceBodyDefinition();
            Inventor.FaceShellDefinition faceShellDef = surfBodyDef.LumpDefinitions.Add().FaceShellDefinitions.Add();

            Inventor.Point[] points = new Inventor.Point[nrPoints];
            Inventor.VertexDefinition[] inventorVertices = new Inventor.VertexDefinition[nrPoints];

            // Example: with nrPoints = 4 the loop reads verticesXYZ[0..11], and point 2 comes from
            // indices 6, 7 and 8.
            for (int vIndex = 0; vIndex < nrPoints; ++vIndex)
            {
                Inventor.Point point = m_transGeom.CreatePoint(verticesXYZ[3 * vIndex], verticesXYZ[3 * vIndex + 1], verticesXYZ[3 * vIndex + 2]);
                Inventor.VertexDefinition vertex = surfBodyDef.VertexDefinitions.Add(point);

                points[vIndex] = point;
                inventorVertices[vIndex] = vertex;
            }

            // The face plane is derived from the first three vertices alone.
            Inventor.Plane plane = m_transGeom.CreatePlaneByThreePoints(points[0], points[1], points[2]);
            Inventor.EdgeLoopDefinition edgeLoopDef = faceShellDef.FaceDefinitions.Add(plane, false).EdgeLoopDefinitions.Add();

            // Adds one edge per side, from vertex i to vertex i + 1, in input order so the loop
            // follows the polygon boundary.
            for (int vIndex = 0; vIndex < nrPoints; ++vIndex)
            {
                Inventor.Point pointStart = points[vIndex];
                // The modulo closes the loop: for nrPoints = 4 the last pass joins vertex 3 back
                // to vertex 0.
                Inventor.Point pointEnd = points[(vIndex + 1) % nrPoints];
                Inventor.LineSegment edge = m_transGeom.CreateLineSegment(pointStart, pointEnd);
                Inventor.VertexDefinition vertexStart = inventorVertices[vIndex];
                Inventor.VertexDefinition vertexEnd = inventorVertices[(vIndex + 1) % nrPoints];
                Inventor.EdgeDefinition edgeDefinition = surfBodyDef.EdgeDefinitions.Add(vertexStart, vertexEnd, edge);
                edgeLoopDef.EdgeUseDefinitions.Add(edgeDefinition, false);
            }

            // The map created here is overwritten through the out parameter of
            // CreateTransientSurfaceBody.
            Inventor.NameValueMap nameValueMap = m_TransientObjects.CreateNameValueMap();
            Inventor.SurfaceBody surfBody = surfBodyDef.CreateTransientSurfaceBody(out nameValueMap);

            // Create base part feature from surface body definition.
            Inventor.PartComponentDefinition partCompDef = m_partDoc.ComponentDefinition;
            Inventor.NonParametricBaseFeatureDefinition baseDef = partCompDef.Features.NonParametricBaseFeatures.CreateDefinition();

            // Put surface body in object collection.
            Inventor.ObjectCollection surfBodies = m_TransientObjects.CreateObjectCollection(System.Type.Missing);
            surfBodies.Add(surfBody);

            baseDef.BRepEntities = surfBodies;
            // Requesting solid output asks Inventor to form a solid from the supplied faces rather
            // than keep them as a surface.
            baseDef.OutputType = Inventor.BaseFeatureOutputTypeEnum.kSolidOutputType;

            // Add a base feature to the part. 
            partCompDef.Features.NonParametricBaseFeatures.AddByDefinition(baseDef);
        }

        /// <summary>
        /// Converts an indexed quad mesh into one surface body. Vertices come from vertices as x,
        /// y, z triples, and each quad is four entries of quadIndices pointing into that vertex
        /// list. Every quad is split along its 0–2 diagonal into triangles (0, 1, 2) and (0, 2, 3),
        /// each becoming a planar face. The body is then added to the part as a solid base feature.
        /// </summary>
        public override void create3DQuadMesh(uint nrVertices, double[] vertices, uint nrQuads, uint[] quadIndices)
        {
            // At least four vertices and one quad are required; otherwise the method returns
            // without touching the document.
            if (nrVertices < 4 || nrQuads < 1)
            {
                return;
            }

            if (m_partDoc == null || m_transGeom == null || m_TransBRep == null || m_TransientObjects == null)
            {
                return;
            }

            Inventor.SurfaceBodyDefinition surfBodyDef = m_TransBRep.CreateSurfaceBodyDefinition();
            Inventor.FaceShellDefinition faceShellDef = surfBodyDef.LumpDefinitions.Add().FaceShellDefinitions.Add();

            Inventor.Point[] points = new Inventor.Point[nrVertices];
            Inventor.VertexDefinition[] inventorVertices = new Inventor.VertexDefinition[nrVertices];

            // All vertices are registered up front, so quads that use the same index get the same
            // VertexDefinition.
            for (int vIndex = 0; vIndex < nrVertices; ++vIndex)
            {
                Inventor.Point point = m_transGeom.CreatePoint(vertices[3 * vIndex], vertices[3 * vIndex + 1], vertices[3 * vIndex + 2]);
                Inventor.VertexDefinition vertex = surfBodyDef.VertexDefinitions.Add(point);

                points[vIndex] = point;
                inventorVertices[vIndex] = vertex;
            }

            for (int qIndex = 0; qIndex < nrQuads; ++qIndex)
            {
                // Indices are cast to int for array access. Quad q occupies quadIndices[4q] to [4q
                // + 3], so quad 2 reads entries 8 to 11.
                int vIndex0 = (int)quadIndices[4 * qIndex + 0];
                int vIndex1 = (int)quadIndices[4 * qIndex + 1];
                int vIndex2 = (int)quadIndices[4 * qIndex + 2];
                int vIndex3 = (int)quadIndices[4 * qIndex + 3];

                Inventor.Point point0 = points[vIndex0];
                Inventor.Point point1 = points[vIndex1];
                Inventor.Point point2 = points[vIndex2];
                Inventor.Point point3 = points[vIndex3];

                // check if face is complete before storing the points!
                double eps = 1e-5;
                // Skips the whole quad when two corners of the first triangle differ by less than
                // eps in summed absolute coordinate difference, because such a triangle cannot
                // define a plane. Example: point0 = (0, 0, 0) and point1 = (0, 0, 0.000004) differ
                // by 4e-6 < 1e-5, so continue fires and neither triangle is built.
                if (Math.Abs(point0.X - point1.X) + Math.Abs(point0.Y - point1.Y) + Math.Abs(point0.Z - point1.Z) < eps) continue;
                if (Math.Abs(point0.X - point2.X) + Math.Abs(point0.Y - point2.Y) + Math.Abs(point0.Z - point2.Z) < eps) continue;
                if (Math.Abs(point1.X - point2.X) + Math.Abs(point1.Y - point2.Y) + Math.Abs(point1.Z - point2.Z) < eps) continue;

                Inventor.VertexDefinition vertex0 = inventorVertices[vIndex0];
                Inventor.VertexDefinition vertex1 = inventorVertices[vIndex1];
                Inventor.VertexDefinition vertex2 = inventorVertices[vIndex2];
                Inventor.VertexDefinition vertex3 = inventorVertices[vIndex3];

                // First triangle 0 → 1 → 2. Its plane and three edges are created, and the 2 → 0
                // edge is kept to serve as the diagonal shared with the second triangle.
                Inventor.Plane plane0 = m_transGeom.CreatePlaneByThreePoints(point0, point1, point2);
                Inventor.EdgeLoopDefinition edgeLoopDef0 = faceShellDef.FaceDefinitions.Add(plane0, false).EdgeLoopDefinitions.Add();

                    Inventor.LineSegment edge01 = m_transGeom.CreateLineSegment(point0, point1);
                    Inventor.LineSegment edge12 = m_transGeom.CreateLineSegment(point1, point2);
                    Inventor.LineSegment edge20 = m_transGeom.CreateLineSegment(point2, point0);

                    Inventor.EdgeDefinition edgeDefinition01 = surfBodyDef.EdgeDefinitions.Add(vertex0, vertex1, edge01);
                    Inventor.EdgeDefinition edgeDefinition12 = surfBodyDef.EdgeDefinitions.Add(vertex1, vertex2, edge12);
                    Inventor.EdgeDefinition edgeDefinition20 = surfBodyDef.EdgeDefinitions.Add(vertex2, vertex0, edge20);

                    edgeLoopDef0.EdgeUseDefinitions.Add(edgeDefinition01, false);
                    edgeLoopDef0.EdgeUseDefinitions.Add(edgeDefinition12, false);
                    edgeLoopDef0.EdgeUseDefinitions.Add(edgeDefinition20, false);

                // The second triangle is tested on its own pairs 0–2, 0–3 and 2–3. If it is
                // degenerate only this half is dropped, and the first triangle stays in the body.
                if (Math.Abs(point0.X - point2.X) + Math.Abs(point0.Y - point2.Y) + Math.Abs(point0.Z - point2.Z) < eps) continue;
                if (Math.Abs(point0.X - point3.X) + Math.Abs(point0.Y - point3.Y) + Math.Abs(point0.Z - point3.Z) < eps) continue;
                if (Math.Abs(point2.X - point3.X) + Math.Abs(point2.Y - point3.Y) + Math.Abs(point2.Z - point3.Z) < eps) continue;

                // The second triangle uses corners 0, 2 and 3, so it meets the first face along
                // the 0–2 diagonal.
                Inventor.Plane plane1 = m_transGeom.CreatePlaneByThreePoints(point0, point2, point3);
                Inventor.EdgeLoopDefinition edgeLoopDef1 = faceShellDef.FaceDefinitions.Add(plane1, false).EdgeLoopDefinitions.Add();

                    Inventor.LineSegment edge03 = m_transGeom.CreateLineSegment(point0, point3);
                    Inventor.LineSegment edge32 = m_transGeom.CreateLineSegment(point3, point2);

                    Inventor.EdgeDefinition edgeDefinition03 = surfBodyDef.EdgeDefinitions.Add(vertex0, vertex3, edge03);
                    Inventor.EdgeDefinition edgeDefinition32 = surfBodyDef.EdgeDefinitions.Add(vertex3, vertex2, edge32);

                    // The diagonal edge definition from the first triangle is reused, so both
                    // faces refer to one edge; only the 0–3 and 3–2 sides are new.
                    edgeLoopDef1.EdgeUseDefinitions.Add(edgeDefinition20, false);
                    edgeLoopDef1.EdgeUseDefinitions.Add(edgeDefinition03, false);
                    edgeLoopDef1.EdgeUseDefinitions.Add(edgeDefinition32, false);
            }

            // Same finishing steps as createPolygon: build the transient body, wrap it in a
            // collection and add it as a non-parametric base feature with solid output.
            Inventor.NameValueMap nameValueMap = m_TransientObjects.CreateNameValueMap();
            Inventor.SurfaceBody surfBody = surfBodyDef.CreateTransientSurfaceBody(out nameValueMap);

            // Create base part feature from surface body definition.
            Inventor.PartComponentDefinition partCompDef = m_partDoc.ComponentDefinition;
            Inventor.NonParametricBaseFeatureDefinition baseDef = partCompDef.Features.NonParametricBaseFeatures.CreateDefinition();

            // Put surface body in object collection.
            Inventor.ObjectCollection surfBodies = m_TransientObjects.CreateObjectCollection(System.Type.Missing);
            surfBodies.Add(surfBody);

            baseDef.BRepEntities = surfBodies;
            baseDef.OutputType = Inventor.BaseFeatureOutputTypeEnum.kSolidOutputType;

            // Add a base feature to the part. 
            partCompDef.Features.NonParametricBaseFeatures.AddByDefinition(baseDef);
        }

        /// <summary>
        /// Makes a sphere of the given radius at centerXYZ by revolving a half-disc. A semicircular
        /// arc and its closing diameter are drawn on a fixed work plane through the center, then
        /// revolved a full turn about that diameter and joined to the existing part.
        /// </summary>
        public override void create3DSphere(double[] centerXYZ, double radius)
        {
            if (m_partDoc == null || m_transGeom == null)
            {
                return;
            }

            Inventor.PartComponentDefinition oCompDef = m_partDoc.ComponentDefinition;

            var center = m_transGeom.CreatePoint(centerXYZ[0], centerXYZ[1], centerXYZ[2]);               
            // The two constant unit vectors passed to AddFixed orient the work plane through the
            // center; a sphere looks the same in every orientation, so fixed axes suffice.
            Inventor.UnitVector planeNormal = m_transGeom.CreateUnitVector(1, 0, 0);
            Inventor.UnitVector xAxis = m_transGeom.CreateUnitVector(0, 1, 0);
            Inventor.WorkPlane plane = oCompDef.WorkPlanes.AddFixed(center, planeNormal, xAxis, false);
            Inventor.PlanarSketch sketch = oCompDef.Sketches.Add(plane);

            // Example: radius = 2 puts the arc ends at (−2, 0) and (2, 0) around sketch point (0,
            // 0), so the revolved sphere has diameter 4.
            var sketchCenter = m_transGeom.CreatePoint2d(0, 0);
            var sketchPt0 = m_transGeom.CreatePoint2d(-radius, 0);
            var sketchPt1 = m_transGeom.CreatePoint2d(radius, 0);
            var arc = sketch.SketchArcs.AddByCenterStartEndPoint(sketchCenter, sketchPt0, sketchPt1);
            // The straight line joins the arc's own end sketch points, closing the half-disc
            // profile. It also serves as the revolve axis.
            var line = sketch.SketchLines.AddByTwoPoints(arc.StartSketchPoint, arc.EndSketchPoint); 
            // AddForSolid(true) combines the closed arc-and-line region into one profile.
            Inventor.Profile profile = sketch.Profiles.AddForSolid(true);
            // AddFull revolves 360 degrees about the diameter line, and kJoinOperation merges the
            // result into any existing solid.
            oCompDef.Features.RevolveFeatures.AddFull(profile, line, Inventor.PartFeatureOperationEnum.kJoinOperation);

            // hide work planes
            plane.Visible = false;
        }

        /// <summary>
        /// Builds a parallelepiped as a closed shell of twelve triangular faces. Corners are
        /// originXYZ plus sums of xAxis, yAxis and zAxis, each of the six sides is split into two
        /// triangles along a diagonal, and the result is added as a solid base feature. The axis
        /// arrays are full edge vectors, not unit directions, so their lengths set the box size.
        /// </summary>
        public override void create3DBox(double[] originXYZ, double[] xAxis, double[] yAxis, double[] zAxis)
        {
            if (m_partDoc == null || m_transGeom == null || m_TransBRep == null || m_TransientObjects == null)
            {
                return;
            }

            Inventor.SurfaceBodyDefinition surfBodyDef = m_TransBRep.CreateSurfaceBodyDefinition();
            Inventor.FaceShellDefinition faceShellDef = surfBodyDef.LumpDefinitions.Add().FaceShellDefinitions.Add();

            // Corner names show which axis vectors are added, read as z, y, x digits: point001 =
            // origin + xAxis, point010 = origin + yAxis, point100 = origin + zAxis. Example:
            // origin (0, 0, 0) with axes (2, 0, 0), (0, 3, 0) and (0, 0, 1) gives point011 = (2,
            // 3, 0) and point111 = (2, 3, 1).
            var point000 = m_transGeom.CreatePoint(originXYZ[0], originXYZ[1], originXYZ[2]);
            var point001 = m_transGeom.CreatePoint(originXYZ[0] + xAxis[0], originXYZ[1] + xAxis[1], originXYZ[2] + xAxis[2]);
            var point011 = m_transGeom.CreatePoint(originXYZ[0] + xAxis[0] + yAxis[0], originXYZ[1] + xAxis[1] + yAxis[1], originXYZ[2] + xAxis[2] + yAxis[2]);
            var point010 = m_transGeom.CreatePoint(originXYZ[0]             + yAxis[0], originXYZ[1]             + yAxis[1], originXYZ[2]             + yAxis[2]);
            var point100 = m_transGeom.CreatePoint(originXYZ[0]                         + zAxis[0], originXYZ[1]                         + zAxis[1], originXYZ[2]                         + zAxis[2]);
            var point101 = m_transGeom.CreatePoint(originXYZ[0] + xAxis[0]            + zAxis[0], originXYZ[1] + xAxis[1]            + zAxis[1], originXYZ[2] + xAxis[2]            + zAxis[2]);
            var point111 = m_transGeom.CreatePoint(originXYZ[0] + xAxis[0] + yAxis[0] + zAxis[0], originXYZ[1] + xAxis[1] + yAxis[1] + zAxis[1], originXYZ[2] + xAxis[2] + yAxis[2] + zAxis[2]);
            var point110 = m_transGeom.CreatePoint(originXYZ[0]             + yAxis[0] + zAxis[0], originXYZ[1]             + yAxis[1] + zAxis[1], originXYZ[2]             + yAxis[2] + zAxis[2]);             

            // The edge names below number the corners as 0 = 000, 1 = 001, 2 = 011, 3 = 010, 4 =
            // 100, 5 = 101, 6 = 111, 7 = 110.
            Inventor.VertexDefinition inventorVertex000 = surfBodyDef.VertexDefinitions.Add(point000);
            Inventor.VertexDefinition inventorVertex001 = surfBodyDef.VertexDefinitions.Add(point001);
            Inventor.VertexDefinition inventorVertex011 = surfBodyDef.VertexDefinitions.Add(point011);
            Inventor.VertexDefinition inventorVertex010 = surfBodyDef.VertexDefinitions.Add(point010);
            Inventor.VertexDefinition inventorVertex100 = surfBodyDef.VertexDefinitions.Add(point100);
            Inventor.VertexDefinition inventorVertex101 = surfBodyDef.VertexDefinitions.Add(point101);
            Inventor.VertexDefinition inventorVertex111 = surfBodyDef.VertexDefinitions.Add(point111);
            Inventor.VertexDefinition inventorVertex110 = surfBodyDef.VertexDefinitions.Add(point110);            

            // front
                Inventor.LineSegment edge0_1 = m_transGeom.CreateLineSegment(point000, point001);
                Inventor.LineSegment edge1_5 = m_transGeom.CreateLineSegment(point001, point101);
                Inventor.LineSegment edge5_0 = m_transGeom.CreateLineSegment(point101, point000);
                Inventor.LineSegment edge5_4 = m_transGeom.CreateLineSegment(point101, point100);
                Inventor.LineSegment edge4_0 = m_transGeom.CreateLineSegment(point100, point000);

                // Each side block defines five edges: four along the side and one diagonal, here
                // 5_0, that both triangles of that side use.
                Inventor.EdgeDefinition edgeDefinition0_1 = surfBodyDef.EdgeDefinitions.Add(inventorVertex000, inventorVertex001, edge0_1);
                Inventor.EdgeDefinition edgeDefinition1_5 = surfBodyDef.EdgeDefinitions.Add(inventorVertex001, inventorVertex101, edge1_5);
                Inventor.EdgeDefinition edgeDefinition5_0 = surfBodyDef.EdgeDefinitions.Add(inventorVertex101, inventorVertex000, edge5_0);
                Inventor.EdgeDefinition edgeDefinition5_4 = surfBodyDef.EdgeDefinitions.Add(inventorVertex101, inventorVertex100, edge5_4);
                Inventor.EdgeDefinition edgeDefinition4_0 = surfBodyDef.EdgeDefinitions.Add(inventorVertex100, inventorVertex000, edge4_0);

                // Front is the side through the origin spanned by xAxis and zAxis (corners 0, 1,
                // 5, 4), split into triangles 0-1-5 and 0-5-4.
                Inventor.Plane planeFront0 = m_transGeom.CreatePlaneByThreePoints(point000, point001, point101);                
                Inventor.EdgeLoopDefinition edgeLoopDefinition0 = faceShellDef.FaceDefinitions.Add(planeFront0, false).EdgeLoopDefinitions.Add();
                edgeLoopDefinition0.EdgeUseDefinitions.Add(edgeDefinition0_1, false);
                edgeLoopDefinition0.EdgeUseDefinitions.Add(edgeDefinition1_5, false);
                edgeLoopDefinition0.EdgeUseDefinitions.Add(edgeDefinition5_0, false);

                Inventor.Plane planeFront1 = m_transGeom.CreatePlaneByThreePoints(point000, point101, point100);
                Inventor.EdgeLoopDefinition edgeLoopDefinition1 = faceShellDef.FaceDefinitions.Add(planeFront1, false).EdgeLoopDefinitions.Add();
                edgeLoopDefinition1.EdgeUseDefinitions.Add(edgeDefinition5_0, false);
                edgeLoopDefinition1.EdgeUseDefinitions.Add(edgeDefinition5_4, false);
                edgeLoopDefinition1.EdgeUseDefinitions.Add(edgeDefinition4_0, false);


            // back
                Inventor.LineSegment edge1_2 = m_transGeom.CreateLineSegment(point001, point011);
                Inventor.LineSegment edge2_6 = m_transGeom.CreateLineSegment(point011, point111);
                Inventor.LineSegment edge6_1 = m_transGeom.CreateLineSegment(point111, point001);
                Inventor.LineSegment edge6_5 = m_transGeom.CreateLineSegment(point111, point101);
                Inventor.LineSegment edge5_1 = m_transGeom.CreateLineSegment(point101, point001);

                Inventor.EdgeDefinition edgeDefinition1_2 = surfBodyDef.EdgeDefinitions.Add(inventorVertex001, inventorVertex011, edge1_2);
                Inventor.EdgeDefinition edgeDefinition2_6 = surfBodyDef.EdgeDefinitions.Add(inventorVertex011, inventorVertex111, edge2_6);
                Inventor.EdgeDefinition edgeDefinition6_1 = surfBodyDef.EdgeDefinitions.Add(inventorVertex111, inventorVertex001, edge6_1);
                Inventor.EdgeDefinition edgeDefinition6_5 = surfBodyDef.EdgeDefinitions.Add(inventorVertex111, inventorVertex101, edge6_5);
                Inventor.EdgeDefinition edgeDefinition5_1 = surfBodyDef.EdgeDefinitions.Add(inventorVertex101, inventorVertex001, edge5_1);

                // Back is the side at origin + xAxis spanned by yAxis and zAxis (corners 1, 2, 6,
                // 5), split into triangles 1-2-6 and 1-6-5 around diagonal 6_1.
                Inventor.Plane planeBack0 = m_transGeom.CreatePlaneByThreePoints(point001, point011, point111);
                Inventor.EdgeLoopDefinition edgeLoopDefinition2 = faceShellDef.FaceDefinitions.Add(planeBack0, false).EdgeLoopDefinitions.Add();
                edgeLoopDefinition2.EdgeUseDefinitions.Add(edgeDefinition1_2, false);
                edgeLoopDefinition2.EdgeUseDefinitions.Add(edgeDefinition2_6, false);
                edgeLoopDefinition2.EdgeUseDefinitions.Add(edgeDefinition6_1, false);

                Inventor.Plane planeBack1 = m_transGeom.CreatePlaneByThreePoints(point001, point111, point101);
                Inventor.EdgeLoopDefinition edgeLoopDefinition3 = faceShellDef.FaceDefinitions.Add(planeBack1, false).EdgeLoopDefinitions.Add();
                edgeLoopDefinition3.EdgeUseDefinitions.Add(edgeDefinition6_1, false);
                edgeLoopDefinition3.EdgeUseDefinitions.Add(edgeDefinition6_5, false);
                edgeLoopDefinition3.EdgeUseDefinitions.Add(edgeDefinition5_1, false);


            // top
                Inventor.LineSegment edge2_3 = m_transGeom.CreateLineSegment(point011, point010);
                Inventor.LineSegment edge3_7 = m_transGeom.CreateLineSegment(point010, point110);
                Inventor.LineSegment edge7_2 = m_transGeom.CreateLineSegment(point110, point011);
                Inventor.LineSegment edge7_6 = m_transGeom.CreateLineSegment(point110, point111);
                Inventor.LineSegment edge6_2 = m_transGeom.CreateLineSegment(point111, point011);

                Inventor.EdgeDefinition edgeDefinition2_3 = surfBodyDef.EdgeDefinitions.Add(inventorVertex011, inventorVertex010, edge2_3);
                Inventor.EdgeDefinition edgeDefinition3_7 = surfBodyDef.EdgeDefinitions.Add(inventorVertex010, inventorVertex110, edge3_7);
                Inventor.EdgeDefinition edgeDefinition7_2 = surfBodyDef.EdgeDefinitions.Add(inventorVertex110, inventorVertex011, edge7_2);
                Inventor.EdgeDefinition edgeDefinition7_6 = surfBodyDef.EdgeDefinitions.Add(inventorVertex110, inventorVertex111, edge7_6);
                Inventor.EdgeDefinition edgeDefinition6_2 = surfBodyDef.EdgeDefinitions.Add(inventorVertex111, inventorVertex011, edge6_2);

                // Top is the side at origin + yAxis spanned by xAxis and zAxis (corners 2, 3, 7,
                // 6), split into triangles 2-3-7 and 7-6-2 around diagonal 7_2.
                Inventor.Plane planeTop0 = m_transGeom.CreatePlaneByThreePoints(point011, point010, point110);
                Inventor.EdgeLoopDefinition edgeLoopDefinition4 = faceShellDef.FaceDefinitions.Add(planeTop0, false).EdgeLoopDefinitions.Add();
                edgeLoopDefinition4.EdgeUseDefinitions.Add(edgeDefinition2_3, false);
                edgeLoopDefinition4.EdgeUseDefinitions.Add(edgeDefinition3_7, false);
                edgeLoopDefinition4.EdgeUseDefinitions.Add(edgeDefinition7_2, false);

                Inventor.Plane planeTop1 = m_transGeom.CreatePlaneByThreePoints(point110, point111, point011);
                Inventor.EdgeLoopDefinition edgeLoopDefinition5 = faceShellDef.FaceDefinitions.Add(planeTop1, false).EdgeLoopDefinitions.Add();
                edgeLoopDefinition5.EdgeUseDefinitions.Add(edgeDefinition7_2, false);
                edgeLoopDefinition5.EdgeUseDefinitions.Add(edgeDefinition7_6, false);
                edgeLoopDefinition5.EdgeUseDefinitions.Add(edgeDefinition6_2, false);

            // bottom
                Inventor.LineSegment edge3_0 = m_transGeom.CreateLineSegment(point010, point000);
                Inventor.LineSegment edge0_4 = m_transGeom.CreateLineSegment(point000, point100);
                Inventor.LineSegment edge4_3 = m_transGeom.CreateLineSegment(point100, point010);
                Inventor.LineSegment edge4_7 = m_transGeom.CreateLineSegment(point100, point110);
                Inventor.LineSegment edge7_3 = m_transGeom.CreateLineSegment(point110, point010);

                Inventor.EdgeDefinition edgeDefinition3_0 = surfBodyDef.EdgeDefinitions.Add(inventorVertex010, inventorVertex000, edge3_0);
                Inventor.EdgeDefinition edgeDefinition0_4 = surfBodyDef.EdgeDefinitions.Add(inventorVertex000, inventorVertex100, edge0_4);
                Inventor.EdgeDefinition edgeDefinition4_3 = surfBodyDef.EdgeDefinitions.Add(inventorVertex100, inventorVertex010, edge4_3);
                Inventor.EdgeDefinition edgeDefinition4_7 = surfBodyDef.EdgeDefinitions.Add(inventorVertex100, inventorVertex110, edge4_7);
                Inventor.EdgeDefinition edgeDefinition7_3 = surfBodyDef.EdgeDefinitions.Add(inventorVertex110, inventorVertex010, edge7_3);

                // Bottom is the side through the origin spanned by yAxis and zAxis (corners 3, 0,
                // 4, 7), split into triangles 3-0-4 and 3-4-7 around diagonal 4_3.
                Inventor.Plane planeBottom0 = m_transGeom.CreatePlaneByThreePoints(point010, point000, point100);
                Inventor.EdgeLoopDefinition edgeLoopDefinition6 = faceShellDef.FaceDefinitions.Add(planeBottom0, false).EdgeLoopDefinitions.Add();
                edgeLoopDefinition6.EdgeUseDefinitions.Add(edgeDefinition3_0, false);
                edgeLoopDefinition6.EdgeUseDefinitions.Add(edgeDefinition0_4, false);
                edgeLoopDefinition6.EdgeUseDefinitions.Add(edgeDefinition4_3, false);

                Inventor.Plane planeBottom1 = m_transGeom.CreatePlaneByThreePoints(point010, point100, point110);
                Inventor.EdgeLoopDefinition edgeLoopDefinition7 = faceShellDef.FaceDefinitions.Add(planeBottom1, false).EdgeLoopDefinitions.Add();
                edgeLoopDefinition7.EdgeUseDefinitions.Add(edgeDefinition4_3, false);
                edgeLoopDefinition7.EdgeUseDefinitions.Add(edgeDefinition4_7, false);
                edgeLoopDefinition7.EdgeUseDefinitions.Add(edgeDefinition7_3, false);

            // left
                Inventor.LineSegment edge4_5 = m_transGeom.CreateLineSegment(point100, point101);
                Inventor.LineSegment edge5_6 = m_transGeom.CreateLineSegment(point101, point111);
                Inventor.LineSegment edge6_4 = m_transGeom.CreateLineSegment(point111, point100);
                Inventor.LineSegment edge6_7 = m_transGeom.CreateLineSegment(point111, point110);
                Inventor.LineSegment edge7_4 = m_transGeom.CreateLineSegment(point110, point100);

                Inventor.EdgeDefinition edgeDefinition4_5 = surfBodyDef.EdgeDefinitions.Add(inventorVertex100, inventorVertex101, edge4_5);
                Inventor.EdgeDefinition edgeDefinition5_6 = surfBodyDef.EdgeDefinitions.Add(inventorVertex101, inventorVertex111, edge5_6);
                Inventor.EdgeDefinition edgeDefinition6_4 = surfBodyDef.EdgeDefinitions.Add(inventorVertex111, inventorVertex100, edge6_4);
                Inventor.EdgeDefinition edgeDefinition6_7 = surfBodyDef.EdgeDefinitions.Add(inventorVertex111, inventorVertex110, edge6_7);
                Inventor.EdgeDefinition edgeDefinition7_4 = surfBodyDef.EdgeDefinitions.Add(inventorVertex110, inventorVertex100, edge7_4);

                // Left is the side at origin + zAxis spanned by xAxis and yAxis (corners 4, 5, 6,
                // 7), split into triangles 4-5-6 and 6-7-4 around diagonal 6_4.
                Inventor.Plane planeLeft0 = m_transGeom.CreatePlaneByThreePoints(point100, point101, point111);
                Inventor.EdgeLoopDefinition edgeLoopDefinition8 = faceShellDef.FaceDefinitions.Add(planeLeft0, false).EdgeLoopDefinitions.Add();
                edgeLoopDefinition8.EdgeUseDefinitions.Add(edgeDefinition4_5, false);
                edgeLoopDefinition8.EdgeUseDefinitions.Add(edgeDefinition5_6, false);
                edgeLoopDefinition8.EdgeUseDefinitions.Add(edgeDefinition6_4, false);

                Inventor.Plane planeLeft1 = m_transGeom.CreatePlaneByThreePoints(point111, point110, point100);
                Inventor.EdgeLoopDefinition edgeLoopDefinition9 = faceShellDef.FaceDefinitions.Add(planeLeft1, false).EdgeLoopDefinitions.Add();
                edgeLoopDefinition9.EdgeUseDefinitions.Add(edgeDefinition6_4, false);
                edgeLoopDefinition9.EdgeUseDefinitions.Add(edgeDefinition6_7, false);
                edgeLoopDefinition9.EdgeUseDefinitions.Add(edgeDefinition7_4, false);

            // right
                Inventor.LineSegment edge0_1b = m_transGeom.CreateLineSegment(point000, point001);
                Inventor.LineSegment edge2_1 = m_transGeom.CreateLineSegment(point011, point001);
                Inventor.LineSegment edge0_2 = m_transGeom.CreateLineSegment(point000, point011);
                Inventor.LineSegment edge0_3 = m_transGeom.CreateLineSegment(point000, point010);
                Inventor.LineSegment edge3_2 = m_transGeom.CreateLineSegment(point010, point011);

                Inventor.EdgeDefinition edgeDefinition0_1b = surfBodyDef.EdgeDefinitions.Add(inventorVertex000, inventorVertex001, edge0_1b);
                Inventor.EdgeDefinition edgeDefinition1_2b = surfBodyDef.EdgeDefinitions.Add(inventorVertex001, inventorVertex011, edge2_1);
                Inventor.EdgeDefinition edgeDefinition2_0 = surfBodyDef.EdgeDefinitions.Add(inventorVertex011, inventorVertex000, edge0_2);
                Inventor.EdgeDefinition edgeDefinition0_3 = surfBodyDef.EdgeDefinitions.Add(inventorVertex000, inventorVertex010, edge0_3);
                Inventor.EdgeDefinition edgeDefinition3_2 = surfBodyDef.EdgeDefinitions.Add(inventorVertex010, inventorVertex011, edge3_2);

                // Right is the side through the origin spanned by xAxis and yAxis (corners 0, 1,
                // 2, 3), split into triangles 0-1-2 and 0-3-2 around diagonal 2_0.
                Inventor.Plane planeRight0 = m_transGeom.CreatePlaneByThreePoints(point000, point001, point011);
                Inventor.EdgeLoopDefinition edgeLoopDefinition10 = faceShellDef.FaceDefinitions.Add(planeRight0, false).EdgeLoopDefinitions.Add();
                edgeLoopDefinition10.EdgeUseDefinitions.Add(edgeDefinition0_1b, false);
                edgeLoopDefinition10.EdgeUseDefinitions.Add(edgeDefinition1_2b, false);
                edgeLoopDefinition10.EdgeUseDefinitions.Add(edgeDefinition2_0, false);

                Inventor.Plane planeRight1 = m_transGeom.CreatePlaneByThreePoints(point000, point010, point011);
                Inventor.EdgeLoopDefinition edgeLoopDefinition11 = faceShellDef.FaceDefinitions.Add(planeRight1, false).EdgeLoopDefinitions.Add();
                edgeLoopDefinition11.EdgeUseDefinitions.Add(edgeDefinition2_0, false);
                edgeLoopDefinition11.EdgeUseDefinitions.Add(edgeDefinition0_3, false);
                edgeLoopDefinition11.EdgeUseDefinitions.Add(edgeDefinition3_2, false);

            // The twelve faces form the shell passed to CreateTransientSurfaceBody. The body then
            // goes through the same base-feature steps as in createPolygon.
            Inventor.NameValueMap nameValueMap = m_TransientObjects.CreateNameValueMap();
            Inventor.SurfaceBody surfBody = surfBodyDef.CreateTransientSurfaceBody(out nameValueMap);

            // Create base part feature from surface body definition.
            Inventor.PartComponentDefinition partCompDef = m_partDoc.ComponentDefinition;
            Inventor.NonParametricBaseFeatureDefinition baseDef = partCompDef.Features.NonParametricBaseFeatures.CreateDefinition();

            // Put surface body in object collection.
            Inventor.ObjectCollection surfBodies = m_TransientObjects.CreateObjectCollection(System.Type.Missing);
            surfBodies.Add(surfBody);

            baseDef.BRepEntities = surfBodies;
            baseDef.OutputType = Inventor.BaseFeatureOutputTypeEnum.kSolidOutputType;

            // Add a base feature to the part. 
            partCompDef.Features.NonParametricBaseFeatures.AddByDefinition(baseDef);
        }

        /// <summary>
        /// Builds a cylinder of the given radius from startXYZ to endXYZ. A 3D sketch line marks
        /// the axis, and a work plane normal to it at the start holds a circle centered on the
        /// start point. That circle is extruded by the line's length and joined to the part.
        /// </summary>
        public override void create3DCylinder(double[] startXYZ, double[] endXYZ, double radius)
        {
            if (m_partDoc == null || m_transGeom == null)
            {
                return;
            }

            Inventor.PartComponentDefinition oCompDef = m_partDoc.ComponentDefinition;

            // specify points, planes, normals, centers, etc
            var start = m_transGeom.CreatePoint(startXYZ[0], startXYZ[1], startXYZ[2]);
            var end = m_transGeom.CreatePoint(endXYZ[0], endXYZ[1], endXYZ[2]);

            // Create sketch 3d
            // create path line!
            Inventor.Sketch3D path3DSketch = oCompDef.Sketches3D.Add();
            // The line sets both the plane orientation and the extrude distance below. Its length
            // is the start–end distance; for example, (0, 0, 0) to (3, 4, 0) gives 5.
            Inventor.SketchLine3D path3DLine = path3DSketch.SketchLines3D.AddByTwoPoints(start, end, false);
            // config_lockSketchElements comes from the base class. When it is set, both line
            // endpoints are grounded so they cannot move.
            if (config_lockSketchElements)
            {
                path3DSketch.GeometricConstraints3D.AddGround(path3DLine.StartSketchPoint);   
                path3DSketch.GeometricConstraints3D.AddGround(path3DLine.EndSketchPoint);   
            }

            // create path plane
            Inventor.WorkPlane pathPlane = oCompDef.WorkPlanes.AddByNormalToCurve(path3DLine, path3DLine.StartPoint); // not fixed

            // create path
            Inventor.Path path = oCompDef.Features.CreatePath(path3DLine);

            // create circle on path plane
            Inventor.PlanarSketch pathPlaneSketch = oCompDef.Sketches.Add(pathPlane);
            // ModelToSketchSpace maps the 3D start point into the plane's 2D coordinates, so the
            // circle is centered where the axis meets the plane.
            Inventor.SketchCircle sketchCircle = pathPlaneSketch.SketchCircles.AddByCenterRadius(pathPlaneSketch.ModelToSketchSpace(start), radius);
            if (config_lockSketchElements)
            {
                pathPlaneSketch.GeometricConstraints.AddGround(sketchCircle.CenterSketchPoint);  
            }
            Inventor.Profile pathPlaneCircleProfile = pathPlaneSketch.Profiles.AddForSolid();

            // create cylinder!
            Inventor.ExtrudeDefinition extrudeDef = oCompDef.Features.ExtrudeFeatures.CreateExtrudeDefinition(pathPlaneCircleProfile, Inventor.PartFeatureOperationEnum.kJoinOperation);
            // The extrude distance equals the axis length and runs in the plane's positive
            // direction, so the far cap lies at that distance from the start point.
            extrudeDef.SetDistanceExtent(path3DLine.Length, Inventor.PartFeatureExtentDirectionEnum.kPositiveExtentDirection);
            oCompDef.Features.ExtrudeFeatures.Add(extrudeDef);

            // hide work planes
            pathPlane.Visible = false;
        }

        /// <summary>
        /// Sweeps a circle of the given radius along a polyline through nrVertices points, read as
        /// x, y, z triples from verticesXYZ, producing a tube joined to the part.
        /// </summary>
        public override void create3DFlexTube(uint nrVertices, double[] verticesXYZ, double radius)
        {
            if (m_partDoc == null || m_transGeom == null)
            {
                return;
            }

            // A path needs at least one segment, so fewer than two vertices produce nothing.
            if (nrVertices < 2)
            {
                return;
            }

            Inventor.PartComponentDefinition oCompDef = m_partDoc.ComponentDefinition;

            // All points are created first because the segment loop and the profile circle both
            // index into this array.
            Inventor.Point[] points = new Inventor.Point[nrVertices];
            for (uint vIndex = 0; vIndex < nrVertices; ++vIndex)
            {
                points[vIndex] = m_transGeom.CreatePoint(verticesXYZ[3 * vIndex], verticesXYZ[3 * vIndex + 1], verticesXYZ[3 * vIndex + 2]);
            }

            // Create sketch 3d
            // create path line!
            Inventor.Sketch3D path3DSketch = oCompDef.Sketches3D.Add();
            // A polyline over n vertices has n − 1 segments, and this count bounds the loop below.
            uint outerVerticesSize = nrVertices - 1;
            // The first segment is built on its own and kept, because its start point and
            // direction later place the profile plane.
            Inventor.SketchLine3D path3DLine = path3DSketch.SketchLines3D.AddByTwoPoints(points[0], points[1], false);
            Inventor.SketchLine3D firstToLastPath3DLine = path3DLine; // required later
            if (config_lockSketchElements)
            {
                path3DSketch.GeometricConstraints3D.AddGround(path3DLine.StartSketchPoint);
                path3DSketch.GeometricConstraints3D.AddGround(path3DLine.EndSketchPoint);
            }
            // Each further segment starts at the previous segment's EndPoint and ends at the next
            // input point. Example: nrVertices = 4 builds 0→1 above, then 1→2 and 2→3 in passes
            // vIndex = 1 and 2.
            for (uint vIndex = 1; vIndex < outerVerticesSize; ++vIndex)
            {
                path3DLine = path3DSketch.SketchLines3D.AddByTwoPoints(path3DLine.EndPoint, points[vIndex+1], false);
                if (config_lockSketchElements)
                {
                    path3DSketch.GeometricConstraints3D.AddGround(path3DLine.EndSketchPoint);
                }
            }

            // create path plane
            Inventor.WorkPlane pathPlane = oCompDef.WorkPlanes.AddByNormalToCurve(firstToLastPath3DLine, firstToLastPath3DLine.StartPoint); // not fixed

            // create path
            Inventor.Path path = oCompDef.Features.CreatePath(path3DLine);

            // create circle on path plane
            Inventor.PlanarSketch pathPlaneSketch = oCompDef.Sketches.Add(pathPlane);
            // The profile circle lies on the plane normal to the first segment at points[0].
            // kNormalToPath in the sweep keeps it perpendicular to the path as it travels.
            Inventor.SketchCircle sketchCircle = pathPlaneSketch.SketchCircles.AddByCenterRadius(pathPlaneSketch.ModelToSketchSpace(points[0]), radius);
            if (config_lockSketchElements)
            {
                pathPlaneSketch.GeometricConstraints.AddGround(sketchCircle.CenterSketchPoint);
            }
            Inventor.Profile pathPlaneCircleProfile = pathPlaneSketch.Profiles.AddForSolid();

            // create flex tube!
            oCompDef.Features.SweepFeatures.AddUsingPath(pathPlaneCircleProfile, path, Inventor.PartFeatureOperationEnum.kJoinOperation, Inventor.SweepProfileOrientationEnum.kNormalToPath, System.Type.Missing);
           
            // hide work planes
            pathPlane.Visible = false;
        }

        public override void create3DARC(double[] startPoint, double[] midPoint, double[] endPoint)
        {
        }

        /// <summary>
        /// Sweeps a circle of the given radius along a 3D arc through startPoint, midPoint and
        /// endPoint, giving a bent tube joined to the part.
        /// </summary>
        public override void create3DBend(double[] startPoint, double[] midPoint, double[] endPoint, double[] startNormal, double radius)
        {
            if (m_partDoc == null || m_transGeom == null)
            {
                return;
            }

            Inventor.PartComponentDefinition oCompDef = m_partDoc.ComponentDefinition;

            // specify points, planes, normals, centers, etc
            var _startPoint = m_transGeom.CreatePoint(startPoint[0], startPoint[1], startPoint[2]);
            var _midPoint   = m_transGeom.CreatePoint(midPoint[0], midPoint[1], midPoint[2]);
            var endPoint3d  = m_transGeom.CreatePoint(endPoint[0], endPoint[1], endPoint[2]);
            var startNorm   = m_transGeom.CreatePoint(startNormal[0], startNormal[1], startNormal[2]);

            // Create sketch 3d
            // create path curve!
            Inventor.Sketch3D path3Dsketch = oCompDef.Sketches3D.Add();
            // The arc passes through all three points, from startPoint to endPoint, so the
            // midpoint fixes the curvature of the bend.
            Inventor.SketchArc3D path3Darc = path3Dsketch.SketchArcs3D.AddByThreePoints(_startPoint, _midPoint, endPoint3d);

            // create path plane
            Inventor.WorkPlane pathPlane = oCompDef.WorkPlanes.AddByNormalToCurve(path3Darc, path3Darc.StartPoint); // not fixed

            // create path
            Inventor.Path path = oCompDef.Features.CreatePath(path3Darc);

            // create circle on path plane
            Inventor.PlanarSketch pathPlaneSketch = oCompDef.Sketches.Add(pathPlane);
            // The circle is centered on the arc start in the plane normal to the arc there, the
            // same profile setup used for cylinders and flex tubes.
            Inventor.SketchCircle pathPlaneCircle = pathPlaneSketch.SketchCircles.AddByCenterRadius(pathPlaneSketch.ModelToSketchSpace(_startPoint), radius);
            if (config_lockSketchElements)
            {
                pathPlaneSketch.GeometricConstraints.AddGround(pathPlaneCircle.CenterSketchPoint);
            }
            Inventor.Profile pathPlaneCircleProfile = pathPlaneSketch.Profiles.AddForSolid();

            // create bent tube!
            oCompDef.Features.SweepFeatures.AddUsingPath(pathPlaneCircleProfile, path, Inventor.PartFeatureOperationEnum.kJoinOperation, Inventor.SweepProfileOrientationEnum.kNormalToPath, System.Type.Missing);

            // hide work planes
            pathPlane.Visible = false;
        }

        /// <summary>
        /// Extrudes a closed 2D polygon by length. The polygon is sketched on a fixed work plane at
        /// orign_xyz oriented by left_xyz and up_xyz, and the profile is extruded in the negative
        /// direction and joined to the part.
        /// </summary>
        public override void createTranslationBody(uint nrPolygonPoints, double[] polygon2DCoordinates_xy, double length, double[] orign_xyz, double[] left_xyz, double[] up_xyz, double[] direction_xyz)
        {
            if (m_partDoc == null || m_transGeom == null)
            {
                return;
            }

            Inventor.PartComponentDefinition oCompDef = m_partDoc.ComponentDefinition;

            // specify points, planes, normals, centers, directions, etc
            var origin = m_transGeom.CreatePoint(orign_xyz[0], orign_xyz[1], orign_xyz[2]);
            var direction = m_transGeom.CreatePoint(orign_xyz[0]+ length*direction_xyz[0], orign_xyz[1] + length * direction_xyz[1], orign_xyz[2] + length * direction_xyz[2]);
            // left_xyz and up_xyz orient the fixed work plane that the sketch's x, y polygon
            // coordinates refer to.
            Inventor.UnitVector xAxis = m_transGeom.CreateUnitVector(left_xyz[0], left_xyz[1], left_xyz[2]);
            Inventor.UnitVector yAxis = m_transGeom.CreateUnitVector(up_xyz[0], up_xyz[1], up_xyz[2]);

            // create plane
            Inventor.WorkPlane plane = oCompDef.WorkPlanes.AddFixed(origin, xAxis, yAxis, false);
            Inventor.PlanarSketch sketch = oCompDef.Sketches.Add(plane);

            // create polygon
            var sketchPt0 = m_transGeom.CreatePoint2d(polygon2DCoordinates_xy[0], polygon2DCoordinates_xy[1]);
            var sketchPt1 = m_transGeom.CreatePoint2d(polygon2DCoordinates_xy[2], polygon2DCoordinates_xy[3]);
            var line = sketch.SketchLines.AddByTwoPoints(sketchPt0, sketchPt1);
            if (config_lockSketchElements)
            {
                sketch.GeometricConstraints.AddGround(line.StartSketchPoint);
                sketch.GeometricConstraints.AddGround(line.EndSketchPoint);
            }
            var lastLine = line; // required for closure
            for (uint polygonPoint = 2; polygonPoint < nrPolygonPoints; ++polygonPoint)
            {
                uint index = 2 * polygonPoint;
                var sketchPt2 = m_transGeom.CreatePoint2d(polygon2DCoordinates_xy[index], polygon2DCoordinates_xy[index+1]);
                // Starting each line at the previous line's EndSketchPoint connects the lines
                // through a shared sketch point, which the closed profile relies on.
                line = sketch.SketchLines.AddByTwoPoints(line.EndSketchPoint, sketchPt2);
                if (config_lockSketchElements)
                {
                    sketch.GeometricConstraints.AddGround(line.EndSketchPoint);
                }
            }
            // Joining back to the first line's StartSketchPoint closes the loop, so AddForSolid
            // has a closed region to turn into a profile.
            line = sketch.SketchLines.AddByTwoPoints(line.EndSketchPoint, lastLine.StartSketchPoint); // close polygon
            Inventor.Profile profile = sketch.Profiles.AddForSolid(true);

            // create translation body
            var extDef = oCompDef.Features.ExtrudeFeatures.CreateExtrudeDefinition(profile, Inventor.PartFeatureOperationEnum.kJoinOperation);
            // The extrusion length is the length argument, and the negative direction sets which
            // side of the work plane the body grows on.
            extDef.SetDistanceExtent(length, Inventor.PartFeatureExtentDirectionEnum.kNegativeExtentDirection);
            oCompDef.Features.ExtrudeFeatures.Add(extDef);

            // hide work plane
            plane.Visible = false;
        }
    }
}
