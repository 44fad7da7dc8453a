namespace Seldavex.MvvmTools.Collections.Interfaces
{
    /// <summary>
    /// A collection whose change notifications can be held back, e.g. while it is filled.
    /// </summary>
    public interface ISuppressableNotifications
    {
        void SuppressNotifications(bool suppress, bool resetOnEnable = true);

        bool NotificationsSuppressed();
    }
}
