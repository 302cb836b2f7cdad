using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore;
using Norrador.Core.Testing.Common.TestContainers.Interfaces;
using Norrador.Core.Testing.Common.TestContainers.Postgres;

namespace Norrador.Core.TUnitIntegrationTesting.TestContainers.Postgres;

/// <summary>
/// TUnit fixture for PostgreSQL IB database containers.
/// </summary>
/// <typeparam name="TDatabaseContext">Entity Framework database context type.</typeparam>
[PublicAPI]
public class PostgresIbFixture<TDatabaseContext> : PostgresFixture<TDatabaseContext>
    where TDatabaseContext : DbContext
{
    /// <inheritdoc/>
    protected override ITestContainer CreateContainer() => new PostgresIbTestContainer<TDatabaseContext>();
}
