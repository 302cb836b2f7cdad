using MongoDB.Driver;
using Norrador.Core.Testing.Common.TestContainers.Interfaces;
using Norrador.Core.Testing.Common.TestContainers.Mongo;

namespace Norrador.Core.TUnitIntegrationTesting.TestContainers.Mongo;

/// <summary>
/// TUnit fixture for MongoDB containers providing the native client.
/// </summary>
public sealed class MongoFixture : TUnitContainerFixture
{
    IMongoClient? _nativeClient;

    /// <summary>
    /// Gets the cached MongoDB client, creating it on first access.
    /// </summary>
    public IMongoClient NativeClient => _nativeClient ??= new MongoClient(Context.ConnectionString);

    /// <inheritdoc/>
    protected override ITestContainer CreateContainer() => new MongoTestContainer();

    /// <inheritdoc/>
    protected override ValueTask DisposeCoreAsync()
    {
        _nativeClient?.Dispose();
        return ValueTask.CompletedTask;
    }
}
