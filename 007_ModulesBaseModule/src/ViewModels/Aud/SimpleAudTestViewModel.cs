using System.Linq;
using System.Windows;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Modules.BaseModule.Views.Aud;

namespace Modules.BaseModule.ViewModels.Aud
{
    /// <summary>
    /// The audiometry test that modules beside audiometry show first: the client's audiogram of
    /// the current audiometry session, which the module's other tests build on.
    /// </summary>
    public class SimpleAudTestViewModel : BaseTestViewModel
    {
        private AudiometryDataSet m_dataSet;

        public SimpleAudTestViewModel(IModuleController moduleController)
            : base(moduleController, TestId.Audiometry)
        {
        }

        /// <summary>The audiometry data set of the current session; null without one.</summary>
        public AudiometryDataSet DataSet
        {
            get => m_dataSet;
            private set => SetProperty(value, ref m_dataSet);
        }

        public override void Activate(bool resetTest = true)
        {
            base.Activate(resetTest);
            UpdateDataSet();
        }

        /// <summary>Takes the audiometry data set of the given session, else of the current audiometry session.</summary>
        public override void UpdateDataSet(ISession session = null)
        {
            session ??= m_moduleController.Sessions.FirstOrDefault(s => s.ModuleId == ModuleId.Aud);
            DataSet = session?.FirstOrDefault(d => d.TestId == TestId.Audiometry) as AudiometryDataSet;
        }

        protected override FrameworkElement GenerateView() => new SimpleAudTestView(this);
    }
}
