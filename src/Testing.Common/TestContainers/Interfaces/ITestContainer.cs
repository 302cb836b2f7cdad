namespace Norrador.Core.Testing.Common.TestContainers.Interfaces;

/// <summary>
/// A throwaway service container.
/// </summary>
public interface ITestContainer : IAsyncDisposable
{
    /// <summary>
    /// Starts the container and returns its connection string and port mappings.
    /// </summary>
    Task<ContainerContext> StartAsync();
}
