using System;

namespace Seldavex.MvvmTools
{
    public static class SafeCallExtensions
    {
        /// <summary>Gives the object to the action (e.g. a property assignment) unless it is null</summary>
        public static void SafeCallProperty<T>(this T target, Action<T> action) where T : class
        {
            if (target != null)
                action(target);
        }
    }
}
