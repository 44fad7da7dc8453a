/*
 * Plain settable values for a pump: enable and pressure-control flags plus target pressure and
 * rate, with no logic.
 */
namespace WelvoVex
{
    public class EL030PumpParams
    {
        public bool PumpEnabled { get; set; }
        public bool CtrlPressure { get; set; }
        public bool CtrlPressureHold { get; set; }
        public short TargetPressure { get; set; }
        public short PressureRate { get; set; }
    }
}
