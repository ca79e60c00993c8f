/*
 * Resolves services from the running MAUI application's dependency injection container.
 */
using Microsoft.Extensions.DependencyInjection;

namespace CallaRen.Helper;

public static class ServiceHelper
{
    public static TService GetService<TService>()
        => Current.GetService<TService>();

    public static IServiceProvider Current =>IPlatformApplication.Current.Services;
    
}
