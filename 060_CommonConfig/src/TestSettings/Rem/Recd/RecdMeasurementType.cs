/*
 * Defines the measurement types Insert and HearingAid, with Undefined as -1, an IsInsert shortcut,
 * and RecdSettings. In RecdSettings, StoreCouplerData is only enabled while MeasurementType is
 * Insert. The MeasurementType setter therefore raises change notifications for both itself and
 * CanStoreCouplerData, and then re-pushes the coupler flag.
 */
using Common.Config.Attributes;

namespace Common.Config.TestSettings.Rem.Recd
{
    public enum RecdMeasurementType
    {
        Undefined = -1,
        Insert = 0,
        HearingAid = 1
    }

    public static class RecdMeasurementTypeExtensions
    {
        public static bool IsInsert(this RecdMeasurementType type) => type == RecdMeasurementType.Insert;
    }

    public class RecdSettings : Settings
    {
        private global::Common.Interfaces.Enums.OutputType m_insertOutputType = global::Common.Interfaces.Enums.OutputType.AC1;
        /// <summary>The output the insert phone of an insert RECD is on.</summary>
        public global::Common.Interfaces.Enums.OutputType InsertOutputType
        {
            get { return m_insertOutputType; }
            set { SetProperty(value, ref m_insertOutputType, nameof(InsertOutputType)); }
        }

        private RecdMeasurementType m_measurementType = RecdMeasurementType.Insert;
        [Label("RecdSoundSource_Desc")]
        [AccessLevel(global::Common.Interfaces.Enums.AccessLevel.Technician)]
        [ExcludedValues(RecdMeasurementType.Undefined)]
        public RecdMeasurementType MeasurementType
        {
            get
            {
                return m_measurementType;
            }
            set
            {
                // Returns early on an unchanged value, so no notifications fire.
                if (value == m_measurementType)
                {
                    return;
                }
                m_measurementType = value;
                OnPropertyChanged(nameof(MeasurementType));
                OnPropertyChanged(nameof(CanStoreCouplerData));
                // When switching to Insert, the flag is set to its opposite and then back, so true
                // becomes false and then true again. The stored value ends up unchanged, but two
                // differing values pass through SetProperty, so its change handling runs for
                // StoreCouplerData.
                if (CanStoreCouplerData)
                {
                    StoreCouplerData = !m_storeCouplerData;
                    StoreCouplerData = !m_storeCouplerData;
                }
            }
        }

        private bool m_storeCouplerData = true;
        [Label("RecdStoreCouplerData_Desc")]
        [AccessLevel(global::Common.Interfaces.Enums.AccessLevel.Technician)]
        [EnabledBinding(nameof(CanStoreCouplerData))]
        public bool StoreCouplerData
        {
            get
            {
                return m_storeCouplerData;
            }
            set
            {
                SetProperty(value, ref m_storeCouplerData);
            }
        }

        [DoNotShow]
        [Newtonsoft.Json.JsonIgnore]
        public bool CanStoreCouplerData
        {
            get
            {
                // True only for Insert; HearingAid and Undefined both disable coupler storage.
                // JsonIgnore keeps this derived value out of the stored JSON.
                return m_measurementType == RecdMeasurementType.Insert;
            }
        }

    }
}
