namespace Norrador.Core.Elastic.Services;

/// <summary>
/// Updates Elasticsearch indices.
/// </summary>
public interface IElasticIndexUpdater;
