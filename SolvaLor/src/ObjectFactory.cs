/*
 * Builds Revit model geometry (model curves, a point cloud instance and Generic Model DirectShape
 * elements) from flat coordinate arrays supplied by a caller. Most public methods unpack their
 * doubles into XYZ values through S_Math.MToFootPoint. They then open their own Transaction on the
 * stored document, create elements and commit, or they hand off to another method that does this.
 * Solid shapes are assembled as triangles or quads in a TessellatedShapeBuilder tagged with the
 * graphics style chosen in the constructor. The private helpers supply shared pieces: swept tube
 * rings, single-face polygons and sampled circles. createLine and createPoints route through
 * createPolyLine, and create3DCylinder routes through createTranslationBody.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIVELOR
{
    /// <summary>
    /// Keeps the target document, the application object and one graphics style id as state shared
    /// by all creation methods.
    /// </summary>
    class ObjectFactory
    {
        
        // CONSTRUCTORS
        public ObjectFactory(Document doc, Autodesk.Revit.ApplicationServices.Application app)
        {
            // For a family document the constructor returns before storing anything, so every
            // field keeps its default.
            if (doc.IsFamilyDocument)
                return;

            // Takes whichever GraphicsStyle the collector yields first; every tessellated shape
            // built later is tagged with this id.
            var graphicsStyle = new FilteredElementCollector(doc)
                .OfClass(typeof(GraphicsStyle))
                .Cast<GraphicsStyle>()
                .FirstOrDefault<GraphicsStyle>();
            // Without any graphics style the constructor also returns early, before m_doc is
            // assigned.
            if (graphicsStyle != null)
                m_graphicsStyleId = graphicsStyle.Id;
            else
                return;

            // The document is stored only after both checks pass, and every transaction in this
            // class is opened on m_doc.
            m_doc = doc;
            m_app = app;
        }

        // PUBLIC METHODS
        public void createLine(double[] p0, double[] p1)
        {
            // Packs both endpoints into the six-value x,y,z layout that createPolyLine reads, so a
            // line is drawn as a two-vertex polyline in that method's transaction.
            double[] verticesData = new double[6] { p0[0], p0[1], p0[2], p1[0], p1[1], p1[2] };
            createPolyLine(2, verticesData);
        }

        public void createCircle(double[] p0, double[] p1, double[] p2)
        {
            // Circle from 3 points
            Autodesk.Revit.DB.XYZ v0 = S_Math.MToFootPoint(new Autodesk.Revit.DB.XYZ(p0[0], p0[1], p0[2]));
            Autodesk.Revit.DB.XYZ v1 = S_Math.MToFootPoint(new Autodesk.Revit.DB.XYZ(p1[0], p1[1], p1[2]));
            Autodesk.Revit.DB.XYZ v2 = S_Math.MToFootPoint(new Autodesk.Revit.DB.XYZ(p2[0], p2[1], p2[2]));
            Autodesk.Revit.DB.XYZ center = Autodesk.Revit.DB.XYZ.Zero;
            Autodesk.Revit.DB.XYZ normal = Autodesk.Revit.DB.XYZ.Zero;
            double radius = 0;
            // S_Math fills center, radius and normal through ref; when it returns false nothing is
            // drawn and no transaction is opened.
            bool success = S_Math.Calculate3DCircleFrom3Points(v0, v1, v2, ref center, ref radius, ref normal);
            if (!success)
                return;

            createCircle(center, normal, radius);
        }
        
        /// <summary>
        /// Draws a full circle as one Arc from angle 0 to 2π in the plane through center with the
        /// given normal; the values arrive already converted from the public overload.
        /// </summary>
        private void createCircle(Autodesk.Revit.DB.XYZ center, Autodesk.Revit.DB.XYZ normal, double radius)
        {
            Transaction t = new Transaction(m_doc, "3d Circle");
            t.Start();

            Plane plane = Plane.CreateByNormalAndOrigin(normal, center);
            Autodesk.Revit.DB.Arc arch = Autodesk.Revit.DB.Arc.Create(plane, radius, 0, 2 * Math.PI);
            // The sketch plane is built on the same plane as the arc, so the model curve lies in
            // it.
            SketchPlane sketch = SketchPlane.Create(m_doc, plane);
            m_doc.Create.NewModelCurve(arch, sketch);

            t.Commit();
        }

        public void createPoints(PointCloudEngine engine, uint nrVertices, double[] verticesXYZ)
        {
            //In case of one point, we draw three lines with 1mm length over point
            if (nrVertices == 1)
            {
                double x = verticesXYZ[0];
                double y = verticesXYZ[1];
                double z = verticesXYZ[2];
                // r is in input units and is converted with the coordinates inside createPolyLine;
                // each arm runs from r below to r above the point, e.g. point (5,2,1) gives an X
                // arm from (4.999,2,1) to (5.001,2,1). Each of the three calls runs its own
                // transaction.
                double r = 0.001;
                double[] xyz1 = new double[] { x - r, y, z, x + r, y, z };
                double[] xyz2 = new double[] { x, y - r, z, x, y + r, z };
                double[] xyz3 = new double[] { x, y, z - r, x, y, z + r };
                createPolyLine(2, xyz1);
                createPolyLine(2, xyz2);
                createPolyLine(2, xyz3);
                return;
            }

            // Reads nrVertices consecutive x,y,z triples, so verticesXYZ must hold at least
            // 3·nrVertices values.
            List<Autodesk.Revit.DB.XYZ> xyzList = new List<XYZ>((int)nrVertices);
            int vertexDimension = (int)nrVertices * 3;
            for (int i = 0; i < vertexDimension; i += 3)
            {
                xyzList.Add(S_Math.MToFootPoint(new Autodesk.Revit.DB.XYZ(verticesXYZ[i], verticesXYZ[i + 1], verticesXYZ[i + 2])));
            }

            Transaction t = new Transaction(m_doc, "Create PointCloud instance");
            t.Start();

            // The points are handed to the engine inside the transaction and before
            // PointCloudType.Create, so they are in place when the type is created from this
            // engine.
            engine.setPoints(xyzList);

            string pcName = "privelor_pc_";
            // A fresh GUID suffix gives each call its own type name, so repeated calls don't clash
            // on the name.
            pcName += Guid.NewGuid().ToString();
            // "privelor_pce" is the engine identifier; it has to match the name under which the engine
            // was registered.
            PointCloudType typeNew = PointCloudType.Create(m_doc, "privelor_pce", pcName);       
            // The new type is placed once with an identity transform, so the points keep their
            // converted coordinates.
            PointCloudInstance pointCloudInstance = PointCloudInstance.Create(m_doc, typeNew.Id, Transform.Identity);           

            t.Commit();
        }

        private SketchPlane createSketchPlane(Line line)
        {
            // First calculate an orthogonal basis to the line
            Autodesk.Revit.DB.XYZ dir = line.Direction;
            Autodesk.Revit.DB.XYZ basisX;
            Autodesk.Revit.DB.XYZ basisY;
            S_Math.CreateOrthoBasis(dir, out basisX, out basisY);
            // With its origin at the line's start and the line direction as first basis vector,
            // the plane contains the whole line, as NewModelCurve needs of its sketch plane.
            Plane plane = Plane.CreateByOriginAndBasis(line.GetEndPoint(0), dir, basisX);
            return SketchPlane.Create(m_doc, plane);
        }

        public void createPolyLine(uint nrPoints, double[] vertexCoordinates)
        {
            List<XYZ> xyzList = new List<XYZ>();
            uint vertexDimension = nrPoints * 3;
            // vertexDimension is 3·nrPoints, so vertexCoordinates must contain that many values.
            for (int i = 0; i < vertexDimension; i += 3)
                xyzList.Add(S_Math.MToFootPoint(new XYZ(vertexCoordinates[i],
                    vertexCoordinates[i + 1],
                    vertexCoordinates[i + 2])));


            Transaction t = new Transaction(m_doc, "Lines");
            t.Start();

            // Message "Invalid sketch plane specified for model curve creation" appears. 
            // we suppress them here, see http://thebuildingcoder.typepad.com/blog/2012/11/creating-model-curves-and-supressing-errors.html#12

            FailureHandlingOptions failOpt = t.GetFailureHandlingOptions();
            // The preprocessor is attached before any curve is created, so WarningSwallower
            // receives the failures these model curves raise when the transaction commits.
            failOpt.SetFailuresPreprocessor(new WarningSwallower());
            t.SetFailureHandlingOptions(failOpt);


            // With fewer than two points there is no segment, so the transaction is rolled back
            // and nothing is added.
            if (xyzList.Count < 2)
            {
                t.RollBack();
                return;
            }

            // The first segment gets its own plane from createSketchPlane; normalVector_1 keeps
            // that plane's normal for the comparisons below.
            Line line_1 = Line.CreateBound(xyzList[0], xyzList[1]);
            SketchPlane skPlane_1 = createSketchPlane(line_1);
            m_doc.Create.NewModelCurve(line_1, skPlane_1);
            XYZ normalVector_1 = skPlane_1.GetPlane().Normal;

            // Draw further Lines.
            // If the angle of consequent sketches differs too much, a new sketch plane has to be created
            for (int i = 2; i < xyzList.Count; i++)
            {
                // Each new segment starts where the previous one ended, so line_1 and line_2 share
                // the point xyzList[i-1].
                Line line_2 = Line.CreateBound(xyzList[i - 1], xyzList[i]);

                // Check, if angle diffes too much
                double dotProduct = line_1.Direction.DotProduct(line_2.Direction);
                // A dot product of 1.0 or -1.0, within rounding, means the two unit directions are
                // parallel, and the current plane still contains the new segment.
                if (Math.Abs(dotProduct) < 1.0 - 1e-9)
                {
                    // The cross product of two non-parallel segment directions is normal to both,
                    // so a plane with this normal through their shared point contains both
                    // segments; e.g. directions (1,0,0) then (0,1,0) give normal (0,0,1) at the
                    // corner.
                    XYZ normalVector_2 = line_1.Direction.CrossProduct(line_2.Direction);
                    // Only an exact dot product of 1.0 with the previous normal keeps the current
                    // plane; any other value makes a new one.
                    if (normalVector_2.DotProduct(normalVector_1) != 1.0)
                    {
                        normalVector_1 = normalVector_2;
                        // line_1's end point is the shared vertex, so the new plane passes through
                        // line_2's start.
                        Plane plane = Plane.CreateByNormalAndOrigin(normalVector_1, line_1.GetEndPoint(1));
                        skPlane_1 = SketchPlane.Create(m_doc, plane);
                    }
                }

                // For parallel segments the current plane is reused; line_2 continues from
                // line_1's end along the same or opposite direction, so it stays in that plane.
                m_doc.Create.NewModelCurve(line_2, skPlane_1);
                // line_2 becomes the reference direction for the next angle check.
                line_1 = line_2;
            }

            t.Commit();
        }

        public void createPolygon(uint nrPoints, double[] vertexCoordinates)
        {
            // The transaction is opened before vertex conversion; the polygon is one face built by
            // the private createPolygon and stored in a Generic Model DirectShape.
            Transaction t = new Transaction(m_doc, "Polygon");
            t.Start();

            List<XYZ> xyzList = new List<XYZ>((int)nrPoints);
            int vertexDimension = (int)nrPoints * 3;
            for (int i = 0; i < vertexDimension; i += 3)
            {
                xyzList.Add(S_Math.MToFootPoint(new XYZ(vertexCoordinates[i], vertexCoordinates[i + 1], vertexCoordinates[i + 2])));
            }

            ElementId categoryId = new ElementId(BuiltInCategory.OST_GenericModel);
            DirectShape ds = DirectShape.CreateElement(m_doc, categoryId);

            List<GeometryObject> geoList = new List<GeometryObject>();
            // The whole vertex list becomes a single face, with its vertices in the given order.
            geoList.Add(createPolygon(xyzList));

            ds.SetShape(geoList);
            ds.Name = "Polygon";

            t.Commit();
        }

        public void create3DQuadMesh(uint nrVertices, double[] vertices, uint nrQuads, uint[] quadIndices)
        {
            Transaction t = new Transaction(m_doc, "Mesh");
            t.Start();

            TessellatedShapeBuilder builder = new TessellatedShapeBuilder();
            builder.OpenConnectedFaceSet(false);
            List<XYZ> xyzList = new List<XYZ>();

            // Quad i occupies entries 4i to 4i+3 of quadIndices, so the array must hold 4·nrQuads
            // indices.
            for (int i = 0; i < nrQuads; ++i)
            {
                // A vertex index times 3 is the offset of its x value in the flat vertices array;
                // e.g. index 2 reads vertices[6], [7] and [8].
                UInt32 v0 = quadIndices[4 * i] * 3;
                UInt32 v1 = quadIndices[4 * i + 1] * 3;
                UInt32 v2 = quadIndices[4 * i + 2] * 3;
                UInt32 v3 = quadIndices[4 * i + 3] * 3;
                // A quad a,b,c,d is split along its diagonal a–c into triangles (a,b,c) and
                // (a,c,d), keeping the quad's vertex order.
                xyzList.Add(S_Math.MToFootPoint(new XYZ(vertices[v0], vertices[v0 + 1], vertices[v0 + 2])));
                xyzList.Add(S_Math.MToFootPoint(new XYZ(vertices[v1], vertices[v1 + 1], vertices[v1 + 2])));
                xyzList.Add(S_Math.MToFootPoint(new XYZ(vertices[v2], vertices[v2 + 1], vertices[v2 + 2])));
                builder.AddFace(new TessellatedFace(xyzList, ElementId.InvalidElementId));
                // The list is cleared after each face so the next triangle starts from an empty
                // list.
                xyzList.Clear();

                xyzList.Add(S_Math.MToFootPoint(new XYZ(vertices[v0], vertices[v0 + 1], vertices[v0 + 2])));
                xyzList.Add(S_Math.MToFootPoint(new XYZ(vertices[v2], vertices[v2 + 1], vertices[v2 + 2])));
                xyzList.Add(S_Math.MToFootPoint(new XYZ(vertices[v3], vertices[v3 + 1], vertices[v3 + 2])));
                builder.AddFace(new TessellatedFace(xyzList, ElementId.InvalidElementId));
                xyzList.Clear();
            }

            builder.CloseConnectedFaceSet();
            // Target and fallback are both Mesh, so the builder is asked for mesh output.
            builder.Target = TessellatedShapeBuilderTarget.Mesh;
            builder.Fallback = TessellatedShapeBuilderFallback.Mesh;
            builder.GraphicsStyleId = m_graphicsStyleId;
            builder.Build();

            TessellatedShapeBuilderResult result = builder.GetBuildResult();

            ElementId categoryId = new ElementId(BuiltInCategory.OST_GenericModel);
            DirectShape ds = DirectShape.CreateElement(m_doc, categoryId);
            ds.SetShape(result.GetGeometricalObjects());
            ds.Name = "Mesh";

            t.Commit();
        }

        public void create3DSphere(double[] centerXYZ, double radiusM)
        {
            int flipped = 0;

            // The center goes through MToFootPoint and the radius through MToFoot, so the vertex
            // offsets and the center share units.
            Autodesk.Revit.DB.XYZ center = S_Math.MToFootPoint(new XYZ(centerXYZ[0], centerXYZ[1], centerXYZ[2]));

            float convertedR = (float)S_Math.MToFoot(radiusM);

            float radius = convertedR * 1.0f;

            int is_flipped = 0;//this map whether the mesh is flipped orientation (normal up on the inside)

            // With flipped at 0 this gives 14 latitude bands.
            int _u = (flipped != 0 ? 1 : 2) * 7;
            int lineCount = _u + 1;
            float halfPi = (float)(Math.PI / 2.0);
            float twoPi = (float)(Math.PI * 2.0);
            float _angleStart = 0.0f;
            // With is_flipped at 0 the step is 2·(π/2)/14 = π/14 and angle starts at −π/2, so
            // after 14 steps it reaches π/2; the bands run from pole to pole along X.
            float _angleStep = (is_flipped != 0 ? 1 : 2) * (halfPi - _angleStart) / _u;
            float angle = is_flipped != 0 ? 0.0f : -halfPi + _angleStart;
            float ringAngle = 0.0f;
            // Each ring is split into 26 segments of 2π/26 radians.
            float ringAngleStep = twoPi / 26f;

            Transaction t = new Transaction(m_doc, "Sphere");
            t.Start();

            TessellatedShapeBuilder builder = new TessellatedShapeBuilder();
            builder.OpenConnectedFaceSet(false);
            List<XYZ> xyzList = new List<XYZ>(3);

            // Each band joins the ring at x0/r0 to the ring at x1/r1 with 26 quads of two
            // triangles each: 52 triangles per band and 728 for the sphere.
            for (int i = 0; i < _u; i += 1)
            {
                // x0 = sin(angle)·r is the offset along X. r0 = r − (1 − cos)·r = cos(angle)·r is
                // the ring radius. At angle 0 this gives x0 = 0 and r0 = r.
                float x0 = (float)Math.Sin(angle) * radius;
                float x1 = (float)Math.Sin(angle + _angleStep) * radius;
                float r0 = radius - (1 - (float)Math.Cos(angle)) * radius;
                float r1 = radius - (1 - (float)Math.Cos(angle + _angleStep)) * radius;

                // p1 and p4 are the column at ringAngle 0 on the current and next ring; they are
                // kept to close the band after the inner loop.
                Autodesk.Revit.DB.XYZ p1 = new XYZ(
                        x0,
                        (float)Math.Cos(ringAngle) * r0,
                        (float)Math.Sin(ringAngle) * r0) + center;

                Autodesk.Revit.DB.XYZ p4 = new XYZ(
                    x1,
                    (float)Math.Cos(ringAngle) * r1,
                    (float)Math.Sin(ringAngle) * r1) + center;

                // The list holds the previous column as [next-ring point, current-ring point],
                // starting as [p4, p1].
                xyzList.Clear();
                xyzList.Add(p4);
                xyzList.Add(p1);

                ringAngle += ringAngleStep;

                for (int m = 1; m < 26; m++)
                {
                    Autodesk.Revit.DB.XYZ p2 = new XYZ(x0, (float)Math.Cos(ringAngle) * r0, (float)Math.Sin(ringAngle) * r0) + center;
                    Autodesk.Revit.DB.XYZ p3 = new XYZ(x1, (float)Math.Cos(ringAngle) * r1, (float)Math.Sin(ringAngle) * r1) + center;

                    // Trace: [p4,p1] plus p2 gives triangle (p4,p1,p2); dropping index 1 and
                    // adding p3 gives (p4,p2,p3); removing the first two leaves [p3], and
                    // re-adding p2 makes [p3,p2], the previous column for the next step.
                    xyzList.Add(p2);
                    builder.AddFace(new TessellatedFace(xyzList, ElementId.InvalidElementId));
                    xyzList.RemoveAt(1);
                    xyzList.Add(p3);
                    builder.AddFace(new TessellatedFace(xyzList, ElementId.InvalidElementId));
                    xyzList.RemoveRange(0, 2);
                    xyzList.Add(p2);

                    ringAngle += ringAngleStep;
                }

                // After 25 inner steps the list is [last p3, last p2]; adding p1 and then p4
                // closes the 26th quad back to ringAngle 0.
                xyzList.Add(p1);
                builder.AddFace(new TessellatedFace(xyzList, ElementId.InvalidElementId));
                xyzList.RemoveAt(1);
                xyzList.Add(p4);
                builder.AddFace(new TessellatedFace(xyzList, ElementId.InvalidElementId));

                // The next band starts one latitude step further, and its ring angle restarts at
                // 0.
                angle += _angleStep;
                ringAngle = 0.0f;
            }

            builder.CloseConnectedFaceSet();
            builder.Target = TessellatedShapeBuilderTarget.Mesh;
            builder.Fallback = TessellatedShapeBuilderFallback.Mesh;
            builder.GraphicsStyleId = m_graphicsStyleId;
            builder.Build();

            TessellatedShapeBuilderResult result = builder.GetBuildResult();

            ElementId categoryId = new ElementId(BuiltInCategory.OST_GenericModel);
            DirectShape ds = DirectShape.CreateElement(m_doc, categoryId);
            ds.SetShape(result.GetGeometricalObjects());
            ds.Name = "Sphere";

            t.Commit();
        }

        public void create3DBox(double[] originXYZ, double[] xAxis, double[] yAxis, double[] zAxis)
        {
            // The origin and all three edge vectors pass through MToFootPoint. The edges are full
            // side vectors rather than unit directions, so their lengths are converted together
            // with the origin.
            Autodesk.Revit.DB.XYZ origin = S_Math.MToFootPoint(new XYZ(originXYZ[0], originXYZ[1], originXYZ[2]));
            Autodesk.Revit.DB.XYZ x_dir = S_Math.MToFootPoint(new XYZ(xAxis[0], xAxis[1], xAxis[2]));
            Autodesk.Revit.DB.XYZ y_dir = S_Math.MToFootPoint(new XYZ(yAxis[0], yAxis[1], yAxis[2]));
            Autodesk.Revit.DB.XYZ z_dir = S_Math.MToFootPoint(new XYZ(zAxis[0], zAxis[1], zAxis[2]));

            Transaction t = new Transaction(m_doc, "Box");
            t.Start();

            TessellatedShapeBuilder builder = new TessellatedShapeBuilder();
            builder.OpenConnectedFaceSet(false);
            List<XYZ> xyzList = new List<XYZ>(4);

            // Six quads are built: three through the origin, spanned by x/y, x/z and z/y, and
            // their three opposites, offset by z, y and x.
            xyzList.Add(origin);
            xyzList.Add(origin + y_dir);
            xyzList.Add(origin + x_dir + y_dir);
            xyzList.Add(origin + x_dir);
            builder.AddFace(new TessellatedFace(xyzList, ElementId.InvalidElementId));
            xyzList.Clear();
            xyzList.Add(origin);
            xyzList.Add(origin + x_dir);
            xyzList.Add(origin + x_dir + z_dir);
            xyzList.Add(origin + z_dir);
            builder.AddFace(new TessellatedFace(xyzList, ElementId.InvalidElementId));
            xyzList.Clear();
            xyzList.Add(origin);
            xyzList.Add(origin + z_dir);
            xyzList.Add(origin + z_dir + y_dir);
            xyzList.Add(origin + y_dir);
            builder.AddFace(new TessellatedFace(xyzList, ElementId.InvalidElementId));
            xyzList.Clear();
            xyzList.Add(origin + z_dir);
            xyzList.Add(origin + z_dir + x_dir);
            xyzList.Add(origin + z_dir + x_dir + y_dir);
            xyzList.Add(origin + z_dir + y_dir);
            builder.AddFace(new TessellatedFace(xyzList, ElementId.InvalidElementId));
            xyzList.Clear();
            xyzList.Add(origin + y_dir);
            xyzList.Add(origin + y_dir + z_dir);
            xyzList.Add(origin + y_dir + z_dir + x_dir);
            xyzList.Add(origin + y_dir + x_dir);
            builder.AddFace(new TessellatedFace(xyzList, ElementId.InvalidElementId));
            xyzList.Clear();
            xyzList.Add(origin + x_dir);
            xyzList.Add(origin + x_dir + y_dir);
            xyzList.Add(origin + x_dir + y_dir + z_dir);
            xyzList.Add(origin + x_dir + z_dir);
            builder.AddFace(new TessellatedFace(xyzList, ElementId.InvalidElementId));
            xyzList.Clear();

            builder.CloseConnectedFaceSet();

            // Unlike the other shapes, any geometry type may be produced, and the fallback is
            // Abort rather than a mesh.
            builder.Target = TessellatedShapeBuilderTarget.AnyGeometry;
            builder.Fallback = TessellatedShapeBuilderFallback.Abort;

            builder.GraphicsStyleId = m_graphicsStyleId;
            builder.Build();

            TessellatedShapeBuilderResult result = builder.GetBuildResult();

            ElementId categoryId = new ElementId(BuiltInCategory.OST_GenericModel);
            DirectShape ds = DirectShape.CreateElement(m_doc, categoryId);
            ds.SetShape(result.GetGeometricalObjects());
            ds.Name = "Box";

            t.Commit();
        }

        public void create3DCylinder(double[] startXYZ, double[] endXYZ, double radius)
        {
            // start and end stay in input units here, since only the unit direction and the length
            // come from them; createTranslationBody converts the origin, the length and the circle
            // offsets itself.
            Autodesk.Revit.DB.XYZ start = new Autodesk.Revit.DB.XYZ(startXYZ[0], startXYZ[1], startXYZ[2]);
            Autodesk.Revit.DB.XYZ end = new Autodesk.Revit.DB.XYZ(endXYZ[0], endXYZ[1], endXYZ[2]);
            Autodesk.Revit.DB.XYZ trans = (end - start).Normalize();
            double[] normal = new double[] { trans.X, trans.Y, trans.Z };
            // e.g. start (0,0,0) and end (0,0,2) give trans (0,0,1) and length 2.
            double length = (end - start).GetLength();
            Autodesk.Revit.DB.XYZ left;
            Autodesk.Revit.DB.XYZ up;
            // left and up span the plane across the axis in which the circle profile is laid out.
            S_Math.CreateOrthoBasis(trans, out left, out up);
            double[] left2 = new double[] { left.X, left.Y, left.Z };
            double[] up2 = new double[] { up.X, up.Y, up.Z };
            // The circle is approximated by 21 samples; createCircle_2d does not repeat the start
            // point, and createTranslationBody adds the closing edge back to the first.
            int nrPoints2D = 21;
            double[] x, y;
            createCircle_2d(nrPoints2D, out x, out y);
            double[] circle_xy = new double[nrPoints2D * 2];
            for (int i = 0; i < nrPoints2D; ++i)
            {
                // Interleaves the x,y pairs scaled by radius, the two-values-per-point layout that
                // createTranslationBody reads.
                circle_xy[i * 2] = x[i] * radius;
                circle_xy[i * 2 + 1] = y[i] * radius;
            }

            createTranslationBody((uint)nrPoints2D, circle_xy, length, startXYZ, left2, up2, normal);
        }

        private bool insertMidPoints(List<XYZ> newVertices,
            XYZ i, XYZ j,
            XYZ i_norm, XYZ j_norm,
            double radius)
        {
            XYZ mid = Autodesk.Revit.DB.XYZ.Zero;

            // i_norm and j_norm are the tube directions at the two ends of the segment i–j.
            double dot = i_norm.DotProduct(j_norm);

            // Only directions whose dot product lies strictly between 0 and 0.98 are considered;
            // outside that range no point is added.
            if (dot < 0.98 && dot > 0.00)
            {
                double s = 0;
                double t = 0;
                // S_Math fills s and t by ref as the parameters of closest approach between the
                // line from i along i_norm and the line from j along −j_norm.
                double lineLine = S_Math.LineLineMinimalDistance(i, i_norm, j, -j_norm, ref s, ref t);
                if (!lineLine.Equals(null) && !s.Equals(null) && s > 0.1)
                {
                    // The added point lies s along i's direction; it is kept only when s exceeds
                    // 0.1 and the point differs from both segment ends.
                    mid = i + i_norm * s;
                    XYZ o = j + j_norm * t;
                    XYZ n = (j - i).Normalize();

                    if (mid != i && mid != j)
                        newVertices.Add(mid);
                }
                else
                {
                    return true;
                }
            }

            // At most one vertex is appended per call, and true is returned on every path.
            return true;
        }

        public void create3DFlexTube(uint nrVertices, double[] verticesXYZ, double radius)
        {
            float convertedR = (float)S_Math.MToFoot(radius);

            // At least two vertices are needed, since the start and end directions read the first
            // two and the last two points.
            List<XYZ> xyzList = new List<XYZ>((int)nrVertices);
            int vertexDimension = (int)nrVertices * 3;
            for (int i = 0; i < vertexDimension; i += 3)
            {
                xyzList.Add(S_Math.MToFootPoint(new Autodesk.Revit.DB.XYZ(verticesXYZ[i], verticesXYZ[i + 1], verticesXYZ[i + 2])));
            }

            Transaction t = new Transaction(m_doc, "3D FlexTube");
            t.Start();

            // start_normal and end_normal are the directions of the first and last segments.
            XYZ start_normal = (xyzList[1] - xyzList[0]).Normalize();
            XYZ end_normal = (xyzList[(int)nrVertices - 1] - xyzList[(int)nrVertices - 2]).Normalize();

            // Find tangent perpendicular to segment
            XYZ left = Autodesk.Revit.DB.XYZ.Zero;
            XYZ up = Autodesk.Revit.DB.XYZ.Zero;
            S_Math.CreateOrthoBasis(start_normal, out left, out up);

            // verticesCount_new is the number of segments, one less than the vertex count.
            int verticesCount_new = xyzList.Count() - 1;
            List<XYZ> vertices_new = new List<XYZ>();
            XYZ prev_normal = start_normal;
            vertices_new.Add(xyzList[0]);
            // The list is rebuilt as the first vertex followed, per segment, by an optional
            // midpoint from insertMidPoints and the segment's end; e.g. A,B,C becomes
            // A,[m0],B,[m1],C.
            for (int i = 0; i < verticesCount_new; i++)
            {
                int next = i + 1;
                XYZ current_normal = Autodesk.Revit.DB.XYZ.Zero;
                if(next == verticesCount_new)
                {
                    current_normal = end_normal;
                }
                else
                {
                    // An interior vertex takes the central difference of its neighbors as
                    // direction; for A,B,C the direction at B is (C−A) normalized, and at C it is
                    // end_normal.
                    current_normal = (xyzList[next + 1] - xyzList[next - 1]).Normalize();
                }

                insertMidPoints(vertices_new, xyzList[i], xyzList[next], prev_normal, current_normal, convertedR);
                vertices_new.Add(xyzList[next]);
                // The direction at this segment's end becomes the start direction of the next
                // segment.
                prev_normal = current_normal;
            }
            xyzList = vertices_new;

            // left, from the basis around the start direction, orients the first cross-section
            // ring.
            GeometryObject extrusionCircle = createExtrusionCircle(xyzList, left, start_normal, end_normal, convertedR);

            ElementId categoryId = new ElementId(BuiltInCategory.OST_GenericModel);
            DirectShape ds = DirectShape.CreateElement(m_doc, categoryId);

            List<GeometryObject> geoList = new List<GeometryObject>();
            geoList.Add(extrusionCircle);

            ds.SetShape(geoList);
            ds.Name = "FlexTube";

            t.Commit();
        }

        public void create3DARC(double[] startPoint, double[] midPoint, double[] endPoint)
        {
            Autodesk.Revit.DB.XYZ start = S_Math.MToFootPoint(new Autodesk.Revit.DB.XYZ(startPoint[0], startPoint[1], startPoint[2]));
            Autodesk.Revit.DB.XYZ end = S_Math.MToFootPoint(new Autodesk.Revit.DB.XYZ(endPoint[0], endPoint[1], endPoint[2]));
            Autodesk.Revit.DB.XYZ mid = S_Math.MToFootPoint(new Autodesk.Revit.DB.XYZ(midPoint[0], midPoint[1], midPoint[2]));
            // center_temp is the center of the circle through start, mid and end.
            Autodesk.Revit.DB.XYZ center_temp = Autodesk.Revit.DB.XYZ.Zero;
            Autodesk.Revit.DB.XYZ n = Autodesk.Revit.DB.XYZ.Zero;
            double r_temp = 0;
            if (!S_Math.Calculate3DCircleFrom3Points(start, mid, end, ref center_temp, ref r_temp, ref n))
                return;
            // Projects mid radially onto the computed circle, so the point passed to Arc.Create
            // lies on that circle even when mid is off it by rounding.
            Autodesk.Revit.DB.XYZ next = center_temp + (mid - center_temp).Normalize() * r_temp;

            // The plane normal n is the circle's.
            Transaction t = new Transaction(m_doc, "3d ARC");
            t.Start();

            Plane plane = Plane.CreateByNormalAndOrigin(n, center_temp);
            // The arc runs from start to end through next, so it follows the side of the circle
            // where mid lies.
            Autodesk.Revit.DB.Arc arc = Autodesk.Revit.DB.Arc.Create(start, end, next);
            // The sketch plane shares the circle's plane, so the arc lies in it.
            SketchPlane sketch = SketchPlane.Create(m_doc, plane);
            m_doc.Create.NewModelCurve(arc, sketch);

            t.Commit();
        }

        public void create3DBend(double[] startPoint, double[] midPoint, double[] endPoint, double[] startNormal, double radius)
        {
            Autodesk.Revit.DB.XYZ start = S_Math.MToFootPoint(new Autodesk.Revit.DB.XYZ(startPoint[0], startPoint[1], startPoint[2]));
            Autodesk.Revit.DB.XYZ mid = S_Math.MToFootPoint(new Autodesk.Revit.DB.XYZ(midPoint[0], midPoint[1], midPoint[2]));
            Autodesk.Revit.DB.XYZ end = S_Math.MToFootPoint(new Autodesk.Revit.DB.XYZ(endPoint[0], endPoint[1], endPoint[2]));

            // Get normal so we know the direction of the bend
            Autodesk.Revit.DB.XYZ normal = new Autodesk.Revit.DB.XYZ(startNormal[0], startNormal[1], startNormal[2]);

            // Caclulate real radius
            float convertedR = (float)S_Math.MToFoot(radius);

            // -------------------------------------------------------------

            // We have a 3D circle with 3 points, calculate this circle
            Autodesk.Revit.DB.XYZ center = Autodesk.Revit.DB.XYZ.Zero;
            Autodesk.Revit.DB.XYZ n3d = Autodesk.Revit.DB.XYZ.Zero;
            double radius3d = 0;
            // The points are passed in the order start, end, mid; only center and radius3d are
            // used below.
            bool success = S_Math.Calculate3DCircleFrom3Points(start, end, mid, ref center, ref radius3d, ref n3d);
            if (!success)
                return;

            Autodesk.Revit.DB.XYZ dir_1 = (start - center).Normalize();
            Autodesk.Revit.DB.XYZ dir_2 = (end - center).Normalize();

            // angle is the arc angle between the start and end radii; acos yields a value from 0
            // to π.
            float angle = (float)Math.Acos(dir_1.DotProduct(dir_2));
            // 15 degrees in radians, the largest angle allowed between neighboring path points.
            const float m_maxAngle = 15.0f / 180.0f * (float)Math.PI;

            List<XYZ> path = new List<XYZ>();
            path.Add(start);
            path.Add(end);

            // Subdivide until the angle between consecutive points is below the maximum angle.
            
            while (angle > m_maxAngle)
            {
                // Each pass inserts, between every pair of neighbors, the point on the circle
                // along the bisector of their two radius directions, halving every gap.
                List<XYZ> path2 = new List<XYZ>();
                path2.Add(path[0]);
                int pathSize = path.Count();
                for (int i = 1; i < pathSize; ++i)
                {
                    Autodesk.Revit.DB.XYZ dir_3_normalized = (path[i - 1] - center).Normalize();
                    Autodesk.Revit.DB.XYZ dir_4_normalized = (path[i] - center).Normalize();
                    Autodesk.Revit.DB.XYZ point = center + radius3d * (dir_3_normalized + dir_4_normalized).Normalize();
                    path2.Add(point);
                    path2.Add(path[i]);
                }
                path = path2;

                // Halving angle tracks the new gap; e.g. 90° takes three passes, 90→45→22.5→11.25,
                // and the path grows from 2 to 3, 5 and then 9 points.
                angle *= 0.5f;
            }

            // The direction of the last path segment serves as the tube's end direction.
            Autodesk.Revit.DB.XYZ tangent = (path.ElementAt(path.Count()-1) - path.ElementAt(path.Count() - 2)).Normalize();


            Transaction t = new Transaction(m_doc, "3D Bend");
            t.Start();

            // left is perpendicular to both the end tangent and the given start normal.
            Autodesk.Revit.DB.XYZ left = tangent.CrossProduct(normal).Normalize();

            // normal is passed as the start direction and tangent as the end direction of the
            // swept tube.
            GeometryObject extrusionCircle = createExtrusionCircle(path, left, normal, tangent, convertedR);

            ElementId categoryId = new ElementId(BuiltInCategory.OST_GenericModel);
            DirectShape ds = DirectShape.CreateElement(m_doc, categoryId);

            List<GeometryObject> geoList = new List<GeometryObject>();
            geoList.Add(extrusionCircle);

            ds.SetShape(geoList);
            ds.Name = "Bend";

            t.Commit();
        }

        public void createTranslationBody(uint nrPolygonPoints, double[] polygon2DCoordinates_xy,
            double length, double[] orign_xyz, double[] left_xyz, double[] up_xyz, double[] direction_xyz)
        {
            // Only the origin, the length and the 2D offsets are converted; left, up and direction
            // are used as given.
            Autodesk.Revit.DB.XYZ origin = S_Math.MToFootPoint(new Autodesk.Revit.DB.XYZ(orign_xyz[0], orign_xyz[1], orign_xyz[2]));
            Autodesk.Revit.DB.XYZ left = new Autodesk.Revit.DB.XYZ(left_xyz[0], left_xyz[1], left_xyz[2]);
            Autodesk.Revit.DB.XYZ up = new Autodesk.Revit.DB.XYZ(up_xyz[0], up_xyz[1], up_xyz[2]);
            Autodesk.Revit.DB.XYZ dir = new Autodesk.Revit.DB.XYZ(direction_xyz[0], direction_xyz[1], direction_xyz[2]);
            double convertedLength = S_Math.MToFoot(length);

            Transaction t = new Transaction(m_doc, "ExtrusionBody");
            t.Start();

            List<Curve> curves = new List<Curve>((int)nrPolygonPoints);

            int dim = (int)nrPolygonPoints * 2;
            List<XYZ> pts_1 = new List<XYZ>((int)nrPolygonPoints);
            List<XYZ> pts_2 = new List<XYZ>((int)nrPolygonPoints);
            // Each x,y pair becomes origin plus the converted left·x + up·y for the base, and the
            // same point moved by dir times the converted length for the top.
            for (int i = 0; i < dim; i += 2)
            {
                Autodesk.Revit.DB.XYZ pt = origin + S_Math.MToFootPoint(left * polygon2DCoordinates_xy[i] + up * polygon2DCoordinates_xy[i + 1]);
                pts_1.Add(pt);
                pts_2.Add(pt + dir * convertedLength);
            }

            for (int i = 0; i < pts_1.Count - 1; ++i)
                curves.Add(Autodesk.Revit.DB.Line.CreateBound(pts_1[i], pts_1[i + 1]));
            // Closes the loop by joining the last base point back to the first.
            curves.Add(Autodesk.Revit.DB.Line.CreateBound(pts_1[pts_1.Count - 1], pts_1[0]));
            CurveLoop contours = Autodesk.Revit.DB.CurveLoop.Create(curves);

            // Extrudes the base loop along dir by the converted length into a mesh.
            MeshFromGeometryOperationResult res = TessellatedShapeBuilder.CreateMeshByExtrusion(new List<CurveLoop>() { contours }, dir, convertedLength, ElementId.InvalidElementId);

            ElementId categoryId = new ElementId(BuiltInCategory.OST_GenericModel);
            DirectShape ds = DirectShape.CreateElement(m_doc, categoryId);

            List<GeometryObject> geoList = new List<GeometryObject>(3);
            geoList.Add(res.GetMesh());
            // The base and top faces are added as separate single-face objects from createPolygon.
            geoList.Add(createPolygon(pts_1));
            geoList.Add(createPolygon(pts_2));

            ds.SetShape(geoList);
            ds.Name = "ExtrusionBody";

            t.Commit();
        }

        // PRIVATE METHODS
        
        private GeometryObject createExtrusionCircle(List<XYZ> midPoints, XYZ leftAxis, XYZ start_normal, XYZ end_normal, float r)
        {
            // Sweeps a ring of c = 21 points along midPoints and stitches neighboring rings into
            // triangles; e.g. 9 path points give 8·21·2 = 336 triangles.
            int n = midPoints.Count();
            int c = 21;

            TessellatedShapeBuilder builder = new TessellatedShapeBuilder();
            builder.OpenConnectedFaceSet(false);
            List<XYZ> xyzList = new List<XYZ>(3);

            // Dodgy method of generating a left

            if (start_normal.DotProduct(end_normal) < 0.9)
            {
                // When the start and end directions differ enough (dot product below 0.9), left is
                // replaced by their normalized cross product, which is perpendicular to both.
                leftAxis = start_normal.CrossProduct(end_normal).Normalize();
            }

            // up is the normalized cross product of the start direction and left, and with left it
            // spans the first ring.
            XYZ upAxis = start_normal.CrossProduct(leftAxis).Normalize();

            // Create a vertex ring on the start circle

            List<XYZ> vertices = createCircle_3d(c, midPoints[0], leftAxis, upAxis, r);

            for (int i = 1; i < n; ++i)
            {
                XYZ x_axis;
                if (i < n - 1)
                {
                    // Interior rings face along the central difference of neighboring path points;
                    // the last ring faces end_normal.
                    x_axis = (midPoints[i + 1] - midPoints[i - 1]).Normalize();
                }
                else
                {
                    x_axis = end_normal;
                }

                // leftAxis is not changed inside the loop; only upAxis is recomputed for each
                // ring.
                upAxis = x_axis.CrossProduct(leftAxis).Normalize();
                List<XYZ> vertices_new = createCircle_3d(c, midPoints[i], leftAxis, upAxis, r);
                for (int j = 0; j < c; ++j)
                {
                    // j_next wraps to 0 at j = 20, so the last quad connects back to the first
                    // point of the ring.
                    int j_next = j + 1;
                    if (j == c - 1)
                    {
                        j_next = 0;
                    }

                    // Each quad between rings is split into (prev[j+1], prev[j], new[j]) and
                    // (prev[j+1], new[j], new[j+1]).
                    xyzList.Add(vertices[j_next]);
                    xyzList.Add(vertices[j]);
                    xyzList.Add(vertices_new[j]);

                    builder.AddFace(new TessellatedFace(xyzList, ElementId.InvalidElementId));

                    xyzList.RemoveAt(1);
                    xyzList.Add(vertices_new[j_next]);

                    builder.AddFace(new TessellatedFace(xyzList, ElementId.InvalidElementId));

                    xyzList.Clear();
                }
                // The new ring becomes the previous ring for the next path point.
                vertices = vertices_new;
            }

            builder.CloseConnectedFaceSet();
            // Solid target with Salvage fallback; no end caps are added in this method.
            builder.Target = TessellatedShapeBuilderTarget.Solid;
            builder.Fallback = TessellatedShapeBuilderFallback.Salvage;
            builder.GraphicsStyleId = m_graphicsStyleId;
            builder.Build();

            TessellatedShapeBuilderResult result = builder.GetBuildResult();
            // Only the first geometric object of the build result is returned.
            return result.GetGeometricalObjects().ElementAt<GeometryObject>(0);
        }

        private GeometryObject createPolygon(List<XYZ> points)
        {
            TessellatedShapeBuilder builder = new TessellatedShapeBuilder();
            builder.OpenConnectedFaceSet(false);

            // The points form one face in their given order, built with Solid target, Salvage
            // fallback and the shared graphics style.
            builder.AddFace(new TessellatedFace(points, ElementId.InvalidElementId));

            builder.CloseConnectedFaceSet();
            builder.Target = TessellatedShapeBuilderTarget.Solid;
            builder.Fallback = TessellatedShapeBuilderFallback.Salvage;
            builder.GraphicsStyleId = m_graphicsStyleId;
            builder.Build();

            TessellatedShapeBuilderResult result = builder.GetBuildResult();
            return result.GetGeometricalObjects().ElementAt<GeometryObject>(0);
        }
        private void createCircle_2d(int pointsCount, out double[] x, out double[] y)
        {

            x = new double[pointsCount];
            y = new double[pointsCount];
            // Angles step by 2π/pointsCount from 0, so the last sample is one step short of 2π and
            // the start isn't repeated; e.g. 21 points step about 0.299 rad (17.14°).
            float step = (float)(2.0 * Math.PI) / pointsCount;
            float angle = 0.0f;
            for (int p = 0; p < pointsCount; p++)
            {
                // Values are computed in float and stored as double, so they carry float
                // precision.
                x[p] = (float)Math.Cos(angle);
                y[p] = (float)Math.Sin(angle);
                angle += step;
            }
        }


        private List<XYZ> createCircle_3d(int pointsCount, XYZ center, XYZ xAxis, XYZ yAxis, double radius)
        {
            // Create 2D circle
            double[] x, y;
            createCircle_2d(pointsCount, out x, out y);
            // Create 3D circle
            XYZ xScal = xAxis * (radius);
            XYZ yScal = yAxis * (radius);

            List<XYZ> points = new List<XYZ>(pointsCount);
            for (int i = 0; i < pointsCount; ++i)
            {
                // Each sample maps to center + radius·(x·xAxis + y·yAxis); sample 0 is center +
                // radius·xAxis.
                points.Add(center + xScal * x[i] + yScal * y[i]);
            }
            return points;
        }

        /// <summary>
        /// Document used for every transaction; it stays null if the constructor returned early.
        /// </summary>
        private Document m_doc;
        private Autodesk.Revit.ApplicationServices.Application m_app;

        /// <summary>
        /// Graphics style id assigned to each TessellatedShapeBuilder in this class.
        /// </summary>
        private ElementId m_graphicsStyleId;
    }
}
