using System;
using System.Runtime.InteropServices;

namespace shmemwrapper
{
  public unsafe class SharedMemoryWrapper : IDisposable
  {
    // コンストラクター/デストラクター

    public SharedMemoryWrapper()
    {
      PRIVELORCommandReciever* pycr = (PRIVELORCommandReciever*)Marshal.AllocHGlobal(40);
      try
      {
        this.m_syocmd_reciver = pycr->sys_mem_map_com_recv();
      } catch
      {
        // 失敗したときは削除
        if(pycr != null) Marshal.FreeHGlobal((IntPtr)pycr);
        // The field is still null here, so the finalizer's cleanup skips this object.
        throw;
      }
    }

    ~SharedMemoryWrapper()
    {
      _clear_valiable();
    }

    private void _clear_valiable()
    {
      if (this.m_syocmd_reciver != null)
      {
        this.m_syocmd_reciver->unviewMemory();
        PRIVELORCommandReciever* pycr = m_syocmd_reciver;
        if (pycr != null)
        {
          pycr->release();
          Marshal.FreeHGlobal((IntPtr)pycr);
        }

        // Nulling the field turns later calls into no-ops, so the native object is released only
        // once, even when Dispose runs twice or Dispose is followed by the finalizer.
        this.m_syocmd_reciver = null;
      }
    }

    // メソッド
    public void enableSharedMemoryAccess()
    {
      // Call only before Dispose, because Dispose sets the field to null.
      m_syocmd_reciver->viewMemory();
    }

    public void disableSharedMemoryAccess()
    {
      m_syocmd_reciver->unviewMemory();
    }

    // Id of the waiting message, 0 when none waits or access is off; consumes nothing.
    public int test_messageLoop()
    {
      int id = m_syocmd_reciver->waiting_message();
      if (id == 0) m_consumed = false;
      return id;
    }

    // Drops the waiting message. The first clear after a successful decode, which consumed its
    // message already, leaves the channel alone (unless test_messageLoop found nothing waiting in
    // between), so a message the sender wrote after that decode is kept.
    public void clear_command_pipeline()
    {
      if (!m_consumed) m_syocmd_reciver->clear_message();
      m_consumed = false;
    }

    // Each decode checks the waiting message's kind and payload size (doubles in metres, in the
    // order of its parameters); on success it fills its outputs and consumes the message, so the
    // sender may write the next one before the caller's clear_command_pipeline, which then keeps it;
    // otherwise it returns false and leaves the message for a clear to drop.
    public bool decode3DLine(double[] start, double[] end)
    {
      uint[] uints;
      double[] d = _payload(PROTO_CMD_DATA_NAMES.NEW_LINE_4, 6, 0, out uints);
      if (d == null) return false;
      _fill(d, 0, start, end);
      return _consumed();
    }

    public bool decode3DPolyline(ref double[] points)
    {
      uint[] uints;
      double[] d = _payload(PROTO_CMD_DATA_NAMES.NEW_PLINE_5, 0, 3, out uints);
      if (d == null) return false;
      points = d;
      return _consumed();
    }

    public bool decode3DCircle(double[] first, double[] second, double[] third)
    {
      uint[] uints;
      double[] d = _payload(PROTO_CMD_DATA_NAMES.NEW_CIRCLE_6, 9, 0, out uints);
      if (d == null) return false;
      _fill(d, 0, first, second, third);
      return _consumed();
    }

    public bool decode3DPoint(double[] point)
    {
      uint[] uints;
      double[] d = _payload(PROTO_CMD_DATA_NAMES.NEW_POINT_7, 3, 0, out uints);
      if (d == null) return false;
      _fill(d, 0, point);
      return _consumed();
    }

    public bool decode3DPoints(ref double[] points)
    {
      uint[] uints;
      double[] d = _payload(PROTO_CMD_DATA_NAMES.NEW_POINTS_8, 0, 3, out uints);
      if (d == null) return false;
      points = d;
      return _consumed();
    }

    public bool decode3DPolygon(ref double[] points)
    {
      uint[] uints;
      double[] d = _payload(PROTO_CMD_DATA_NAMES.NEW_POLYGON_9, 0, 3, out uints);
      if (d == null) return false;
      points = d;
      return _consumed();
    }

    public bool decode3DSphere(double[] center, ref double radius)
    {
      uint[] uints;
      double[] d = _payload(PROTO_CMD_DATA_NAMES.NEW_SPHERE_10, 4, 0, out uints);
      if (d == null) return false;
      _fill(d, 0, center);
      radius = d[3];
      return _consumed();
    }

    public bool decode3DBox(double[] origin, double[] x, double[] y, double[] z)
    {
      uint[] uints;
      double[] d = _payload(PROTO_CMD_DATA_NAMES.NEW_BOX_11, 12, 0, out uints);
      if (d == null) return false;
      _fill(d, 0, origin, x, y, z);
      return _consumed();
    }

    public bool decode3DCylinder(double[] start, double[] end, ref double radius)
    {
      uint[] uints;
      double[] d = _payload(PROTO_CMD_DATA_NAMES.NEW_CYLINDER_12, 7, 0, out uints);
      if (d == null) return false;
      _fill(d, 0, start, end);
      radius = d[6];
      return _consumed();
    }

    public bool decode3DQuadMesh(ref double[] points, ref uint[] quads)
    {
      uint[] uints;
      double[] d = _payload(PROTO_CMD_DATA_NAMES.NEW_QUAD_MESH_13, 0, 3, out uints);
      if (d == null || uints.Length % 4 != 0) return false;
      points = d;
      quads = uints;
      return _consumed();
    }

    // Payload: the points, then the radius.
    public bool decode3DFlexTube(ref double[] points, ref double radius)
    {
      uint[] uints;
      double[] d = _payload(PROTO_CMD_DATA_NAMES.NEW_FLEX_TUBE_14, 1, 3, out uints);
      if (d == null) return false;
      points = new double[d.Length - 1];
      Array.Copy(d, points, points.Length);
      radius = d[d.Length - 1];
      return _consumed();
    }

    public bool decode3DArc(double[] start, double[] middle, double[] end)
    {
      uint[] uints;
      double[] d = _payload(PROTO_CMD_DATA_NAMES.NEW_ARC_15, 9, 0, out uints);
      if (d == null) return false;
      _fill(d, 0, start, middle, end);
      return _consumed();
    }

    public bool decode3DBend(double[] start, double[] middle, double[] end, double[] startNormal, ref double radius)
    {
      uint[] uints;
      double[] d = _payload(PROTO_CMD_DATA_NAMES.NEW_BEND_16, 13, 0, out uints);
      if (d == null) return false;
      _fill(d, 0, start, middle, end, startNormal);
      radius = d[12];
      return _consumed();
    }

    // Payload: the profile's x,y pairs, then length, origin, left, up and direction.
    public bool decode3DExtrusionBody(ref double[] profile, ref double length, double[] origin, double[] left, double[] up, double[] direction)
    {
      uint[] uints;
      double[] d = _payload(PROTO_CMD_DATA_NAMES.NEW_EXTRUSION_17, 13, 2, out uints);
      if (d == null) return false;
      int n = d.Length - 13;
      profile = new double[n];
      Array.Copy(d, profile, n);
      length = d[n];
      _fill(d, n + 1, origin, left, up, direction);
      return _consumed();
    }

    // Doubles of the waiting message if it is of kind id and holds fixedCount doubles plus a
    // multiple of step more (step 0: exactly fixedCount); null otherwise.
    private double[] _payload(PROTO_CMD_DATA_NAMES id, int fixedCount, int step, out uint[] uints)
    {
      double[] d;
      m_consumed = false;
      if (!m_syocmd_reciver->read_message(id, out d, out uints)) return null;
      if (step == 0 ? d.Length != fixedCount : d.Length < fixedCount || (d.Length - fixedCount) % step != 0) return null;
      return d;
    }

    // Copies three doubles from d into each output, in turn, starting at index at.
    private static void _fill(double[] d, int at, params double[][] outputs)
    {
      foreach (double[] output in outputs)
      {
        Array.Copy(d, at, output, 0, 3);
        at += 3;
      }
    }

    private bool _consumed()
    {
      clear_command_pipeline();
      m_consumed = true;
      return true;
    }

    #region IDisposable Support

    [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        _clear_valiable();
      }
      else
      {
        _clear_valiable();
      }
    }

    public void Dispose()
    {
      Dispose(true);
      // Cleanup has already run, so the finalizer is not needed.
      GC.SuppressFinalize(this);
    }
    #endregion

    private PRIVELORCommandReciever* m_syocmd_reciver;
    // True from a successful decode until the next decode, clear, or test_messageLoop giving 0.
    private bool m_consumed;

  }
}
