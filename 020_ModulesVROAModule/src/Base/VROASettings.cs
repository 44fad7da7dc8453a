using Common.Config;
using Common.Config.Attributes;
using Common.Localization.Properties;

namespace Modules.VROAModule.Base
{
    /// <summary>
    /// Marked UserSpecific, so these values are held per user.
    /// </summary>
    [UserSpecific]
    public class VROASettings : RootSettings
    {
        public VROASettings()
        {
        }
        
        /// <summary>
        /// Length of stimulus in repetations
        /// </summary>
        [Group("VROATestSettings")]
        [Label("VRASettingsStimulusLength", typeof(Resources))]
        [View(ViewType.IncrementDecrement)]
        [AvailableValues(2, 4)]
        [EnabledBinding("DisableSettings")]
        [DoNotShow]
        public int StimulusLength
        {
            get => m_stimulusLength;
            // Goes through SetProperty like the other setters, so the view's range and value lists
            // are the only limits shown here; the setter itself accepts any int.
            set => SetProperty(value, ref m_stimulusLength);
        }

        /// <summary>
        /// Length of time the subject has to respond, follows the stimulus
        /// </summary>
        [Group("VROATestSettings")]
        [Label("VRASettingsResponseWindow", typeof(Resources))]
        [View(ViewType.Numeric, 1, 6, 1)]
        [EnabledBinding("DisableSettings")]
        [DoNotShow]
        public int ResponseWindow
        {
            get => m_responseWindow;
            set => SetProperty(value, ref m_responseWindow);
        }

        /// <summary>
        /// Percentage of non-stimulus repetations in the stimulus.
        /// These are aubible warning (short duration) tones so the user knows a stimulus is coming within 'x' seconds 
        /// </summary>
        [Group("VROATestSettings")]
        [Label("VRASettingsNonStimulusRate", typeof(Resources))]
        [View(ViewType.IncrementDecrement)]
        [AvailableValues(0, 0.1, 0.2, 0.3)]
        [EnabledBinding("DisableSettings")]
        [DoNotShow]
        public float NonStimulusRate
        {
            get => m_nonStimulusRate;
            set => SetProperty(value, ref m_nonStimulusRate);
        }
        /// <summary>
        /// Unlike the other backing fields this one has no initialiser, so the rate starts at 0,
        /// the first entry of its AvailableValues list, meaning no warning tones.
        /// </summary>
        private float m_nonStimulusRate;
        
        /// <summary>
        /// Amount of time the subject is rewarded for a correct response, in seconds
        /// </summary>
        [Group("VROATestSettings")]
        [Label("VRASettingsRewardLength", typeof(Resources))]
        [View(ViewType.Numeric, 3, 20, 1, 1, false)]
        public int RewardLength
        {
            get => m_rewardLength;
            set => SetProperty(value, ref m_rewardLength);
        }

        /// <summary>
        /// Whether the rewards are randomised or fixed
        /// </summary>
        [Group("VROATestSettings")]
        [Label("VRASettingsRewardsRandomised", typeof(Resources))]
        public bool RewardsRandomised
        {
            get => m_rewardsRandomised;
            set => SetProperty(value, ref m_rewardsRandomised);
        }

        /// <summary>
        /// Whether eeg recording automatically starts at the start of a song. Otherwise song begins once the eeg recording start is detected. 
        /// </summary>
        [Group("VROATestSettings")]
        [Label("AutoRecored_Desc")]
        public bool AutoRecord
        {
            get => m_autoRecord;
            set => SetProperty(value, ref m_autoRecord);
        }

        /// <summary>
        /// Exposed for EnabledBinding("DisableSettings") on the hidden test settings; hidden itself
        /// by DoNotShow and fixed at false, so it never changes and raises no change notification.
        /// </summary>
        [DoNotShow]
        public bool DisableSettings => false;

        /// <summary>
        /// Defaults: stimulus length 2 (first of its available values 2 and 4), response window 1
        /// (the minimum of its 1 to 6 range), reward length 5 seconds (inside 3 to 20), randomised
        /// rewards and automatic recording both on.
        /// </summary>
        private int m_stimulusLength = 2;
        private int m_responseWindow = 1;
        private int m_rewardLength = 5;
        private bool m_rewardsRandomised = true;
        private bool m_autoRecord = true;
    }
}
