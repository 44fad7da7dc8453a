namespace Common.Interfaces.Enums
{
    /// <summary>
    /// The output audio mode
    /// </summary>
    public enum AudioMode
    {
        /// <summary>
        /// Undefined mode
        /// </summary>
        None = 0,

        /// <summary>
        /// HL mode. Hearing Level (dBHL)
        /// </summary>
        HL = 1,

        /// <summary>
        /// OSPL90 mode. Output Sound Pressure Level (dB SPL)
        /// </summary>
        SPL = 2,

        /// <summary>
        /// Absolute mode. Linear (dB re 0.5V eMMX) OR Voltage (mV)
        /// </summary>
        Absolute = 3,

        /// <summary>
        /// Tinnitus matching: the signals come from the tinnitus control
        /// </summary>
        Tinnitus = 4,

        /// <summary>
        /// Calibration level: the level that gives the 70 dB system level output
        /// </summary>
        Calibration = 5,

        /// <summary>
        /// Bone conduction force level
        /// </summary>
        Force = 6,

        Tone = 7,

        /// <summary>
        /// Levels per octave band
        /// </summary>
        OctaveBands = 8,

        /// <summary>
        /// High-frequency audiometry
        /// </summary>
        HighFreq = 9
    }
}
