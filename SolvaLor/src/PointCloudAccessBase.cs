using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.PointClouds;

namespace PRIVELOR
{
    /// <summary>
    /// Keeps the points of a cloud in cells and writes them into Revit's point buffers. Built
    /// into both add-ins.
    /// </summary>
    public class PointCloudAccessBase {
        private List<List<XYZ>> m_cells = new List<List<XYZ>>();

        protected void AddCell(List<XYZ> points) {
            m_cells.Add(points);
        }

        /// <summary>
        /// The bounding box of all points.
        /// </summary>
        protected Outline GetOutline() {
            double[] min = { double.MaxValue, double.MaxValue, double.MaxValue };
            double[] max = { double.MinValue, double.MinValue, double.MinValue };
            foreach (List<XYZ> cell in m_cells) {
                foreach (XYZ p in cell) {
                    for (int i = 0; i < 3; i++) {
                        min[i] = Math.Min(min[i], p[i]);
                        max[i] = Math.Max(max[i], p[i]);
                    }
                }
            }
            return new Outline(new XYZ(min[0], min[1], min[2]), new XYZ(max[0], max[1], max[2]));
        }

        /// <summary>
        /// ObjectFactory stores the points in feet, so one unit is one foot.
        /// </summary>
        protected double GetScale() {
            return 1.0;
        }

        /// <summary>
        /// Skips the first startIndex points that pass the filter, then writes up to nBufferSize
        /// of the following ones into buffer as CloudPoints. Returns how many were written.
        /// </summary>
        internal unsafe int ReadSomePoints(PointCloudFilter rFilter, IntPtr buffer, int nBufferSize, int startIndex) {
            CloudPoint* cloudPoints = (CloudPoint*)buffer.ToPointer();
            int passed = 0;
            int written = 0;
            foreach (List<XYZ> cell in m_cells) {
                foreach (XYZ p in cell) {
                    if (written == nBufferSize)
                        return written;
                    if (!rFilter.TestPoint(p))
                        continue;
                    if (passed++ < startIndex)
                        continue;
                    // The points carry no colour.
                    cloudPoints[written++] = new CloudPoint((float)p.X, (float)p.Y, (float)p.Z, 0);
                }
            }
            return written;
        }
    }

    /// <summary>
    /// Reads on from where its last call stopped, and returns 0 once every point that passes the
    /// filter has been read.
    /// </summary>
    public class PointCloudAccessBaseIterator : IPointSetIterator {
        private PointCloudAccessBase m_access;
        private PointCloudFilter m_filter;
        private int m_position;

        public PointCloudAccessBaseIterator(PointCloudAccessBase access, PointCloudFilter rFilter) {
            m_access = access;
            m_filter = rFilter;
        }

        public int ReadPoints(IntPtr buffer, int nBufferSize) {
            int count = m_access.ReadSomePoints(m_filter, buffer, nBufferSize, m_position);
            m_position += count;
            return count;
        }
    }
}
