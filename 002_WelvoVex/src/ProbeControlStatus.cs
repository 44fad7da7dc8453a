/*
 * Plain settable record of probe enable flags, compliance calibration and frequency, with no
 * validation.
 */
using System;

namespace WelvoVex
{
	public class ProbeControlStatus
	{
		public Boolean CtrllEnabled { get; set; }
		public Boolean OutputEnabled { get; set; }
		public ComplianceCalibration ComplianceCalibration { get; set; }
		public Int16 Frequency { get; set; }
	}
}
