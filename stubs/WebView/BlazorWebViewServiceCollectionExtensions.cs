// Stand-in for the Maui BlazorWebView registration: keeps the MAUI service collection so the Blazor
// Server host (or a test context) can carry the app's registrations across.
namespace Microsoft.Extensions.DependencyInjection;

public static class BlazorWebViewServiceCollectionExtensions
{
    const string MauiServicesKey = "maui-services";

    public static IServiceCollection AddMauiBlazorWebView(this IServiceCollection services) =>
        services.AddKeyedSingleton(MauiServicesKey, services);

    /// <summary>
    /// Adds every service type of the MAUI app that <paramref name="target"/> does not have yet:
    /// singletons forwarded to the MAUI container (same instance), the rest copied, so they resolve per
    /// circuit and can take IJSRuntime.
    /// </summary>
    public static IServiceCollection AddMauiAppServices(this IServiceCollection target, IServiceProvider maui)
    {
        var present = target.Select(d => d.ServiceType).ToHashSet();
        var seen = new Dictionary<Type, int>();
        foreach (var d in maui.GetRequiredKeyedService<IServiceCollection>(MauiServicesKey))
        {
            if (present.Contains(d.ServiceType))
                continue;
            if (d.Lifetime != ServiceLifetime.Singleton || d.IsKeyedService || d.ServiceType.IsGenericTypeDefinition)
            {
                target.Add(d);
                continue;
            }
            int index = seen[d.ServiceType] = seen.GetValueOrDefault(d.ServiceType) + 1;
            target.AddSingleton(d.ServiceType, _ => maui.GetServices(d.ServiceType).ElementAt(index - 1)!);
        }
        return target;
    }
}
