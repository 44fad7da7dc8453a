namespace Peldador.Gen2.Core.Interfaces
{
    /// <summary>
    /// Indicates that a class may display errors to the user using a message box or similar.
    /// </summary>
    internal interface ISDKNotificationHandler
    {
        /// <summary>
        /// Takes a message to be shown to the user.
        /// </summary>
        void ShowErrorMessage(string message);
    }
}
