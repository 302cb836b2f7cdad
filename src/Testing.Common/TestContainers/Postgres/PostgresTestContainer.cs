using Microsoft.EntityFrameworkCore;
using Testcontainers.PostgreSql;

namespace Norrador.Core.Testing.Common.TestContainers.Postgres;

/// <summary>
/// PostgreSQL container with a database named after <typeparamref name="TDatabaseContext"/> and the suffix.
/// </summary>
public class PostgresTestContainer<TDatabaseContext>(string databaseSuffix = "") : TestContainer<PostgreSqlContainer>(
    new PostgreSqlBuilder("postgres:15").WithDatabase(typeof(TDatabaseContext).Name + databaseSuffix).Build(), c => c.GetConnectionString(), PostgreSqlBuilder.PostgreSqlPort)
    where TDatabaseContext : DbContext;
