using Testcontainers.Redis;

namespace Norrador.Core.Testing.Common.TestContainers.Redis;

/// <summary>
/// Redis container.
/// </summary>
public sealed class RedisTestContainer() : TestContainer<RedisContainer>(new RedisBuilder("redis:7").Build(), c => c.GetConnectionString(), RedisBuilder.RedisPort);
