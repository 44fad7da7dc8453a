using System;

using Seldavex.MvvmTools.Helpers.Implementations;

namespace Common.Interfaces.Enums
{
    /// <summary>
    /// A transducer bit is combined with a side bit, e.g. BCLeft is 4 | 2^29.
    /// </summary>
    [Flags]
    public enum OutputType
    {
        None = 0,

        AC1 = 1 << 0,
        AC1Left = AC1 | Left,
        AC1Right = AC1 | Right,

        AC2 = 1 << 1,
        AC2Left = AC2 | Left,
        AC2Right = AC2 | Right,

        BC = 1 << 2,
        BCLeft = BC | Left,
        BCRight = BC | Right,

        FF = 1 << 3,
        FFLeft = FF | Left,
        FFRight = FF | Right,

        FFAmp = 1 << 4,
        FFAmpLeft = FFAmp | Left,
        FFAmpRight = FFAmp | Right,

        MonitorHeadset = 1 << 5,
        MonitorHeadsetLeft = MonitorHeadset | Left,
        MonitorHeadsetRight = MonitorHeadset | Right,

        ClientHeadset = 1 << 6,
        ClientHeadsetLeft = ClientHeadset | Left,
        ClientHeadsetRight = ClientHeadset | Right,

        TeleLoop = 1 << 7,
        TeleLoopLeft = TeleLoop | Left,
        TeleLoopRight = TeleLoop | Right,

        USB1 = 1 << 8,
        USB1Left = USB1 | Left,
        USB1Right = USB1 | Right,

        USB2 = 1 << 9,
        USB2Left = USB2 | Left,
        USB2Right = USB2 | Right,

        /// <summary>
        /// Nodes of a REM mixer: amplifier input, monitor 3 and the tap feeding monitor 3.
        /// </summary>
        AMP_IN = 1 << 10,
        MON3 = 1 << 11,
        S_TO_MON3_TAP = 1 << 12,

        /// <summary>
        /// The main output of a sound device.
        /// </summary>
        Main = 1 << 13,

        /// <summary>
        /// Outputs of a REM/HIT box with a talk mic: the mic, the REM speaker, the playback and the
        /// mic's transmit and playback paths.
        /// </summary>
        Mic = 1 << 14,
        REM = 1 << 15,
        Playback = 1 << 16,
        MicTransmit = 1 << 17,
        MicPlayback = 1 << 18,

        /// <summary>
        /// Outputs of an audiometer beside its transducers: the AC recorder outputs and the volume output.
        /// </summary>
        RecordersAc = 1 << 19,
        Volume = 1 << 20,
        // Added to an output: the output's speaker correction is applied.
        Correction_On = 1 << 21,

        /// <summary>
        /// Outputs of an audiometer's own transducer set: its headset, its phone, a speaker that the
        /// earphone controls, and the insert earphones (plain, with comply tips, comply impedance).
        /// </summary>
        ADLHeadset = 1 << 21,
        ADLPhone = 1 << 22,
        EarPhoneControlledSpeaker = 1 << 23,
        OTEph = 1 << 24,
        OTEphComply = 1 << 25,
        OTComplyImpedance = 1 << 26,

        /// <summary>
        /// Side bits sit high, at bits 29 and 30, so they never collide with transducer bits.
        /// </summary>
        Left = 1 << 29,
        Right = 1 << 30,

        /// <summary>
        /// Side is the same mask as Both, used to strip or test the side part.
        /// </summary>
        Both = Left | Right,
        Side = Both,
    }
}
