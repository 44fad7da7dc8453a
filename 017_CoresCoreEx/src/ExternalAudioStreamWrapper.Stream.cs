using System;
using System.Runtime.InteropServices;
using Common.Interfaces.Core.Common;

namespace Cores.CoreEx
{
  /// <summary>
  /// Rest of ExternalAudioStreamWrapper: an engine producer that plays what an
  /// IExternalAudioStream delivers. The engine asks for data through a callback on the root,
  /// which holds the wrapper for the native side.
  /// </summary>
  public partial class ExternalAudioStreamWrapper
  {
    private ReadCallback m_readCallback;
    private GCHandle m_readCallbackHandle;

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private unsafe delegate int ReadCallback(byte* buffer, int size);

    public unsafe ExternalAudioStreamWrapper(IExternalAudioStream externalStream)
    {
      m_externalStream = externalStream;

      externalStream.GetAudioFormat(out var samplesPerSecond, out var channels, out var bitsPerSample, out var isFloat);
      m_pFormat = CPixAudioFormat.Create(samplesPerSecond, channels, bitsPerSample, isFloat);

      m_readCallback = Read;
      m_readCallbackHandle = GCHandle.Alloc(m_readCallback);
      m_gcWrappper = ExternalAudioStreamWrapperRoot.Create(Marshal.GetFunctionPointerForDelegate(m_readCallback));
      m_producer = CPixExternalStreamProducer.Create(CPixAudio.getContext(), m_pFormat, m_gcWrappper);
    }

    /// <summary>
    /// Copies the next block of the stream into the engine's buffer and tells how much came.
    /// </summary>
    private unsafe int Read(byte* buffer, int size)
    {
      var data = m_externalStream.GetStream(size);
      var count = data == null ? 0 : Math.Min(size, data.Length);
      Marshal.Copy(data ?? new byte[0], 0, (IntPtr)buffer, count);
      return count;
    }

    private unsafe void FreeResources()
    {
      CAudCoreCalls.Delete(m_producer);
      m_producer = null;
      CAudCoreCalls.Delete(m_gcWrappper);
      m_gcWrappper = null;
      CAudCoreCalls.Delete(m_pFormat);
      m_pFormat = null;

      if (m_readCallbackHandle.IsAllocated)
      {
        m_readCallbackHandle.Free();
      }

      GC.KeepAlive(this);
    }
  }
}
