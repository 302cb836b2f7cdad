using DotNet.Testcontainers.Builders;
using DotNet.Testcontainers.Containers;

namespace Norrador.Core.Testing.Common.TestContainers.Elastic;

/// <summary>
/// Single-node Elasticsearch container with security off.
/// </summary>
public sealed class ElasticTestContainer() : TestContainer<IContainer>(
    new ContainerBuilder("elasticsearch:7.17.25")
        .WithEnvironment("discovery.type", "single-node")
        .WithEnvironment("xpack.security.enabled", "false")
        .WithPortBinding(9200, true)
        .WithWaitStrategy(Wait.ForUnixContainer().UntilMessageIsLogged("\"message\": \"started\""))
        .Build(),
    c => $"http://{c.Hostname}:{c.GetMappedPublicPort(9200)}",
    9200);
