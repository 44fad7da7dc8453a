/*
 * Groups reflex curves taken under one set of conditions: frequency, output and signal type, probe
 * frequency, pressure and an optional volume. ReflexDataSet.CreateDataLine builds lines on the
 * set's Dispatcher, and CreateCurve passes that same Dispatcher on, so a set, its lines and their
 * curves share one dispatcher. Pressure can also be read from JSON under the key Pessure.
 */
using Common.Data.Helpers;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Newtonsoft.Json;
using Seldavex.MvvmTools.Helpers.Implementations;
using System.Windows.Threading;

namespace Common.Data.Impedance.Reflex
{
    [JsonObject]
    public class ReflexDataLine : AsyncObservableDataCollection<ReflexCurveData>
    {
        private int m_frequency;
        private ImpOutputType m_outputType;
        private ImpSignalType m_signalType;
        private int m_probeFrequency;
        private int m_pressure;
        private double? m_volume;

        public ReflexDataLine(Dispatcher dispatcher) : base(dispatcher)
        {
        }

        public ReflexDataLine()
        {
        }

        /// <summary>
        /// Returns a new, empty curve on this line's Dispatcher without adding it, so the caller
        /// must Add it to the line.
        /// </summary>
        public ReflexCurveData CreateCurve()
        {
            return new ReflexCurveData(Dispatcher);
        }

        public int Frequency
        {
            get { return m_frequency; }
            set { SetProperty(value, ref m_frequency); }
        }

        public ImpOutputType OutputType
        {
            get { return m_outputType; }
            set { SetProperty(value, ref m_outputType); }
        }

        public ImpSignalType SignalType
        {
            get { return m_signalType; }
            set { SetProperty(value, ref m_signalType); }
        }

        public int ProbeFrequency
        {
            get { return m_probeFrequency; }
            set { SetProperty(value, ref m_probeFrequency); }
        }

        public int Pressure
        {
            get { return m_pressure; }
            set { SetProperty(value, ref m_pressure); }
        }

        /// <summary>
        /// Private, write-only and marked JsonProperty, so Json.NET reads a Pessure key into
        /// Pressure on deserialization but, with no getter, never writes it out.
        /// </summary>
        [JsonProperty]
        [CloneIgnore]
        private int Pessure
        {
            set { Pressure = value; }
        }

        public double? Volume
        {
            get { return m_volume; }
            set { SetProperty(value, ref m_volume); }
        }

        public override string ToString()
        {
            // A null Volume formats as an empty string, so nothing appears before cc.
            return $"Freq: {OutputType}, {Volume:N2}cc, {Frequency}Hz, {Pressure}daPa";
        }
    }
}
