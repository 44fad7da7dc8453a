/*
 * Controls a Hit session: the standard, activation, hearing aid and battery pill, typed test
 * lookup, a batch test, a shared TestPropertyChanged event and a write-only Dispatcher.
 */
using System.ComponentModel;
using System.Windows.Threading;

namespace Common.Interfaces.Core.Hit
{
    public interface IHitControl
    {
        HitStandardType Standard { get; set; }

        void Activate();
        void Deactivate();
        bool IsActive { get; }

        IHitHearingAid HearingAid { get; set; }
        IHitBatteryPill BatteryPill { get; }

        /// <summary>
        /// The constraint limits T to IHitTest types.
        /// </summary>
        T GetTest<T>() where T : IHitTest;

        IBatchHitTest BatchTest { get; }

        event PropertyChangedEventHandler TestPropertyChanged;

        Dispatcher Dispatcher { set; }
    }
}
