using Microsoft.Extensions.DependencyInjection;

namespace Norrador.Models.StronglyTyped.MongoDb;

/// <summary>
/// Registers the BSON serializers that Vogen generates for value objects.
/// </summary>
public static class VogenBsonServiceCollectionExtensions
{
    /// <summary>
    /// Runs the Vogen BSON registration of every loaded assembly that has one.
    /// </summary>
    public static IServiceCollection AddVogenBsonSerializers(this IServiceCollection services)
    {
        // Vogen names its global BsonSerializationRegisterFor<name> after the root namespace, not
        // the assembly, so it is found by prefix.
        foreach (Type registrar in AppDomain.CurrentDomain.GetAssemblies().Where(assembly => !assembly.IsDynamic)
                     .SelectMany(assembly => assembly.GetExportedTypes())
                     .Where(type => type.Namespace is null && type.Name.StartsWith("BsonSerializationRegisterFor", StringComparison.Ordinal)))
        {
            registrar.GetMethod("TryRegister", Type.EmptyTypes)?.Invoke(null, null);
        }

        return services;
    }
}
