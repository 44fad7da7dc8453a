using System;
using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Rem;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;

namespace Cores.Core.Rem
{
    /// <summary>
    /// MPO measurement of the REM core: while the test runs the core once, it counts
    /// <c>runCount</c> plays of the MPO signal and keeps, per ear and frequency, the highest output
    /// measured. <see cref="MakeMpo"/> gives that maximum curve; <see cref="Finished"/> tells
    /// whether all runs were done (false when the core stopped before).
    /// </summary>
    public class MpoControl : IMpoControl
    {
        private readonly IRemHitCore m_core;
        private readonly Dictionary<int, ProbePoint>[] m_max = { new Dictionary<int, ProbePoint>(), new Dictionary<int, ProbePoint>() };
        private int m_runsLeft;

        public MpoControl(IRemHitCore core)
        {
            m_core = core;
        }

        public bool IsActive { get; set; }
        public int ReferenceOffset => 0;
        public int TargetLevel { get; set; }
        public bool IsDataAvailable => m_max.Any(m => m.Count > 0);

        public event Action<Earside, ProbePoint[]> DataAvailable;
        public event Action<bool> Finished;

        public void Start(int runCount = 2)
        {
            Clear();
            m_runsLeft = runCount;
            Unsubscribe();
            m_core.OnStableData += OnStableData;
            m_core.PropertyChanged += OnCorePropertyChanged;
            m_core.TestSignal.FileHasEndedEvent += OnRunEnded;
        }

        private void OnRunEnded()
        {
            if (--m_runsLeft <= 0) End(true);
        }

        private void OnCorePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IRemHitCore.IsRunning) && !m_core.IsRunning) End(false);
        }

        private void End(bool completed)
        {
            Unsubscribe();
            Finished?.Invoke(completed);
        }

        private void Unsubscribe()
        {
            m_core.OnStableData -= OnStableData;
            m_core.PropertyChanged -= OnCorePropertyChanged;
            m_core.TestSignal.FileHasEndedEvent -= OnRunEnded;
        }

        private void OnStableData(Earside earside, ProbePoint[] points)
        {
            var max = m_max[earside.Index()];
            foreach (var point in points)
            {
                if (!max.TryGetValue(point.Frequency, out var old) || point.Output > old.Output) max[point.Frequency] = point;
            }
            DataAvailable?.Invoke(earside, MakeMpo(earside));
        }

        public ProbePoint[] MakeMpo(Earside earside) => m_max[earside.Index()].Values.OrderBy(p => p.Frequency).ToArray();

        public void Clear()
        {
            foreach (var max in m_max) max.Clear();
        }
    }
}
