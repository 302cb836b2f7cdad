namespace Norrador.Core.Testing.Common.AutoMockerExtensions;

/// <summary>
/// The real predicate builder factory handed to code under test.
/// </summary>
public class PredicateBuilderFactory : IPredicateBuilderFactory;
