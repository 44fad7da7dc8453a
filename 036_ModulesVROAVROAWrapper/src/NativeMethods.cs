/*
 * Gives the native link static entry points, each forwarding to the wrapper held in Instance. The
 * event callbacks map to a VROAEventType and return the handler's int result. The query callbacks
 * return a pointer or a value that the wrapper produces. The stimulus, reward, mode and save
 * callbacks return nothing. Open sets Instance before it registers the callbacks and starts the
 * link.
 */
namespace Modules.VROA.VROAWrapper
{
	/// <summary>
	/// The native link's functions (inherited from VROALink.LinkApi) and the callbacks this assembly registers
	/// with it. The link calls back on static functions, so each callback routes to the wrapper that is open.
	/// </summary>
	internal abstract unsafe class NativeMethods : VROALink.LinkApi
	{
		/// <summary>
		/// Shared by all callbacks and holds one wrapper at a time, so opening a second wrapper
		/// sends every callback to it instead.
		/// </summary>
		internal static VROAWrapper Instance;

		internal static int HandshakeOKCallback() { return Instance.InternalOnVroaEvent(VROAEventType.DEVICE_CONNECTED); }
		internal static int ClientAppCloseConnectionCallback() { return Instance.InternalOnVroaEvent(VROAEventType.DEVICE_DISCONNECTED); }
		internal static int NetworkErrorCallback() { return Instance.InternalOnVroaEvent(VROAEventType.DEVICE_TIMEOUT); }
		internal static int EnterTestCallback() { return Instance.InternalOnVroaEvent(VROAEventType.DEVICE_PRESS_GO); }
		internal static int ClientAppQuitTestCallback() { return Instance.InternalOnVroaEvent(VROAEventType.DEVICE_PRESS_STOP); }
		internal static int* ReportMaxTestLevelsCallback() { return Instance.InternalOnReportMaxTestLevels(); }
		internal static int* ReportAvailableTestFrequenciesCallback() { return Instance.InternalOnReportAvailableTestFrequencies(); }
		internal static int ReportTestTransducerTypeCallback() { return Instance.InternalOnReportTestTransducerType(); }
		internal static void ModeEntryCallback(int mode) { Instance.InternalOnModeEntry(mode); }
		internal static void PresentStimulusCallback(int nStimulusType, int nEar, int freqID, int nLevel, int msLen) { Instance.InternalOnPresentStimulus(nStimulusType, nEar, freqID, nLevel, msLen); }
		internal static void PresentRewardCallback(int rewardId, int msDuration) { Instance.InternalOnPresentReward(rewardId, msDuration); }
		internal static void PresentReward2MonitorsCallback(int rewardId, int msDuration, int nFlag) { Instance.InternalOnPresentReward2Monitors(rewardId, msDuration, nFlag); }
		/// <summary>
		/// The native buffers are passed through unchanged; reading them is left to the wrapper's
		/// handler.
		/// </summary>
		internal static void SaveResultsCallback(int* pLTH, int* pRTH, char* pTLog) { Instance.InternalOnSaveResults(pLTH, pRTH, pTLog); }
	}
}
