namespace Common.Interfaces.Enums
{
    /// <summary>
    /// Values are used as module identifiers, so existing numbers must not change.
    /// </summary>
    public enum ModuleId
    {
        None = 0,
        Aud = 1,
        Rem = 2,
        Lsm = 3,
        Impedance = 4,
        Hit = 5,
        Vo = 6,
        HlsMha = 7,
        Tinnitus = 8,

        // VNystagmography
        VROA = 9,

        // VEMP (Vestibular Evoked Myogenic Potentials)
        VNG = 10,

        Diagnostic = 11,

        // Screening devices, named by the OtoAccess store only
        Otoread = 12,
        ScreenO = 13,

        // REM measurements made for an IMC2 fitting program (Common.Imc)
        Imc = 14
    }
}
