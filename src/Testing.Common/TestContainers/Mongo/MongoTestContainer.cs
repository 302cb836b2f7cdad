using Testcontainers.MongoDb;

namespace Norrador.Core.Testing.Common.TestContainers.Mongo;

/// <summary>
/// MongoDB container.
/// </summary>
public sealed class MongoTestContainer() : TestContainer<MongoDbContainer>(new MongoDbBuilder("mongo:7").Build(), c => c.GetConnectionString(), MongoDbBuilder.MongoDbPort);
