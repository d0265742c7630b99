/*
 * Keeps the point list given to setPoints and answers each Revit access request with a new
 * PointCloud over that list, whatever the identifier.
 */
using System.Collections.Generic;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.PointClouds;

namespace PRIVELOR
{
    public class PointCloudEngine : IPointCloudEngine {
        private List<XYZ> m_points;

        public PointCloudEngine() {
        }

        public void setPoints(List<XYZ> points) {
            m_points = points;
        }


        public IPointCloudAccess CreatePointCloudAccess(string identifier) {
            // If setPoints was never called, m_points is null and is passed on as null.
            return new PointCloud(m_points);
        }

        public void Free() {
        }
    }
}
