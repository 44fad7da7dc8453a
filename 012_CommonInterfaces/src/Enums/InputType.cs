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
        ToneGenerator2
    }
}
