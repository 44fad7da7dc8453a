namespace Common.SelviTixUiElements.Module.ViewModels.Hit.AttackRelease
{
    /// <summary>Which part of an attack/release measurement a curve draws.</summary>
    public enum ArCurveType
    {
        Attack,
        Release
    }
}
