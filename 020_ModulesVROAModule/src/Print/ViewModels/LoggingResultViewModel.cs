namespace Modules.VROAModule.Print.ViewModels
{
    /// <summary>
    /// Logging result view model for printing.
    /// </summary>
    public class LoggingResultViewModel : PrintLoggingResultViewModel
    { }
}
