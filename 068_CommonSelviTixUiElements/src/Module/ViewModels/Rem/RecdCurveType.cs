namespace Common.SelviTixUiElements.Module.ViewModels.Rem
{
    /// <summary>
    /// The curves of the RECD test: the stored RECD, the live coupler and earpiece (ear) responses,
    /// the RECD (ear minus coupler) and the TECD.
    /// </summary>
    public enum RecdCurveType
    {
        Saved,
        Coupler,
        Earpiece,
        Recd,
        Tecd
    }
}
