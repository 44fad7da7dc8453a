using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using System;

namespace Common.Interfaces.Core.Rem
{
    public interface IMpoControl
    {
        bool IsActive { get; set; }

        /// <summary>
        /// Start runs the measurement runCount times, and by default runs it twice.
        /// </summary>
        void Start(int runCount = 2);

        /// <summary>
        /// ReferenceOffset is read-only and is set by the measurement.
        /// </summary>
        int ReferenceOffset { get; }

        int TargetLevel { get; set; }

        /// <summary>
        /// Returns a array of probe points describing the MPO curve.
        /// </summary>
        ProbePoint[] MakeMpo(Earside earside);

        /// <summary>
        /// Check IsDataAvailable before calling MakeMpo.
        /// </summary>
        bool IsDataAvailable { get; }

        void Clear();

        /// <summary>
        /// DataAvailable is raised per earside with its curve, and Finished reports success with a
        /// bool.
        /// </summary>
        event Action<Earside, ProbePoint[]> DataAvailable;
        event Action<bool> Finished;
    }
}
