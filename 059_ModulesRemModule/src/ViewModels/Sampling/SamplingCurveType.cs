/*
 * Names two kinds of sampling curve: Reference and Probe.
 */
namespace Modules.RemModule.ViewModels.Sampling
{
    public enum SamplingCurveType
    {
        Reference,
        Probe
    }
}
