using WelvoVex;
using Peldador.Gen2.PortableMEA.Exceptions;
using Peldador.Gen2.PortableMEA.Interfaces;
using System;
using System.Collections.Generic;

namespace Peldador.Gen2.PortableMEA.DTO
{
    /// <summary>
    /// The device's admittance conversion factor for each probe frequency, in thousandths: an
    /// admittance the device reports is multiplied by factor / 1000. A factor is read from the
    /// device the first time a trace with that probe frequency is converted.
    /// </summary>
    internal class AdmittanceConversionFactorsDTO
    {
        private readonly IPortableMEADeviceManager m_deviceManager;
        private readonly Dictionary<short, short> m_factors;

        internal AdmittanceConversionFactorsDTO(IPortableMEADeviceManager deviceManager)
        {
            if (deviceManager == null)
            {
                throw new ArgumentNullException(nameof(deviceManager));
            }
            m_deviceManager = deviceManager;
            m_factors = new Dictionary<short, short>();
        }

        /// <summary>
        /// Forgets the factors of an earlier connection, so they are read from the device now
        /// connected.
        /// </summary>
        internal void Initialize()
        {
            lock (m_factors)
            {
                m_factors.Clear();
            }
        }

        /// <exception cref="PortableMEACommunicationException">The factor could not be read.</exception>
        internal double Convert(short probeFrequency, int admittance)
        {
            short factor;
            lock (m_factors)
            {
                if (!m_factors.TryGetValue(probeFrequency, out factor))
                {
                    ERROR_MSG em = m_deviceManager.GetAdmittanceConversionFactor(probeFrequency, out factor);
                    if (em != ERROR_MSG.NO_ERRORS)
                    {
                        throw new PortableMEACommunicationException(nameof(m_deviceManager.GetAdmittanceConversionFactor), em);
                    }
                    m_factors.Add(probeFrequency, factor);
                }
            }
            return admittance * factor / 1000.0;
        }
    }
}
