using DotNet.Testcontainers.Containers;
using Norrador.Core.Testing.Common.TestContainers.Interfaces;

namespace Norrador.Core.Testing.Common.TestContainers;

/// <summary>
/// <see cref="ITestContainer"/> over a Testcontainers container, reporting the host port of each of <c>ports</c>.
/// </summary>
public abstract class TestContainer<TContainer>(TContainer container, Func<TContainer, string> connectionString, params ushort[] ports)
    : ITestContainer
    where TContainer : IContainer
{
    /// <inheritdoc/>
    public async Task<ContainerContext> StartAsync()
    {
        await container.StartAsync();
        return new ContainerContext(connectionString(container), ports.ToDictionary(p => p, p => container.GetMappedPublicPort(p)));
    }

    /// <inheritdoc/>
    public ValueTask DisposeAsync() => container.DisposeAsync();
}
