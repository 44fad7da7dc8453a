/*
 * Settable probe status whose sample count is a byte, so NumberOfSamples ranges from 0 to 255, and
 * nothing validates it.
 */
using System;

namespace WelvoVex
{
    public class ProbeAveragingControlStatus
    {
        public Boolean CtrllEnabled { get; set; }
        public Boolean OutputEnabled { get; set; }
        public ComplianceCalibration ComplianceCalibration { get; set; }
        public Byte NumberOfSamples { get; set; }
     }
}
