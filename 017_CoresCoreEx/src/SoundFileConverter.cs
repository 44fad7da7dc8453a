/*
 * Owns at most one native MediaFileDecompressor pointer. Abort asks it to stop if present, and
 * Dispose deletes it through CPixAudio.delete and nulls the field, so a later Dispose or Abort
 * finds null and does nothing.
 */
using System;


namespace Cores.CoreEx
{
  public class SoundFileConverter : IDisposable
  {
    private unsafe MediaFileDecompressor* m_decompressor;

    private void ReleaseObject()
    {
      Release();
    }

    private unsafe void Release()
    {
      if (m_decompressor != null)
      {
        CPixAudio.delete(m_decompressor);
        m_decompressor = null;
      }
    }

    public unsafe void Abort()
    {
      if (m_decompressor != null)
      {
        m_decompressor->Stop();
      }

      System.GC.KeepAlive(this);
    }


    public unsafe SoundFileConverter()
    {
      m_decompressor = null;
    }

    protected virtual void Dispose(bool disposing)
    {
      Release();
    }

    public void Dispose()
    {
      Dispose(true);
      System.GC.SuppressFinalize(this);
    }
  }
}
