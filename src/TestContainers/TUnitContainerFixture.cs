using Norrador.Core.Testing.Common.TestContainers;

namespace Norrador.Core.TUnitIntegrationTesting.TestContainers;

/// <summary>
/// Base class for TUnit container fixtures providing async lifecycle management.
/// </summary>
public abstract class TUnitContainerFixture : BaseContainerFixture, TUnit.Core.Interfaces.IAsyncInitializer, IAsyncDisposable
{
    /// <summary>
    /// Explicit interface members route TUnit's lifecycle hooks to the shared base lifecycle
    /// without exposing new public methods.
    /// </summary>
    Task TUnit.Core.Interfaces.IAsyncInitializer.InitializeAsync() => base.InitializeAsync();
    ValueTask IAsyncDisposable.DisposeAsync() => base.DisposeAsync();
}
