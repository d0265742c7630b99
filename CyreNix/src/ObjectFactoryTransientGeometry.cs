/*
 * Draws geometry as Inventor client graphics in the active document. prepare stores the document,
 * its component definition and the application's transient geometry, B-rep and object factories in
 * fields. Each create method reads those fields, finds or adds one named client graphics
 * collection and adds a new graphics node for its output. Points, meshes and boxes are built from
 * coordinate and index sets in a named graphics data set collection, while spheres and cylinders
 * are transient solid bodies shown as surface graphics. cleanUp clears the fields again.
 */
using Inventor;
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace CyreNix
{
    class ObjectFactoryTransientGeometry : ObjectFactoryBaseClass
    {
        /// <summary>
        /// Set only when the active document is a part. The graphics data sets and appearance
        /// assets are reached through it, so points, meshes and boxes need a part document.
        /// </summary>
        private PartDocument m_partDoc = null;
        /// <summary>
        /// Read by name through reflection in prepare, so one code path covers both part and
        /// assembly documents. Every create method that draws looks up its client graphics
        /// collection here.
        /// </summary>
        private ComponentDefinition m_ComponentDef = null;
        private TransientGeometry m_transGeom = null;
        private TransientBRep m_TransBRep = null;
        private TransientObjects m_TransientObjects = null;

        /// <summary>
        /// Returns false at the first missing piece: no application, no active document, a document
        /// that is neither part nor assembly, or a null component definition or transient factory.
        /// Fields assigned before the failure keep their values.
        /// </summary>
        public override bool prepare(ref Inventor.Application app)
        {
            if (app == null)
            {
                return false;
            }

            Document currentDoc = app.ActiveDocument;

            if (currentDoc == null)
            {
                return false;
            }

            Type type = null;
            
            // Parts and assemblies are the only accepted document types; any other type, such as a
            // drawing, returns false before any field is touched.
            if (currentDoc.DocumentType == DocumentTypeEnum.kPartDocumentObject)
            {
                type = typeof(PartDocument);
                m_partDoc = (PartDocument)currentDoc;
            }
            else if (currentDoc.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject)
            {
                type = typeof(AssemblyDocument);
            }
            else
            {
                return false;
            }

            // Both document types expose a property with this name. Reading it by reflection
            // avoids a separate cast per type, and the result is cast to the shared
            // ComponentDefinition base.
            PropertyInfo prop = type.GetProperty("ComponentDefinition");
            m_ComponentDef = (ComponentDefinition)prop.GetValue(currentDoc, null);

            if (m_ComponentDef == null)
            {
                return false;
            }

            // The three transient factories come from the application, not the document, and each
            // is checked in turn.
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
        /// Releases the references so the create methods do nothing until prepare is called again.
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
            // Returns without drawing if any field these graphics depend on is unset.
            if (m_partDoc == null ||
                m_transGeom == null ||
                m_TransBRep == null ||
                m_TransientObjects == null)
            {
                return;
            }

            ClientGraphics clientGraphics = null;

            // If looking up the collection by name throws, the catch adds it under the same name,
            // so later calls find and reuse that one collection.
            try
            {
                clientGraphics = m_ComponentDef.ClientGraphicsCollection[Constants.TALVERIO_CLIENTGRAPHICS_COLLECTION_NAME];
            }
            catch
            {
                clientGraphics = m_ComponentDef.ClientGraphicsCollection.Add(Constants.TALVERIO_CLIENTGRAPHICS_COLLECTION_NAME);
            }

            if (clientGraphics == null)
            {
                return;
            }
             
            // The new node id is one past the current node count. Each call gets its own node,
            // which holds all of that call's output.
            GraphicsNode graphicsNode = clientGraphics.AddNode(clientGraphics.Count + 1);
            if (graphicsNode == null)
            {
                return;
            }

            GraphicsDataSets graphicsDataSets = null;

            try
            {
                graphicsDataSets = m_partDoc.GraphicsDataSetsCollection[Constants.TALVERIO_GRAPHICSDATASET_COLLECTION_NAME];
            }
            catch
            {
                graphicsDataSets = m_partDoc.GraphicsDataSetsCollection.Add(Constants.TALVERIO_GRAPHICSDATASET_COLLECTION_NAME);
            }

            // Points are split into batches of at most 10000, each with its own coordinate set and
            // point graphics, all under the one node. For 25000 points the batches are 10000,
            // 10000 and 5000, copied from array index 0, 30000 and 60000 (three doubles per
            // point). Zero points skip the loop and leave the node empty.
            uint nrOfMaxPointsPerNode = 10000;
            uint nrOfPointsToProcess = nrVertices;
            uint offset = 0;
            while (nrOfPointsToProcess > 0)
            {
                uint nrOfPointsInThisNode = nrOfPointsToProcess > nrOfMaxPointsPerNode ? nrOfMaxPointsPerNode : nrOfPointsToProcess;

                // Like node ids, coordinate set ids are one past the current count of the data set
                // collection.
                GraphicsCoordinateSet coordinateSet = graphicsDataSets.CreateCoordinateSet(graphicsDataSets.Count + 1);

                double[] vertices = new double[3 * nrOfPointsInThisNode];
                // verticesXYZ must hold at least 3 * nrVertices values. Copying into a batch-sized
                // array gives the coordinate set only this batch's points.
                Array.Copy(verticesXYZ, 3 * offset, vertices, 0, 3 * nrOfPointsInThisNode);
                coordinateSet.PutCoordinates(ref vertices);

                Inventor.PointGraphics graphicsPoints = graphicsNode.AddPointGraphics();
                graphicsPoints.CoordinateSet = coordinateSet;
                // Each point is drawn as a crosshair. BurnThrough is off, so points are not drawn
                // over geometry in front of them.
                graphicsPoints.PointRenderStyle = PointRenderStyleEnum.kCrossHairs;
                graphicsPoints.BurnThrough = false;

                nrOfPointsToProcess -= nrOfPointsInThisNode;
                offset += nrOfPointsInThisNode;
            }
        }

        public override void createPolyLine(uint nrPoints, double[] vertexCoordinates)
        {

        }

        public override void createPolygon(uint nrPoints, double[] verticesXYZ)
        {

        }

        public override void create3DQuadMesh(uint nrVertices, double[] vertices, uint nrQuads, uint[] quadIndices)
        {
            // This is the same guard as in createPoints. The mesh also goes through m_partDoc for
            // its appearance and data sets.
            if (m_partDoc == null ||
                m_transGeom == null ||
                m_TransBRep == null ||
                m_TransientObjects == null)
            {
                return;
            }

            ClientGraphics clientGraphics = null;

            try
            {
                clientGraphics = m_ComponentDef.ClientGraphicsCollection[Constants.TALVERIO_CLIENTGRAPHICS_COLLECTION_NAME];
            }
            catch
            {
                clientGraphics = m_ComponentDef.ClientGraphicsCollection.Add(Constants.TALVERIO_CLIENTGRAPHICS_COLLECTION_NAME);
            }

            if (clientGraphics == null)
            {
                return;
            }

            Asset matAsset = null;
            GraphicsNode graphicsNode;

            try
            {
                // A shared appearance named TalverioGray is looked up first. If the lookup throws,
                // it is created as a generic appearance with diffuse color RGB 230,230,230 and
                // reflectivity 0.5 at 0 and 90 degrees; later calls then reuse it.
                matAsset = m_partDoc.AppearanceAssets["TalverioGray"];
            }
            catch
            {
                matAsset = m_partDoc.Assets.Add(Inventor.AssetTypeEnum.kAssetTypeAppearance, "Generic", "TalverioGray", "TalverioGray");
                Inventor.ColorAssetValue colorAssetValue = (Inventor.ColorAssetValue)matAsset["generic_diffuse"];
                Inventor.Color newColor = m_TransientObjects.CreateColor(230, 230, 230, 1.0);
                colorAssetValue.Value = newColor;
                Inventor.FloatAssetValue floatAssetValue = (Inventor.FloatAssetValue)matAsset["generic_reflectivity_at_0deg"];
                floatAssetValue.Value = 0.5;
                floatAssetValue = (Inventor.FloatAssetValue)matAsset["generic_reflectivity_at_90deg"];
                floatAssetValue.Value = 0.5;
            }

            graphicsNode = clientGraphics.AddNode(clientGraphics.Count + 1);
            if (graphicsNode == null)
            {
                return;
            }

            // The appearance is set on the whole node, so every triangle of this mesh shares it.
            graphicsNode.Appearance = matAsset;

            GraphicsDataSets graphicsDataSets = null;

            try
            {
                graphicsDataSets = m_partDoc.GraphicsDataSetsCollection[Constants.TALVERIO_GRAPHICSDATASET_COLLECTION_NAME];
            }
            catch
            {
                graphicsDataSets = m_partDoc.GraphicsDataSetsCollection.Add(Constants.TALVERIO_GRAPHICSDATASET_COLLECTION_NAME);
            }

            GraphicsCoordinateSet coordinateSet = graphicsDataSets.CreateCoordinateSet(graphicsDataSets.Count + 1);
            // The caller's vertex array goes in unchanged as xyz triplets, with no scaling or axis
            // swap here.
            coordinateSet.PutCoordinates(ref vertices);

            // Construct the indices vector. 
            int[] IndexValues = new int[nrQuads * 3 * 2];    // 3 indices per triangle, 2 triangles per quad
            int Index = 0;
            // Each quad (a, b, c, d) becomes triangles (a, b, c) and (a, c, d), which keeps its
            // winding. For quad indices 0,1,2,3 the entries written are 1,2,3,1,3,4. quadIndices
            // must hold 4 * nrQuads values, and IndexValues gets six entries per quad.
            for (int i = 0; i < nrQuads; i++)
            {
                // The Inventor API uses a 1-basd index.
                int Vert1 = (int)quadIndices[4 * i] + 1;
                int Vert2 = (int)quadIndices[4 * i + 1] + 1;
                int Vert3 = (int)quadIndices[4 * i + 2] + 1;
                int Vert4 = (int)quadIndices[4 * i + 3] + 1;

                IndexValues[Index++] = Vert1;
                IndexValues[Index++] = Vert2;
                IndexValues[Index++] = Vert3;
                IndexValues[Index++] = Vert1;
                IndexValues[Index++] = Vert3;
                IndexValues[Index++] = Vert4;
            }

            // The index set refers to vertices in the coordinate set above. Both are attached to
            // the same triangle graphics, so the indices resolve against these vertices.
            GraphicsIndexSet IndexSet = graphicsDataSets.CreateIndexSet(graphicsDataSets.Count + 1);
            IndexSet.PutIndices(ref IndexValues);

            Inventor.TriangleGraphics graphicTriangles = graphicsNode.AddTriangleGraphics();
            graphicTriangles.CoordinateSet = coordinateSet;
            graphicTriangles.CoordinateIndexSet = IndexSet;
        }

        public override void create3DSphere(double[] centerXYZ, double radius)
        {
            ClientGraphics clientGraphics = null;

            try
            {
                clientGraphics = m_ComponentDef.ClientGraphicsCollection[Constants.TALVERIO_CLIENTGRAPHICS_COLLECTION_NAME];
            }
            catch
            {
                clientGraphics = m_ComponentDef.ClientGraphicsCollection.Add(Constants.TALVERIO_CLIENTGRAPHICS_COLLECTION_NAME);
            }

            if(clientGraphics == null)
            {
                return;
            }

            GraphicsNode graphicsNode = clientGraphics.AddNode(clientGraphics.Count + 1);
            if (graphicsNode == null)
            {
                return;
            }

            // Unlike the mesh and box methods, this reads only the component definition and the
            // transient geometry and B-rep factories, never m_partDoc. centerXYZ needs at least
            // three values.
            Point centerPoint = m_transGeom.CreatePoint(centerXYZ[0], centerXYZ[1], centerXYZ[2]);

            // The sphere is a transient solid body shown directly as surface graphics, so no
            // coordinate or index sets are built.
            SurfaceBody sphereBody = m_TransBRep.CreateSolidSphere(centerPoint, radius);

            graphicsNode.AddSurfaceGraphics(sphereBody);
        }

        public override void create3DBox(double[] originXYZ, double[] xAxis, double[] yAxis, double[] zAxis)
        {
            // The box writes its corners and triangles into the part's graphics data sets, so it
            // needs the same fields as the mesh.
            if (m_partDoc == null ||
                m_transGeom == null ||
                m_TransBRep == null ||
                m_TransientObjects == null)
            {
                return;
            }

            ClientGraphics clientGraphics = null;

            try
            {
                clientGraphics = m_ComponentDef.ClientGraphicsCollection[Constants.TALVERIO_CLIENTGRAPHICS_COLLECTION_NAME];
            }
            catch
            {
                clientGraphics = m_ComponentDef.ClientGraphicsCollection.Add(Constants.TALVERIO_CLIENTGRAPHICS_COLLECTION_NAME);
            }

            if (clientGraphics == null)
            {
                return;
            }

            GraphicsNode graphicsNode = clientGraphics.AddNode(clientGraphics.Count + 1);
            if (graphicsNode == null)
            {
                return;
            }

            GraphicsDataSets graphicsDataSets = null;

            try
            {
                graphicsDataSets = m_partDoc.GraphicsDataSetsCollection[Constants.TALVERIO_GRAPHICSDATASET_COLLECTION_NAME];
            }
            catch
            {
                graphicsDataSets = m_partDoc.GraphicsDataSetsCollection.Add(Constants.TALVERIO_GRAPHICSDATASET_COLLECTION_NAME);
            }

            // Vertices 1 to 4, numbered 1-based as the index set uses them, form the base: origin,
            // origin + x, origin + x + y and origin + y. Vertices 5 to 8 are those corners moved
            // by zAxis. The axes are full edge vectors, so their lengths set the box size. For
            // origin (0,0,0) and unit axes, vertex 3 is (1,1,0) and vertex 7 is (1,1,1).
            double[] vertices = new double[8 * 3];
            vertices[0] = originXYZ[0];
            vertices[1] = originXYZ[1];
            vertices[2] = originXYZ[2];
            vertices[3] = originXYZ[0] + xAxis[0];
            vertices[4] = originXYZ[1] + xAxis[1];
            vertices[5] = originXYZ[2] + xAxis[2];
            vertices[6] = originXYZ[0] + xAxis[0] + yAxis[0];
            vertices[7] = originXYZ[1] + xAxis[1] + yAxis[1];
            vertices[8] = originXYZ[2] + xAxis[2] + yAxis[2];
            vertices[9] = originXYZ[0] + yAxis[0];
            vertices[10] = originXYZ[1] + yAxis[1];
            vertices[11] = originXYZ[2] + yAxis[2];
            // The top corners are built from base entries already written, so the base must be
            // filled first.
            vertices[12] = vertices[0] + zAxis[0];
            vertices[13] = vertices[1] + zAxis[1];
            vertices[14] = vertices[2] + zAxis[2];
            vertices[15] = vertices[3] + zAxis[0];
            vertices[16] = vertices[4] + zAxis[1];
            vertices[17] = vertices[5] + zAxis[2];
            vertices[18] = vertices[6] + zAxis[0];
            vertices[19] = vertices[7] + zAxis[1];
            vertices[20] = vertices[8] + zAxis[2];
            vertices[21] = vertices[9] + zAxis[0];
            vertices[22] = vertices[10] + zAxis[1];
            vertices[23] = vertices[11] + zAxis[2];

            GraphicsCoordinateSet coordinateSet = graphicsDataSets.CreateCoordinateSet(graphicsDataSets.Count + 1);
            coordinateSet.PutCoordinates(ref vertices);

            // Twelve triangles, two per face, use 1-based vertex numbers in this order: base
            // 1-2-3-4, then the sides through 1-2-6-5, 2-3-7-6, 3-4-8-7 and 4-1-5-8, then the top
            // 5-6-7-8.
            int[] IndexValues = new int[3 * 12];
            {
                IndexValues[0] = 3; IndexValues[1] = 1; IndexValues[2] = 2;
                IndexValues[3] = 4; IndexValues[4] = 1; IndexValues[5] = 3;

                IndexValues[6] = 2; IndexValues[7] = 1; IndexValues[8] = 5;
                IndexValues[9] = 6; IndexValues[10] = 2; IndexValues[11] = 5;

                IndexValues[12] = 6; IndexValues[13] = 2; IndexValues[14] = 3;
                IndexValues[15] = 7; IndexValues[16] = 3; IndexValues[17] = 6;

                IndexValues[18] = 4; IndexValues[19] = 3; IndexValues[20] = 7;
                IndexValues[21] = 7; IndexValues[22] = 4; IndexValues[23] = 8;

                IndexValues[24] = 5; IndexValues[25] = 4; IndexValues[26] = 8;
                IndexValues[27] = 1; IndexValues[28] = 4; IndexValues[29] = 5;

                IndexValues[30] = 6; IndexValues[31] = 5; IndexValues[32] = 7;
                IndexValues[33] = 7; IndexValues[34] = 5; IndexValues[35] = 8;
            }

            GraphicsIndexSet IndexSet = graphicsDataSets.CreateIndexSet(graphicsDataSets.Count + 1);
            IndexSet.PutIndices(ref IndexValues);

            Inventor.TriangleGraphics graphicTriangles = graphicsNode.AddTriangleGraphics();
            graphicTriangles.CoordinateSet = coordinateSet;
            graphicTriangles.CoordinateIndexSet = IndexSet;
        }

        public override void create3DCylinder(double[] startXYZ, double[] endXYZ, double radius)
        {
            ClientGraphics clientGraphics = null;

            try
            {
                clientGraphics = m_ComponentDef.ClientGraphicsCollection[Constants.TALVERIO_CLIENTGRAPHICS_COLLECTION_NAME];
            }
            catch
            {
                clientGraphics = m_ComponentDef.ClientGraphicsCollection.Add(Constants.TALVERIO_CLIENTGRAPHICS_COLLECTION_NAME);
            }

            if (clientGraphics == null)
            {
                return;
            }

            GraphicsNode graphicsNode = clientGraphics.AddNode(clientGraphics.Count + 1);
            if (graphicsNode == null)
            {
                return;
            }

            Point startPoint = m_transGeom.CreatePoint(startXYZ[0], startXYZ[1], startXYZ[2]);

            Point endPoint = m_transGeom.CreatePoint(endXYZ[0], endXYZ[1], endXYZ[2]);

            // The same radius is passed for both base radii and the top radius, which gives a
            // straight circular cylinder between the two points. Type.Missing leaves the last
            // optional argument out.
            SurfaceBody cylinder = m_TransBRep.CreateSolidCylinderCone(startPoint, endPoint, radius, radius, radius, Type.Missing);

            graphicsNode.AddSurfaceGraphics(cylinder);
        }

        public override void create3DFlexTube(uint nrVertices, double[] verticesXYZ, double radius)
        {

        }

        public override void create3DARC(double[] startPoint, double[] midPoint, double[] endPoint)
        {

        }

        public override void create3DBend(double[] startPoint, double[] midPoint, double[] endPoint, double[] startNormal, double radius)
        {

        }

        public override void createTranslationBody(uint nrPolygonPoints, double[] polygon2DCoordinates_xy, double length, double[] orign_xyz, double[] left_xyz, double[] up_xyz, double[] direction_xyz)
        {

        }
    }
}
