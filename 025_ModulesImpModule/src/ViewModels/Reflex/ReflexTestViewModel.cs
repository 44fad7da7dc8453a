using System.Windows;
using Common.Data.Impedance.Reflex;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Modules.ImpModule.Views;

namespace Modules.ImpModule.ViewModels.Reflex
{
    /// <summary>
    /// Acoustic reflexes: the reflex lines sent by the tympanometer, per ear.
    /// </summary>
    public class ReflexTestViewModel : BaseImpTestViewModel<ReflexDataSet, ReflexDataLine>
    {
        public ReflexTestViewModel(IModuleController moduleController, ImpViewModel impViewModel)
            : base(moduleController, impViewModel, TestId.Reflex)
        {
        }

        protected override FrameworkElement GenerateView() => new ReflexView(this);
    }
}
