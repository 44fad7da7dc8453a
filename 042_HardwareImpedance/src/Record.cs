/*
 * One device record: a patient header followed by two inline ear result blocks, unmarshalled in
 * one step.
 */
using System.Runtime.InteropServices;

namespace Hardware.Impedance
{
    public struct Record
    {
        public PATIENT_HEADER_STRUCT PatientHeader;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public EAR_SPECIFIC_RESULTS_STRUCT[] Results;
    }
}
