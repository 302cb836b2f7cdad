/*
 * Integration tests start each service through a TUnit class data source fixture, wire it into
 * AutoMocker or a plain client, and check that data round-trips and that the expected objects come
 * back. RuleTests swaps in a mocked container that returns a fixed ContainerContext. This lets the
 * RabbitMQ connection-string parsing run without Docker.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Net;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Distributed;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Serializers;
using MongoDB.Driver;
using Moq;
using Moq.AutoMock;
using Nest;
using Norrador.Core.Elastic.Services;
using Norrador.Core.TUnitIntegrationTesting.TestContainers.Elastic;
using Norrador.Core.TUnitIntegrationTesting.TestContainers.Mongo;
using Norrador.Core.TUnitIntegrationTesting.TestContainers.Postgres;
using Norrador.Core.TUnitIntegrationTesting.TestContainers.RabbitMq;
using Norrador.Core.TUnitIntegrationTesting.TestContainers.Redis;
using Norrador.Core.TUnitIntegrationTesting.TestFramework.Mocker.Extensions;
using Norrador.Core.Testing.Common.AutoMockerExtensions;
using Norrador.Core.Testing.Common.TestContainers;
using Norrador.Core.Testing.Common.TestContainers.Interfaces;
using RabbitMQ.Client;
using TUnit.Core.Interfaces;
using Vogen;

namespace Norrador.Core.TUnitIntegrationTesting.Tests;

/// <summary>
/// A record, so the assertion on Data compares by value rather than by reference.
/// </summary>
public sealed record Payload(string Name);

public sealed class Row
{
    public int Id { get; set; }

    /// <summary>
    /// Stores Payload as a jsonb column, so the round-trip below exercises JSON mapping.
    /// </summary>
    [Column(TypeName = "jsonb")]
    public required Payload Data { get; set; }
}

/// <summary>
/// The type name becomes the database name; PostgresIbTestContainer appends "_ib" to it.
/// </summary>
public sealed class SampleContext(DbContextOptions<SampleContext> options) : DbContext(options)
{
    public DbSet<Row> Rows => Set<Row>();
}

[ValueObject<int>(conversions: Conversions.Bson)]
public readonly partial struct OrderNumber;

/// <summary>
/// Has no overrides; the Mongo test only checks that this exact instance is registered.
/// </summary>
public sealed class PayloadSerializer : SerializerBase<Payload>;

[ClassDataSource<PostgresFixture<SampleContext>>]
public sealed class PostgresTests(PostgresFixture<SampleContext> fixture)
{
    [Test]
    public async Task SavesJsonThroughTheMockerAndCleansUp()
    {
        AutoMocker mocker = new AutoMocker().SetupPostgres(fixture);
        // The writer is disposed before reading, so the read goes through a different context from
        // the mocker.
        await using (SampleContext writer = await mocker.Get<IDbContextFactory<SampleContext>>().CreateDbContextAsync())
        {
            writer.Rows.Add(new Row { Data = new Payload("a") });
            await writer.SaveChangesAsync();
        }

        SampleContext context = mocker.Get<SampleContext>();
        await Assert.That((await context.Rows.SingleAsync()).Data).IsEqualTo(new Payload("a"));
        await Assert.That(mocker.Get<IPredicateBuilderFactory>()).IsTypeOf<PredicateBuilderFactory>();

        // Cleanup must empty the table while the existing context remains usable for the count.
        await fixture.CleanupAsync();
        await Assert.That(await context.Rows.CountAsync()).IsEqualTo(0);
    }
}

// Alone: a shared EF model's first use races.
[NotInParallel]
[ClassDataSource<PostgresIbFixture<SampleContext>>]
public sealed class PostgresIbTests(PostgresIbFixture<SampleContext> fixture)
{
    [Test]
    public async Task WorksOnTheIbDatabase()
    {
        await using SampleContext context = await fixture.DatabaseContextFactory.CreateDbContextAsync();
        context.Rows.Add(new Row { Data = new Payload("ib") });
        await context.SaveChangesAsync();
        // Derived as typeof(SampleContext).Name + "_ib", giving "SampleContext_ib".
        await Assert.That(context.Database.GetDbConnection().Database).IsEqualTo("SampleContext_ib");
    }
}

[ClassDataSource<RabbitMqFixture>]
public sealed class RabbitMqTests(RabbitMqFixture fixture)
{
    [Test]
    public async Task ClientAndManagementApiConnectWithTheParsedValues()
    {
        // Uses only the values the fixture parsed from the connection string.
        ConnectionFactory factory = new() { HostName = fixture.Host, Port = fixture.Port, UserName = fixture.Username, Password = fixture.Password };
        await using IConnection connection = await factory.CreateConnectionAsync();
        await Assert.That(connection.IsOpen).IsTrue();

        using HttpClient http = new(new HttpClientHandler { Credentials = new NetworkCredential(fixture.Username, fixture.Password) });
        using HttpResponseMessage response = await http.GetAsync($"http://{fixture.Host}:{fixture.ManagementPort}/api/overview");
        // The management API answers only because the container also binds port 15672.
        await Assert.That(response.StatusCode).IsEqualTo(HttpStatusCode.OK);
    }
}

[ClassDataSource<RedisFixture>]
public sealed class RedisTests(RedisFixture fixture)
{
    [Test]
    public async Task CacheStoresValuesAndHostnameHasNoPort()
    {
        IDistributedCache cache = new AutoMocker().SetupRedis(fixture).Get<IDistributedCache>();
        await cache.SetStringAsync("key", "value");
        await Assert.That(await cache.GetStringAsync("key")).IsEqualTo("value");

        // A value with ":port" appended would not classify as a host name, so this fails if a port
        // leaks in.
        await Assert.That(Uri.CheckHostName(fixture.Hostname)).IsNotEqualTo(UriHostNameType.Unknown);
    }
}

// Placeholders under the stand-in, which keeps port numbers: wiring only.
[ClassDataSource<MongoFixture>]
public sealed class MongoTests(MongoFixture fixture)
{
    [Test]
    public async Task RegistersSerializersAndHandsOutTheClient()
    {
        PayloadSerializer payloadSerializer = new();
        AutoMocker mocker = new AutoMocker().SetupMongo(fixture, payloadSerializer);
        // A second setup with the same serializer must not throw when the serializer is registered
        // again.
        new AutoMocker().SetupMongo(fixture, payloadSerializer);

        // OrderNumberBsonSerializer is generated from the Conversions.Bson attribute on
        // OrderNumber.
        await Assert.That(BsonSerializer.LookupSerializer<OrderNumber>()).IsTypeOf<OrderNumberBsonSerializer>();
        await Assert.That(BsonSerializer.LookupSerializer<Payload>()).IsSameReferenceAs(payloadSerializer);
        await Assert.That(mocker.Get<IMongoClient>()).IsSameReferenceAs(fixture.NativeClient);
        // Compares against MongoDB's default container port.
        await Assert.That(fixture.NativeClient.Settings.Server.Port).IsEqualTo(27017);
    }
}

[ClassDataSource<ElasticFixture>]
public sealed class ElasticTests(ElasticFixture fixture)
{
    [Test]
    public async Task HandsOutTheClientAndIndexUpdater()
    {
        AutoMocker mocker = new AutoMocker().SetupElastic(fixture);

        await Assert.That(mocker.Get<IElasticClient>()).IsSameReferenceAs(fixture.Client);
        // Compares against Elasticsearch's default container port, 9200.
        await Assert.That(fixture.Client.ConnectionSettings.ConnectionPool.Nodes.Single().Uri.Port).IsEqualTo(9200);
        await Assert.That(mocker.Get<IElasticIndexUpdater>()).IsTypeOf<ElasticIndexUpdater>();
    }
}

public sealed class RuleTests
{
    /// <summary>
    /// StartAsync on the Moq mock returns the given context, so initialization parses it without
    /// starting a container.
    /// </summary>
    sealed class FixedRabbitMqFixture(ContainerContext context) : RabbitMqFixture
    {
        protected override ITestContainer CreateContainer() => Mock.Of<ITestContainer>(c => c.StartAsync() == Task.FromResult(context));
    }

    /// <summary>
    /// Without credentials, the defaults "user" and "password" are expected. amqps with no port
    /// gives 5671 and %40 decodes to "@". A missing password gives "" and port 5672. An http scheme
    /// throws.
    /// </summary>
    [Test]
    [Arguments("amqp://h:1234", false, "user", "password", 1234, 15672)]
    [Arguments("amqps://u:p%40ss@h", false, "u", "p@ss", 5671, 15672)]
    [Arguments("amqp://u:p@h:1234", true, "u", "p", 40000, 40001)]
    [Arguments("amqp://u@h", false, "u", "", 5672, 15672)]
    [Arguments("http://u:p@h", false, null, null, 0, 0)]
    public async Task RabbitMqParsesTheConnectionString(string connectionString, bool mapped, string? username, string? password, int port, int managementPort)
    {
        // In the mapped row, 5672→40000 and 15672→40001 replace the URL's 1234 and the default
        // 15672.
        Dictionary<ushort, ushort> ports = mapped ? new() { [5672] = 40000, [15672] = 40001 } : [];
        RabbitMqFixture fixture = new FixedRabbitMqFixture(new ContainerContext(connectionString, ports));
        // Initialization is reached through TUnit's IAsyncInitializer interface, because the base
        // method is protected.
        Task Initialize() => ((IAsyncInitializer)fixture).InitializeAsync();

        if (username is null)
        {
            // Only the http row has a null username, and it must fail during initialization.
            await Assert.That(Initialize).Throws<ArgumentException>();
            return;
        }

        await Initialize();
        await Assert.That((fixture.Host, fixture.Username, fixture.Password, fixture.Port, fixture.ManagementPort))
            .IsEqualTo(("h", username, password!, port, managementPort));
    }

    /// <summary>
    /// The factory is read before any initialization, so it must throw rather than return null.
    /// </summary>
    [Test]
    public async Task PostgresFactoryBeforeInitializationThrows() =>
        await Assert.That(() => new PostgresFixture<SampleContext>().DatabaseContextFactory).Throws<InvalidOperationException>();
}
