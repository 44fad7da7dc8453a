namespace Modules.VROAModule.Print.ViewModels
{
    /// <summary>
    /// Logging no sound trial view model for printing.
    /// </summary>
    public class LoggingNoSoundTrialViewModel : PrintLoggingNoSoundTrialViewModel
    { }
}
