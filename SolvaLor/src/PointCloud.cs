/*
 * Exposes one list of points to Revit as a point cloud. The constructor hands the list to the base
 * class as a single cell. Extent, scale, iteration and point reads are forwarded to base-class
 * members, and the offset is fixed at zero.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.PointClouds;

namespace PRIVELOR
{
    /// <summary>
    /// Point cloud without any grid structure.
    /// </summary>
    class PointCloud : PointCloudAccessBase, IPointCloudAccess {
        public PointCloud(List<XYZ> points) {
            AddCell(points);
        }
        public IPointSetIterator CreatePointSetIterator(PointCloudFilter rFilter, ElementId viewId) {
            // The iterator is built over this instance and the filter. The view id is not passed
            // on.
            return new PointCloudAccessBaseIterator(this, rFilter);
        }

        public IPointSetIterator CreatePointSetIterator(PointCloudFilter rFilter, double density, ElementId viewId) {
            return null;
        }

        public void Free() {
        }


        public PointCloudColorEncoding GetColorEncoding() {
            // ABGR tells Revit how to read the color field of each point written into the buffer.
            return PointCloudColorEncoding.ABGR;
        }
        

        public Outline GetExtent() {
            return GetOutline();
        }
        

        public string GetName() {
            return "Talverio PointCloud";
        }


        public Autodesk.Revit.DB.XYZ GetOffset() {
            return XYZ.Zero;
        }
        
        public double GetUnitsToFeetConversionFactor() {
            return GetScale();
        }
        

        public int ReadPoints(PointCloudFilter rFilter, ElementId viewId, IntPtr buffer, int nBufferSize) {
            // Passes the filter, buffer and size straight through, with 0 as the last argument on
            // every call.
            return ReadSomePoints(rFilter, buffer, nBufferSize, 0);
        }
    }
}
