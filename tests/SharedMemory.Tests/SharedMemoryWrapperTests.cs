/*
 * Sends each geometry message through ScanModeler.Program.Send and reads it back through
 * SharedMemoryWrapper. The tests check the decoded numbers and the pending kind reported by
 * test_messageLoop. They also check what survives failed decodes, clearing, disabling and
 * disposing. Each test gets a new wrapper, which the constructor enables and clears, so no earlier
 * message is pending. The last test runs the ScanModeler executable itself and decodes the quad
 * mesh it writes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using shmemwrapper;
using Xunit;
using static shmemwrapper.PROTO_CMD_DATA_NAMES;

namespace SharedMemory.Tests
{
  // Every test uses the one temp-file-backed memory, so they run one at a time.
  [Collection("shared memory")]
  public class SharedMemoryWrapperTests : IDisposable
  {
    private readonly SharedMemoryWrapper w = new SharedMemoryWrapper();

    public SharedMemoryWrapperTests()
    {
      w.enableSharedMemoryAccess();
      w.clear_command_pipeline();
    }

    public void Dispose() => w.Dispose();

    /// <summary>
    /// For n = 1, 2, 3, … the values are -0.75, -0.5, -0.25, 0, 0.25, …. All are distinct, so a
    /// dropped or reordered number fails the comparison.
    /// </summary>
    private static double[] Numbers(int n) => Enumerable.Range(1, n).Select(i => i * 0.25 - 1).ToArray();
    private static double[] P() => new double[3];
    private static double[] Join(params double[][] parts) => parts.SelectMany(p => p).ToArray();
    private static void Send(PROTO_CMD_DATA_NAMES kind, int doubles, params uint[] indices) => ScanModeler.Program.Send(kind, Numbers(doubles), indices);

    [Fact]
    public void EachKindDecodesToTheNumbersSentAndIsConsumed()
    {
      // Counts are doubles per kind. For example, cylinder 7 is two points plus a radius, bend 13
      // is four points plus a radius, and extrusion 21 is 8 values in pr, a length and four
      // points. The ref arrays start at length 1 or 3 and come back sized to the payload.
      var cases = new (PROTO_CMD_DATA_NAMES kind, int count, Func<double[]> decode)[]
      {
        (NEW_LINE_4, 6, () => { double[] a = P(), b = P(); Assert.True(w.decode3DLine(a, b)); return Join(a, b); }),
        (NEW_PLINE_5, 9, () => { double[] a = P(); Assert.True(w.decode3DPolyline(ref a)); return a; }),
        (NEW_CIRCLE_6, 9, () => { double[] a = P(), b = P(), c = P(); Assert.True(w.decode3DCircle(a, b, c)); return Join(a, b, c); }),
        (NEW_POINT_7, 3, () => { double[] a = P(); Assert.True(w.decode3DPoint(a)); return a; }),
        (NEW_POINTS_8, 6, () => { double[] a = P(); Assert.True(w.decode3DPoints(ref a)); return a; }),
        (NEW_POLYGON_9, 12, () => { double[] a = new double[1]; Assert.True(w.decode3DPolygon(ref a)); return a; }),
        (NEW_SPHERE_10, 4, () => { double[] a = P(); double r = 1; Assert.True(w.decode3DSphere(a, ref r)); return Join(a, new[] { r }); }),
        (NEW_BOX_11, 12, () => { double[] a = P(), b = P(), c = P(), d = P(); Assert.True(w.decode3DBox(a, b, c, d)); return Join(a, b, c, d); }),
        (NEW_CYLINDER_12, 7, () => { double[] a = P(), b = P(); double r = 1; Assert.True(w.decode3DCylinder(a, b, ref r)); return Join(a, b, new[] { r }); }),
        (NEW_QUAD_MESH_13, 12, () => { double[] a = new double[1]; uint[] q = new uint[1]; Assert.True(w.decode3DQuadMesh(ref a, ref q)); Assert.Equal(new uint[] { 0, 1, 2, 3 }, q); return a; }),
        (NEW_FLEX_TUBE_14, 10, () => { double[] a = new double[1]; double r = 1; Assert.True(w.decode3DFlexTube(ref a, ref r)); return Join(a, new[] { r }); }),
        (NEW_ARC_15, 9, () => { double[] a = P(), b = P(), c = P(); Assert.True(w.decode3DArc(a, b, c)); return Join(a, b, c); }),
        (NEW_BEND_16, 13, () => { double[] a = P(), b = P(), c = P(), d = P(); double r = 1; Assert.True(w.decode3DBend(a, b, c, d, ref r)); return Join(a, b, c, d, new[] { r }); }),
        (NEW_EXTRUSION_17, 21, () =>
        {
          double[] pr = new double[1], a = P(), b = P(), c = P(), d = P(); double l = 1;
          Assert.True(w.decode3DExtrusionBody(ref pr, ref l, a, b, c, d));
          Assert.Equal(8, pr.Length);
          return Join(pr, new[] { l }, a, b, c, d);
        }),
      };
      foreach (var c in cases)
      {
        Send(c.kind, c.count, c.kind == NEW_QUAD_MESH_13 ? new uint[] { 0, 1, 2, 3 } : new uint[0]);
        // test_messageLoop reports the pending kind as an int. After a successful decode it
        // reports 0, so decoding also consumes the message.
        Assert.Equal((int)c.kind, w.test_messageLoop());
        Assert.Equal(Numbers(c.count), c.decode());
        Assert.Equal(0, w.test_messageLoop());
      }
    }

    [Fact]
    public void WrongKindOrShortPayloadIsLeftUntilCleared()
    {
      double r = 1;
      double[] a = new double[1];
      uint[] q = new uint[1];
      // Each case fails for one reason: a sphere read as a point, a sphere without its radius, 8
      // polyline numbers (not whole points), an empty flex tube, and three indices for a quad.
      var cases = new (PROTO_CMD_DATA_NAMES kind, int count, uint[] indices, Func<bool> decode)[]
      {
        (NEW_SPHERE_10, 4, new uint[0], () => w.decode3DPoint(P())),
        (NEW_SPHERE_10, 3, new uint[0], () => w.decode3DSphere(P(), ref r)),
        (NEW_PLINE_5, 8, new uint[0], () => w.decode3DPolyline(ref a)),
        (NEW_FLEX_TUBE_14, 0, new uint[0], () => w.decode3DFlexTube(ref a, ref r)),
        (NEW_QUAD_MESH_13, 12, new uint[] { 0, 1, 2 }, () => w.decode3DQuadMesh(ref a, ref q)),
      };
      foreach (var c in cases)
      {
        ScanModeler.Program.Send(c.kind, Numbers(c.count), c.indices);
        Assert.False(c.decode());
        Assert.Equal((int)c.kind, w.test_messageLoop());
        // A failed decode leaves the message pending, and only the clear removes it.
        w.clear_command_pipeline();
        Assert.Equal(0, w.test_messageLoop());
      }
      // The ref outputs keep their starting values, so no failed decode wrote into them.
      Assert.Equal(new double[1], a);
      Assert.Equal(1, r);
    }

    // The Inventor add-in clears after every decode; a message the sender wrote after the decode must stay.
    [Fact]
    public void AClearAfterASuccessfulDecodeKeepsTheMessageWrittenSince()
    {
      Send(NEW_LINE_4, 6);
      Assert.Equal((int)NEW_LINE_4, w.test_messageLoop());
      Assert.True(w.decode3DLine(P(), P()));
      Send(NEW_PLINE_5, 12);
      Assert.Equal((int)NEW_PLINE_5, w.test_messageLoop());
      // The polyline was written after the line was decoded, so this clear must leave it pending.
      w.clear_command_pipeline();
      Assert.Equal((int)NEW_PLINE_5, w.test_messageLoop());
    }

    [Fact]
    public void DisabledAccessSeesNothingAndDisposeReleasesCleanly()
    {
      Send(NEW_POINT_7, 3);
      w.disableSharedMemoryAccess();
      // While access is disabled, the pending point is neither reported nor decoded.
      Assert.Equal(0, w.test_messageLoop());
      Assert.False(w.decode3DPoint(P()));
      w.Dispose();
      // A second Dispose must not throw. The class's own Dispose then calls it a third time.
      w.Dispose();
      using (SharedMemoryWrapper again = new SharedMemoryWrapper())
      {
        again.enableSharedMemoryAccess();
        // A new wrapper still sees the point sent before disabling, so neither disabling nor
        // disposing removed it. The clear keeps it from reaching later tests.
        Assert.Equal((int)NEW_POINT_7, again.test_messageLoop());
        again.clear_command_pipeline();
      }
    }

    private static int RunScanModeler(string args)
    {
      ProcessStartInfo start = new ProcessStartInfo("mono", "ScanModeler.exe " + args)
      {
        WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
        UseShellExecute = false,
        RedirectStandardError = true,
      };
      using (Process p = Process.Start(start))
      {
        // Standard error is drained so that a full pipe cannot block the child before WaitForExit.
        p.StandardError.ReadToEnd();
        p.WaitForExit();
        return p.ExitCode;
      }
    }

    [Fact]
    public void ScanModelerProcessRejectsWrongInputAndSendsAQuadMesh()
    {
      // An unknown shape name and a non-numeric coordinate must each exit nonzero and leave no
      // message.
      Assert.NotEqual(0, RunScanModeler("cube 0 0 0 1"));
      Assert.NotEqual(0, RunScanModeler("sphere 0 0 zero 1"));
      Assert.Equal(0, w.test_messageLoop());

      // Twelve numbers (four points), a slash, then the quad's four indices. The decode must
      // return them unchanged.
      Assert.Equal(0, RunScanModeler("quadmesh 0 0 0 1 0 0 1 1 0 0 1.5 0 / 0 1 2 3"));
      double[] pts = new double[1];
      uint[] quads = new uint[1];
      Assert.True(w.decode3DQuadMesh(ref pts, ref quads));
      Assert.Equal(new double[] { 0, 0, 0, 1, 0, 0, 1, 1, 0, 0, 1.5, 0 }, pts);
      Assert.Equal(new uint[] { 0, 1, 2, 3 }, quads);
    }
  }
}
