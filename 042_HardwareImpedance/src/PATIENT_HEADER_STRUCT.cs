using System.Runtime.InteropServices;

namespace Hardware.Impedance
{
    /// <summary>
    /// Layout must match the file header byte for byte. Record places this header first.
    /// </summary>
    public struct PATIENT_HEADER_STRUCT
    {
        public ushort DataFormatVersion;
        //Tympanometer Serial Number  IS defined as 10 wide to remove the need 
        //to do a string to int conversion when running reports
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public ushort[] TympanometerSerialNumber; 
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public ushort[] PatientInitials;
        public ushort PatientType;
        /// <summary>
        /// Nine values in C tm order: seconds, minutes, hours, day, zero-based month, years since
        /// 1900. ToDateTime reads only the first six.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
        public ushort[] DateOfTest;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public ushort[] Guid;
        public ushort HasBeenPrinted;
        public ushort HasBeenSentToPC;
        public ushort HasBeenStored;
        public ushort LeftEarTested;
        public ushort RightEarTested;
        public ushort ValidRecordValue;
    }
}
