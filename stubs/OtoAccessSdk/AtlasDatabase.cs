// Stand-in for the entry point of the OtoAccess practice-database SDK (IA.Database.AtlasDatabase), reached on
// Windows through the practice software's "AtlasService". The SDK is not rebuilt: there is no practice
// database and no logged-in user, so a connect is refused, unless a test's own call gives a database and a
// user.
using SELDAVEX.Common.DatabaseInterface;

namespace IA.Database.AtlasDatabase
{
    public static class AtlasDatabase
    {
        /// <summary>
        /// The practice database this process is attached to: none connected unless a test gives one.
        /// </summary>
        public static IDatabase Instance { get; set; } = new NoPracticeDatabase();

        public static DatabaseAdapter Adapter { get; } = new DatabaseAdapter();

        /// <summary>
        /// Attaches the application to the practice database; without the service there is nothing
        /// to attach to, and <see cref="Instance"/> stays as it is.
        /// </summary>
        public static void CreateWithoutTerminating(string applicationGuid)
        {
        }

        private sealed class NoPracticeDatabase : IDatabase
        {
            public bool IsConnected => false;
            public DatabaseType DatabaseType => DatabaseType.Atlas;
            public IExaminer SelectedExaminer => null;
            public IPatient SelectedPatient => null;
            public bool ShowPatientSelector() => false;
            public void Disconnect() { }
        }
    }

    public sealed class DatabaseAdapter
    {
        public DatabaseService Service { get; } = new DatabaseService();
    }

    public sealed class DatabaseService
    {
        /// <summary>
        /// The user logged on to the practice software; 0 when nobody is.
        /// </summary>
        public int CurrentUserId { get; set; }
    }
}
