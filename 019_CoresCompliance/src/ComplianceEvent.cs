/*
 * Defines the compliance result sent to the window and the infraction rows it lists. A
 * ComplianceEvent records its category, local creation time, an info string and a list of
 * Infraction entries. ComplianceWindowViewModel keeps the latest event for each category. An
 * Infraction can be bypassed through ProviderBypassCommand, which sets Bypass and raises a
 * property change.
 */
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Cores.Compliance
{
    public class ComplianceEvent
    {
        /// <summary>
        /// Internal, so only this assembly can create events. Infractions starts as an empty list
        /// rather than null.
        /// </summary>
        internal ComplianceEvent()
        {
            Time = DateTime.Now;
            Infractions = new List<Infraction>();
        }

        public Categories Category { get; set; }

        public DateTime Time { get; set; }
        public string Info { get; set; }

        //Will be display in view
        public IList<Infraction> Infractions { get; set; }

        public enum Categories
        {
            Uncategorized,
            BcAllowedDifference,
            BcNeededOnSecondEar,
            EffectiveMaskingRules,
            EffectiveMaskingRulesSRT,
            EffectiveMaskingRulesWR,
            ExcessiveUseOfSkipSRT,
            ExcessiveUseOfSkipWR,
            ExcessiveUseOfSkipTone,
            FindOutOfComplianceValues,
            PTASRTThreshold,
            RequiredFrequencies,
            RequiredInterOctaveFrequencies,
        }
    }

    public class Infraction : PropertyChangeHelper
    {

        #region Members
        private bool m_bypass;
        #endregion

        #region Properties
        public bool Bypass
        {
            get => m_bypass;
            set => SetProperty(value, ref m_bypass);
        }

        public string Label { get; set; }
        public string Value { get; set; }
        public string Comments { get; set; } 
        /// <summary>
        /// Excluded from JSON, so serializing an infraction writes only its data properties.
        /// </summary>
        [JsonIgnore]
        public Seldavex.MvvmTools.Commands.Command ProviderBypassCommand { get; set; }
        #endregion
        #region .CTOR
        public Infraction()
        {
            ProviderBypassCommand = new Seldavex.MvvmTools.Commands.Command(ProviderBypass);
        }
        #endregion
        #region Methods
        private void ProviderBypass()
        {
            Bypass = true;
        }
        #endregion
    }
}
