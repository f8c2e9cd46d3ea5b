using DigitalClay3D.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace DigitalClay3D.Components;

/// <summary>
/// Themed in-app overlay that renders the official, offline documentation. Loads each chapter's help/{slug}.md
/// via <see cref="DocumentationService"/>, converts it to sanitized HTML on the fly, and lists
/// <see cref="DocumentationService.Chapters"/> as a clickable chapter index in the sidebar. All styling reuses
/// the app.css help viewer rules so it matches every other modal in the app.
/// </summary>
public partial class HelpViewer : IDisposable
{
    [Parameter] public bool Visible { get; set; }
    [Parameter] public EventCallback OnClosed { get; set; }

    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private DocumentationService Docs { get; set; } = default!;

    private string? _activeSlug;
    private string? _html;
    private bool _isLoading;

    private DotNetObjectReference<HelpViewer>? _selfRef;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // The reference is created once and reused on every later render, so the JS key
            // handler always receives the same object.
            _selfRef = DotNetObjectReference.Create(this);
        }

        if (Visible)
        {
            // This runs after every render while visible, so the key handler is registered again
            // each time, not just when the overlay opens.
            await JS.InvokeVoidAsync("dc3dKeydown.set", _selfRef);
            
            // Checking the loading flag keeps renders that happen mid-load from starting a second
            // load of the first chapter.
            if (_activeSlug == null && !_isLoading) // Load default chapter on open for ease of use
            {
                var firstChapter = DocumentationService.Chapters.FirstOrDefault();
                if (firstChapter != null)
                {
                    await SelectChapter(firstChapter);
                }
            }
        }
        else
        {
            await JS.InvokeVoidAsync("dc3dKeydown.clear");
        }
    }

    private async Task SelectChapter(HelpChapter c)
    {
        // Reselecting the chapter already shown is skipped only once its HTML exists, so a failed
        // or unfinished load can still be retried.
        if (_html != null && _activeSlug == c.Slug) return;
        
        _isLoading = true;
        _activeSlug = c.Slug;
        StateHasChanged();

        try
        {
            // Conversion runs off the render thread so a long chapter does not stall the UI.
            var markdown = await Docs.GetMarkdownAsync(c.Slug);
            _html = await Task.Run(() => DocumentationService.MarkdownToHtml(markdown));
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[HelpViewer] Failed to render help chapter '{c.Slug}': {ex.Message}");
            _html = "<div class='help-empty'>Error rendering documentation. Please check the application logs.</div>";
        }
        finally
        {
            _isLoading = false;
            StateHasChanged();
        }
    }

    /// <summary>JS-invokable method to close overlay on Escape key press.</summary>
    [JSInvokable]
    public Task CloseOnEscape()
    {
        return Close();
    }

    private async Task Close()
    {
        // With no listener bound, the overlay hides itself and re-renders (a call from JS does not
        // re-render by itself), though a parent that later re-renders will reset Visible from its own value.
        if (!OnClosed.HasDelegate) { Visible = false; StateHasChanged(); }
        else await OnClosed.InvokeAsync();
    }

    public void Dispose()
    {
        // Fire-and-forget JS cleanup to prevent blocking the Blazor render loop
        _ = JS.InvokeVoidAsync("dc3dKeydown.clear");
        _selfRef?.Dispose();
    }
}
