using System;
using Common.Data.Rem.Common;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.SelviTixUiElements.Module.ViewModels.Common;

namespace Common.SelviTixUiElements.Module.ViewModels.Rem
{
    /// <summary>
    /// One curve of a REM, LSM or HIT test drawn on a REM graph or listed in its data table.
    /// </summary>
    public interface IRemCurveViewModel : ICurveViewModel, IDisposable
    {
        BaseRemCurveData BaseRemCurveData { get; }

        Earside Earside { get; }

        string Name { get; }

        bool IsShown { get; set; }

        /// <summary>Drawn pale, e.g. a stored curve while a measurement runs.</summary>
        bool IsFaded { get; set; }

        /// <summary>The measured points are marked with dots.</summary>
        bool ShowDots { get; set; }

        /// <summary>The frequencies [Hz] of the drawn values, ascending; null when there are none.</summary>
        double[] Frequencies { get; }

        /// <summary>The drawn values [dB], one per frequency.</summary>
        double[] Levels { get; }

        /// <summary>The level [dB] of the signal the curve was measured with; null when not known.</summary>
        double? SignalLevel { get; }

        /// <summary>The measured points behind the curve; null when it has none of its own.</summary>
        ProbePoint[] DataPoints { get; }

        /// <summary>A range drawn around the curve (e.g. speech percentiles); null for none.</summary>
        RangePoint[] Range { get; }

        bool IsDashed { get; }

        /// <summary>Drawn as bars per band rather than a line.</summary>
        bool IsBins { get; set; }

        /// <summary>Name and signal level of the curve, for legends and tables.</summary>
        string ToDescription(bool shortFormat = false);
    }
}
