namespace NoahData.XSD.Tinnitus
{
    /// <summary>
    /// Tinnitus matching outcome codes of the Noah tinnitus XML schema (only the values written
    /// here).
    /// </summary>
    public enum TinnitusMatchSucess_Type
    {
        Complete,
        Partial,
        NoResponse
    }
}
