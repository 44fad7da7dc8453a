using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;


namespace Peldador.Gen2.PortableMEA.Interfaces {
    /// <summary>
    /// Data transfer including asynchronous methods.
    /// </summary>
    public interface IAsyncDataTransfer {
        /// <summary>
        /// Gets all patients with their exams asynchronously.
        /// This method transfers the complete data from the device only returning it when all data is read.
        /// This call could take a considerable amount of time because it will transfer all stored data from the device to the PC.
        /// </summary>
        /// <param name="progress">The progress.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// All <see cref="IFullPatientInfo" /> data from the device
        /// </returns>
        Task<IEnumerable<IFullPatientInfo>> GetDevicePatientsAsync(
            IProgress<double?> progress = null,
            CancellationToken cancellationToken = default(CancellationToken)
            );
    }
}
