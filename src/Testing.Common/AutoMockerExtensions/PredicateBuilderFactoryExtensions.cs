using Moq.AutoMock;

namespace Norrador.Core.Testing.Common.AutoMockerExtensions;

/// <summary>
/// AutoMocker setup shared by the database fixtures.
/// </summary>
public static class PredicateBuilderFactoryExtensions
{
    /// <summary>
    /// Registers the real predicate builder factory instead of a mock.
    /// </summary>
    public static AutoMocker SetupPredicateBuilderFactory(this AutoMocker mocker)
    {
        mocker.Use<IPredicateBuilderFactory>(new PredicateBuilderFactory());
        return mocker;
    }
}
