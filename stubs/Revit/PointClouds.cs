// Stand-in for Revit's point cloud engine API (Autodesk.Revit.DB.PointClouds).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.PointClouds
{
    public interface IPointCloudEngine
    {
        IPointCloudAccess CreatePointCloudAccess(string identifier);
        void Free();
    }

    public interface IPointCloudAccess
    {
        IPointSetIterator CreatePointSetIterator(PointCloudFilter rFilter, ElementId viewId);
        IPointSetIterator CreatePointSetIterator(PointCloudFilter rFilter, double density, ElementId viewId);
        void Free();
        PointCloudColorEncoding GetColorEncoding();
        Outline GetExtent();
        string GetName();
        XYZ GetOffset();
        double GetUnitsToFeetConversionFactor();
        int ReadPoints(PointCloudFilter rFilter, ElementId viewId, IntPtr buffer, int nBufferSize);
    }

    public interface IPointSetIterator
    {
        int ReadPoints(IntPtr buffer, int nBufferSize);
    }

    public enum PointCloudColorEncoding { ABGR }

    public struct CloudPoint
    {
        public float X;
        public float Y;
        public float Z;
        public int Color;

        public CloudPoint(float x, float y, float z, int color) { X = x; Y = y; Z = z; Color = color; }
    }

    /// <summary>Passes the points on the normal's side of every plane.</summary>
    public class PointCloudFilter
    {
        private readonly List<Plane> m_planes;

        public PointCloudFilter(IList<Plane> planes) { m_planes = new List<Plane>(planes); }

        public bool TestPoint(XYZ point) { return m_planes.All(p => (point - p.Origin).DotProduct(p.Normal) >= 0); }
    }

    public static class PointCloudEngineRegistry
    {
        private static readonly Dictionary<string, IPointCloudEngine> s_engines = new Dictionary<string, IPointCloudEngine>();

        /// <summary>
        /// The file-extension flag is ignored here, whereas Revit uses it to decide whether the
        /// identifier names a file extension.
        /// </summary>
        public static void RegisterPointCloudEngine(string identifier, IPointCloudEngine engine, bool isIdentifierFileExtension) { s_engines[identifier] = engine; }

        public static void UnregisterPointCloudEngine(string identifier) { s_engines.Remove(identifier); }

        internal static IPointCloudEngine GetEngine(string identifier) { return s_engines[identifier]; }
    }
}
