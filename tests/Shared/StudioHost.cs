using System.Reflection;
using System.Runtime.Serialization;
using Common.Interfaces.Configuration;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using SelviTix.Studio.Services;
using SelviTix.Studio.ViewModels;

namespace Tests.Shared
{
    /// <summary>
    /// The host's main view model, whose constructor builds its WPF window, which doesn't run here: it
    /// is taken without its constructor, with what its start gives it (the configuration, the session
    /// file), and connects the store as the program does.
    /// </summary>
    internal static class StudioHost
    {
        public static MainViewModel Create(IConfiguration configuration)
        {
            var host = (MainViewModel)FormatterServices.GetUninitializedObject(typeof(MainViewModel));
            host.Set("m_configuration", configuration);
            host.Set("m_sessionFile", new SessionFile());
            return host;
        }

        /// <summary>Sets a field the host's start would set.</summary>
        public static void Set(this MainViewModel host, string field, object value) =>
            typeof(MainViewModel).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(host, value);

        /// <summary>The program's SQLite store, connected as the host connects it.</summary>
        public static IDatabase ConnectDatabase(this MainViewModel host) =>
            (IDatabase)typeof(MainViewModel).GetMethod("ConnectDatabase", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(host, new object[] { DatabaseType.SQLite });
    }
}
