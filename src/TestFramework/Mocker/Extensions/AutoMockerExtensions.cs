/*
 * Registers real services backed by container fixtures in an AutoMocker. Objects it builds then
 * receive live Postgres, Redis, MongoDB or Elasticsearch clients in place of mocks. Each method
 * returns the mocker so calls can be chained.
 */
using JetBrains.Annotations;
using Microsoft.Extensions.DependencyInjection;
using MongoDB.Bson.Serialization;
using Moq.AutoMock;
using Nest;
using Norrador.Core.Elastic.Services;
using Norrador.Core.Testing.Common.AutoMockerExtensions;
using Norrador.Core.TUnitIntegrationTesting.TestContainers.Elastic;
using Norrador.Core.TUnitIntegrationTesting.TestContainers.Mongo;
using Norrador.Core.TUnitIntegrationTesting.TestContainers.Postgres;
using Norrador.Core.TUnitIntegrationTesting.TestContainers.Redis;
using Norrador.Models.StronglyTyped.MongoDb;

namespace Norrador.Core.TUnitIntegrationTesting.TestFramework.Mocker.Extensions;

/// <summary>
/// Extension methods for AutoMocker testing setup.
/// </summary>
[PublicAPI]
public static class AutoMockerExtensions
{
    /// <summary>
    /// Sets up Postgres dependencies for testing.
    /// </summary>
    public static AutoMocker SetupPostgres<TDbContext>(this AutoMocker mocker, PostgresFixture<TDbContext> fixture)
        where TDbContext : Microsoft.EntityFrameworkCore.DbContext
    {
        // Registers the factory under the fixture's declared factory type; the property throws if
        // the fixture has not been initialized.
        mocker.Use(fixture.DatabaseContextFactory);
        // One context instance is created here, and every object the mocker resolves shares it.
        mocker.Use(fixture.DatabaseContextFactory.CreateDbContext());

        return mocker.SetupPredicateBuilderFactory();
    }

    /// <summary>
    /// Sets up Redis dependencies for testing.
    /// </summary>
    public static AutoMocker SetupRedis(this AutoMocker mocker, RedisFixture fixture)
    {
        mocker.Use(fixture.Client);
        return mocker;
    }

    /// <summary>
    /// Sets up MongoDB dependencies for testing.
    /// </summary>
    public static AutoMocker SetupMongo(
        this AutoMocker mocker,
        MongoFixture fixture,
        params IBsonSerializer[] serializers)
    {
        ServiceCollection services = new();
        services.AddVogenBsonSerializers();

        foreach (IBsonSerializer serializer in serializers)
        {
            // The serializer registry is process-wide; a type that already has a serializer keeps
            // it, so the first registration for a type wins.
            BsonSerializer.TryRegisterSerializer(serializer.ValueType, serializer);
        }

        mocker.Use(fixture.NativeClient);

        return mocker;
    }

    /// <summary>
    /// Sets up Elasticsearch dependencies for testing.
    /// </summary>
    public static AutoMocker SetupElastic(this AutoMocker mocker, ElasticFixture fixture)
    {
        // The explicit type argument registers the client under the interface that consumers
        // request.
        mocker.Use<IElasticClient>(fixture.Client);
        // The index updater wraps the same client instance.
        mocker.Use<IElasticIndexUpdater>(new ElasticIndexUpdater(fixture.Client));
        return mocker;
    }
}
