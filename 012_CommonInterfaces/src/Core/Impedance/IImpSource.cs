/*
 * Describes impedance data sources and how they are found: an enumerator lists creators, and each
 * creator has a name and builds a source. A source starts and stops and either transfers data by
 * itself or through Transfer, and it may signal readiness to transfer. It can load files, with
 * DataPath and DataFilter, and raises events for new tymp curves, reflex lines and errors, and it
 * exposes its own settings.
 */
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.Setup;
using System;

namespace Common.Interfaces.Core.Impedance
{
    public interface IImpSource
    {
        string Id { get; }
        string Name { get; }
        string Serial { get; }

        void Start();
        void Stop();
        bool IsStarted { get; }

        bool DoesAutoTransfer { get; }
        void Transfer();

        bool SupportReadyToTransferEvent { get; }
        event Action<bool> ReadyToTransfer;

        bool CanLoadFiles { get; }
        void LoadFile(string path);

        string DataPath { get; } // Folder where files reside uppon transfer or from where they are to be loaded
        string DataFilter { get; }

        /// <summary>
        /// The curve arrives as an object with an earside and an optional time, so handlers must
        /// cast it to the type the source produces.
        /// </summary>
        event Action<Earside, object, DateTime?> NewTympCurveReady;
        event Action<Earside, object, DateTime?> NewReflexLineReady;
        event Action<string> Error;


        ISettings Settings { get; }
    }

    public interface IImpSourceCreator
    {
        string Name { get; }
        IImpSource CreateImpSource();
    }

    public interface IImpSourceEnumerator
    {
        IImpSourceCreator[] ImpSources { get; }
    }
}
