using Microsoft.EntityFrameworkCore;

namespace Norrador.Core.Testing.Common.TestContainers.Postgres;

/// <summary>
/// PostgreSQL container with the IB database for <typeparamref name="TDatabaseContext"/>.
/// </summary>
public class PostgresIbTestContainer<TDatabaseContext>() : PostgresTestContainer<TDatabaseContext>("_ib")
    where TDatabaseContext : DbContext;
