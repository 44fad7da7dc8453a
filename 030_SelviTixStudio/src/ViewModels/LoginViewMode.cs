namespace SelviTix.Studio.ViewModels
{
    /// <summary>What the user login dialog does.</summary>
    public enum LoginViewMode
    {
        Login,
        SwitchUser,
        Elevate,
        NewUser,
        EditUser,
        NoahUser
    }
}
