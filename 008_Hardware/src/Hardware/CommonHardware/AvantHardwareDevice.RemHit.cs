using System;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Hardware;

namespace Hardware.CommonHardware
{
	/// <summary>
	/// The calibrations and the REM/HIT test pieces of a device with REM hardware (AWRC, ONE): made
	/// when it opens (<see cref="OpenRemHit"/>) and served by <see cref="TryGetRemHitInterface{T}"/>.
	/// </summary>
	public abstract partial class AvantHardwareDevice
	{
		protected AudiometerEpromStorage m_epromStorage;

		protected IRemHitCalibration m_remCalibration;

		protected IRemProbeStateMonitor m_remProbeStateMonitor;

		protected IPlaybackControl m_playbackControl;

		protected IFftControl m_fftControl;

		private IProbeResponseCalibrator m_probeResponseCalibrator;

		private ISpeakerCalibrationManager m_speakerCalibrationManager;

		/// <summary>
		/// Makes, each once, the EEPROM calibration (loaded), the REM calibration (from the device's
		/// product data) and the FFT pipeline (<paramref name="createFftControl"/>) of the REM/HIT
		/// tests of the opened device.
		/// </summary>
		protected unsafe void OpenRemHit(CModeSwitch* modeSwitch, Func<IFftControl> createFftControl)
		{
			if (m_epromStorage == null)
			{
				m_epromStorage = new AudiometerEpromStorage(m_hardware, modeSwitch, 0);
				m_epromStorage.Load();
			}
			if (m_remCalibration == null)
			{
				m_remCalibration = new RemCalibration(m_hardware, modeSwitch, 0);
			}
			if (m_fftControl == null)
			{
				m_fftControl = createFftControl();
			}
		}

		private IPlaybackControl PlaybackControl => m_playbackControl ?? (m_playbackControl = new Cores.CoreEx.PlaybackControl((IRoutedHardwareDevice)this, IntPtr.Zero, false));

		/// <summary>
		/// The pieces of <see cref="OpenRemHit"/> (null before the device opened); the REM calibration
		/// (read through the device's session, so a module has it before it opens the device), the
		/// playback control (the signals, which opens the device when activated), the speaker
		/// calibrations and the probe response calibrator (once there is an FFT pipeline) are made on
		/// first use. No REM probe state monitor: the tree has no link to the probes. False for any
		/// other interface.
		/// </summary>
		protected unsafe bool TryGetRemHitInterface<T>(out T result) where T : class
		{
			object value;
			if (typeof(T) == typeof(IAudiometerCalibrationStorage))
			{
				value = m_epromStorage;
			}
			else if (typeof(T) == typeof(IRemHitCalibration))
			{
				value = m_remCalibration ?? (m_remCalibration = new RemCalibration(m_hardware, ModeSwitch, 0));
			}
			else if (typeof(T) == typeof(IPlaybackControl))
			{
				value = PlaybackControl;
			}
			else if (typeof(T) == typeof(IFftControl))
			{
				value = m_fftControl;
			}
			else if (typeof(T) == typeof(ISpeakerCalibrationManager))
			{
				value = m_speakerCalibrationManager ?? (m_speakerCalibrationManager = new Cores.Core.RemHit.SpeakerCalibrationManager(Cores.Core.RemHit.SpeakerCalibrationManager.DefaultPath));
			}
			else if (typeof(T) == typeof(IProbeResponseCalibrator) && m_fftControl != null)
			{
				value = m_probeResponseCalibrator ?? (m_probeResponseCalibrator = new Cores.RemHit.ProbeResponseCalibrator(m_fftControl, PlaybackControl));
			}
			else if (typeof(T) == typeof(IRemProbeStateMonitor))
			{
				value = m_remProbeStateMonitor;
			}
			else
			{
				result = null;
				return false;
			}
			result = value as T;
			return true;
		}
	}
}
