using Nest;

namespace Norrador.Core.Elastic.Services;

/// <summary>
/// Updates Elasticsearch indices through the client.
/// </summary>
public class ElasticIndexUpdater(IElasticClient client) : IElasticIndexUpdater
{
    /// <summary>
    /// Client of the cluster.
    /// </summary>
    protected IElasticClient Client { get; } = client;
}
