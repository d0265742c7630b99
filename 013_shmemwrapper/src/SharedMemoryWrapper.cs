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

  }
}
