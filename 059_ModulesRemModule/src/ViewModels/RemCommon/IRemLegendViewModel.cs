/*
 * Declares one read-only property that gives a legend its REM test view model.
 */
namespace Modules.RemModule.ViewModels.RemCommon
{
    public interface IRemLegendViewModel
    {
        BaseRemTestViewModel RemTestViewModel { get; }
    }
}
