/*
 * Holds the one configurable choice for SPL meters: the selected meter's name, shown as a combo
 * box whose choices come from the SplMeterManager type.
 */
namespace Hardware.SplMeters
{
    using System.Runtime.CompilerServices;
    using Common.Config;
    using Common.Config.Attributes;

    public class SplManagerSettings : Settings
    {
        private string m_selectedSplMeterName;


        [View(ViewType.ComboBox)]
        [Label("SplMeter_Desc")]
        [AvailableValuesResolver("Hardware.SplMeters.SplMeterManager", null, "SplMeterManager.dll")]
        public string SelectedSplMeterName
        {
            get
            {
                return this.m_selectedSplMeterName;
            }
            set
            {
                this.SetProperty(value, ref this.m_selectedSplMeterName);
            }
        }

        /// <summary>
        /// Only the selected name is copied, since it is the only state this class holds.
        /// </summary>
        public override object Clone()
        {
            return new SplManagerSettings
            {
                SelectedSplMeterName = this.SelectedSplMeterName,
            };
        }
    }
}
