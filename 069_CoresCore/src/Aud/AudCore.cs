using System;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Seldavex.MvvmTools.Services;

namespace Cores.Core.Aud
{
    /// <summary>
    /// The audiometry core that the modules share: the hardware and standard of audiometry. One
    /// instance stands for the program, registered as the IAudCore service.
    /// </summary>
    public class AudCore : IAudCore
    {
        /// <summary>
        /// Registers the audiometry core unless one is registered already; returns the registered one.
        /// </summary>
        public static IAudCore Register()
        {
            return SeldavexServiceProvider.ResolveOrDefault<IAudCore>() ?? SeldavexServiceProvider.Register<IAudCore>(new AudCore());
        }

        /// <summary>
        /// The device, whose calibrations the transducer manager serves.
        /// </summary>
        public IHardware Hardware
        {
            get => TransducerManager.Hardware;
            set => TransducerManager.Hardware = value;
        }

        /// <summary>
        /// The standard, which the transducer manager shares.
        /// </summary>
        public AudStandard Standard
        {
            get => TransducerManager.Standard;
            set => TransducerManager.Standard = value;
        }

        public ITransducerManager TransducerManager { get; } = new TransducerManager();

        public Func<TransducerType, int, string> GetPreferredTransducer { get; set; }

        public ICustomSignalManager CustomSignalManager { get; }
    }
}
