namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Values are implicit from zero, so new inputs go at the end to keep stored numbers valid.
    /// </summary>
    public enum InputType
    {
        Undefined,
        Usb1,
        Usb2,
        Mic1,
        Mic2,

        TalkBack,

        RefLeft,
        TubeLeft,
        RefRight,
        TubeRight,
        Reference,
        Coupler,

        ToneGenerator1,
        ToneGenerator2,

        /// <summary>Port 3 of the RF1/RF2 inputs and the receiver pre-amplifier of a REM mixer.</summary>
        RF1_2_PORT3,
        TO_RX_PRE_AMP,

        /// <summary>Inputs of a REM/HIT box: the audio links 1 and 2 in and out, the reference mic and a remote one.</summary>
        In1,
        In2,
        Out1,
        Out2,
        RefMic,
        RefMicRemoteo
    }
}
