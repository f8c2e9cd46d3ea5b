/*
 * Fetches help chapters as markdown through the browser's fetch by JS interop and caches each
 * chapter's text by slug, so a slug costs at most one round trip per service instance. Chapters
 * pairs each slug with its title. MarkdownToHtml renders the text through a shared pipeline that
 * disables raw HTML.
 */
using Markdig;
using Microsoft.JSInterop;

namespace DigitalClay3D.Services;

public sealed record HelpChapter(string Slug, string Title);

/// <summary>
/// Loads the markdown help content with a JS <c>fetch()</c> against
/// <c>help/{slug}.md</c> and caches it per chapter.
/// </summary>
public class DocumentationService
{
    private readonly IJSRuntime _js;
    private readonly Dictionary<string, string> _cache = new();

    public string? LastError { get; private set; }

    public static readonly IReadOnlyList<HelpChapter> Chapters =
    [
        new("Welcome", "Welcome"),
        new("Getting-Started", "Getting Started"),
        new("Tools", "Tools"),
        new("Views", "View Modes"),
        new("3D-Navigation", "3D Navigation"),
        new("Assistant-3D", "3D Dropper Axis Assistant"),
        new("Templates", "Templates"),
        new("Advanced", "Advanced"),
        new("Shortcuts", "Keyboard Shortcuts"),
        new("FAQ", "FAQ"),
    ];

    private static readonly MarkdownPipeline Pipeline = new MarkdownPipelineBuilder().DisableHtml().Build();

    public DocumentationService(IJSRuntime js) => _js = js;

    /// <summary>Converts markdown to HTML; raw HTML in the markdown is escaped, not rendered.</summary>
    public static string MarkdownToHtml(string markdown) => Markdown.ToHtml(markdown, Pipeline);

    public async Task<string> GetMarkdownAsync(string slug)
    {
        if (_cache.TryGetValue(slug, out var cached)) return cached;

        string content;
        try
        {
            // Serialize turns the path into a quoted, escaped JS string literal, such as
            // "help/Welcome.md", so it can be spliced into the snippet.
            var url = System.Text.Json.JsonSerializer.Serialize($"help/{slug}.md");
            // The snippet returns a JSON string in both branches. A thrown fetch error comes back
            // as ok false, s 0 and the error text, not as a .NET exception.
            var json = await _js.InvokeAsync<string>(
                "eval",
                $"(async()=>{{try{{const r=await fetch({url});const t=await r.text();return JSON.stringify({{ok:r.ok,s:r.status,t}})}}catch(e){{return JSON.stringify({{ok:false,s:0,t:String(e)}})}}}})()"
            );
            // A null or blank reply parses as an empty object, which gives ok false, status 0 and
            // empty content.
            if (string.IsNullOrWhiteSpace(json)) json = "{}";
            using var doc = System.Text.Json.JsonDocument.Parse(json);
            var root = doc.RootElement;
            var ok = root.TryGetProperty("ok", out var okEl) && okEl.GetBoolean();
            var status = root.TryGetProperty("s", out var sEl) ? sEl.GetInt32() : 0;
            // The body text is kept even when ok is false, so a non-success response's body is
            // returned.
            content = root.TryGetProperty("t", out var tEl) ? (tEl.GetString() ?? "") : "";
            // LastError is set on success too, so it describes the latest fetch.
            LastError = $"fetch ok={ok} http={status} bytes={content.Length}";
        }
        catch (Exception ex)
        {
            LastError = $"fetch failed: {ex.GetType().Name}: {ex.Message}";
            content = "";
        }
        // Failures are cached as an empty string and are not fetched again.
        _cache[slug] = content;
        return content;
    }
}
