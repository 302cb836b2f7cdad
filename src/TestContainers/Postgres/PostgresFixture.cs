/*
 * Builds an Entity Framework context factory for a PostgreSQL test container and keeps the
 * database resettable between tests. InitializeCoreAsync assembles Npgsql options and lets
 * subclasses adjust them through three virtual hooks. It then stores the factory and creates the
 * schema before deferring to the base. AfterSeedCoreAsync opens a dedicated connection and records
 * a Respawn checkpoint on it. CleanupCoreAsync resets data through that same connection, and
 * DisposeCoreAsync closes it.
 */
using JetBrains.Annotations;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Norrador.Core.Testing.Common.TestContainers.Interfaces;
using Norrador.Core.Testing.Common.TestContainers.Postgres;
using Respawn;

namespace Norrador.Core.TUnitIntegrationTesting.TestContainers.Postgres;

/// <summary>
/// TUnit fixture for PostgreSQL containers with Entity Framework DbContext.
/// </summary>
/// <typeparam name="TDatabaseContext">Entity Framework database context type.</typeparam>
public class PostgresFixture<TDatabaseContext> : TUnitContainerFixture
    where TDatabaseContext : DbContext
{
    /// <summary>
    /// Null until AfterSeedCoreAsync runs; while it is null, CleanupCoreAsync returns a completed
    /// task and resets nothing.
    /// </summary>
    private Respawner? _checkpoint;
    /// <summary>
    /// Held open from checkpoint creation until disposal so every reset reuses the same connection.
    /// </summary>
    private Npgsql.NpgsqlConnection? _connection;
    /// <summary>
    /// Null until InitializeCoreAsync assigns it; DatabaseContextFactory throws
    /// InvalidOperationException while it is null.
    /// </summary>
    private IDbContextFactory<TDatabaseContext>? _databaseContextFactory;

    /// <summary>
    /// DbContext factory for creating database contexts within tests.
    /// </summary>
    public IDbContextFactory<TDatabaseContext> DatabaseContextFactory =>
        _databaseContextFactory ?? throw new InvalidOperationException("Фабрика контекста базы данных не инициализирована");

    /// <inheritdoc/>
    protected override ITestContainer CreateContainer() => new PostgresTestContainer<TDatabaseContext>();

    /// <inheritdoc/>
    protected override async Task AfterSeedCoreAsync()
    {
        _connection = new Npgsql.NpgsqlConnection(Context.ConnectionString);
        await _connection.OpenAsync();
        _checkpoint = await RespawnerFacade.CreateCheckpointAsync(_connection);
    }

    /// <inheritdoc/>
    protected override Task CleanupCoreAsync() => _checkpoint?.ResetAsync(_connection!) ?? Task.CompletedTask;

    /// <inheritdoc/>
    protected override async Task InitializeCoreAsync()
    {
        DbContextOptionsBuilder<TDatabaseContext> dbContextOptionsBuilder = new DbContextOptionsBuilder<TDatabaseContext>()
            .UseNpgsql(GetConnectionString(), options =>
            {
                // Migrations are looked up in the assembly that defines the context type, not in
                // this fixture's assembly.
                options.MigrationsAssembly(typeof(TDatabaseContext).Assembly.GetName().Name);
                // Lets the data source serialize arbitrary CLR types into json and jsonb columns.
                options.ConfigureDataSource(s => s.EnableDynamicJson());
                // Runs after the built-in Npgsql settings, so an override can replace any of them.
                ConfigureDbContextOptionsBuilder(options);
            })
            .EnableDetailedErrors()
            .EnableSensitiveDataLogging()
            .EnableServiceProviderCaching()
            .UseQueryTrackingBehavior(QueryTrackingBehavior.TrackAll);

        // The general options follow the same order: the subclass hook sees, and may change, every
        // setting chained above.
        ConfigureDbContext(dbContextOptionsBuilder);

        _databaseContextFactory = CreateDbContextFactory(dbContextOptionsBuilder.Options);

        // This context is used only to create the schema and is disposed right away; with the
        // default pooled factory it returns to the pool.
        await using TDatabaseContext databaseContext = await _databaseContextFactory.CreateDbContextAsync();
        // EnsureCreatedAsync builds the schema straight from the model without running migrations;
        // if the database already exists it changes nothing.
        await databaseContext.Database.EnsureCreatedAsync();
        await base.InitializeCoreAsync();
    }

    /// <summary>
    /// Override to configure DbContext options builder.
    /// </summary>
    [UsedImplicitly]
    protected virtual void ConfigureDbContext(DbContextOptionsBuilder<TDatabaseContext> optionsBuilder)
    {
    }

    /// <summary>
    /// Override to configure Npgsql-specific options.
    /// </summary>
    [UsedImplicitly]
    protected virtual void ConfigureDbContextOptionsBuilder(Npgsql.EntityFrameworkCore.PostgreSQL.Infrastructure.NpgsqlDbContextOptionsBuilder optionsBuilder)
    {
    }

    /// <summary>
    /// Override to customize DbContext factory creation.
    /// </summary>
    [UsedImplicitly]
    protected virtual IDbContextFactory<TDatabaseContext> CreateDbContextFactory(DbContextOptions<TDatabaseContext> options) => new PooledDbContextFactory<TDatabaseContext>(options);

    /// <inheritdoc/>
    protected override async ValueTask DisposeCoreAsync()
    {
        if (_connection is not null)
        {
            await _connection.DisposeAsync();
        }
    }
}
