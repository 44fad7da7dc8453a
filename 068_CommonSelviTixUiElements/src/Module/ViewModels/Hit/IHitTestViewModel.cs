using Common.Interfaces.ModuleInterface;

namespace Common.SelviTixUiElements.Module.ViewModels.Hit
{
    /// <summary>The HIT test (or test wrapper) a graph shows the measurement of.</summary>
    public interface IHitTestViewModel : ITest
    {
    }
}
