using System;
using Common.Data.Rem.Common;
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

        /// <summary>The curve's values [Hz, dB] as drawn, in order of frequency.</summary>
        System.Collections.Generic.IList<System.Windows.Point> Points { get; }
    }
}
