using Norrador.Core.Testing.Common.TestContainers.Interfaces;

namespace Norrador.Core.Testing.Common.TestContainers;

/// <summary>
/// Container lifecycle shared by the fixtures.
/// </summary>
public abstract class BaseContainerFixture
{
    private ITestContainer? _container;

    /// <summary>
    /// What the started container reports.
    /// </summary>
    protected ContainerContext Context { get; private set; } = null!;

    /// <summary>
    /// Starts the container, then initializes and seeds.
    /// </summary>
    protected async Task InitializeAsync()
    {
        _container = CreateContainer();
        Context = await _container.StartAsync();
        await InitializeCoreAsync();
        // The schema made in initialization is the seed.
        await AfterSeedCoreAsync();
    }

    /// <summary>
    /// Resets the service between tests.
    /// </summary>
    public Task CleanupAsync() => CleanupCoreAsync();

    /// <summary>
    /// Releases the fixture, then the container.
    /// </summary>
    protected async ValueTask DisposeAsync()
    {
        await DisposeCoreAsync();
        await (_container?.DisposeAsync() ?? ValueTask.CompletedTask);
    }

    /// <summary>
    /// Creates the container the fixture runs on.
    /// </summary>
    protected abstract ITestContainer CreateContainer();

    /// <summary>
    /// Runs once the container has started.
    /// </summary>
    protected virtual Task InitializeCoreAsync() => Task.CompletedTask;

    /// <summary>
    /// Runs after the seed.
    /// </summary>
    protected virtual Task AfterSeedCoreAsync() => Task.CompletedTask;

    /// <summary>
    /// Resets the service's state.
    /// </summary>
    protected virtual Task CleanupCoreAsync() => Task.CompletedTask;

    /// <summary>
    /// Releases what the fixture opened.
    /// </summary>
    protected virtual ValueTask DisposeCoreAsync() => ValueTask.CompletedTask;

    /// <summary>
    /// Connection string of the started container.
    /// </summary>
    protected string GetConnectionString() => Context.ConnectionString;
}
