/*
 * Reads the container's AMQP connection URI once, during initialization. It exposes the host,
 * credentials and ports as properties. Host ports mapped by the container take priority over ports
 * written in the URI.
 */
using JetBrains.Annotations;
using Norrador.Core.Extensions.StringExtensions;
using Norrador.Core.Testing.Common.TestContainers.Interfaces;
using Norrador.Core.Testing.Common.TestContainers.RabbitMq;

namespace Norrador.Core.TUnitIntegrationTesting.TestContainers.RabbitMq;

/// <summary>
/// TUnit fixture for RabbitMQ containers providing connection parameters.
/// </summary>
[PublicAPI]
public class RabbitMqFixture : TUnitContainerFixture
{
    /// <summary>
    /// RabbitMQ server hostname.
    /// </summary>
    public string Host { get; private set; } = null!;

    /// <summary>
    /// RabbitMQ authentication username.
    /// </summary>
    public string Username { get; private set; } = null!;

    /// <summary>
    /// RabbitMQ authentication password.
    /// </summary>
    public string Password { get; private set; } = null!;

    /// <summary>
    /// RabbitMQ AMQP protocol port (default 5672).
    /// </summary>
    public int Port { get; private set; }

    /// <summary>
    /// RabbitMQ management HTTP API port (default 15672).
    /// </summary>
    public int ManagementPort { get; private set; }

    /// <inheritdoc/>
    protected override ITestContainer CreateContainer() => new RabbitMqTestContainer();

    /// <inheritdoc/>
    protected override Task InitializeCoreAsync()
    {
        ParseRabbitMqConnectionString(Context.ConnectionString);
        return Task.CompletedTask;
    }

    private void ParseRabbitMqConnectionString(string connectionString)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(connectionString);

        // Throws UriFormatException when the string is not an absolute URI.
        Uri uri = new(connectionString);

        Host = uri.Host;
        if (uri.Scheme is not ("amqp" or "amqps"))
        {
            throw new ArgumentException($"Invalid scheme '{uri.Scheme}'. Expected 'amqp' or 'amqps'.", nameof(connectionString));
        }

        if (uri.UserInfo.IsNotNullOrEmpty())
        {
            string[] parts = uri.UserInfo.Split(':');
            Username = Uri.UnescapeDataString(parts[0]);
            // A user name with no colon after it gets an empty password.
            Password = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : string.Empty;
        }
        else
        {
            // Fallback credentials used when the URI carries no user info.
            Username = "user";
            Password = "password";
        }

        // A host port mapped to container port 5672 wins over any port written in the URI.
        if (Context.MappedPublicPorts.TryGetValue(5672, out ushort publicPort))
        {
            Port = publicPort;
        }
        else
        {
            Port = uri.Port > 0 ? uri.Port : uri.Scheme == "amqps" ? 5671 : 5672;
        }

        if (Context.MappedPublicPorts.TryGetValue(15672, out ushort publicManagementPort))
        {
            ManagementPort = publicManagementPort;
        }
        else
        {
            // With no mapping for the management port, the container-side default is used.
            ManagementPort = 15672;
        }
    }
}
