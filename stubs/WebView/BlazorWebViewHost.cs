// Stand-in for the native web view of Microsoft.AspNetCore.Components.WebView.Maui: serves the window's
// BlazorWebView (host page and root components) with ASP.NET Core Blazor Server on 127.0.0.1, port from
// MAUI_BLAZOR_PORT (default 5000), until the process is stopped.
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

static class BlazorWebViewHost
{
    public static void Run(string[] args, IPlatformApplication platformApp)
    {
        var window = ((Application)platformApp.Application).Windows[0];
        var view = window.GetVisualTreeDescendants().OfType<BlazorWebView>().First();
        var hostPage = view.HostPage!;
        var roots = view.RootComponents.Select(r => (r.Selector!, r.ComponentType!, Id: r.ComponentType!.FullName!)).ToList();

        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args,
            ApplicationName = platformApp.GetType().Assembly.GetName().Name,
            ContentRootPath = AppContext.BaseDirectory,
            WebRootPath = Path.GetDirectoryName(hostPage) is { Length: > 0 } root ? root : ".",
        });
        builder.WebHost.UseStaticWebAssets();
        builder.WebHost.UseUrls($"http://127.0.0.1:{Environment.GetEnvironmentVariable("MAUI_BLAZOR_PORT") ?? "5000"}");
        builder.Services.AddServerSideBlazor(o =>
        {
            foreach (var (_, type, id) in roots)
                o.RootComponents.RegisterForJavaScript(type, id);
        });
        builder.Services.AddMauiAppServices(platformApp.Services);

        var web = builder.Build();
        web.UseStaticFiles();
        web.MapGet("/_framework/blazor.webview.js", () => Results.Content(StartScript(roots.Select(r => new { selector = r.Item1, id = r.Id })),
            "text/javascript"));
        web.MapGet("/_framework/blazor.server.js", () => Results.Stream(
            typeof(BlazorWebViewHost).Assembly.GetManifestResourceStream("blazor.server.js")!, "text/javascript"));
        // Held open so the page's load event waits until the root components have rendered.
        web.MapGet("/_framework/maui-loading", async (HttpContext context) =>
        {
            try { await Task.Delay(TimeSpan.FromSeconds(15), context.RequestAborted); }
            catch (OperationCanceledException) { }
        });
        // The browser window is the app's window: the start script reports its frame on each resize, as
        // the platform does for a native window (one at a time, as on its UI thread).
        web.MapPost("/_framework/maui-frame", (double x, double y, double w, double h) =>
        {
            lock (window) ((IWindow)window).FrameChanged(new Rect(x, y, w, h));
        });
        web.MapBlazorHub();
        web.MapFallbackToFile(Path.GetFileName(hostPage));
        web.Run();
    }

    static string StartScript(object roots) => $$"""
        (() => {
          addEventListener('resize', () => fetch(
            `_framework/maui-frame?x=${screenX}&y=${screenY}&w=${outerWidth}&h=${outerHeight}`, { method: 'POST' }));
          const hold = document.createElement('img');
          hold.hidden = true;
          hold.src = '_framework/maui-loading';
          document.body.appendChild(hold);
          const script = document.createElement('script');
          script.src = '_framework/blazor.server.js';
          script.setAttribute('autostart', 'false');
          script.onload = async () => {
            try {
              await Blazor.start();
              for (const root of {{JsonSerializer.Serialize(roots)}}) {
                const el = document.querySelector(root.selector);
                el.innerHTML = '';
                await Blazor.rootComponents.add(el, root.id, {});
              }
            } finally {
              hold.src = 'data:,';
            }
          };
          document.body.appendChild(script);
        })();
        """;
}
