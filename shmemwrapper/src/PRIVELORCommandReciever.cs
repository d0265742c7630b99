using System;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Threading;

namespace shmemwrapper
{
  // The receiving end of the channel (layout in SharedMemoryLayout). It lives in unmanaged memory,
  // so it holds the map and its view through GCHandles.
  public unsafe struct PRIVELORCommandReciever
  {
    private IntPtr m_file;
    private IntPtr m_view;

    // Opens or creates the shared memory and returns this receiver.
    public PRIVELORCommandReciever* sys_mem_map_com_recv()
    {
      m_view = IntPtr.Zero;
      m_file = GCHandle.ToIntPtr(GCHandle.Alloc(SharedMemoryLayout.Open()));
      fixed (PRIVELORCommandReciever* self = &this) return self;
    }

    public void viewMemory()
    {
      if (m_view == IntPtr.Zero)
        m_view = GCHandle.ToIntPtr(GCHandle.Alloc(((MemoryMappedFile)GCHandle.FromIntPtr(m_file).Target).CreateViewAccessor()));
    }

    public void unviewMemory()
    {
      if (m_view != IntPtr.Zero)
      {
        GCHandle view = GCHandle.FromIntPtr(m_view);
        ((MemoryMappedViewAccessor)view.Target).Dispose();
        view.Free();
        m_view = IntPtr.Zero;
      }
    }

    public void release()
    {
      if (m_file != IntPtr.Zero)
      {
        GCHandle file = GCHandle.FromIntPtr(m_file);
        ((MemoryMappedFile)file.Target).Dispose();
        file.Free();
        m_file = IntPtr.Zero;
      }
    }

    private MemoryMappedViewAccessor view()
    {
      return m_view == IntPtr.Zero ? null : (MemoryMappedViewAccessor)GCHandle.FromIntPtr(m_view).Target;
    }

    // Id of the waiting message; 0 when none waits or the memory is not viewed.
    public int waiting_message()
    {
      MemoryMappedViewAccessor v = view();
      if (v == null || v.ReadInt32(SharedMemoryLayout.WaitingOffset) == 0)
        return 0;
      Thread.MemoryBarrier();
      return v.ReadInt32(SharedMemoryLayout.IdOffset);
    }

    // Payload of the waiting message when it is of kind id; consumes nothing.
    public bool read_message(PROTO_CMD_DATA_NAMES id, out double[] doubles, out uint[] uints)
    {
      doubles = null;
      uints = null;
      if (waiting_message() != (int)id)
        return false;
      MemoryMappedViewAccessor v = view();
      doubles = new double[v.ReadInt32(SharedMemoryLayout.DoubleCountOffset)];
      uints = new uint[v.ReadInt32(SharedMemoryLayout.UintCountOffset)];
      v.ReadArray(SharedMemoryLayout.PayloadOffset, doubles, 0, doubles.Length);
      v.ReadArray(SharedMemoryLayout.PayloadOffset + 8L * doubles.Length, uints, 0, uints.Length);
      return true;
    }

    // Drops the waiting message, if any.
    public void clear_message()
    {
      MemoryMappedViewAccessor v = view();
      if (v != null)
        v.Write(SharedMemoryLayout.WaitingOffset, 0);
    }
  }
}
