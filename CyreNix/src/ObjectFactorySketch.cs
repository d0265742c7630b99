/*
 * Writes geometry into a named 3D sketch of the active Inventor part document. prepare has to
 * succeed first: it stores the transient geometry and objects and the part document, and finds or
 * creates the sketch named by config_sketchName. The create methods then add sketch lines,
 * circles, arcs and points, grounding each when config_lockSketchElements is set. The line,
 * circle, point, polyline and arc methods return without effect when prepare has not run or
 * cleanUp has cleared the fields. Quad mesh faces are drawn as triangle outlines through
 * createPolyLine, while the solid-shape methods add nothing.
 */
using Inventor;

namespace CyreNix
{

    /// <summary>
    /// Sketch-based ObjectFactoryBaseClass whose working state is set by prepare and cleared by
    /// cleanUp, so an instance holds one target sketch at a time.
    /// </summary>
    class ObjectFactorySketch : ObjectFactoryBaseClass
    {
        /// <summary>
        /// Builds the Inventor Point objects from coordinate triples; null means the factory is not
        /// prepared.
        /// </summary>
        TransientGeometry m_transGeom = null;
        /// <summary>
        /// Sketch that receives every created element.
        /// </summary>
        Sketch3D m_sketch3D = null;
        TransientObjects m_TransientObjects = null;
        PartDocument m_partDoc = null;



        /// <summary>
        /// Checks run in order, and the first failing one returns false: transient objects, an
        /// active document, a part document type, then the sketch and transient geometry. Fields
        /// assigned before a failing check keep their values until cleanUp runs.
        /// </summary>
        public override bool prepare(ref Application app)
        {
            m_TransientObjects = app.TransientObjects;
            if (m_TransientObjects == null)
            {
                return false;
            }

            Document activeDoc = app.ActiveDocument;
            if(activeDoc == null)
            {
                return false;
            }

            if (activeDoc.DocumentType != DocumentTypeEnum.kPartDocumentObject)
            {
                return false;
            }

            PartDocument activePartDoc = (PartDocument)activeDoc;
            if (activePartDoc == null)
            {
                return false;
            }

            m_partDoc = activePartDoc;
            Sketches3D sketches3D = activePartDoc.ComponentDefinition.Sketches3D;
            Sketch3D sketch3D = null;
            // Indexing by name throws when no sketch has that name, so the catch adds a new sketch
            // and names it; a later prepare with the same name reuses it.
            try
            {
                sketch3D = sketches3D[config_sketchName];
            }
            catch
            {
                sketch3D = activePartDoc.ComponentDefinition.Sketches3D.Add();
                sketch3D.Name = config_sketchName;
            }

            if ( sketch3D == null)
            {
                return false;
            }

            m_transGeom = app.TransientGeometry;
            if (m_transGeom == null)
            {
                return false;
            }

            m_sketch3D = sketch3D;
            return true;
        }

        /// <summary>
        /// Drops all references, so every guarded create method afterwards does nothing until
        /// prepare runs again.
        /// </summary>
        public override bool cleanUp()
        {
            m_transGeom = null;
            m_sketch3D = null;
            m_TransientObjects = null;
            m_partDoc = null;

            return true;
        }

        /// <summary>
        /// Each point array is read at indices 0 to 2 and needs at least three elements; with
        /// locking on, both endpoints are grounded so the line cannot move.
        /// </summary>
        public override void createLine(double[] p0, double[] p1)
        {
            if (m_transGeom == null || m_sketch3D == null)
            {
                return;
            }

            Point v1 = m_transGeom.CreatePoint(p0[0], p0[1], p0[2]);
            Point v2 = m_transGeom.CreatePoint(p1[0], p1[1], p1[2]);

            SketchLine3D newLine = m_sketch3D.SketchLines3D.AddByTwoPoints(v1, v2, true);
            if (config_lockSketchElements == true)
            {
                m_sketch3D.GeometricConstraints3D.AddGround(newLine.StartSketchPoint);
                m_sketch3D.GeometricConstraints3D.AddGround(newLine.EndSketchPoint);
            }
            return;
        }

        /// <summary>
        /// The three points lie on the circle and define it, so they must not be collinear;
        /// grounding applies to the whole circle.
        /// </summary>
        public override void createCircle(double[] p0_xyz, double[] p1_xyz, double[] p2_xyz)
        {
            if (m_transGeom == null || m_sketch3D == null)
            {
                return;
            }

            Point v0 = m_transGeom.CreatePoint(p0_xyz[0], p0_xyz[1], p0_xyz[2]);
            Point v1 = m_transGeom.CreatePoint(p1_xyz[0], p1_xyz[1], p1_xyz[2]);
            Point v2 = m_transGeom.CreatePoint(p2_xyz[0], p2_xyz[1], p2_xyz[2]);

            SketchCircle3D circle = m_sketch3D.SketchCircles3D.AddByThreePoints(v0, v1, v2);
            if (config_lockSketchElements == true)
            {
                m_sketch3D.GeometricConstraints3D.AddGround(circle);
            }
            return;
        }

        /// <summary>
        /// Adds a single sketch point from an x, y, z triple and grounds it when locking is on.
        /// </summary>
        public override void createPoint(double[] vertexXYZ)
        {
            if (m_transGeom == null || m_sketch3D == null)
            {
                return;
            }

            SketchPoint3D newPoint = m_sketch3D.SketchPoints3D.Add(m_transGeom.CreatePoint(vertexXYZ[0], vertexXYZ[1], vertexXYZ[2]), true);
            if (config_lockSketchElements == true)
            {
                m_sketch3D.GeometricConstraints3D.AddGround(newPoint);
            }
            return;

        }

        /// <summary>
        /// Point k is read from verticesXYZ[3k] to [3k+2]; the count is clamped, so with 5000
        /// vertices and a limit of 1000 only the first 1000 points are added.
        /// </summary>
        public override void createPoints(uint nrVertices, double[] verticesXYZ)
        {
            uint nrPointToExport = System.Math.Min(nrVertices, config_pointCloudExportNrOfMaxPoints);

            for (uint k = 0; k < nrPointToExport; ++k)
            {
                SketchPoint3D newPoint = m_sketch3D.SketchPoints3D.Add(m_transGeom.CreatePoint(verticesXYZ[3 * k], verticesXYZ[3 * k + 1], verticesXYZ[3 * k + 2]), true);
                if (config_lockSketchElements == true)
                {
                    m_sketch3D.GeometricConstraints3D.AddGround(newPoint);
                }
            }
            return;
        }


        /// <summary>
        /// vertexCoordinates is a flat x, y, z array holding at least 3 * nrPoints values; fewer
        /// than two points give no line.
        /// </summary>
        public override void createPolyLine(uint nrPoints, double[] vertexCoordinates)
        {
            if (m_transGeom == null || m_sketch3D == null)
            {
                return;
            }

            if (nrPoints < 2)
            {
                return;
            }

            // All Points are built first because each segment needs the next vertex.
            Point[] vertices = new Point[nrPoints];
            for (uint j = 0; j < nrPoints; ++j)
            {
                vertices[j] = m_transGeom.CreatePoint(vertexCoordinates[3 * j], vertexCoordinates[3 * j + 1], vertexCoordinates[3 * j + 2]);
            }

            // nrPoints points give nrPoints - 1 segments; for 4 points the first segment runs 0 to
            // 1 and the loop adds 1 to 2 and 2 to 3.
            uint nrLines = nrPoints - 1;
            object opt1 = 0;
            SketchLine3D line = m_sketch3D.SketchLines3D.AddByTwoPoints(vertices[0], vertices[1], false, opt1);
            // The first segment is the only one with a fresh start point, so only here are both
            // ends grounded.
            if (config_lockSketchElements == true)
            {
                m_sketch3D.GeometricConstraints3D.AddGround(line.StartSketchPoint);
                m_sketch3D.GeometricConstraints3D.AddGround(line.EndSketchPoint);
            }

            for (uint i = 1; i < nrLines; ++i)
            {
                // Each segment starts at the previous segment's EndSketchPoint, so the segments
                // share sketch points and the chain stays connected; only the new end point then
                // needs grounding.
                line = m_sketch3D.SketchLines3D.AddByTwoPoints(line.EndSketchPoint, vertices[i + 1], false, opt1);
                if (config_lockSketchElements == true)
                {
                    m_sketch3D.GeometricConstraints3D.AddGround(line.EndSketchPoint);
                }
            }
        }

        public override void createPolygon(uint nrPoints, double[] vertexCoordinates)
        {
        }

        /// <summary>
        /// Face j takes vertex indices from quadIndices[4j] to [4j+3], each scaled by 3 into the
        /// flat vertices array; the face count is clamped to config_meshExportNrOfMaxFaces.
        /// </summary>
        public override void create3DQuadMesh(uint nrVertices, double[] vertices, uint nrQuads, uint[] quadIndices)
        {
            uint nrFacesToExport = System.Math.Min(nrQuads, config_meshExportNrOfMaxFaces);

            // Reused for every face: it holds v0, v1, v2, v0, v3, v2, so the first four points
            // close triangle v0-v1-v2 and the last three continue v0-v3-v2.
            double[] points = new double[6 * 3];
            for (uint j = 0; j < nrFacesToExport; j++)
            {
                /*  Inventor geometries do not allow multiline farming. Create a loop instead */
                int idx0 = 3 * (int)quadIndices[4 * j + 0];
                int idx1 = 3 * (int)quadIndices[4 * j + 1];
                int idx2 = 3 * (int)quadIndices[4 * j + 2];
                int idx3 = 3 * (int)quadIndices[4 * j + 3];

                points[0] = vertices[idx0 + 0];
                points[1] = vertices[idx0 + 1];
                points[2] = vertices[idx0 + 2];
                points[3] = vertices[idx1 + 0];
                points[4] = vertices[idx1 + 1];
                points[5] = vertices[idx1 + 2];
                points[6] = vertices[idx2 + 0];
                points[7] = vertices[idx2 + 1];
                points[8] = vertices[idx2 + 2];
                points[9] = vertices[idx0 + 0];
                points[10] = vertices[idx0 + 1];
                points[11] = vertices[idx0 + 2];
                points[12] = vertices[idx3 + 0];
                points[13] = vertices[idx3 + 1];
                points[14] = vertices[idx3 + 2];
                points[15] = vertices[idx2 + 0];
                points[16] = vertices[idx2 + 1];
                points[17] = vertices[idx2 + 2];

                // A triangle counts as degenerate when any two of its corners are within 0.00001
                // by the sum of absolute coordinate differences; for example, v3 equal to v2 makes
                // distPoly1 true.
                bool distPoly0 = (System.Math.Abs(points[0] - points[3]) + System.Math.Abs(points[1] - points[4]) + System.Math.Abs(points[2] - points[5]) < 0.00001) ||
                    (System.Math.Abs(points[0] - points[6]) + System.Math.Abs(points[1] - points[7]) + System.Math.Abs(points[2] - points[8]) < 0.00001) ||
                    (System.Math.Abs(points[3] - points[6]) + System.Math.Abs(points[4] - points[7]) + System.Math.Abs(points[5] - points[8]) < 0.00001);
                bool distPoly1 = (System.Math.Abs(points[9] - points[12]) + System.Math.Abs(points[10] - points[13]) + System.Math.Abs(points[11] - points[14]) < 0.00001) ||
                    (System.Math.Abs(points[9] - points[15]) + System.Math.Abs(points[10] - points[16]) + System.Math.Abs(points[11] - points[17]) < 0.00001) ||
                    (System.Math.Abs(points[12] - points[15]) + System.Math.Abs(points[13] - points[16]) + System.Math.Abs(points[14] - points[17]) < 0.00001);

                // Both triangles valid draw all six points as one chain; only the first valid
                // draws its closed triangle from the first four points; only the second valid
                // draws v2, v0, v3, v2 as a closed triangle; both degenerate draw nothing.
                if (!distPoly0 & !distPoly1)
                {
                    createPolyLine(6, points);
                }
                else if (!distPoly0)
                {
                    createPolyLine(4, points);
                }
                else if (!distPoly1)
                {
                    double[] newPoints = new double[] { points[6], points[7], points[8], points[9], points[10], points[11], points[12], points[13], points[14], points[15], points[16], points[17] };
                    createPolyLine(4, newPoints);
                }
            }

            return;
        }

        /// <summary>
        /// Adds no sketch geometry, like the polygon, box, cylinder, tube, bend and translation
        /// body methods.
        /// </summary>
        public override void create3DSphere(double[] centerXYZ, double radiusM)
        {
        }

        public override void create3DBox(double[] originXYZ, double[] xAxis, double[] yAxis, double[] zAxis)
        {
        }

        public override void create3DCylinder(double[] startXYZ, double[] endXYZ, double radius)
        {
            return;
        }

        public override void create3DFlexTube(uint nrVertices, double[] verticesXYZ, double radius)
        {
            /* no 3D tube*/
            return;
        }

        /// <summary>
        /// The arc runs from startPoint through midPoint to endPoint, and when locking is on the
        /// whole arc is grounded instead of its endpoints.
        /// </summary>
        public override void create3DARC(double[] startPoint, double[] midPoint, double[] endPoint)
        {
            if (m_transGeom == null || m_sketch3D == null)
            {
                return;
            }

            Point v0 = m_transGeom.CreatePoint(startPoint[0], startPoint[1], startPoint[2]);
            Point v1 = m_transGeom.CreatePoint(midPoint[0], midPoint[1], midPoint[2]);
            Point v2 = m_transGeom.CreatePoint(endPoint[0], endPoint[1], endPoint[2]);

            SketchArc3D arc = m_sketch3D.SketchArcs3D.AddByThreePoints(v0, v1, v2);
            if (config_lockSketchElements == true)
            {
                m_sketch3D.GeometricConstraints3D.AddGround(arc);
            }
            return;
        }

        /// <summary>
        /// Adds no sketch geometry for a bend.
        /// </summary>
        public override void create3DBend(double[] startPoint, double[] midPoint, double[] endPoint, double[] startNormal, double radius)
        {
        }

        public override void createTranslationBody(uint nrPolygonPoints, double[] polygon2DCoordinates_xy, double length, double[] orign_xyz, double[] left_xyz, double[] up_xyz, double[] direction_xyz)
        {
        }




    }
}
