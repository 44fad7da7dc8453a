using System;

namespace Common.Interfaces.Hardware
{
    /// <summary>Role of an input pin of a device.</summary>
    public enum InputPinType
    {
        Undefined = 0,
        Usb1,
        Usb2,
        Mic1,
        Mic2,
        RefLeft,
        TubeLeft,
        RefRight,
        TubeRight,
        Reference,
        Coupler,

        /// <summary>Inputs of the mixer of a REM/HIT box with a talk mic.</summary>
        ReferenceMic,
        RemLeft,
        RemRight,
        TalkMicLink,
        TalkMicSpeaker,
        ExtReference,
        ExtLeft,
        ExtRight,

        /// <summary>Inputs of the mixer of an audiometer with a master volume and a sound field amplifier.</summary>
        MasterVolume,
        MasterVolumeTalkback,
        SoundField,
        SoundFieldAux,
    }

    /// <summary>Role of an output pin of a device: a transducer and side bits, optionally a pipeline.</summary>
    [Flags]
    public enum OutputPinType
    {
        Undefined = 0,

        AC1 = 1 << 0,
        AC2 = 1 << 1,
        BC = 1 << 2,
        FF = 1 << 3,
        FFAmp = 1 << 4,

        /// <summary>Pins of a REM/HIT box with a talk mic, on the bits of their OutputType; TalkMic is the one of Playback.</summary>
        Mic = 1 << 14,
        REM = 1 << 15,
        TalkMic = 1 << 16,
        MicTransmit = 1 << 17,
        MicPlayback = 1 << 18,

        /// <summary>Pins of an audiometer beside its transducers, on the bits of their OutputType; Talkback has none.</summary>
        Recorders = 1 << 19,
        Volume = 1 << 20,
        Talkback = 1 << 21,

        Pipeline1 = 1 << 24,
        Pipeline2 = 1 << 25,

        Left = 1 << 29,
        Right = 1 << 30,
        Both = Left | Right,
    }
}
