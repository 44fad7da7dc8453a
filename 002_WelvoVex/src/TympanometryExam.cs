/*
 * Models a tympanometry exam as exam, traces and points, where each point records a signed
 * pressure with an unsigned admittance module and a signed phase. Each trace's parameter record
 * holds both the sweep setup and values such as PressurePeak, AdmittancePeak, ECV, Gradient and TW
 * as plain fields. Four flags mark peak and ECV values outside their bounds. Constructors start
 * every list empty behind a private setter, and Parameters is null until assigned.
 */
using System;
using System.Collections.Generic;

namespace WelvoVex
{
	public class  TympanometryPoint
	{
		public Int16 Pressure { get; set; }
		public UInt16 AdmittanceModule { get; set; }
		public Int16 AdmittancePhase { get; set; }
	}

	public class TympanometryTraceParameters
	{
		public Int32 Revision { get; set; }
		public Int16 ProbeFrequency { get; set; }
		public TympanometryGradientType GradientType { get; set; }
		public SIDE Side { get; set; }
		public Boolean IsManual { get; set; }
		public Int32 Index { get; set; }
		public Boolean PeakUnderMinBound { get; set; }
		public Boolean PeakOverMaxBound { get; set; }
		public Boolean ECVUnderMinBound { get; set; }
		public Boolean ECVOverMaxBound { get; set; }
		public AdmittanceVisualizationMode AdmittanceMode { get; set; }
		public AdmittanceUnitOfMeasurement AdmittanceUnitOfMeasurement { get; set; }
		public Boolean AdmittanceCompensatedValue { get; set; }
		public Boolean DisplayData { get; set; }
		/// <summary>
		/// Stored as a bare Boolean, so which direction true stands for is not encoded here.
		/// </summary>
		public Boolean PressureSweepDirection { get; set; }
		public Int16 PressureMinValue { get; set; }
		public Int16 PressureMaxValue { get; set; }
		/// <summary>
		/// The rate fields are UInt16, from 0 to 65535, unlike the signed pressure bounds.
		/// </summary>
		public UInt16 PressureRate { get; set; }
		public UInt16 PressureAutoRateMinValue { get; set; }
		public UInt16 PressureAutoRateMaxValue { get; set; }
		public Int16 AdmittanceMinValue { get; set; }
		public Int16 AdmittanceMaxValue { get; set; }
		public Int16 PressurePeak{ get; set; }
		public UInt16 AdmittancePeak { get; set; }
		public UInt16 ECV { get; set; }
		public Int16 ECVPhase { get; set; }
		public UInt16 Gradient { get; set; }
		public UInt16 TW { get; set; }
	}

	public class TympanometryTrace
	{
        public TympanometryTraceParameters Parameters { get; set; }
		public List<TympanometryPoint> Points { get; private set; }
        public TympanometryTrace()
        {
            Points = new List<TympanometryPoint>();
        }
	}

	public class TympanometryExam
	{
		public Int32 Revision { get; set; }
		public DateTime DateTime { get; set; }
		public List<TympanometryTrace> Traces { get; private set; }

        public TympanometryExam()
        {
            Traces = new List<TympanometryTrace>();
        }
	}
}
