/*
 * Declares a speech compliance check that adds nothing to BaseAudValidationClass.
 */
namespace Cores.Compliance.Aud
{
    internal class SpeechCompliance : BaseAudValidationClass
    {
    }
}
