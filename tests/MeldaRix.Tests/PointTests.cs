using System.Linq;
using Autodesk.Revit.DB;
using Xunit;

namespace PRIVELOR.Tests
{
    public partial class ObjectFactoryTests
    {
        [Fact]
        public void Point_IsACloudOfOnePoint()
        {
            m_factory.createPoints(Engine(), 1, new[] { 1.0, 2, 3 });

            Outline extent = All<PointCloudType>().Single().Access.GetExtent();
            Near(Ft(1, 2, 3), extent.MinimumPoint);
            Near(Ft(1, 2, 3), extent.MaximumPoint);
        }
    }
}
