using System.Net;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Caching.StackExchangeRedis;
using Norrador.Core.Testing.Common.TestContainers.Interfaces;
using Norrador.Core.Testing.Common.TestContainers.Redis;
using StackExchange.Redis;

namespace Norrador.Core.TUnitIntegrationTesting.TestContainers.Redis;

/// <summary>
/// TUnit fixture for Redis containers providing distributed cache client access.
/// </summary>
public sealed class RedisFixture : TUnitContainerFixture
{
    const string InstanceName = "TestRedis";

    /// <summary>
    /// Parsed anew on every read; the cached Client captures the result from its first access only.
    /// </summary>
    ConfigurationOptions ConfigurationOptions => ConfigurationOptions.Parse(Context.ConnectionString);

    RedisCache? _client;

    /// <summary>
    /// Gets the cached Redis distributed cache client, creating it on first access.
    /// </summary>
    public IDistributedCache Client => _client ??= new RedisCache(
        new RedisCacheOptions
        {
            InstanceName = InstanceName,
            ConfigurationOptions = ConfigurationOptions
        });

    /// <summary>
    /// Redis hostname extracted from connection string.
    /// </summary>
    public string Hostname => ConfigurationOptions.EndPoints.First() switch
    {
        DnsEndPoint dns => dns.Host,
        IPEndPoint ip => ip.Address.ToString(),
        var endPoint => endPoint.ToString()
    };

    /// <inheritdoc/>
    protected override ITestContainer CreateContainer() => new RedisTestContainer();

    /// <inheritdoc/>
    protected override ValueTask DisposeCoreAsync()
    {
        _client?.Dispose();
        return ValueTask.CompletedTask;
    }
}
