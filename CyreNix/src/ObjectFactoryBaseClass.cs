/*
 * Defines the drawing interface the rest of the program uses. A caller runs prepare with the
 * Inventor application, issues create calls with coordinates as flat double arrays of xyz
 * triplets, then calls cleanUp. The config properties carry settings alongside.
 */
using Inventor;

namespace CyreNix
{
    public abstract class ObjectFactoryBaseClass
    {
        public bool config_lockSketchElements { get; set; }
        public string config_sketchName { get; set; }
        public uint config_pointCloudExportNrOfMaxPoints { get; set; }
        public uint config_meshExportNrOfMaxFaces { get; set; }

        /// <summary>
        /// Must succeed before any create call. It takes the application by ref and returns false
        /// when setup fails.
        /// </summary>
        public abstract bool prepare(ref Application app);
        public abstract bool cleanUp();

        public abstract void createLine(double[] p0, double[] p1);
        public abstract void createCircle(double[] p0, double[] p1, double[] p2);
        public abstract void createPoint(double[] vertexXYZ);
        /// <summary>
        /// verticesXYZ holds nrVertices xyz triplets, so it needs at least 3 * nrVertices values.
        /// </summary>
        public abstract void createPoints(uint nrVertices, double[] verticesXYZ);
        public abstract void createPolyLine(uint nrPoints, double[] vertexCoordinates);
        public abstract void createPolygon(uint nrPoints, double[] vertexCoordinates);

        /// <summary>
        /// quadIndices holds four vertex indices per quad; the transient-geometry implementation
        /// reads them as 0-based.
        /// </summary>
        public abstract void create3DQuadMesh(uint nrVertices, double[] vertices, uint nrQuads, uint[] quadIndices);
        public abstract void create3DSphere(double[] centerXYZ, double radiusM);
        /// <summary>
        /// The three axes are full edge vectors added to the origin, so their lengths give the box
        /// size.
        /// </summary>
        public abstract void create3DBox(double[] originXYZ, double[] xAxis, double[] yAxis, double[] zAxis);
        public abstract void create3DCylinder(double[] startXYZ, double[] endXYZ, double radius);
        public abstract void create3DFlexTube(uint nrVertices, double[] verticesXYZ, double radius);
        public abstract void create3DARC(double[] startPoint, double[] midPoint, double[] endPoint);
        public abstract void create3DBend(double[] startPoint, double[] midPoint, double[] endPoint, double[] startNormal, double radius);
        public abstract void createTranslationBody(uint nrPolygonPoints, double[] polygon2DCoordinates_xy, double length,
                                                    double[] orign_xyz,
                                                    double[] left_xyz,
                                                    double[] up_xyz,
                                                    double[] direction_xyz);
    }
}
