using System.ComponentModel;
using System.Windows;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;
using Modules.RemModule.ViewModels.RemCommon;
using Modules.RemModule.Views.RemCommon.Sampling;

namespace Modules.RemModule.ViewModels.Sampling
{
    /// <summary>
    /// The sampling test (opened by its command, not listed among the tests): runs the core
    /// without auto stop and shows how many sample blocks each ear's microphones delivered.
    /// </summary>
    public class SamplingTestViewModel : BaseRemCoreTestViewModel
    {
        public SamplingTestViewModel(BaseRemViewModel remViewModel) : base(remViewModel, TestId.Sampling)
        {
        }

        public int LeftSampleCount => RemCore?.GetTotalSampleCount(Earside.Left) ?? 0;

        public int RightSampleCount => RemCore?.GetTotalSampleCount(Earside.Right) ?? 0;

        public override void Start(bool autoStop) => base.Start(false);

        protected override void SubscribeDataEvents() => RemCore.OnProcessData += OnProcessData;

        protected override void UnsubscribeDataEvents() => RemCore.OnProcessData -= OnProcessData;

        private void OnProcessData(Earside earside, Common.Interfaces.Core.Common.ProbePoint[] points)
        {
            OnPropertyChanged(earside == Earside.Left ? nameof(LeftSampleCount) : nameof(RightSampleCount));
        }

        protected override FrameworkElement GenerateView() => new SamplingView(this);
    }
}
