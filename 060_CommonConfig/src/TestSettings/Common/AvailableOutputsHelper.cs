/*
 * Supplies the lists of output choices used by settings, taken from the active hardware's device
 * or, when no hardware is available, from fixed OutputType fallbacks. Setting Hardware overrides
 * the hardware manager's choice; while the override is null, every read of Hardware resolves the
 * active hardware again. Each property builds a new list on every read, so the WithUndefined
 * variants can insert None at the front without changing any other caller's list.
 */
using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.SuiteTools;

namespace Common.Config.TestSettings.Common
{
    public static class AvailableOutputsHelper
    {
        private static IHardware m_hardware;
        /// <summary>
        /// Yields null when no IHardwareManager is resolved, which sends each list property to its
        /// fixed fallback.
        /// </summary>
        private static IHardware GetDefaultHardware() => SuiteProps.Resolve<IHardwareManager>()?.GetActiveHardware();

        #region --- Properties ---

        public static IHardware Hardware
        {
            // Assigning null clears the override, so later reads go back to the hardware manager.
            get { return m_hardware ?? GetDefaultHardware(); }
            set { m_hardware = value; }
        }

        public static IList<object> AvailableOutputs
        {
            // Cast to object lets device outputs and the fallback OutputType values share one list
            // type.
            get { return Hardware?.Device.Outputs.Cast<object>().ToList() ?? new List<object> { OutputType.AC1, OutputType.AC2, OutputType.FFAmp, OutputType.FF }; }
        }

        public static IList<object> TransducerOutputs
        {
            get { return Hardware?.Device.Outputs.Where(o => o.IsTransducer()).Cast<object>().ToList() ?? new List<object> { OutputType.AC1, OutputType.AC2, OutputType.FFAmp, OutputType.FF }; }
        }

        public static IList<object> AirOutputs
        {
            get { return Hardware?.Device.Outputs.Where(o => o.IsAir()).Cast<object>().ToList() ?? new List<object> { OutputType.AC2, OutputType.FF }; }
        }

        public static IList<object> FfOutputs
        {
            get { return Hardware?.Device.Outputs.Where(o => o.IsFF()).Cast<object>().ToList() ?? new List<object> { OutputType.FF }; }
        }

        public static IList<object> PlaybackOutputs
        {
            get { return Hardware?.Device.Outputs.Where(o => o.IsPlayback()).Cast<object>().ToList() ?? new List<object> { OutputType.AC2, OutputType.FF }; }
        }

        public static IList<object> OutputsWithUndefined
        {
            get
            {
                var list = AvailableOutputs;
                // Inserting is harmless because AvailableOutputs returns a new list each time;
                // with no hardware the result is None, AC1, AC2, FFAmp, FF.
                list.Insert(0, OutputType.None);
                return list;
            }
        }

        public static IList<object> TransducerOutputsWithUndefined
        {
            get
            {
                var list = TransducerOutputs;
                list.Insert(0, OutputType.None);
                return list;
            }
        }

        #endregion //Properties
    }
}
