using System.Linq;
using Inventor;
using Xunit;

namespace CyreNix.Tests
{
    public class RuleTests
    {
        [Fact]
        public void HelperScalesToCentimetresAndTurnsYUp()
        {
            double[] p = { 1, 2, 3 }, q = { 1, 2, 3 };
            ObjectFactoryHelper.correctPoint3D(ref p, false);
            ObjectFactoryHelper.correctPoint3D(ref q, true);
            Assert.Equal(new double[] { 100, 200, 300 }, p);
            Assert.Equal(new double[] { 200, 300, 100 }, q);
            double[] points = { 1, 2, 3, 4, 5, 6, 7 };
            ObjectFactoryHelper.correctPoint3DArray(2, ref points, true);
            Assert.Equal(new double[] { 200, 300, 100, 500, 600, 400, 7 }, points);
            double[] profile = { 1, 2, 3 };
            ObjectFactoryHelper.correctPoint2DArray(ref profile);
            Assert.Equal(new double[] { 100, 200, 300 }, profile);
            double d = 0.5;
            ObjectFactoryHelper.correctDouble(ref d);
            Assert.Equal(50, d);
        }

        static Sketch3D Prepared(out ObjectFactorySketch factory, uint maxPoints, uint maxFaces)
        {
            Inventor.Application app = InventorHost.Program.CreateApplication();
            factory = new ObjectFactorySketch { config_sketchName = "S", config_lockSketchElements = true, config_pointCloudExportNrOfMaxPoints = maxPoints, config_meshExportNrOfMaxFaces = maxFaces };
            Assert.True(factory.prepare(ref app));
            return ((PartDocument)app.ActiveDocument).ComponentDefinition.Sketches3D["S"];
        }

        [Fact]
        public void SketchPointsStopAtTheLimit()
        {
            Sketch3D sketch = Prepared(out ObjectFactorySketch factory, 2, 1);
            factory.createPoints(3, new double[] { 1, 0, 0, 2, 0, 0, 3, 0, 0 });
            Assert.Equal(new double[] { 1, 2 }, sketch.SketchPoints3D.Select(p => p.Geometry.X));
            Assert.Equal(2, sketch.GeometricConstraints3D.Count);
        }

        [Fact]
        public void FactoriesBuildNothingForAnAssembly()
        {
            Inventor.Application part = InventorHost.Program.CreateApplication();
            Inventor.Application assembly = new Inventor.Application(new AssemblyDocument());
            var graphics = new ObjectFactoryTransientGeometry();
            Assert.True(graphics.prepare(ref part));
            graphics.cleanUp();
            Assert.True(graphics.prepare(ref assembly));
            graphics.createPoints(1, new double[] { 1, 2, 3 });
            Assert.Empty(((AssemblyDocument)assembly.ActiveDocument).ComponentDefinition.ClientGraphicsCollection);
            var brep = new ObjectFactoryBREP();
            Assert.True(brep.prepare(ref assembly));
            brep.createTranslationBody(3, new double[] { 0, 0, 1, 0, 1, 1 }, 1, new double[3], new double[] { 1, 0, 0 }, new double[] { 0, 1, 0 }, new double[] { 0, 0, 1 });
        }

        // Corners 0..3 of a unit square, and 4 within 0.00001 of corner 0.
        [Theory]
        [InlineData(new uint[] { 0, 1, 2, 3 }, 1u, 5, "(0, 0, 0)")]
        [InlineData(new uint[] { 0, 4, 2, 3 }, 1u, 3, "(1, 1, 0)")]
        [InlineData(new uint[] { 0, 1, 2, 4 }, 1u, 3, "(0, 0, 0)")]
        [InlineData(new uint[] { 0, 1, 4, 3 }, 1u, 0, null)]
        [InlineData(new uint[] { 0, 1, 2, 3, 0, 1, 2, 3 }, 1u, 5, "(0, 0, 0)")]
        [InlineData(new uint[] { 0, 1, 2, 3, 0, 1, 2, 3 }, 2u, 10, "(0, 0, 0)")]
        public void SketchMeshSkipsDegenerateTrianglesAndStopsAtTheFaceLimit(uint[] quads, uint maxFaces, int lines, string firstStart)
        {
            Sketch3D sketch = Prepared(out ObjectFactorySketch factory, 1, maxFaces);
            double[] vertices = { 0, 0, 0, 1, 0, 0, 1, 1, 0, 0, 1, 0, 0.000003, 0.000003, 0.000003 };
            factory.create3DQuadMesh(5, vertices, (uint)quads.Length / 4, quads);
            Assert.Equal(lines, sketch.SketchLines3D.Count);
            Assert.Equal(firstStart, sketch.SketchLines3D.FirstOrDefault()?.StartPoint.ToString());
        }
    }
}
