namespace Norrador.Core.Testing.Common.AutoMockerExtensions;

/// <summary>
/// Creates predicate builders.
/// </summary>
public interface IPredicateBuilderFactory;
