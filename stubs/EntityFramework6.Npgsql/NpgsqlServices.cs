// Stand-in for the Entity Framework 6 provider for PostgreSQL (EntityFramework6.Npgsql: NpgsqlServices and
// NpgsqlConnectionFactory), which NuGet does not serve here. The provider's model and SQL generation are not
// rebuilt: connections are real Npgsql connections, but every Entity Framework model, query or database
// operation on them fails with NotSupportedException, as if no EF6 PostgreSQL provider were installed.
using System;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Infrastructure;

namespace Npgsql
{
    public sealed class NpgsqlServices : DbProviderServices
    {
        public static NpgsqlServices Instance { get; } = new NpgsqlServices();

        private static NotSupportedException NotAvailable()
            => new NotSupportedException("The Entity Framework 6 provider for PostgreSQL is not installed.");

        protected override string GetDbProviderManifestToken(DbConnection connection) => throw NotAvailable();

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken) => throw NotAvailable();

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree) => throw NotAvailable();
    }

    public sealed class NpgsqlConnectionFactory : IDbConnectionFactory
    {
        public DbConnection CreateConnection(string nameOrConnectionString) => new NpgsqlConnection(nameOrConnectionString);
    }
}
