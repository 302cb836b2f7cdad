namespace Norrador.Core.Testing.Common.TestContainers;

/// <summary>
/// What a started container reports: its connection string and the host port of each container port.
/// </summary>
public sealed record ContainerContext(string ConnectionString, IReadOnlyDictionary<ushort, ushort> MappedPublicPorts);
