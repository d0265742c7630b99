/*
 * Creates Revit geometry from flat coordinate arrays: model curves (polylines, arcs, circles), a
 * point cloud instance, and GenericModel DirectShapes for polygons, quad meshes, boxes, spheres,
 * extrusions, cylinders, tubes and bends. Coordinates go through S_Math.MToFootPoint or MToFoot
 * before they reach Revit. Element creation runs inside a Transaction that the method starts and
 * commits on the document captured by the constructor. Solid shapes are assembled as faces in a
 * TessellatedShapeBuilder, built with the GraphicsStyle id found at construction, and set on a new
 * DirectShape, while curves go on sketch planes chosen to contain them. The cylinder hands a
 * circle to createTranslationBody, and tubes and bends both sweep 21-point rings with
 * createExtrusionCircle.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIVELOR
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.ApplicationServices;
    
    class ObjectFactory
    {
        /// <summary>
        /// Document every element is created in; it is stored only when the constructor runs to its
        /// end.
        /// </summary>
        private Document m_doc;
        /// <summary>
        /// Application whose Create.NewPlane builds the planes behind the sketch planes.
        /// </summary>
        private Autodesk.Revit.ApplicationServices.Application m_app;
        /// <summary>
        /// Id of the GraphicsStyle found at construction, passed as the style argument to every
        /// TessellatedShapeBuilder.Build call in this class.
        /// </summary>
        private ElementId m_graphicsStyleId;

        /// <summary>
        /// Captures the document and application for the create methods. In a family document, or
        /// when the collector yields no GraphicsStyle, it returns before storing anything, leaving
        /// all three fields null.
        /// </summary>
        public ObjectFactory(Document doc, Autodesk.Revit.ApplicationServices.Application app)
        {
            if (doc.IsFamilyDocument)
                return;
            var collector = new FilteredElementCollector(doc);
            collector.OfClass(typeof(GraphicsStyle));
            // Takes whichever GraphicsStyle the collector yields first; no particular style is
            // selected.
            var graphicsStyle = collector.Cast<GraphicsStyle>().FirstOrDefault();
            if (graphicsStyle != null)
            {
                m_graphicsStyleId = graphicsStyle.Id;
            }
            else 
            { 
                return;
            }
            m_doc = doc;
            m_app = app;
         
        }

        public void createLine(double[] p0, double[] p1)
        {
            // Packs both points into the six-value x,y,z layout createPolyLine reads, so a single
            // line gets the same conversion, failure handling and sketch-plane logic as a
            // polyline.
            double[] vertex = new double[3 * 2] { 
                p0[0], p0[1], p0[2],
                p1[0], p1[1], p1[2]
            };
            createPolyLine(2, vertex);
        }

        /// <summary>
        /// Converts the three points, lets S_Math.Calculate3DCircleFrom3Points supply center,
        /// radius and plane normal, and creates nothing when that call returns false.
        /// </summary>
        public void createCircle(double[] p0, double[] p1, double[] p2)
        {
            XYZ pc0 = S_Math.MToFootPoint(new XYZ(p0[0], p0[1], p0[2]));
            XYZ pc1 = S_Math.MToFootPoint(new XYZ(p1[0], p1[1], p1[2]));
            XYZ pc2 = S_Math.MToFootPoint(new XYZ(p2[0], p2[1], p2[2]));

            XYZ center = XYZ.Zero;
            XYZ normal = XYZ.Zero;
            double radius = 0;

            if (false == S_Math.Calculate3DCircleFrom3Points(pc0, pc1, pc2, ref center, ref radius, ref normal))
                return;

            createCircle(center, normal, radius);
        }

        /// <summary>
        /// Draws the circle as one Arc spanning 0 to 2π on the plane with this normal through the
        /// center. The sketch plane is built on the same plane, so the curve lies in it as
        /// NewModelCurve requires.
        /// </summary>
        private void createCircle(XYZ center, XYZ normal, double radius)
        {
            Transaction tr = new Transaction(m_doc, "3d Circle");
            tr.Start();
            Plane plane = m_app.Create.NewPlane(normal, center);
            Arc arc = Arc.Create(plane, radius, 0, 2 * Math.PI);
            SketchPlane skplane = SketchPlane.Create(m_doc, plane);
            m_doc.Create.NewModelCurve(arc, skplane);
            tr.Commit();
        }

        /// <summary>
        /// Reads nrVertices x,y,z triples (3·nrVertices values) from verticesXYZ and hands the
        /// converted points to the engine. It then creates a new PointCloudType and an instance of
        /// it at the identity transform.
        /// </summary>
        public void createPoints(PointCloudEngine engine, uint nrVertices, double[] verticesXYZ)
        {
            List<XYZ> points = new List<XYZ>((int)nrVertices);
            for (int i = 0, j = (int)nrVertices * 3; i < j; i += 3)
            {
                points.Add(S_Math.MToFootPoint(
                    new XYZ(verticesXYZ[i], verticesXYZ[i + 1], verticesXYZ[i + 2])));
            }

            Transaction tr = new Transaction(m_doc, "Create PointCloud instance");
            tr.Start();
            // The points are handed to the engine before the PointCloudType is created with the
            // engine identifier string below.
            engine.setPoints(points);
                        
            // A fresh GUID makes each call's type name unique, so repeated calls add separate
            // types.
            string name = "privelor_pc_" + System.Guid.NewGuid().ToString();
            PointCloudType pctype = PointCloudType.Create(m_doc, "privelor_pce", name);
            PointCloudInstance pc = PointCloudInstance.Create(m_doc, pctype.Id, Transform.Identity);
            tr.Commit();
        }

        /// <summary>
        /// NewPlane here takes two spanning vectors and an origin. One vector is the line direction
        /// and the origin is the line's start, so the whole line lies in the plane. The second
        /// vector, nx, comes from S_Math.CreateOrthoBasis.
        /// </summary>
        private SketchPlane createSketchPlane(Line line)
        {
            XYZ nz = line.Direction;
            XYZ nx;
            XYZ ny;
            S_Math.CreateOrthoBasis(nz, out nx, out ny);
            
            var plane = m_app.Create.NewPlane(nz, nx, line.GetEndPoint(0));
            SketchPlane skplane = SketchPlane.Create(m_doc, plane);
            return skplane;
        } 

        /// <summary>
        /// Draws connected segments as model curves in one transaction, each on a sketch plane that
        /// contains it. Example: for points A, B, C with AB along X and BC along Y, the first plane
        /// is spanned by X. The second is a plane through B with normal X×Y = Z, which holds BC.
        /// </summary>
        public void createPolyLine(uint nrPoints, double[] vertexCoordinates)
        {
            List<XYZ> points = new List<XYZ>();
            uint iter = nrPoints * 3;
            for (int i = 0; i < iter; i += 3)
                points.Add(S_Math.MToFootPoint(new XYZ(
                    vertexCoordinates[i], vertexCoordinates[i + 1], vertexCoordinates[i + 2])));

            Transaction tr = new Transaction(m_doc, "Lines");
            tr.Start();
            // The preprocessor is installed before any curve is added, so it receives failures
            // from every NewModelCurve call in this transaction.
            FailureHandlingOptions fail_opts = tr.GetFailureHandlingOptions();
            fail_opts.SetFailuresPreprocessor(new WarningSwallower());
            tr.SetFailureHandlingOptions(fail_opts);

            // With fewer than two points there is no segment, so the already started transaction
            // is rolled back and nothing is created.
            if (points.Count < 2)
            {
                tr.RollBack();
                return;
            }
           
            Line line = Line.CreateBound(points[0], points[1]); 
            SketchPlane skplane = createSketchPlane(line);
            m_doc.Create.NewModelCurve(line, skplane);
            // normal_vector tracks the normal of the sketch plane in use and is compared with each
            // turn below.
            XYZ normal_vector = skplane.GetPlane().Normal;

            for (int i = 2; i < points.Count; i++)
            {
                Line newLine = Line.CreateBound(points[i - 1], points[i]);
                
                // A value of 1 or -1, within
                // rounding, means the new segment runs along the same line, forward or back, so the
                // current sketch plane still contains it.
                double dotProduct = line.Direction.DotProduct(newLine.Direction); 
                if (Math.Abs(dotProduct) < 1 - 1e-9)
                {
                    // Both directions are unit length, so this cross product is perpendicular to
                    // both segments and has a length equal to the sine of the turn angle; it is
                    // not normalized.
                    XYZ newNormal = line.Direction.CrossProduct(newLine.Direction);

                    double dot = newNormal.DotProduct(normal_vector);
                    // Only a dot product of exactly 1 keeps the current plane. Otherwise a plane
                    // with this normal is built through line.GetEndPoint(1), the vertex both
                    // segments share, so both segments lie in it.
                    if (dot != 1)
                    {
                        normal_vector = newNormal;
                        var plane = m_app.Create.NewPlane(normal_vector, line.GetEndPoint(1));
                        skplane = SketchPlane.Create(m_doc, plane);
                    }
                }
                // Collinear segments skip the block above and reuse the current sketch plane.
                m_doc.Create.NewModelCurve(newLine, skplane);
                line = newLine;
            }
            tr.Commit();
        }

        /// <summary>
        /// Converts nrPoints triples and stores them as one flat face, built by the private
        /// createPolygon, in a GenericModel DirectShape named Polygon.
        /// </summary>
        public void createPolygon(uint nrPoints, double[] vertexCoordinates)
        {
            Transaction tr = new Transaction(m_doc, "Polygon");
            tr.Start();
            List<XYZ> points = new List<XYZ>((int)nrPoints);
            for (int i = 0, j = (int)nrPoints * 3; i < j; i += 3)
            {
                points.Add(S_Math.MToFootPoint(
                    new XYZ(vertexCoordinates[i], vertexCoordinates[i + 1], vertexCoordinates[i + 2])));

            }
            ElementId cat_id = new ElementId(BuiltInCategory.OST_GenericModel);
            // Every DirectShape in this class is created with these same two fixed strings.
            DirectShape ds = DirectShape.CreateElement(m_doc, cat_id, "dummy_appGUID", "dummyappDataGUID");
            List<GeometryObject> geomList = new List<GeometryObject>();
            geomList.Add(createPolygon(points));
            ds.SetShape(geomList);
            ds.Name = "Polygon";
            tr.Commit();
        }

        /// <summary>
        /// quadIndices holds four vertex indices per quad and vertices holds x,y,z triples, so
        /// index n reads vertices[3n..3n+2]. Each quad is split along its i0–i2 diagonal into
        /// triangles (i0,i1,i2) and (i0,i2,i3), which keeps the quad's winding. Example: indices
        /// 4,5,6,7 give offsets 12,15,18,21.
        /// </summary>
        public void create3DQuadMesh(uint nrVertices, double[] vertices, uint nrQuads, uint[] quadIndices)
        {
            Transaction mesh_transaction = new Transaction(m_doc, "Mesh");
            mesh_transaction.Start();
            TessellatedShapeBuilder builder = new TessellatedShapeBuilder();
            builder.OpenConnectedFaceSet(false);
            List<XYZ> triangle = new List<XYZ>();
            for (int i = 0; i < nrQuads; i++)
            {
                uint i0 = quadIndices[i * 4] * 3;
                uint i1 = quadIndices[i * 4 + 1] * 3;
                uint i2 = quadIndices[i * 4 + 2] * 3;
                uint i3 = quadIndices[i * 4 + 3] * 3;
                triangle.Add(S_Math.MToFootPoint(new XYZ(vertices[i0], vertices[i0 + 1], vertices[i0 + 2])));
                triangle.Add(S_Math.MToFootPoint(new XYZ(vertices[i1], vertices[i1 + 1], vertices[i1 + 2])));
                triangle.Add(S_Math.MToFootPoint(new XYZ(vertices[i2], vertices[i2 + 1], vertices[i2 + 2])));
                // The list is cleared after each AddFace so the next triangle starts from an empty
                // list.
                builder.AddFace(new TessellatedFace(triangle, ElementId.InvalidElementId));
                triangle.Clear();

                triangle.Add(S_Math.MToFootPoint(new XYZ(vertices[i0], vertices[i0 + 1], vertices[i0 + 2])));
                triangle.Add(S_Math.MToFootPoint(new XYZ(vertices[i2], vertices[i2 + 1], vertices[i2 + 2])));
                triangle.Add(S_Math.MToFootPoint(new XYZ(vertices[i3], vertices[i3 + 1], vertices[i3 + 2])));
                builder.AddFace(new TessellatedFace(triangle, ElementId.InvalidElementId));
                triangle.Clear();
            }
            builder.CloseConnectedFaceSet();
            // Solid target with Mesh fallback: if the triangles do not form a closed solid, the
            // builder returns a mesh instead.
            TessellatedShapeBuilderResult result = builder.Build(TessellatedShapeBuilderTarget.Solid, TessellatedShapeBuilderFallback.Mesh, m_graphicsStyleId);

            ElementId cat_id = new ElementId(BuiltInCategory.OST_GenericModel);
            DirectShape ds = DirectShape.CreateElement(m_doc, cat_id, "dummy_appGUID", "dummyappDataGUID");
            ds.SetShape(result.GetGeometricalObjects());
            ds.Name = "Mesh";
            mesh_transaction.Commit();
        }

        /// <summary>
        /// Tessellates a sphere as 14 latitude bands by 26 longitude steps, 728 triangles in all.
        /// Each ring sits at x = r·sin φ with ring radius r·cos φ in the Y–Z plane, offset by the
        /// converted center. Example with r = 2: φ = 0 gives the equator at x = 0 with radius 2.
        /// One band up, φ = π/14, gives x ≈ 0.445 and radius ≈ 1.950.
        /// </summary>
        public void create3DSphere(double[] centerXYZ, double radiusM)
        {
            XYZ center = S_Math.MToFootPoint(new XYZ(centerXYZ[0], centerXYZ[1], centerXYZ[2]));
            float r = (float)S_Math.MToFoot(radiusM);
            float radius = r;

            float scale = r * 1.0f;
            bool flipped = false;
            // With flipped false these give 14 bands of π/14 each, starting at φ = −π/2, so
            // together they cover π from pole to pole.
            int iterations_phi = (flipped ? 1 : 2) * 7;
            int points_phi = iterations_phi + 1;
            float length_phi = (float)System.Math.PI / 2.0f;
            float length_theta = (float)System.Math.PI * 2.0f;
            float start_phi = 0.0f;
            float real_length_phi = (flipped ? 1 : 2) * (length_phi - start_phi);
            float interval_phi = real_length_phi / (iterations_phi);
            float actual_phi = flipped ? 0.0f : -length_phi + start_phi;
            float actual_theta = 0.0f;
            // 26 steps of 2π/26. triangle_per_theta must match this divisor for the last step to
            // close back at θ = 0.
            float interval_theta = length_theta / 26.0f;
            int triangle_per_theta = 26;

            Transaction tr = new Transaction(m_doc, "Sphere");
            tr.Start();

            TessellatedShapeBuilder builder = new TessellatedShapeBuilder();
            builder.OpenConnectedFaceSet(false);

            List<XYZ> triangle = new List<XYZ>(3);
            for (int i = 0; i < iterations_phi; i++)
            {
                float cur_sin_phi = (float)System.Math.Sin(actual_phi) * scale;
                float next_sin_phi = (float)System.Math.Sin(actual_phi + interval_phi) * scale;
                // This equals radius·cos φ. At φ = ±π/2 it is about zero, so the first band's
                // lower ring and the last band's upper ring gather at the pole points.
                float cur_radius_phi = radius - ((1 - (float)System.Math.Cos(actual_phi)) * radius);
                float next_radius_phi = radius - ((1 - (float)System.Math.Cos(actual_phi + interval_phi)) * radius);

                XYZ bottomQuad1 = new XYZ(cur_sin_phi,
                       (float)(System.Math.Cos(actual_theta)) * cur_radius_phi,
                       (float)(System.Math.Sin(actual_theta)) * cur_radius_phi)
                               + center;
                XYZ upperQuad1 = new XYZ(next_sin_phi,
                        (float)(System.Math.Cos(actual_theta)) * next_radius_phi,
                        (float)(System.Math.Sin(actual_theta)) * next_radius_phi)
                                + center;

                // The list starts as [upper, lower] at θ = 0, and each inner step adds the next
                // column and emits two triangles.
                triangle.Clear();
                triangle.Add(upperQuad1);
                triangle.Add(bottomQuad1);

                actual_theta += interval_theta;
                for (int j = 1; j < triangle_per_theta; j++)
                {
                    XYZ bottomQuad2 = new XYZ(cur_sin_phi,
                           (float)(System.Math.Cos(actual_theta)) * cur_radius_phi,
                           (float)(System.Math.Sin(actual_theta)) * cur_radius_phi)
                                   + center;
                    XYZ upperQuad2 = new XYZ(next_sin_phi,
                            (float)(System.Math.Cos(actual_theta)) * next_radius_phi,
                            (float)(System.Math.Sin(actual_theta)) * next_radius_phi)
                                    + center;
                    // Emits (upper, lower, lower next), then drops the old lower point and emits
                    // (upper, lower next, upper next). RemoveRange leaves [upper next], and adding
                    // lower next restores the [upper, lower] pair for the following step.
                    triangle.Add(bottomQuad2);
                    builder.AddFace(new TessellatedFace(triangle, ElementId.InvalidElementId));
                    triangle.RemoveAt(1);
                    triangle.Add(upperQuad2);
                    builder.AddFace(new TessellatedFace(triangle, ElementId.InvalidElementId));
                    triangle.RemoveRange(0, 2);
                    triangle.Add(bottomQuad2);
                    actual_theta += interval_theta;
                }

                // Closes the band with the quad from the last column back to the θ = 0 column,
                // using the same two-triangle pattern.
                triangle.Add(bottomQuad1);
                builder.AddFace(new TessellatedFace(triangle, ElementId.InvalidElementId));
                triangle.RemoveAt(1);
                triangle.Add(upperQuad1);
                builder.AddFace(new TessellatedFace(triangle, ElementId.InvalidElementId));

                // θ is reset to 0 so that every band's columns line up with those of the band
                // before it.
                actual_phi += interval_phi;
                actual_theta = 0.0f;
            }
            builder.CloseConnectedFaceSet();
            // Same Solid build with Mesh fallback as the quad mesh.
            TessellatedShapeBuilderResult result = builder.Build(TessellatedShapeBuilderTarget.Solid, TessellatedShapeBuilderFallback.Mesh, m_graphicsStyleId);

            ElementId cat_id = new ElementId(BuiltInCategory.OST_GenericModel);
            DirectShape ds = DirectShape.CreateElement(m_doc, cat_id, "dummy_appGUID", "dummyappDataGUID");
            ds.SetShape(result.GetGeometricalObjects());
            ds.Name = "Sphere";
            tr.Commit();
        }

        /// <summary>
        /// Builds a parallelepiped from a corner and three edge vectors. Each vector is converted
        /// like a point, so it carries the full edge length as well as the direction. The six quads
        /// are wound with outward normals when nx × ny points along nz. For example, the bottom
        /// face (origin, +ny, +nx+ny, +nx) has its normal along ny × nx, away from nz.
        /// </summary>
        public void create3DBox(double[] originXYZ, double[] xAxis, double[] yAxis, double[] zAxis)
        {
            var origin = S_Math.MToFootPoint(new XYZ(originXYZ[0], originXYZ[1], originXYZ[2]));
            var nx = S_Math.MToFootPoint(new XYZ(xAxis[0], xAxis[1], xAxis[2]));
            var ny = S_Math.MToFootPoint(new XYZ(yAxis[0], yAxis[1], yAxis[2]));
            var nz = S_Math.MToFootPoint(new XYZ(zAxis[0], zAxis[1], zAxis[2]));

            Transaction tr = new Transaction(m_doc, "Box");
            tr.Start();

            List<XYZ> polygon = new List<XYZ>(4);
            TessellatedShapeBuilder builder = new TessellatedShapeBuilder();
            builder.OpenConnectedFaceSet(false);

            polygon.Add(origin);
            polygon.Add(origin + ny);
            polygon.Add(origin + nx + ny);
            polygon.Add(origin + nx);
            builder.AddFace(new TessellatedFace(polygon, ElementId.InvalidElementId));
            polygon.Clear();

            polygon.Add(origin);
            polygon.Add(origin + nx);
            polygon.Add(origin + nx + nz);
            polygon.Add(origin + nz);
            builder.AddFace(new TessellatedFace(polygon, ElementId.InvalidElementId));
            polygon.Clear();

            polygon.Add(origin);
            polygon.Add(origin + nz);
            polygon.Add(origin + nz + ny);
            polygon.Add(origin + ny);
            builder.AddFace(new TessellatedFace(polygon, ElementId.InvalidElementId));
            polygon.Clear();

            polygon.Add(origin + nz);
            polygon.Add(origin + nz + nx);
            polygon.Add(origin + nz + nx + ny);
            polygon.Add(origin + nz + ny);
            builder.AddFace(new TessellatedFace(polygon, ElementId.InvalidElementId));
            polygon.Clear();

            polygon.Add(origin + ny);
            polygon.Add(origin + ny + nz);
            polygon.Add(origin + ny + nz + nx);
            polygon.Add(origin + ny + nx);
            builder.AddFace(new TessellatedFace(polygon, ElementId.InvalidElementId));
            polygon.Clear();

            polygon.Add(origin + nx);
            polygon.Add(origin + nx + ny);
            polygon.Add(origin + nx + ny + nz);
            polygon.Add(origin + nx + nz);
            builder.AddFace(new TessellatedFace(polygon, ElementId.InvalidElementId));
            polygon.Clear();

            builder.CloseConnectedFaceSet();

            // AnyGeometry target with Abort fallback: the builder accepts a solid or a mesh, but
            // returns no salvaged result if neither can be built.
            TessellatedShapeBuilderResult result = builder.Build(TessellatedShapeBuilderTarget.AnyGeometry, TessellatedShapeBuilderFallback.Abort, m_graphicsStyleId);

            ElementId cat_id = new ElementId(BuiltInCategory.OST_GenericModel);
            DirectShape ds = DirectShape.CreateElement(m_doc, cat_id, "dummy_appGUID", "dummyappDataGUID");
            ds.SetShape(result.GetGeometricalObjects());
            ds.Name = "Box";
            tr.Commit();
        }

        /// <summary>
        /// Start, end and radius are not converted here, because createTranslationBody converts the
        /// origin, the length and every 2D offset itself. Only the axis direction, length and basis
        /// are computed locally.
        /// </summary>
        public void create3DCylinder(double[] startXYZ, double[] endXYZ, double radius)
        {
            XYZ start = new XYZ(startXYZ[0], startXYZ[1], startXYZ[2]);
            XYZ end = new XYZ(endXYZ[0], endXYZ[1], endXYZ[2]);
            XYZ nz = (end - start).Normalize();

            double[] direction_xyz = new double[3] { nz.X, nz.Y, nz.Z };
            double length = (end - start).GetLength();
            XYZ nx;
            XYZ ny;
            // nx and ny from S_Math.CreateOrthoBasis become the outline's left and up axes around
            // the axis nz.
            S_Math.CreateOrthoBasis(nz, out nx, out ny);
            double[] left_xyz = new double[3] { nx.X, nx.Y, nx.Z };
            double[] up_xyz = new double[3] { ny.X, ny.Y, ny.Z };

            int nrPolygonPoints = 21;
            double[] x, y;
            createCircle_2d(nrPolygonPoints, out x, out y);

            // Interleaved x,y pairs scaled by radius, in the layout createTranslationBody reads:
            // point i is (polygon2D[2i], polygon2D[2i+1]).
            double[] polygon2D = new double[nrPolygonPoints * 2];
            for (int i = 0; i < nrPolygonPoints; i++)
            {
                polygon2D[i * 2] = x[i] * radius;
                polygon2D[i * 2 + 1] = y[i] * radius;
            }

            createTranslationBody((uint)nrPolygonPoints, polygon2D, length, startXYZ, left_xyz, up_xyz, direction_xyz);
        }

        /// <summary>
        /// Adds one extra point between i and j where the tube bends. It is placed along i's
        /// tangent, at the parameter s returned by the closest-approach computation
        /// between the two tangent lines.
        /// </summary>
        private bool insertMidPoints(List<XYZ> newVertices, XYZ i, XYZ j, XYZ i_norm, XYZ j_norm, double radius)
        {
            XYZ mid = XYZ.Zero;
            double d = i_norm.DotProduct(j_norm);

            // A mid point is considered only when the tangents' dot product lies between 0 and
            // 0.98, that is, when they are between about 11.5° and 90° apart.
            if (d < 0.98 && d > 0)
            {
                double t = 0;
                double s = 0;

                // S_Math.LineLineMinimalDistance fills s and t for the two tangent lines, and s is
                // then used as the parameter along i_norm from i.
                if (S_Math.LineLineMinimalDistance(i, i_norm, j, -j_norm, ref s, ref t).Equals(null)
                        || s.Equals(null))
                {
                    return true;
                }
                else if (s > 0.1)
                {
                    // Candidate points 0.1 or less along the tangent from i, in the units of the
                    // points, are not added.
                    mid = i + i_norm * s;

                    // A point equal to either end is not added, so no zero-length span is
                    // inserted.
                    if (mid != i && mid != j)
                    {
                        newVertices.Add(mid);
                    }
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
            return true;
        }

        /// <summary>
        /// Sweeps a tube along a polyline of nrVertices points, reading indices 1 and n−2, so at
        /// least two points are needed. Between each pair of vertices, insertMidPoints may first
        /// add a point where the tangent lines come closest. createExtrusionCircle then sweeps
        /// 21-point rings of the converted radius along the refined path.
        /// </summary>
        public void create3DFlexTube(uint nrVertices, double[] verticesXYZ, double radius)
        {
            float r = (float)S_Math.MToFoot(radius);

            List<XYZ> mid_points = new List<XYZ>((int)nrVertices);
            for (int i = 0, j = (int)nrVertices * 3; i < j; i += 3)
            {
                mid_points.Add(S_Math.MToFootPoint(
                    new XYZ(verticesXYZ[i], verticesXYZ[i + 1], verticesXYZ[i + 2])));
            }

            Transaction tr = new Transaction(m_doc, "3D FlexTube");
            tr.Start();

            // The end tangents are the first and last segment directions; interior tangents come
            // from the loop below.
            XYZ start_norm = (mid_points[1] - mid_points[0]).Normalize();
            XYZ end_norm = (mid_points[(int)nrVertices - 1] - mid_points[(int)nrVertices - 2]).Normalize();

            XYZ xAxis;
            XYZ yAxis;
            S_Math.CreateOrthoBasis(start_norm, out xAxis, out yAxis);

            int end = mid_points.Count()-1;

            List<XYZ> new_points = new List<XYZ>();
            XYZ pred_nz = start_norm;
            new_points.Add(mid_points[0]);
            for (int i = 0; i < end; i++)
            {
                XYZ nz;
                int next_i = i + 1;
                // Interior vertices get a central-difference tangent, the direction from the
                // previous to the following vertex, and the last vertex uses end_norm. Example:
                // for (0,0,0), (1,0,0), (1,1,0) the middle tangent is (0.707, 0.707, 0). Both
                // spans then have a tangent dot product of 0.707, inside insertMidPoints' range.
                if (next_i == end)
                    nz = end_norm;
                else
                    nz = (mid_points[next_i + 1] - mid_points[next_i - 1]).Normalize();

                // Any inserted point goes in before the vertex, so new_points stays in path order.
                // pred_nz carries this vertex's tangent into the next span.
                insertMidPoints(new_points, mid_points[i], mid_points[next_i], pred_nz, nz, r);
                new_points.Add(mid_points[next_i]);
                pred_nz = nz;
            }
            mid_points = new_points;

            // xAxis, from the basis around start_norm, is the initial ring axis, which
            // createExtrusionCircle may replace.
            GeometryObject cylinder = createExtrusionCircle(mid_points, xAxis, start_norm, end_norm, r);

            ElementId cat_id = new ElementId(BuiltInCategory.OST_GenericModel);
            DirectShape ds = DirectShape.CreateElement(m_doc, cat_id, "dummy_appGUID", "dummyappDataGUID");
            List<GeometryObject> geomList = new List<GeometryObject>();
            geomList.Add(cylinder);
            ds.SetShape(geomList);
            ds.Name = "FlexTube";
            tr.Commit();
        }

        /// <summary>
        /// The circle through start, mid and end gives the center, radius and normal; nothing is
        /// created when S_Math returns false.
        /// </summary>
        public void create3DARC(double[] startPoint, double[] midPoint, double[] endPoint)
        {
            XYZ s = S_Math.MToFootPoint(new XYZ(startPoint[0], startPoint[1], startPoint[2]));
            XYZ e = S_Math.MToFootPoint(new XYZ(endPoint[0], endPoint[1], endPoint[2]));
            XYZ m = S_Math.MToFootPoint(new XYZ(midPoint[0], midPoint[1], midPoint[2]));

            XYZ center = XYZ.Zero;
            XYZ normal = XYZ.Zero;
            double radius = 0;
            if (false == S_Math.Calculate3DCircleFrom3Points(s, m, e, ref center, ref radius, ref normal))
                return;

            // mid is projected radially onto the computed circle, so the point given to Arc.Create
            // lies exactly at radius from center.
            var arcmid = center + ((m - center).Normalize())*radius;

            Transaction tr = new Transaction(m_doc, "3d ARC");
            tr.Start();

            // The plane normal is the circle's. The sketch plane must contain the arc for
            // NewModelCurve.
            Plane plane = m_app.Create.NewPlane(normal, center);
            
            // Arc.Create(start, end, pointOnArc) yields the arc from s to e that passes through
            // arcmid.
            Arc arc = Arc.Create(s,e,arcmid);
            SketchPlane skplane = SketchPlane.Create(m_doc, plane);

            m_doc.Create.NewModelCurve(arc, skplane);
            tr.Commit();
       }

        /// <summary>
        /// Sweeps a tube along a circular bend: the arc from start to end is split into short
        /// chords, and createExtrusionCircle sweeps rings along them. start_normal is the starting
        /// tangent and the last chord is the end tangent. start_normal is a direction and is not
        /// converted.
        /// </summary>
        public void create3DBend(double[] startPoint, double[] midPoint, double[] endPoint, double[] startNormal, double radius)
        {
            var start = S_Math.MToFootPoint(new XYZ(startPoint[0], startPoint[1], startPoint[2]));
            var mid = S_Math.MToFootPoint(new XYZ(midPoint[0], midPoint[1], midPoint[2]));
            var end = S_Math.MToFootPoint(new XYZ(endPoint[0], endPoint[1], endPoint[2]));
            var start_normal = new XYZ(startNormal[0], startNormal[1], startNormal[2]);
            float r = (float)S_Math.MToFoot(radius);

            XYZ center = XYZ.Zero;
            XYZ normal = XYZ.Zero;
            double real_radius = 0;

            // The points are passed as start, end, mid; the resulting center and real_radius drive
            // the subdivision below.
            if (false == S_Math.Calculate3DCircleFrom3Points(start, end, mid, ref center, ref real_radius, ref normal))
                return;
            
            XYZ start_n = (start - center).Normalize();
            XYZ end_n = (end- center).Normalize();
            float cos = (float)(start_n.DotProduct(end_n));
            // The bend angle is the angle between the radial directions to start and end. It comes
            // from Acos, so it lies between 0 and π.
            float angle = (float)(Math.Acos(cos));

            double segmentAngle = angle;
            List<XYZ> newPoints = new List<XYZ>();
            newPoints.Add(start);
            newPoints.Add(end);

            // Each pass puts a circle point on the bisector between every neighbouring pair,
            // doubling the segments and halving segmentAngle, until each segment is at most π/12
            // (15°). Example: 90° becomes 45°, then 22.5°, then 11.25°, ending with 9 points.
            while (segmentAngle > ((float)Math.PI / 12.0f))
            {
                List<XYZ> points = new List<XYZ>();
                points.Add(newPoints[0]);
                for (int i = 1, j = newPoints.Count(); i < j; i++)
                {
                    XYZ prev_n = (newPoints[i - 1] - center).Normalize();
                    XYZ cur_n = (newPoints[i] - center).Normalize();

                    // prev_n + cur_n points midway between two radial directions. Normalizing it
                    // and scaling by real_radius from center puts the new point on the circle.
                    XYZ halfLine = center + (real_radius * (prev_n + cur_n).Normalize());

                    points.Add(halfLine);
                    points.Add(newPoints[i]);
                }
                newPoints = points;
                segmentAngle = segmentAngle / 2.0;
            }


            // The direction of the last chord serves as the end tangent of the sweep.
            XYZ tg = (newPoints.ElementAt(newPoints.Count() - 1) 
                - newPoints.ElementAt(newPoints.Count() - 2)).Normalize();

            Transaction tr = new Transaction(m_doc, "3D Bend");
            tr.Start();

            // leftAxis is perpendicular to both the end tangent and start_normal;
            // createExtrusionCircle may still replace it.
            XYZ leftAxis = tg.CrossProduct(start_normal).Normalize();
            GeometryObject bend = createExtrusionCircle(newPoints, leftAxis, start_normal, tg, r);

            ElementId cat_id = new ElementId(BuiltInCategory.OST_GenericModel);
            DirectShape ds = DirectShape.CreateElement(m_doc, cat_id, "dummy_appGUID", "dummyappDataGUID");
            List<GeometryObject> geomList = new List<GeometryObject>();
            geomList.Add(bend);
            ds.SetShape(geomList);
            ds.Name = "Bend";
            tr.Commit();
        }

        /// <summary>
        /// Extrudes a closed outline of nrPolygonPoints x,y pairs measured along left and up from
        /// the origin. Each offset is converted like a point and added to the converted origin. The
        /// top copy is shifted by direction times the converted length. The DirectShape gets three
        /// objects: the side mesh, the bottom cap and the top cap.
        /// </summary>
        public void createTranslationBody(uint nrPolygonPoints, double[] polygon2DCoordinates_xy, double length,
            double[] orign_xyz, double[] left_xyz, double[] up_xyz, double[] direction_xyz)
        { 
            XYZ orign =   S_Math.MToFootPoint(new XYZ(orign_xyz[0], orign_xyz[1], orign_xyz[2]));
            XYZ left =      new XYZ(left_xyz[0], left_xyz[1], left_xyz[2]);
            XYZ up =        new XYZ(up_xyz[0], up_xyz[1], up_xyz[2]);
            XYZ direction = new XYZ(direction_xyz[0], direction_xyz[1], direction_xyz[2]);
            double len =   S_Math.MToFoot(length);

            Transaction tr = new Transaction(m_doc, "ExtrusionBody");
            tr.Start();

            List<Curve> curves = new List<Curve>((int)nrPolygonPoints);
            int inner_len = (int)nrPolygonPoints * 2;
            List<XYZ> bottomPolygon = new List<XYZ>((int)nrPolygonPoints);
            List<XYZ> topPolygon = new List<XYZ>((int)nrPolygonPoints);

            for (int i = 0; i < inner_len; i += 2)
            {
                // Example: the pair (0.5, 0) gives bottom point origin + converted(0.5·left), and
                // the top point is that plus direction·len.
                XYZ p = orign + S_Math.MToFootPoint(left * polygon2DCoordinates_xy[i] + up * polygon2DCoordinates_xy[i + 1]);
                bottomPolygon.Add(p);
                topPolygon.Add(p + direction * len);
            }
            // Lines join consecutive outline points, and the line below joins the last back to the
            // first, so the loop closes without repeating point 0.
            for (int i = 0; i < bottomPolygon.Count-1; i++)
                curves.Add(Line.CreateBound(bottomPolygon[i], bottomPolygon[i + 1]));

            curves.Add(Line.CreateBound(bottomPolygon[bottomPolygon.Count - 1], bottomPolygon[0]));

            CurveLoop curveLoop = CurveLoop.Create(curves);
            List<CurveLoop> curveLoops = new List<CurveLoop>();
            curveLoops.Add(curveLoop);
            // The side surface is the bottom loop extruded along direction by len, with no
            // material (InvalidElementId).
            MeshFromGeometryOperationResult result =
                TessellatedShapeBuilder.CreateMeshByExtrusion(curveLoops, direction, len, ElementId.InvalidElementId);

            ElementId cat_id = new ElementId(BuiltInCategory.OST_GenericModel);
            DirectShape ds = DirectShape.CreateElement(m_doc, cat_id, "dummy_appGUID", "dummyappDataGUID");
            // Capacity three: the side mesh and the two caps.
            List<GeometryObject> geomList = new List<GeometryObject>(3);
            geomList.Add(result.GetMesh());
            geomList.Add(createPolygon(bottomPolygon));
            geomList.Add(createPolygon(topPolygon));
            ds.SetShape(geomList);
            ds.Name = "ExtrusionBody";
            tr.Commit();
        }

        /// <summary>
        /// Sweeps 21-point rings along midPoints and returns the side surface as one geometry
        /// object; no caps are added. leftAxis is kept for every ring, while each ring's up axis is
        /// the local tangent crossed with it, so the rings turn with the path.
        /// </summary>
        private GeometryObject createExtrusionCircle(List<XYZ> midPoints,
            XYZ leftAxis, XYZ start_normal, XYZ end_normal, float r)
        {
            int midpoints_count = midPoints.Count();
            int nrPolygonPoints = 21;

            TessellatedShapeBuilder builder = new TessellatedShapeBuilder();
            builder.OpenConnectedFaceSet(false);
            List<XYZ> triangle = new List<XYZ>(3);

            // When the end direction turns more than about 25.8° from the start (dot below 0.9),
            // leftAxis is replaced by their normalized cross product. That keeps it perpendicular
            // to both ends.
            if (start_normal.DotProduct(end_normal) < 0.9)
                leftAxis = start_normal.CrossProduct(end_normal).Normalize();

            // The first ring's up axis is perpendicular to both the start tangent and leftAxis.
            XYZ up = start_normal.CrossProduct(leftAxis).Normalize();

            var ring_prev = createCircle_3d(nrPolygonPoints, midPoints[0], leftAxis, up, r);

            for(int i = 1; i < midpoints_count; i++)
            {
                XYZ nz;

                // Inner rings use the central-difference tangent of their neighbours, and the last
                // ring uses end_normal.
                if (i < midpoints_count - 1)
                    nz = (midPoints[i + 1] - midPoints[i - 1]).Normalize();
                else
                    nz = end_normal;

                up = nz.CrossProduct(leftAxis).Normalize();

                var ring_next = createCircle_3d(nrPolygonPoints, midPoints[i], leftAxis, up, r);
                // Joins each ring point j and its neighbour k (wrapping from 20 back to 0) to the
                // matching pair on the next ring. The two triangles are (prev k, prev j, next j)
                // and, after prev j is dropped, (prev k, next j, next k), giving 42 triangles per
                // ring pair.
                for (int j = 0; j < nrPolygonPoints; j++)
                {
                    int k = j + 1;
                    if (j == nrPolygonPoints - 1)
                        k = 0;
                    triangle.Add(ring_prev[k]);
                    triangle.Add(ring_prev[j]);
                    triangle.Add(ring_next[j]);
                    builder.AddFace(new TessellatedFace(triangle, ElementId.InvalidElementId));
                    triangle.RemoveAt(1);
                    triangle.Add(ring_next[k]);
                    
                    builder.AddFace(new TessellatedFace(triangle, ElementId.InvalidElementId));
                    triangle.Clear();
                }
                ring_prev = ring_next;
            }
           
           builder.CloseConnectedFaceSet();

           TessellatedShapeBuilderResult result = builder.Build(TessellatedShapeBuilderTarget.Mesh, TessellatedShapeBuilderFallback.Salvage, m_graphicsStyleId);

           // Mesh target with Salvage fallback; only the first geometrical object of the result is
           // returned.
           return result.GetGeometricalObjects()[0];
        }

        /// <summary>
        /// Builds a single TessellatedFace from all points in the given order and returns the first
        /// object of the result. It serves both the flat polygon and the extrusion caps.
        /// </summary>
        private GeometryObject createPolygon(List<XYZ> points)
        {
            TessellatedShapeBuilder builder = new TessellatedShapeBuilder();
            builder.OpenConnectedFaceSet(false);

            builder.AddFace(new TessellatedFace(points, ElementId.InvalidElementId));

            builder.CloseConnectedFaceSet();

            TessellatedShapeBuilderResult result = builder.Build(TessellatedShapeBuilderTarget.Mesh, TessellatedShapeBuilderFallback.Salvage, m_graphicsStyleId);

            return result.GetGeometricalObjects()[0];
        }

        /// <summary>
        /// Samples pointsCount points of the unit circle from angle 0 in steps of 2π/pointsCount,
        /// computed in float. The start point is not repeated at the end, so callers close the loop
        /// themselves. Example: 21 points step about 17.14°, and the last is at about 342.9°.
        /// </summary>
        private void createCircle_2d(int pointsCount, out double[] x, out double[] y)
        {
            x = new double[pointsCount];
            y = new double[pointsCount];

            float interval = (2 * (float)Math.PI) / pointsCount;
            float p = 0;


            for (int i = 0; i < pointsCount; i++)
            {
                x[i] = (float)Math.Cos(p);
                y[i] = (float)Math.Sin(p);
                p += interval;
            }
        }

        /// <summary>
        /// Point i is center + radius·(x_i·xAxis + y_i·yAxis). This is a true circle only when the
        /// two axes are unit length and perpendicular.
        /// </summary>
        private List<XYZ> createCircle_3d(int pointsCount, XYZ center, XYZ xAxis, XYZ yAxis, double radius)
        {

            double[] x, y;
            createCircle_2d(pointsCount, out x, out y);
            XYZ xa = xAxis* radius;
            XYZ ya = yAxis * radius;
            List<XYZ> points = new List<XYZ>(pointsCount);
            for (int i = 0; i < pointsCount; i++)
            {
                points.Add(center + xa * x[i] + ya * y[i]);
            }
            return points;
        }
    }
}
