namespace Common.Interfaces.Targets
{
    /// <summary>
    /// Names pair a coupler (HA1 or HA2) with an earpiece (tip or mold).
    /// </summary>
    public enum RecdType
    {
        Undefined = 0,
        HA1_Tip = 1,
        HA1_Mold = 2,
        HA2_Tip = 3,
        HA2_Mold = 4,
        // RECD transform procedures of the DSL fitting.
        Standard = 5,
        NalNl1 = 6,
        NalNl2 = 7,
        Dsl = 8,
    }
}
