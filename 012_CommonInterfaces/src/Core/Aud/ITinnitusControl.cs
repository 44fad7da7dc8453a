using System;
using System.Collections.Generic;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.Aud
{
    public interface ITinnitusControl : IDisposable
    {
        /// <summary>
        /// When softReset is true, the call is expected to keep the signal setup rather than
        /// rebuild it; Activate and Deactivate should be called with matching softReset values.
        /// </summary>
        void Activate(bool softReset = false);
        void Deactivate(bool softReset = false);
        bool IsActive { get; }

        /// <summary>
        /// CreateSignal returns a new signal; whether it is also added to Signals is not fixed by
        /// this contract.
        /// </summary>
        ITinnitusSignal CreateSignal();
        IList<ITinnitusSignal> Signals { get; }

        // MaxFrequency is the frequency allowed for all signals, and it will be extended to the
        // first frequency above, hence if it is 900 Hz, the max frequency allowed will be 1000 Hz (3rd octave 
        // band), and if it is 904 Hz, the max frequency is 1250 Hz.
        int MaxFrequency { get; set; } // 100 - 10000

        /// <summary>
        /// Returns the maximum level allowed for tinnitus masking on a given ear considering max safety limits
        /// and max limits set up in transducers.
        /// </summary>
        /// <returns></returns>
        double GetMaxLevel(Earside earsdie);

        /// <summary>
        /// Update pushes changes in Signals or MaxFrequency to the output, so call it after editing
        /// them.
        /// </summary>
        void Update();
    }
}
