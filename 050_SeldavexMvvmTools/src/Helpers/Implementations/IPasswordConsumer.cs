using System;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
    /// <summary>
    /// A view model that reads a PasswordBox through PasswordHelper.PasswordConsumer.
    /// </summary>
    public interface IPasswordConsumer
    {
        Func<string> GetPassword { get; set; }
        string InitialPassword { get; }
        event Action ResetPassword;
        bool Initialized { set; }
        Action PasswordChanged { get; }
    }

    /// <summary>
    /// The same for a second PasswordBox, through PasswordHelper.PasswordConsumer2.
    /// </summary>
    public interface IPasswordConsumer2
    {
        Func<string> GetPassword2 { get; set; }
        string InitialPassword2 { get; }
        event Action ResetPassword2;
        bool Initialized2 { set; }
        Action PasswordChanged2 { get; }
    }
}
