using System;
using Common.Data.Hit.Common;
using Common.Interfaces.Enums;
using Common.SelviTixUiElements.Module.ViewModels.Common;

namespace Common.SelviTixUiElements.Module.ViewModels.Hit
{
    /// <summary>One curve of a HIT test drawn on a HIT graph or listed in its table.</summary>
    public interface IHitCurveViewModel : ICurveViewModel, IDisposable
    {
        BaseHitCurveData CurveData { get; }

        Earside Earside { get; }

        InterpolationMethod Interpolation { get; }

        int SmoothIndex { get; }

        bool IsShown { get; set; }

        double[] X { get; }

        double[] Y { get; }

        string Description { get; }

        string Comment { get; }
    }
}
