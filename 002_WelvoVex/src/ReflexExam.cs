/*
 * Models a reflex exam as exam, traces and points. Each trace couples one parameter record with
 * sampled admittance values, stored as an unsigned module and a signed phase per point.
 * Constructors create the lists empty behind private setters, so their contents change only by
 * adding to or clearing the existing list. Parameters stays null until it is assigned.
 */
using System;
using System.Collections.Generic;

namespace WelvoVex
{
	public class ReflexPoint
	{
		/// <summary>
		/// Unsigned, so the module runs from 0 to 65535, while the phase may go negative.
		/// </summary>
		public UInt16 AdmittanceModule { get; set; }
		public Int16 AdmittancePhase { get; set; }
	}

	public class ReflexTraceParameters
	{
		public Int32 Revision { get; set; }
		public Int16 ProbeFrequency { get; set; }
		public SIDE Side { get; set; }
		public Int16 Index { get; set; }
        public AdmittanceVisualizationMode AdmittanceMode { get; set; }
        public AdmittanceUnitOfMeasurement AdmittanceUnitOfMeasurement { get; set; }
        public Int32 Polarity { get; set; }
        public UInt16 Threshold { get; set; }
        public UInt16 TotalDuration { get; set; }
        public UInt16 StimulusDuration { get; set; }
		public Int16 AdmittanceMinValue { get; set; }
		public Int16 AdmittanceMaxValue { get; set; }
		public Int16 SamplingStep { get; set; }
		public TRANSDUCERS StimulusTransducer { get; set; }
		public INPUT StimulusInput { get; set; }
		public Int16 StimulusFrequency { get; set; }
		public ReflexMode ExamMode { get; set; }
		public Boolean Enable { get; set; }
		public Boolean ReflexFound { get; set; }
        public Int16 StimulusIntensity { get; set; }
        public Int16 PressureValue { get; set; }
        /// <summary>
        /// Four independent cursor times; nothing here ties them to the point list or keeps them in
        /// order.
        /// </summary>
        public Int16 Cursor1Time { get; set; }
		public Int16 Cursor2Time { get; set; }
		public Int16 Cursor3Time { get; set; }
		public Int16 Cursor4Time { get; set; }
        public Int16 Delay { get; set; }
	}

	public class ReflexTrace
	{
        public ReflexTraceParameters Parameters { get; set; }
		public List<ReflexPoint> Points { get; private set; }
        public ReflexTrace()
        {
            Points = new List<ReflexPoint>();
        }
	}

	public class ReflexExam
	{
		public Int32 Revision { get; set; }
		public DateTime DateTime { get; set; }
		public List<ReflexTrace> Traces { get; private set; }
        public ReflexExam()
        {
            Traces = new List<ReflexTrace>();
        }
	}
}
