using System;
using Seldavex.MvvmTools.Services;

namespace Seldavex.MvvmTools.Controls
{
    /// <summary>
    /// What the program provides to the toolkit's view models: its services by type.
    /// </summary>
    public static class ApplicationProvider
    {
        public static Func<Type, object> ServiceFactory { get; set; } = type => SeldavexServiceProvider.ResolveOrDefault(type, true);
    }
}
