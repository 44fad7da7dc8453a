namespace Common.SelviTixUiElements.Module.ViewModels.Percentile
{
    /// <summary>How the percentile bands of a curve are drawn: filled behind the LTAS, or as lines.</summary>
    public enum PercentileCurveType
    {
        Background,
        Lines
    }
}
