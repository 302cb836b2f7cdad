using Testcontainers.RabbitMq;

namespace Norrador.Core.Testing.Common.TestContainers.RabbitMq;

/// <summary>
/// RabbitMQ container with its management API.
/// </summary>
public sealed class RabbitMqTestContainer() : TestContainer<RabbitMqContainer>(
    // The module binds only AMQP; the management port is bound here.
    new RabbitMqBuilder("rabbitmq:3-management").WithPortBinding(15672, true).Build(), c => c.GetConnectionString(), RabbitMqBuilder.RabbitMqPort, 15672);
