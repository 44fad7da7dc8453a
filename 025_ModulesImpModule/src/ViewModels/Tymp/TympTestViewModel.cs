using System.Windows;
using Common.Data.Impedance.Tympanometry;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Modules.ImpModule.Views;

namespace Modules.ImpModule.ViewModels.Tymp
{
    /// <summary>
    /// Tympanometry: the curves sent by the tympanometer, per ear.
    /// </summary>
    public class TympTestViewModel : BaseImpTestViewModel<TympDataSet, TympCurveData>
    {
        public TympTestViewModel(IModuleController moduleController, ImpViewModel impViewModel)
            : base(moduleController, impViewModel, TestId.Tymp)
        {
        }

        protected override FrameworkElement GenerateView() => new TympView(this);
    }
}
