/*
 * Names the verification signal kind; zero means unset.
 */
namespace Common.Interfaces.Targets
{
    public enum FittingVerificationSignal
    {
        Undefined = 0,
        Speech = 1,
        Puretone = 2,
        SpeechNoise = 3,
        Normal = 4,
        Diffuse = 5,
    }
}
