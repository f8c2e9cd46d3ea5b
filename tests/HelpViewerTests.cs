/*
 * Tests HelpViewer and DocumentationService with bUnit. JS interop stands in for the browser
 * fetch: each "eval" call is answered with a JSON string holding ok, s and t. The checks cover
 * chapters rendering markdown with raw HTML escaped, switching chapters, and a failed fetch being
 * shown and cached. They also cover MainLayout opening the viewer from Help › Documentation and
 * closing it by Escape or the close button.
 */
using System.Text.Json;
using Bunit;
using DigitalClay3D.Components;
using DigitalClay3D.Components.Layout;
using DigitalClay3D.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Xunit;

namespace DigitalClay3D.Tests;

public class HelpViewerTests
{
    // Answers the service's fetch script for one chapter the way the browser side does.
    private static void Serve(BunitContext ctx, string slug, string markdown) =>
        ctx.JSInterop.Setup<string>("eval", i => ((string)i.Arguments[0]!).Contains($"help/{slug}.md"))
            .SetResult(JsonSerializer.Serialize(new { ok = true, s = 200, t = markdown }));

    [Fact]
    public void Opening_lists_chapters_loads_first_and_switches_without_raw_html()
    {
        using var ctx = TestApp.NewContext();
        // Welcome carries a script tag so the test can check that raw HTML is escaped rather than
        // placed in the page.
        Serve(ctx, "Welcome", "# Hello\n\n<script>alert(1)</script>");
        Serve(ctx, "Tools", "## Tools page");
        var cut = ctx.Render<HelpViewer>(p => p.Add(v => v.Visible, true));

        // Loading is asynchronous, so the test waits for Welcome, the first and active chapter, to
        // render its heading.
        cut.WaitForAssertion(() => Assert.Contains("<h1", cut.Find(".help-body").InnerHtml));
        Assert.Equal(DocumentationService.Chapters.Count, cut.FindAll(".help-chapter").Count);
        Assert.Equal("Welcome", cut.Find(".help-chapter.active").TextContent);
        Assert.Empty(cut.FindAll(".help-body script"));
        Assert.Contains("&lt;script&gt;", cut.Find(".help-body").InnerHtml);

        cut.FindAll(".help-chapter").Single(b => b.TextContent == "Tools").Click();
        cut.WaitForAssertion(() => Assert.Contains("Tools page", cut.Find(".help-body h2").TextContent));
        Assert.Equal("Tools", cut.Find(".help-chapter.active").TextContent);
    }

    [Fact]
    public async Task Failed_fetch_shows_empty_state_and_is_cached()
    {
        using var ctx = TestApp.NewContext();
        // Every eval call throws, so no chapter can load.
        ctx.JSInterop.Setup<string>("eval", _ => true).SetException(new JSException("network down"));
        var cut = ctx.Render<HelpViewer>(p => p.Add(v => v.Visible, true));

        cut.WaitForAssertion(() => Assert.Contains("network down", cut.Find(".help-empty").TextContent));
        var docs = ctx.Services.GetRequiredService<DocumentationService>();
        Assert.Contains("network down", docs.LastError);
        // After the failure, GetMarkdownAsync returns an empty string, and the single eval count
        // below shows the failed fetch is not repeated.
        Assert.Equal("", await docs.GetMarkdownAsync("Welcome"));
        Assert.Single(ctx.JSInterop.Invocations, i => i.Identifier == "eval");
    }

    [Fact]
    public void Escape_and_close_button_close_the_viewer_from_the_main_screen()
    {
        using var ctx = TestApp.NewContext();
        var cut = ctx.Render<MainLayout>();
        void Open()
        {
            cut.FindAll("button.menu-title").Single(b => b.TextContent == "Help").Click();
            cut.FindAll("button.menu-item").Single(b => b.TextContent == "Documentation").Click();
            cut.WaitForElement(".help-overlay");
        }

        Open();
        // Opening the viewer must register it through dc3dKeydown.set with a
        // DotNetObjectReference. CloseOnEscape is then called directly, through InvokeAsync so it
        // runs on the renderer's dispatcher.
        Assert.Contains(ctx.JSInterop.Invocations, i => i.Identifier == "dc3dKeydown.set" && i.Arguments[0] is DotNetObjectReference<HelpViewer>);
        cut.InvokeAsync(() => cut.FindComponent<HelpViewer>().Instance.CloseOnEscape());
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".help-overlay")));

        Open();
        cut.Find(".help-close").Click();
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".help-overlay")));
    }
}
