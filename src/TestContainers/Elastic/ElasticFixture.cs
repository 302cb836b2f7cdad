using Nest;
using Norrador.Core.Testing.Common.TestContainers.Elastic;
using Norrador.Core.Testing.Common.TestContainers.Interfaces;

namespace Norrador.Core.TUnitIntegrationTesting.TestContainers.Elastic;

/// <summary>
/// TUnit fixture for Elasticsearch containers providing the NEST client.
/// </summary>
public sealed class ElasticFixture : TUnitContainerFixture
{
    ElasticClient? _client;

    /// <summary>
    /// Gets the cached Elasticsearch client, creating it on first access.
    /// </summary>
    public ElasticClient Client => _client ??= new ElasticClient(new Uri(Context.ConnectionString));

    /// <inheritdoc/>
    protected override ITestContainer CreateContainer() => new ElasticTestContainer();
}
