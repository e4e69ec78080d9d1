/*
 * Adds a shorthand that builds an object through ActivatorUtilities, mixing explicit arguments
 * with services from the provider.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Sync.Client.Helpers;

public static class DependendyInjectionExensions
{
    public static T CreateInstance<T>(this IServiceProvider serviceProvider, params object[] parameters)
    {
        return ActivatorUtilities.CreateInstance<T>(serviceProvider, parameters);
    }
}
