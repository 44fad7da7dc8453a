using System.Windows;
using Common.Interfaces.Core.Rem;
using Common.Interfaces.Enums;
using Cores.RemProbeGuide;
using Modules.RemModule.Views.RemCommon;
using Seldavex.MvvmTools.Interfaces;

namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>
    /// The probe guide dialog: while shown, the guide measures the probe tube's distance from the
    /// eardrum of the ear and tells whether it lies within the valid range.
    /// </summary>
    public class ProbeGuideViewModel : BaseDialogViewModel
    {
        public ProbeGuideViewModel(IRemCore remCore, Earside earside)
        {
            Guide = new RemProbeGuide(remCore);
            Earside = earside;
            m_buttons.Add(new DialogButton(ButtonType.Close));
        }

        public RemProbeGuide Guide { get; }

        public Earside Earside { get; }

        protected override void Activate()
        {
            base.Activate();
            Guide.Activate();
            Guide.Start(Earside);
        }

        protected override void Deactivate()
        {
            Guide.Stop();
            Guide.Deactivate();
            base.Deactivate();
        }

        protected override FrameworkElement GenerateView() => new ProbeGuideView(this);
    }
}
