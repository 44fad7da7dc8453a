using System;
using System.Collections.Generic;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;
using Common.SelviTixUiElements.Module.ViewModels.Common;

namespace Common.SelviTixUiElements.Module.ViewModels.Rem
{
    /// <summary>
    /// A prescription target of one ear at one input level, drawn on a REM or HIT graph.
    /// </summary>
    public interface ITargetCurveViewModel : ICurveViewModel, IDisposable
    {
        FittingCurveType FittingCurveType { get; }

        Earside Earside { get; }

        /// <summary>Input level [dB SPL] the target is for.</summary>
        int InputLevel { get; set; }

        bool IsShown { get; set; }

        /// <summary>Hidden whatever IsShown says, e.g. while the test is not active.</summary>
        bool IsSuppressed { get; set; }

        /// <summary>Drawn as a speech-o-gram band rather than a line.</summary>
        bool IsSpeechOGram { get; set; }

        /// <summary>Half width [dB] of the band where the prescription gives no range.</summary>
        int DefaultSpeechOGramOffset { get; set; }

        /// <summary>Whether the calculator gave a target.</summary>
        bool IsCalculated { get; }

        /// <summary>The target's values [dB]; null when not calculated.</summary>
        IEnumerable<double> Levels { get; }

        IList<FittingPoint> Target { get; }

        /// <summary>The target as frequency/gain points; null when not calculated.</summary>
        IList<GainPoint> MakePoints();

        /// <summary>Asks the calculator again.</summary>
        void Update();
    }
}
