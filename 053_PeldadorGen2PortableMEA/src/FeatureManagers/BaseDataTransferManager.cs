/*
 * Fetches one tympanometry or reflex exam by patient and exam id through the device manager,
 * checks the returned ERROR_MSG, then projects the library's exam, traces and points into the
 * Exams types in one pass. A LOCKED code becomes a PortableMEADeviceLockedException and any other
 * non-success code a PortableMEACommunicationException, both carrying the device call's name. Each
 * tympanometry parameter's range state comes from the device's under/over bound flags.
 */
using WelvoVex;
using Peldador.Gen2.PortableMEA.DTO;
using Peldador.Gen2.PortableMEA.Exams;
using Peldador.Gen2.PortableMEA.Exceptions;
using Peldador.Gen2.PortableMEA.Extensions;
using Peldador.Gen2.PortableMEA.Interfaces;
using System;
using System.Linq;

namespace Peldador.Gen2.PortableMEA.FeatureManagers
{
    /// <summary>
    /// Exam transfer shared by the synchronous and asynchronous data transfer: reads an exam from
    /// the device and turns it into this API's exam objects, admittances converted with the
    /// device's factor for the trace's probe frequency.
    /// </summary>
    internal abstract class BaseDataTransferManager
    {
        protected readonly IPortableMEADeviceManager m_deviceManager;

        private readonly AdmittanceConversionFactorsDTO m_admittanceConversionFactorsDTO;

        /// <summary>
        /// Throws ArgumentNullException for a null device manager; the factors object is stored as
        /// given and consulted for every admittance value converted later.
        /// </summary>
        protected BaseDataTransferManager(IPortableMEADeviceManager deviceManager, AdmittanceConversionFactorsDTO admittanceConversionFactorsDTO)
        {
            if (deviceManager == null)
            {
                throw new ArgumentNullException(nameof(deviceManager));
            }
            m_deviceManager = deviceManager;
            m_admittanceConversionFactorsDTO = admittanceConversionFactorsDTO;
        }

        /// <exception cref="PortableMEADeviceLockedException">The device is locked.</exception>
        /// <exception cref="PortableMEACommunicationException">A device call returned an error.</exception>
        public Tympanometry TransferTympanometryExam(int patientId, int examId)
        {
            // The exam comes back through the out parameter, and the status code decides whether
            // it may be used at all.
            ERROR_MSG em = m_deviceManager.GetTympanometryExam(patientId, examId, out TympanometryExam exam);
            // Checked before the exam is touched, so any non-success code throws and the
            // projection below never reads an exam from a failed call.
            CheckResult(nameof(m_deviceManager.GetTympanometryExam), em);

            // ToList makes the traces and points concrete lists here, so the projection runs once
            // at transfer time rather than on each enumeration of Traces or Points.
            return new Tympanometry
            {
                ExamDate = exam.DateTime,
                Traces = exam.Traces.Select(trace =>
                {
                    // Held once per trace because its probe frequency selects the conversion
                    // factor for the ECV, the peak and every point of this trace.
                    TympanometryTraceParameters p = trace.Parameters;
                    // Peak pressure and width come from the admittance peak, so they share its range.
                    Range peakRange = ToRange(p.PeakUnderMinBound, p.PeakOverMaxBound);
                    // Only ECV, admittance peak and point admittances pass through Convert;
                    // pressure peak and width keep the device's daPa values.
                    return new Exams.TympanometryTrace
                    {
                        Parameters = new TympanometryParameters
                        {
                            Side = p.Side.ToSide(),
                            ProbeFrequency = p.ProbeFrequency,
                            ECV = new MeasuredValue(m_admittanceConversionFactorsDTO.Convert(p.ProbeFrequency, p.ECV), ToRange(p.ECVUnderMinBound, p.ECVOverMaxBound)),
                            AdmittancePeak = new MeasuredValue(m_admittanceConversionFactorsDTO.Convert(p.ProbeFrequency, p.AdmittancePeak), peakRange),
                            PressurePeak = new MeasuredValue(p.PressurePeak, peakRange),
                            TympanometryWidth = new MeasuredValue(p.TW, peakRange)
                        },
                        Points = trace.Points.Select(point => new Exams.TympanometryPoint
                        {
                            Pressure = point.Pressure,
                            AdmittanceModule = m_admittanceConversionFactorsDTO.Convert(p.ProbeFrequency, point.AdmittanceModule)
                        }).ToList().AsReadOnly()
                    };
                }).ToList().AsReadOnly()
            };
        }

        /// <exception cref="PortableMEADeviceLockedException">The device is locked.</exception>
        /// <exception cref="PortableMEACommunicationException">A device call returned an error.</exception>
        public Reflex TransferAcousticReflexExam(int patientId, int examId)
        {
            ERROR_MSG em = m_deviceManager.GetReflexExam(patientId, examId, out ReflexExam exam);
            // Reflex traces carry no range flags, so their parameters are copied straight across
            // and only the point admittances are converted, using the trace's own probe frequency.
            CheckResult(nameof(m_deviceManager.GetReflexExam), em);

            return new Reflex
            {
                ExamDate = exam.DateTime,
                Traces = exam.Traces.Select(trace => new Exams.ReflexTrace
                {
                    Parameters = new ReflexParameters
                    {
                        Side = trace.Parameters.Side.ToSide(),
                        ProbeFrequency = trace.Parameters.ProbeFrequency,
                        StimulusFrequency = trace.Parameters.StimulusFrequency,
                        StimulusIntensity = trace.Parameters.StimulusIntensity,
                        ReflexFound = trace.Parameters.ReflexFound,
                        Delay = trace.Parameters.Delay,
                        SamplingStep = trace.Parameters.SamplingStep
                    },
                    Points = trace.Points.Select(point => new Exams.ReflexPoint
                    {
                        AdmittanceModule = m_admittanceConversionFactorsDTO.Convert(trace.Parameters.ProbeFrequency, point.AdmittanceModule)
                    }).ToList().AsReadOnly()
                }).ToList().AsReadOnly()
            };
        }

        /// <summary>
        /// LOCKED is tested first so a locked device surfaces as its own exception rather than a
        /// generic communication error; NO_ERRORS returns normally.
        /// </summary>
        private static void CheckResult(string source, ERROR_MSG em)
        {
            if (em == ERROR_MSG.LOCKED)
            {
                throw new PortableMEADeviceLockedException(source);
            }
            if (em != ERROR_MSG.NO_ERRORS)
            {
                throw new PortableMEACommunicationException(source, em);
            }
        }

        private static Range ToRange(bool underMinBound, bool overMaxBound)
        {
            // Below-range wins when both flags are set: (true, true) gives BelowRange, (false,
            // true) AboveRange, and (false, false) InRange, the only case MeasuredValue.IsValid
            // accepts.
            return underMinBound ? Range.BelowRange : overMaxBound ? Range.AboveRange : Range.InRange;
        }
    }
}
