// Stand-in for Microsoft.AspNetCore.Components.WebView.Maui (not served here): the view only holds its
// host page and root components; BlazorWebViewHost hands them on to ASP.NET Core Blazor Server.
using Microsoft.Maui.Controls;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

public class BlazorWebView : View
{
    public string? HostPage { get; set; }
    public List<RootComponent> RootComponents { get; } = [];
}

public class RootComponent
{
    public string? Selector { get; set; }
    public Type? ComponentType { get; set; }
}
