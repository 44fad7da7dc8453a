using System.Linq;
using Common.Data.Hit.InputOutput;
using Common.Interfaces.Enums;

namespace Common.SelviTixUiElements.Module.ViewModels.Hit.InputOutput
{
    /// <summary>
    /// A curve of the HIT input/output test at one frequency: output level [dB SPL] (Y) over input
    /// level [dB SPL] (X), in the measurement's colour or its ear's.
    /// </summary>
    public class InputOutputCurveViewModel : FrequencyCurveViewModel
    {
        public InputOutputCurveViewModel(InputOutputCurveData curveData, Earside earside, InterpolationMethod interpolation)
            : base(curveData, TestId.InputOutput, HitCurveType.Input, earside, interpolation)
        {
            Color = EarColor;
        }

        public override double[] X => HitCurveData?.Points?.Select(p => p.Input).ToArray();

        public override double[] Y => HitCurveData?.Points?.Select(p => p.Output).ToArray();
    }
}
