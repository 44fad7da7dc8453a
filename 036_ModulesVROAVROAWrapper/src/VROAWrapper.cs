/*
 * Connects a host application to an external VROA test engine, reached through NativeMethods, by
 * holding test settings and translating engine notifications into .NET events. Callers set
 * transducer type, maximum levels and available frequencies through write-only properties. The
 * maximum levels and frequency flags are kept in unmanaged buffers, so pointers to them can be
 * handed back as-is by the InternalOnReport methods. The other InternalOn methods convert raw
 * arguments, such as frequency indices and native pointers, into managed values and pass them to
 * the matching raise_ method. Those methods invoke the public events. Dispose calls Close and then
 * frees both buffers.
 */
using System;
using System.Runtime.InteropServices;

namespace Modules.VROA.VROAWrapper
{
	public enum VROAEventType
	{
		UNKNOWN,
		DEVICE_CONNECTED,
		DEVICE_DISCONNECTED,
		DEVICE_TIMEOUT,
		DEVICE_PRESS_GO,
		DEVICE_PRESS_STOP,
		TEST_MODE_STATUS_CHANGED
	}

	public enum VROAModeType
	{
		Manual,
		Screening,
		Automatic
	}

	public enum VROATransducerType
	{
		Inserts,
		FF,
		BC,
		Headphone
	}

	public enum VROAStimulusType
	{
		PureTone,
		Warble,
		NBN
	}

	/// <summary>
	/// The handler's return value is passed back by raise_VROAEvent. When nobody subscribes, the
	/// result is 0.
	/// </summary>
	public delegate int VROAEventDelegate(VROAEventType e, int param);
	public delegate void VROAPresentStimulusDelegate(VROAStimulusType stimulusType, int ear, int frequency, int level, int msDuration);
	public delegate void VROAPresentRewardDelegate(int rewardId, int msDuration);
	public delegate void VROAPresentReward2MonitorsDelegate(int rewardId, int msDuration, int nFlag);
	public delegate void VROASaveResultsDelegate(int[] leftThresholds, int[] rightThresholds, string log);

	public partial class VROAWrapper : IDisposable
	{
		/// <summary>
		/// When false, QuitTest silently does nothing, while SaveResults and AssertIsOpen throw.
		/// </summary>
		private bool m_isOpen;
		private int[] m_frequencies;
		private VROATransducerType m_transducerType;
		/// <summary>
		/// Holds 8 ints, one maximum level per entry of m_frequencies. A raw pointer to it is
		/// returned by InternalOnReportMaxTestLevels, so it stays at a fixed address until Cleanup
		/// frees it.
		/// </summary>
		private unsafe int* m_maxLevels;
		/// <summary>
		/// Holds 16 ints, each 1 or 0, as written by AvailableTestFrequencies.
		/// </summary>
		private unsafe int* m_testFrequencies;
		private IntPtr m_hWnd;

		public unsafe VROAWrapper()
		{
			m_isOpen = false;
			// AllocHGlobal does not zero memory, so both buffers hold undefined values until
			// MaxTestLevels and AvailableTestFrequencies are set.
			m_maxLevels = (int*)Marshal.AllocHGlobal(8 * sizeof(int)).ToPointer();
			m_testFrequencies = (int*)Marshal.AllocHGlobal(16 * sizeof(int)).ToPointer();

			// The order matters because InternalOnPresentStimulus maps a frequency index to Hz
			// through this array: index 2 gives 1000 and index 7 gives 8000.
			int[] frequencies = new int[] {250, 500, 1000, 1500, 2000, 3000, 4000, 8000};
			m_frequencies = frequencies;
		}

		public bool IsOpen
		{
			get
			{
				return m_isOpen;
			}
		}

		public void QuitTest()
		{
			if (m_isOpen)
				NativeMethods.QuitTestByHost();
		}

		public void SaveResults()
		{
			if (!m_isOpen)
				throw new Exception("VROA is not initialized");

			NativeMethods.SaveVROAResults();
		}

		public int[] Frequencies
		{
			get
			{
				return m_frequencies;
			}
		}

		public VROATransducerType TransducerType
		{
			set
			{
				// The check relies on the declared enum order Inserts..Headphone, so a cast value
				// outside 0..3, such as (VROATransducerType)4, throws.
				if (value >= VROATransducerType.Inserts && value <= VROATransducerType.Headphone)
					m_transducerType = value;
				else
					throw new Exception("Invalid Transducer type");
			}
		}

		public unsafe int[] MaxTestLevels
		{
			set
			{
				// Exactly 8 values are required. A null array or one of another length throws and
				// leaves the buffer untouched.
				if (value != null && value.Length == 8)
					for (int i = 0; i < value.Length; ++i)
						m_maxLevels[i] = value[i];
				else
					throw new Exception("Invalid Maximium Test Levels");
			}
		}

		public unsafe bool[] AvailableTestFrequencies
		{
			set
			{
				// Each flag is stored as an int: true becomes 1 and false becomes 0.
				if (value != null && value.Length == 16)
					for (int i = 0; i < value.Length; ++i)
						m_testFrequencies[i] = value[i] ? 1 : 0;
				else
					throw new Exception("Invalid Available Test Frequencies");
			}
		}

		public bool BinauralFFConvention
		{
			set
			{
				NativeMethods.SetFFConvention(value ? 1 : 0);
			}
		}

		public bool PatientStatus
		{
			set
			{
				NativeMethods.SetPatientStatus(value ? 1 : 0);
			}
		}

		public int StimulusOnsetDelay
		{
			set
			{
				NativeMethods.SetStimOnsetDelay(value);
			}
		}

		public virtual event VROAEventDelegate VROAEvent;
		public virtual event VROAPresentStimulusDelegate VROAPresentStimulus;
		public virtual event VROAPresentRewardDelegate VROAPresentReward;
		public virtual event VROAPresentReward2MonitorsDelegate VROAPresentReward2Monitors;
		public virtual event VROASaveResultsDelegate VROASaveResults;

		protected virtual int raise_VROAEvent(VROAEventType e, int param)
		{
			// Copying the event to a local first means a handler removed between the null check
			// and the call cannot cause a NullReferenceException.
			VROAEventDelegate handler = VROAEvent;
			if (handler != null)
				return handler(e, param);
			return 0;
		}

		protected virtual void raise_VROAPresentStimulus(VROAStimulusType stimulusType, int ear, int frequency, int level, int msDuration)
		{
			VROAPresentStimulusDelegate handler = VROAPresentStimulus;
			if (handler != null)
				handler(stimulusType, ear, frequency, level, msDuration);
		}

		protected virtual void raise_VROAPresentReward(int rewardId, int msDuration)
		{
			VROAPresentRewardDelegate handler = VROAPresentReward;
			if (handler != null)
				handler(rewardId, msDuration);
		}

		protected virtual void raise_VROAPresentReward2Monitors(int rewardId, int msDuration, int nFlag)
		{
			VROAPresentReward2MonitorsDelegate handler = VROAPresentReward2Monitors;
			if (handler != null)
				handler(rewardId, msDuration, nFlag);
		}

		protected virtual void raise_VROASaveResults(int[] leftThresholds, int[] rightThresholds, string log)
		{
			VROASaveResultsDelegate handler = VROASaveResults;
			if (handler != null)
				handler(leftThresholds, rightThresholds, log);
		}

		private unsafe void RegisterCallbacks()
		{
			NativeMethods.RegisterCallbackOnHandshakeOK(NativeMethods.HandshakeOKCallback);
			NativeMethods.RegisterCallbackOnClientAppCloseConnection(NativeMethods.ClientAppCloseConnectionCallback);
			NativeMethods.RegisterCallbackOnNetworkError(NativeMethods.NetworkErrorCallback);
			NativeMethods.RegisterCallbackOnEnterTest(NativeMethods.EnterTestCallback);
			NativeMethods.RegisterCallbackOnClientAppQuitTest(NativeMethods.ClientAppQuitTestCallback);
			NativeMethods.RegisterCallbackOnReportMaxTestLevels(NativeMethods.ReportMaxTestLevelsCallback);
			NativeMethods.RegisterCallbackOnReportAvailableTestFrequencies(NativeMethods.ReportAvailableTestFrequenciesCallback);
			NativeMethods.RegisterCallbackOnReportTestTransducerType(NativeMethods.ReportTestTransducerTypeCallback);
			NativeMethods.RegisterCallbackOnModeEntry(NativeMethods.ModeEntryCallback);
			NativeMethods.RegisterCallbackOnPresentStimulus(NativeMethods.PresentStimulusCallback);
			NativeMethods.RegisterCallbackOnPresentReward(NativeMethods.PresentRewardCallback);
			NativeMethods.RegisterCallbackOnPresentReward2Monitors(NativeMethods.PresentReward2MonitorsCallback);
			NativeMethods.RegisterCallbackOnSaveResults(NativeMethods.SaveResultsCallback);
		}

		private void AssertIsOpen()
		{
			if (!m_isOpen)
				throw new Exception("VROA is not initialized");
		}

		private void DestroyHostWindow()
		{
			// A zero handle means there is no window. Resetting to IntPtr.Zero after destroying
			// makes a repeated call do nothing.
			if (m_hWnd.ToInt32() != 0)
			{
				NativeMethods.DestroyWindow(m_hWnd.ToInt32());
				m_hWnd = IntPtr.Zero;
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// Cleanup runs whether or not disposing is true.
			Cleanup();
		}

		private unsafe void Cleanup()
		{
			// Close runs before the buffers are freed. Nulling each pointer after FreeHGlobal
			// makes a second Dispose skip the free.
			Close();

			if (m_maxLevels != null)
			{
				Marshal.FreeHGlobal((IntPtr)m_maxLevels);
				m_maxLevels = null;
			}

			if (m_testFrequencies != null)
			{
				Marshal.FreeHGlobal((IntPtr)m_testFrequencies);
				m_testFrequencies = null;
			}
		}

		#endregion

		public int InternalOnVroaEvent(VROAEventType vroaEvent)
		{
			return raise_VROAEvent(vroaEvent, 0);
		}

		public unsafe int* InternalOnReportMaxTestLevels()
		{
			// The pointer stays valid only until Cleanup frees the buffer.
			return m_maxLevels;
		}

		public unsafe int* InternalOnReportAvailableTestFrequencies()
		{
			return m_testFrequencies;
		}

		public int InternalOnReportTestTransducerType()
		{
			return (int)m_transducerType;
		}

		public void InternalOnModeEntry(int mode)
		{
			// The raw mode value is carried as the event's param, so subscribers must interpret it
			// themselves.
			raise_VROAEvent(VROAEventType.TEST_MODE_STATUS_CHANGED, mode);
		}

		public void InternalOnPresentStimulus(int nStimulusType, int nEar, int freqID, int nLevel, int msLen)
		{
			// freqID indexes m_frequencies, so any value outside 0..7 throws
			// IndexOutOfRangeException. nStimulusType is cast without a check: 0 is PureTone, 1 is
			// Warble and 2 is NBN.
			raise_VROAPresentStimulus((VROAStimulusType)nStimulusType, nEar, m_frequencies[freqID], nLevel, msLen);
		}

		public void InternalOnPresentReward(int rewardId, int msDuratiuon)
		{
			raise_VROAPresentReward(rewardId, msDuratiuon);
		}

		public void InternalOnPresentReward2Monitors(int rewardId, int msDuration, int nFlag)
		{
			raise_VROAPresentReward2Monitors(rewardId, msDuration, nFlag);
		}

		public unsafe void InternalOnSaveResults(int* pLTH, int* pRTH, char* pTLog)
		{
			// Eight thresholds per ear are copied into managed arrays, so handlers never hold the
			// incoming pointers. Both pointers must address at least 8 ints.
			int[] leftThresholds = new int[8], rightThresholds = new int[8];
			for (int i = 0; i < 8; i++) {
				leftThresholds[i] = pLTH[i];
				rightThresholds[i] = pRTH[i];
			}
			// new string(char*) reads UTF-16 characters up to the first null character.
			raise_VROASaveResults(leftThresholds, rightThresholds, new string(pTLog));
		}
	}
}
