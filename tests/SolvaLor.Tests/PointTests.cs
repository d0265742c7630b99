/*
 * Creating one point at (1, 2, 3) must draw no point cloud but three model lines crossing there.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Xunit;

namespace PRIVELOR.Tests
{
    public partial class ObjectFactoryTests
    {
        [Fact]
        public void Point_IsACrossOfThreeTwoMillimetreLines()
        {
            m_factory.createPoints(Engine(), 1, new[] { 1.0, 2, 3 });

            Assert.Empty(All<PointCloudType>());
            var lines = All<ModelCurve>().Select(c => (Line)c.Curve).ToList();
            Assert.Equal(3, lines.Count);
            for (int i = 0; i < 3; i++)
            {
                Near(Ft(1, 2, 3), (lines[i].GetEndPoint(0) + lines[i].GetEndPoint(1)) * 0.5);
                // The length must be 0.002 * F to 9 places, and a Direction[i] of 1 puts line i
                // along axis i.
                Assert.Equal(0.002 * F, (lines[i].GetEndPoint(1) - lines[i].GetEndPoint(0)).GetLength(), 9);
                Assert.Equal(1, lines[i].Direction[i], 9);
            }
        }
    }
}
