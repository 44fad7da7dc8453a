/*
 * Plain data holder for a pump state record: a revision number, status flags (enabled, control,
 * over-current, valve, reference, limit, power) and short readings for pressures, rate and motor
 * power. There are no constructors or logic beyond default property storage.
 */
namespace WelvoVex
{
    public class EL030PumpType
    {
        public int Revision { get; set; }
        public bool PumpEnabled { get; set; }
        public bool CtrlPressure { get; set; }
        public bool CtrlPressureHold { get; set; }
        public bool OverCurrent { get; set; }
        public bool DumpValveClosed { get; set; }
        public bool ReferenceFound { get; set; }
        public bool MechLimit { get; set; }
        public bool PowerOn { get; set; }
        public short CurrentPressure { get; set; }
        public short CurrentTargetPressure { get; set; }
        public short FinalTargetPressure { get; set; }
        public short PressureRate { get; set; }
        public short MotorPower { get; set; }
    }
}
