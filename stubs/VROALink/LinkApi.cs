// Stand-in for the native VROA link library (the C API that the VROA wrapper drives: a link on a TCP port
// to the external VROA controller application, which calls back for events, stimuli, rewards and results).
// It opens no port and no window. No controller application ever connects, so by default it behaves as
// "no device connected": nothing calls back unless a test invokes one of the registered callbacks itself.
namespace VROALink
{
    public delegate int EventCallback();
    public unsafe delegate int* ReportBufferCallback();
    public delegate int ReportValueCallback();
    public delegate void ModeEntryCallback(int mode);
    public delegate void PresentStimulusCallback(int nStimulusType, int nEar, int freqID, int nLevel, int msLen);
    public delegate void PresentRewardCallback(int rewardId, int msDuration);
    public delegate void PresentReward2MonitorsCallback(int rewardId, int msDuration, int nFlag);
    public unsafe delegate void SaveResultsCallback(int* pLTH, int* pRTH, char* pTLog);

    /// <summary>
    /// The link's functions as static members. The registered callbacks are kept in the public fields, where
    /// the link (here: a test standing for the controller application) calls them.
    /// </summary>
    public abstract class LinkApi
    {
        private static int s_lastWindow;

        public static EventCallback OnHandshakeOK, OnClientAppCloseConnection, OnNetworkError, OnEnterTest, OnClientAppQuitTest;
        public static ReportBufferCallback OnReportMaxTestLevels, OnReportAvailableTestFrequencies;
        public static ReportValueCallback OnReportTestTransducerType;
        public static ModeEntryCallback OnModeEntry;
        public static PresentStimulusCallback OnPresentStimulus;
        public static PresentRewardCallback OnPresentReward;
        public static PresentReward2MonitorsCallback OnPresentReward2Monitors;
        public static SaveResultsCallback OnSaveResults;

        /// <summary>
        /// Starts the link on the port and returns the handle of its message window under the parent, 0 when it
        /// cannot start. The stand-in only hands out a new handle; no client ever connects to it.
        /// </summary>
        public static int InitVROA(int hWndParent, ushort port)
        {
            return ++s_lastWindow;
        }

        public static void CloseVROA() { }

        /// <summary>Destroys the link's message window that InitVROA handed out.</summary>
        public static void DestroyWindow(int hWnd) { }

        // Requests and parameters for the controller application: with none connected there is nobody to tell.
        public static void QuitTestByHost() { }
        public static void SaveVROAResults() { }
        public static void SetFFConvention(int convention) { }
        public static void SetPatientStatus(int status) { }
        public static void SetStimOnsetDelay(int msDelay) { }
        public static void SetRewardsTitles(string titles) { }

        public static void RegisterCallbackOnHandshakeOK(EventCallback callback) { OnHandshakeOK = callback; }
        public static void RegisterCallbackOnClientAppCloseConnection(EventCallback callback) { OnClientAppCloseConnection = callback; }
        public static void RegisterCallbackOnNetworkError(EventCallback callback) { OnNetworkError = callback; }
        public static void RegisterCallbackOnEnterTest(EventCallback callback) { OnEnterTest = callback; }
        public static void RegisterCallbackOnClientAppQuitTest(EventCallback callback) { OnClientAppQuitTest = callback; }
        public static void RegisterCallbackOnReportMaxTestLevels(ReportBufferCallback callback) { OnReportMaxTestLevels = callback; }
        public static void RegisterCallbackOnReportAvailableTestFrequencies(ReportBufferCallback callback) { OnReportAvailableTestFrequencies = callback; }
        public static void RegisterCallbackOnReportTestTransducerType(ReportValueCallback callback) { OnReportTestTransducerType = callback; }
        public static void RegisterCallbackOnModeEntry(ModeEntryCallback callback) { OnModeEntry = callback; }
        public static void RegisterCallbackOnPresentStimulus(PresentStimulusCallback callback) { OnPresentStimulus = callback; }
        public static void RegisterCallbackOnPresentReward(PresentRewardCallback callback) { OnPresentReward = callback; }
        public static void RegisterCallbackOnPresentReward2Monitors(PresentReward2MonitorsCallback callback) { OnPresentReward2Monitors = callback; }
        public static void RegisterCallbackOnSaveResults(SaveResultsCallback callback) { OnSaveResults = callback; }
    }
}
