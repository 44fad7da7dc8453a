/*
 * Holds an equalization object beside native equalizer pointers and frees them through the dispose
 * pattern. Dispose(true) disposes the held equalization if it implements IDisposable, clears the
 * field and then calls release. Dispose(false) skips that managed object and calls only release.
 * The public Dispose runs the full path and suppresses finalization.
 */
using System;

using IReader = Common.Interfaces.Core.RemHit.IFftMeasurement;
using Device = Common.Interfaces.Hardware;


namespace Cores.RemHit
{
public partial class EqualizationCalculator : Common.Interfaces.Core.Common.IEqualizationCalculator, System.IDisposable
{
  #region Variables

  private unsafe CPixEqualizer* m_equalizerFilter;
  private unsafe CPixEqualizer.CEqData* m_eqData;

  private Common.Interfaces.Core.Common.IEqualization m_equalization;

  #endregion

  #region Construction / Destruction

  public unsafe EqualizationCalculator()
  {
      m_equalizerFilter = null;
      m_eqData = null;
  }

  private void releaseImpl()
  {
      if(m_equalization != null) {
          System.IDisposable disposable = m_equalization as System.IDisposable;
          if(disposable != null) {
              disposable.Dispose();
          }

          // Clearing the field means a repeated Dispose does not dispose the same object twice.
          m_equalization = null;
      }
      release();
  }

  #endregion

  #region Properties

  public Common.Interfaces.Core.Common.IEqualization Equalization
  {
      get
      {
          return m_equalization;
      }
  }


  #endregion

  #region Methods

  [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions()]
  protected virtual void Dispose(
                [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
  {
      if(disposing) {
          releaseImpl();
      }
      else {
          // Managed references are not touched on this path.
          release();
      }
  }


  #endregion

  #region IDisposable member

  public void Dispose()
  {
      Dispose(true);
      // Finalization is suppressed because cleanup has already run.
      System.GC.SuppressFinalize(this);
      System.GC.KeepAlive(this);
  }

  #endregion IDisposable member
}

} //namespace Cores.RemHit
