using System.Data.Common;
using Respawn;

namespace Norrador.Core.Testing.Common.TestContainers.Postgres;

/// <summary>
/// Creates Respawn checkpoints for PostgreSQL.
/// </summary>
public static class RespawnerFacade
{
    /// <summary>
    /// Creates a PostgreSQL respawner on the open connection.
    /// </summary>
    public static Task<Respawner> CreateCheckpointAsync(DbConnection connection) =>
        Respawner.CreateAsync(connection, new RespawnerOptions { DbAdapter = DbAdapter.Postgres });
}
