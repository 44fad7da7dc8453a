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

        public IHardware Hardware { get; set; }

        public AudStandard Standard { get; set; }

        public ITransducerManager TransducerManager { get; }

        public Func<TransducerType, int, string> GetPreferredTransducer { get; set; }

        public ICustomSignalManager CustomSignalManager { get; }
    }
}
