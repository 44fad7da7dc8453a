/*
 * Plain settable record of a probe's revision, enable flags, compliance calibration and admittance
 * module, with no validation.
 */
using System;

namespace WelvoVex
{
	public class EL030ProbeStatus
	{
		public Int32 Revision { get; set; }
		public Boolean CtrlEnabled { get; set; }
		public Boolean OutputEnabled { get; set; }
		public Boolean StimulusActive { get; set; }
		public ComplianceCalibration ComplianceCalibration { get; set; }
		public Int16 AdmittanceModule { get; set; }
	}
}
