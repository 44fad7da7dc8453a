/*
 * Holds the VROA test settings per user as change-notifying properties, whose attributes group,
 * label, limit and hide them in a settings view. Several fields start with non-zero defaults. Two
 * nested objects, ShownTestSettings and ScreeningSettings, are created on first read. After
 * deserialization an empty shown-tests list is refilled, and the obsolete NoSoundTrials setter
 * converts an older value into one of the NoSoundTrialsPercent steps.
 */
using System.Runtime.Serialization;
using System.Windows;
using Common.Config;
using Common.Config.Attributes;
using Common.Config.TestSettings.Common;
using Common.Interfaces.Enums;

namespace Modules.VROAModule.ViewModels.Setup
{
    [UserSpecific]
    [SettingFlags(ModuleId.VROA)]
    public class VROASettings : RootSettings
    {
        /// <summary>
        /// Signal playing length in seconds.
        /// The Signal Length is capped at 5 seconds
        /// </summary>
        private int m_signalLength;
        [Group("VROATestSettings")]
        [Label("VRASettingsStimulusLength")]
        [View(ViewType.IntText, 0, 5, 1, 1, false)]
        public int SignalLength
        {
            get => m_signalLength;
            set => SetProperty(value, ref m_signalLength, "SignalLength");
        }

        /// <summary>
        /// Starts at 1 and is hidden by DoNotShow, so it keeps that value unless set in code or
        /// loaded from stored settings.
        /// </summary>
        private int m_responseWindow = 1;
        [Group("VROATestSettings")]
        [Label("VRASettingsResponseWindow")]
        [View(ViewType.IntText, 1, 6, 1)]
        [DoNotShow]
        public int ResponseWindow
        {
            get => m_responseWindow;
            set => SetProperty(value, ref m_responseWindow, "ResponseWindow");
        }
        /// <summary>
        /// Hidden from the view and, unlike its neighbours, a plain auto-property that raises no
        /// change notification; it starts at 2.
        /// </summary>
        [DoNotShow]
        /// <summary>
        /// Delay before signal in seconds
        /// </summary>
        public int IVRASignalTime { get; set; } = 2;

        private int m_rewardLength = 5;
        [Group("VROATestSettings")]
        [Label("VRASettingsRewardLength")]
        [View(ViewType.IntText, 3, 20, 1, 1, false)]
        public int RewardLength
        {
            get => m_rewardLength;
            set => SetProperty(value, ref m_rewardLength, "RewardLength");
        }

        private int m_rewardResponseTimer = 5;
        /// <summary>
        /// Shown according to AutoRecord and EnableLogging combined by the given expression;
        /// StartTimerWithSignal uses the same rule.
        /// </summary>
        [Group("VROATestSettings")]
        [Label("VRASettingsRewardAutoTimer")]
        [View(ViewType.IntText, 3, 7, 1, 1, false)]
        [VisibilityBinding("AutoRecord", "EnableLogging", "x and y")]
        public int RewardResponseTimer
        {
            get => m_rewardResponseTimer;
            set => SetProperty(value, ref m_rewardResponseTimer, "RewardResponseTimer");
        }

        /// <summary>
        /// Defaults to on and is one of the two inputs deciding whether RewardResponseTimer and
        /// StartTimerWithSignal are shown.
        /// </summary>
        private bool m_autoRecord = true;
        [Group("VROATestSettings")]
        [Label("AutoRecored_Desc")]
        public bool AutoRecord
        {
            get => m_autoRecord;
            set => SetProperty(value, ref m_autoRecord, "AutoRecord");
        }

        private bool m_startTimerWithSignal = true;
        [Group("VROATestSettings")]
        [Label("Start Timer With Signal")]
        [VisibilityBinding("AutoRecord", "EnableLogging", "x and y")]
        public bool StartTimerWithSignal
        {
            get => m_startTimerWithSignal;
            set => SetProperty(value, ref m_startTimerWithSignal, "StartTimerWithSignal");
        }

        private bool m_enableLogging;
        [Group("Logging_Group")]
        [Label("VRASettingsEnableLogging")]
        public bool EnableLogging
        {
            get => m_enableLogging;
            set => SetProperty(value, ref m_enableLogging, "EnableLogging");
        }

        /// <summary>
        /// On by default; NoSoundTrialsPercent is shown only according to it.
        /// </summary>
        private bool m_enableNST = true;
        [Group("VROATestSettings")]
        [Label("VRASettingsNoSoundTrials")]
        public bool EnableNST
        {
            get => m_enableNST;
            set => SetProperty(value, ref m_enableNST, "EnableNST");
        }

        /// <summary>
        /// Defaults to 25, one of the dropdown choices, and is displayed through the format string
        /// as 25%.
        /// </summary>
        private int m_noSoundTrialsPercent = 25;
        [Group("VROATestSettings")]
        [VisibilityBinding("EnableNST")]
        [View(ViewType.ComboBox)]
        [AvailableValues(0, 5, 10, 15, 20, 25, 30, 40, 50)]
        [Common.Config.Attributes.Format("{0}%")]
        [Label("VRASettingsNonStimulusRate")]
        public int NoSoundTrialsPercent
        {
            get => m_noSoundTrialsPercent;
            set => SetProperty(value, ref m_noSoundTrialsPercent, "NoSoundTrialsPercent");
        }

        /// <summary>
        /// Write-only: it cannot be read back, and assigning any value only sets
        /// NoSoundTrialsPercent to the step nearest 100.0 / value.
        /// </summary>
        [System.Obsolete]
        [DoNotShow]
        public int NoSoundTrials
        {
            set
            {
                // A stored 0 is treated as 10 before mapping. This also keeps 100.0 / value from
                // being 100.0 / 0.
                if (value == 0)
                    value = 10;

                // The step list leaves out the dropdown values 0, 25 and 40. Only
                // some of the dropdown values can be produced here.
                int[] steps = { 5, 10, 15, 20, 30, 50 };
                int nearestIndex = 0;
                // The distance is measured from 100.0 / value, the percentage. For example,
                // value 4 gives 25, which is equally near 20 and 30 (distance 5), so the result
                // is 20.
                double min = System.Math.Abs(100.0 / value - steps[0]);

                // The comparison is strict, so on a tie the earlier, smaller step stays. Further
                // examples: 3 gives 33.3, nearest 30; 1 gives 100, nearest 50; 10 gives 10
                // exactly.
                for (int i = 1; i < steps.Length; i++)
                {
                    double diff = System.Math.Abs(100.0 / value - steps[i]);

                    if (diff < min)
                    {
                        min = diff;
                        nearestIndex = i;
                    }
                }
                NoSoundTrialsPercent = steps[nearestIndex];
            }
        }

        /// <summary>
        /// Shown according to EnableNST and NoSoundTrialsPercent, and is in turn an input to the
        /// visibility of MuteTalkBackOnSignal.
        /// </summary>
        private bool m_isDoubleBlind;
        [Group("VROATestSettings")]
        [Label("DoubleBlind")]
        [VisibilityBinding("EnableNST", "NoSoundTrialsPercent", "x and y")]
        public bool IsDoubleBlind
        {
            get => m_isDoubleBlind;
            set => SetProperty(value, ref m_isDoubleBlind, "IsDoubleBlind");
        }

        private bool m_muteTalkBackOnSignal;
        [Group("VROATestSettings")]
        [VisibilityBinding("IsDoubleBlind", "EnableNST", "x and y")]
        [AccessLevel(AccessLevel.Research, false)]
        public bool MuteTalkBackOnSignal
        {
            get => m_muteTalkBackOnSignal;
            set => SetProperty(value, ref m_muteTalkBackOnSignal, "MuteTalkBackOnSignal");
        }

        private ShownTestSettings m_shownTestSettings;
        [DoNotShow]
        public ShownTestSettings ShownTestSettings
        {
            // Created on first read with VROA and TraditionalVRA as arguments, so the getter never
            // returns null. The setter stores directly and raises no change notification, unlike
            // most properties here.
            get => m_shownTestSettings ?? (m_shownTestSettings =
                new ShownTestSettings(TestId.VROA, TestId.TraditionalVRA));

            set => m_shownTestSettings = value;
        }

        /// <summary>
        /// Runs after deserialization. Reading through the property first creates the object if
        /// none was stored, and an empty TestsToShow list is then refilled with VROA and
        /// TraditionalVRA.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            if (ShownTestSettings.TestsToShow.Count == 0)
            {
                ShownTestSettings.TestsToShow.AddRange(new[] { TestId.VROA, TestId.TraditionalVRA });
            }
        }

        private Rect m_logWindowPosition;
        [DoNotShow]
        public Rect LogWindowPosition
        {
            get => m_logWindowPosition;
            set => SetProperty(value, ref m_logWindowPosition, "LogWindowPosition");
        }

        private bool m_topmostLoggingWindow;
        [Group("Logging_Group")]
        [Label("On_Top_window")]
        [VisibilityBinding("EnableLogging")]
        public bool TopmostLoggingWindow
        {
            get => m_topmostLoggingWindow;
            set => SetProperty(value, ref m_topmostLoggingWindow, "TopmostLoggingWindow");
        }

        /// <summary>
        /// On by default, shown according to EnableLogging, and, like ShowOptionalResponses and
        /// MouseSetsCursor, carries the Research AccessLevel attribute.
        /// </summary>
        private bool m_loggingWindowSoftwareRendering = true;
        [Group("Logging_Group")]
        [Label("Force Software Rendering")]
        [VisibilityBinding("EnableLogging")]
        [AccessLevel(AccessLevel.Research, false)]
        public bool LoggingWindowSoftwareRendering
        {
            get => m_loggingWindowSoftwareRendering;
            set => SetProperty(value, ref m_loggingWindowSoftwareRendering, "LoggingWindowSoftwareRendering");
        }

        private bool m_showOptionalResponses;
        [Group("VROATestSettings")]
        [AccessLevel(AccessLevel.Research, false)]
        public bool ShowOptionalResponses
        {
            get => m_showOptionalResponses;
            set => SetProperty(value, ref m_showOptionalResponses, "ShowOptionalResponses");
        }

        private bool m_mouseSetsCursor;
        [Group("VROATestSettings")]
        [AccessLevel(AccessLevel.Research, false)]
        public bool MouseSetsCursor
        {
            get => m_mouseSetsCursor;
            set => SetProperty(value, ref m_mouseSetsCursor, "MouseSetsCursor");
        }

        /// <summary>
        /// Defaults to PTAMatched; the dropdown lists three orders.
        /// </summary>
        private VRARewardOrder m_rewardOrder = VRARewardOrder.PTAMatched;
        [Group("VROATestSettings")]
        [View(ViewType.ComboBox)]
        [AvailableValues(VRARewardOrder.EqualProbability, VRARewardOrder.PTAMatched, VRARewardOrder.Random)]
        [Label("VRASettingsRewardOrder")]
        public VRARewardOrder RewardOrder
        {
            get => m_rewardOrder;
            set => SetProperty(value, ref m_rewardOrder, "RewardOrder");
        }

        private VRAScreeningSettings m_screeningSettings;
        [DoNotShow]
        public VRAScreeningSettings ScreeningSettings
        {
            // Created on first read, so the getter never returns null. Unlike ShownTestSettings,
            // assignment goes through SetProperty and raises change notification.
            get => m_screeningSettings ?? (m_screeningSettings = new VRAScreeningSettings());
            set => SetProperty(value, ref m_screeningSettings, "ScreeningSettings");
        }
    }
}
