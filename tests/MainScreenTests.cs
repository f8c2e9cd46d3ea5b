/*
 * Drives the MainLayout component through bUnit the way a user would, checking the splash, the
 * licence agreement, the menus, the dialogs, the settings, the licence status and the language
 * picker. Each test takes a context from TestApp.NewContext. Restart builds a second context over
 * the same app-data folder, so files and preferences written by one context can be checked after a
 * simulated relaunch. The helpers find menu titles by their visible text, open Settings through
 * the Edit menu, and use reflection to set private dialog fields that no user action reaches.
 * Creating a directory where the settings file belongs makes its write fail, which drives the
 * error paths.
 */
using System.Globalization;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using IElement = AngleSharp.Dom.IElement;
using Bunit;
using DigitalClay3D.Components.Layout;
using DigitalClay3D.Resources.Strings;
using DigitalClay3D.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Maui.Storage;
using Xunit;

namespace DigitalClay3D.Tests;

public class MainScreenTests
{
    /// <summary>
    /// These are expression-bodied, so each access recomputes the path from TestApp.AppData as it
    /// stands at that moment.
    /// </summary>
    private static string SettingsFile => Path.Combine(TestApp.AppData, "settings.json");
    private static string LicenseFile => Path.Combine(TestApp.AppData, "license.dat");

    /// <summary>A second start on the current app-data folder: new services, same files.</summary>
    private static BunitContext Restart()
    {
        var ctx = new BunitContext();
        // Loose mode makes JS interop calls that no test set up return default values instead of
        // failing the render.
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        // A newly built MAUI app supplies the services, so anything held only in memory starts
        // over, while what earlier contexts wrote to disk carries across.
        ctx.Services.AddMauiAppServices(MauiProgram.CreateMauiApp().Services);
        return ctx;
    }

    /// <summary>
    /// Text is trimmed before it is compared, so padding around a title still matches. First throws
    /// when no title matches, which fails the calling test.
    /// </summary>
    private static IElement Title(IRenderedComponent<MainLayout> cut, string text) =>
        cut.FindAll(".menu-title").First(b => b.TextContent.Trim() == text);

    private static void OpenSettings(IRenderedComponent<MainLayout> cut)
    {
        Title(cut, "Edit").Click();
        // StartsWith allows the menu item to carry more text after the label.
        cut.FindAll(".menu-item").First(b => b.TextContent.StartsWith("Settings")).Click();
    }

    /// <summary>
    /// Fields are named by string. If MainLayout renames one, GetField returns null and SetValue
    /// throws, so the test fails loudly instead of passing silently.
    /// </summary>
    private static void Show(IRenderedComponent<MainLayout> cut, params (string Field, object Value)[] fields)
    {
        // The fields are assigned on the renderer's dispatcher, so component state is never
        // touched from the test thread.
        cut.InvokeAsync(() =>
        {
            foreach (var (f, v) in fields)
                typeof(MainLayout).GetField(f, BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(cut.Instance, v);
        });
        // Assigning fields does not re-render the component. An empty parameter render forces one,
        // so the markup shows the dialog that was just planted.
        cut.Render(_ => { });
    }

    [Fact]
    public void SplashShowsAtStartThenFadesAndHides()
    {
        using var ctx = TestApp.NewContext();
        var cut = ctx.Render<MainLayout>();
        // The first render must not be fading yet. The waits that follow poll for up to ten
        // seconds and then up to five more, first for the fade and then for the splash to be
        // removed.
        Assert.DoesNotContain("fading", cut.Find(".splash").ClassList);
        cut.WaitForAssertion(() => Assert.Contains("fading", cut.Find(".splash").ClassList), TimeSpan.FromSeconds(10));
        cut.WaitForAssertion(() => Assert.Empty(cut.FindAll(".splash")), TimeSpan.FromSeconds(5));
    }

    [Fact]
    public void EulaShowsShippedTextAgreeNeedsTickAndIsRememberedOnNextStart()
    {
        using (var ctx = TestApp.NewContext())
        {
            var cut = ctx.Render<MainLayout>();
            // The agreement text must match the shipped file character for character, not only in
            // part.
            var shipped = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "eula.txt"));
            Assert.Equal(shipped, cut.Find(".eula-text").TextContent);
            Assert.Empty(cut.FindAll(".eula-error"));
            // Agree stays disabled until the tick box is changed to true.
            Assert.True(cut.Find(".eula-agree").HasAttribute("disabled"));
            cut.Find(".eula-agree-box").Change(true);
            Assert.False(cut.Find(".eula-agree").HasAttribute("disabled"));
            cut.Find(".eula-agree").Click();
            Assert.Empty(cut.FindAll(".eula-modal"));
        }
        // This is read only after the first context is disposed, and it checks that acceptance
        // stored version 1.0 as a JSON property.
        Assert.Contains("\"AcceptedEulaVersion\":\"1.0\"", File.ReadAllText(SettingsFile));
        using var next = Restart();
        // The relaunched context reads the same settings file, so the agreement does not appear
        // again.
        Assert.Empty(next.Render<MainLayout>().FindAll(".eula-modal"));
        using var unwritable = TestApp.NewContext();
        // A directory at the settings path makes the save fail. A fresh context shows the
        // agreement again, and accepting it must still close the dialog even though nothing can be
        // written.
        Directory.CreateDirectory(SettingsFile);
        var eula = unwritable.Render<MainLayout>();
        eula.Find(".eula-agree-box").Change(true);
        eula.Find(".eula-agree").Click();
        Assert.Empty(eula.FindAll(".eula-modal"));
    }

    [Fact]
    public void EulaShowsLoadErrorWhenTheFileCannotBeRead()
    {
        var eula = Path.Combine(AppContext.BaseDirectory, "eula.txt");
        // The shipped text is moved aside to force a read failure. The finally block puts it back
        // so that later tests still find it.
        File.Move(eula, eula + ".away");
        try
        {
            using var ctx = TestApp.NewContext();
            var cut = ctx.Render<MainLayout>();
            Assert.Contains("Couldn't read", cut.Find(".eula-modal .eula-error").TextContent);
        }
        finally { File.Move(eula + ".away", eula); }
    }

    [Fact]
    public void OneMenuOpensAtATimeAndAnOpenTitleClosesIt()
    {
        using var ctx = TestApp.NewContext();
        var cut = ctx.Render<MainLayout>();
        Assert.Empty(cut.FindAll(".menu-drop"));
        // Opening each title in turn must leave exactly one dropdown, because each one replaces
        // the last. Clicking Help a second time then closes it.
        foreach (var menu in new[] { "File", "Edit", "Tools", "View", "Import", "Export", "Help" })
        {
            Title(cut, menu).Click();
            Assert.Single(cut.FindAll(".menu-drop"));
        }
        Title(cut, "Help").Click();
        Assert.Empty(cut.FindAll(".menu-drop"));

        Title(cut, "File").Click();
        // The view picker shares the same one-open rule. Opening it while File is open closes
        // File, so only one .menu-drop remains in the whole page.
        cut.Find(".view-picker .menu-title").Click();
        Assert.Single(cut.FindAll(".view-picker .menu-drop"));
        Assert.Single(cut.FindAll(".menu-drop"));
        cut.Find(".view-picker .menu-title").Click();
        Assert.Empty(cut.FindAll(".menu-drop"));
    }

    [Fact]
    public void HelpItemsOpenTheInfoDialogWithLocalizedTextAndCloseIt()
    {
        using var ctx = TestApp.NewContext();
        var loc = ctx.Services.GetRequiredService<IStringLocalizer<SharedStrings>>();
        var cut = ctx.Render<MainLayout>();
        foreach (var (item, key) in new[] { ("Quick Start", "Help.QuickStart"), ("Shortcuts", "Help.Shortcuts"), ("About", "Help.About") })
        {
            Title(cut, "Help").Click();
            cut.FindAll(".menu-item").First(b => b.TextContent == item).Click();
            // A missing key makes the localizer return the key name itself, which would let the
            // equality below pass trivially. This check rules that out.
            Assert.False(loc[key + "Body"].ResourceNotFound);
            Assert.Equal(loc[key].Value, cut.Find(".info-modal h2").TextContent);
            Assert.Equal(loc[key + "Body"].Value, cut.Find(".info-modal .modal-body").TextContent);
            cut.Find(".info-close").Click();
            Assert.Empty(cut.FindAll(".info-modal"));
        }
    }

    [Fact]
    public void EveryLocKeyHasPlainEnglishAndTakesItsArguments()
    {
        var loc = TestApp.NewServices().GetRequiredService<IStringLocalizer<SharedStrings>>();
        // The key name is passed as the assertion message, so a failure names the missing entry.
        foreach (var key in new[] { "ExperimentPaletteRestartTitle", "SettingsDeactivateOk", "SettingsDeactivateFail", "ExperimentAutoTitle", "FeatureNote.Experimental" })
            Assert.False(loc[key].ResourceNotFound, key);
        // The format argument must be substituted into the text.
        Assert.Contains("Studio-Mac", loc["ExperimentPaletteRestartBody", "Studio-Mac"].Value);
        var intro = loc["ExperimentAutoIntro", "Vase", "Pottery wheel\n• ClayOn import"].Value;
        Assert.Contains("Vase", intro);
        // The argument begins "Pottery wheel\n• ClayOn import", and the result must contain "•
        // Pottery wheel\n• ClayOn import". So the template adds a bullet before the first item,
        // and the line break in the argument survives.
        Assert.Contains("• Pottery wheel\n• ClayOn import", intro);
    }

    [Fact]
    public void DialogsRenderWhileShownAndTheirButtonsResolve()
    {
        using var ctx = TestApp.NewContext();
        var cut = ctx.Render<MainLayout>();
        // Each dialog reports through a TaskCompletionSource kept in a private field. Result is
        // read straight after the click, so the button handler must have completed the source
        // before Click returns, or this would block.
        var confirm = new TaskCompletionSource<bool>();
        Show(cut, ("confirmTcs", confirm), ("confirmTitle", "Delete?"), ("showConfirmModal", true));
        Assert.Equal("Delete?", cut.Find(".confirm-modal h2").TextContent);
        cut.Find(".confirm-ok").Click();
        Assert.True(confirm.Task.Result);
        Assert.Empty(cut.FindAll(".confirm-modal"));

        var tri = new TaskCompletionSource<MainLayout.TriResult>();
        Show(cut, ("triTcs", tri), ("showTriModal", true));
        cut.Find(".tri-secondary").Click();
        Assert.Equal(MainLayout.TriResult.Secondary, tri.Task.Result);
        Assert.Empty(cut.FindAll(".tri-modal"));

        var prompt = new TaskCompletionSource<string?>();
        Show(cut, ("promptTcs", prompt), ("showPromptModal", true));
        cut.Find(".prompt-input").Input("Bowl");
        cut.Find(".prompt-input").KeyDown(Key.Enter);
        Assert.Equal("Bowl", prompt.Task.Result);
        // A completed source cannot be completed a second time, so a new one is planted for the
        // Escape case.
        prompt = new TaskCompletionSource<string?>();
        Show(cut, ("promptTcs", prompt), ("showPromptModal", true));
        cut.Find(".prompt-input").KeyDown(Key.Escape);
        // Escape resolves the prompt with null, not with an empty string.
        Assert.Null(prompt.Task.Result);
        Assert.Empty(cut.FindAll(".prompt-modal"));
    }

    [Fact]
    public void SettingsSaveWritesFileAndShowsRestartNoticeOnlyWhenARestartFlagChanged()
    {
        using (var ctx = TestApp.NewContext())
        {
            var cut = ctx.Render<MainLayout>();
            OpenSettings(cut);
            // The dialog must offer exactly four checkboxes.
            Assert.Equal(4, cut.FindAll(".settings-modal input[type=checkbox]").Count);
            cut.Find(".settings-save").Click();
            Assert.Empty(cut.FindAll(".settings-modal"));
            // Saving with nothing changed must write the file but show no restart notice.
            Assert.Empty(cut.FindAll(".info-modal"));
            Assert.True(File.Exists(SettingsFile));

            OpenSettings(cut);
            // The pottery-wheel experiment is a restart flag, so turning it on and saving shows
            // the "Restart needed" notice.
            cut.Find(".exp-pottery").Change(true);
            cut.Find(".settings-save").Click();
            Assert.Empty(cut.FindAll(".settings-modal"));
            Assert.Equal("Restart needed", cut.Find(".info-modal h2").TextContent);
        }
        using var next = Restart();
        // The relaunched settings service must read the flag back from disk.
        Assert.True(next.Services.GetRequiredService<AppSettingsService>().ExperimentalPotteryWheel);
        // A file without one of the enabled sets still restores the rest.
        var json = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(SettingsFile))!.AsObject();
        json.Remove("EnabledStampPatterns");
        File.WriteAllText(SettingsFile, json.ToJsonString());
        using (var third = Restart())
            Assert.True(third.Services.GetRequiredService<AppSettingsService>().ExperimentalPotteryWheel);
        // The reopened dialog starts from the saved value. Saving it unchanged is not a change to
        // a restart flag, so no notice appears.
        var again = next.Render<MainLayout>();
        OpenSettings(again);
        Assert.True(again.Find(".exp-pottery").HasAttribute("checked"));
        again.Find(".settings-save").Click();
        Assert.Empty(again.FindAll(".info-modal"));
    }

    [Fact]
    public void SettingsSaveThatCannotWriteKeepsTheDialogOpenWithTheError()
    {
        using var ctx = TestApp.NewContext();
        Directory.CreateDirectory(SettingsFile); // a folder where the file should be: the write fails
        var cut = ctx.Render<MainLayout>();
        OpenSettings(cut);
        cut.Find(".settings-save").Click();
        // The message starts with the failing path, and it is shown inside the settings dialog,
        // which stays open.
        Assert.StartsWith($"Couldn't write {SettingsFile}", cut.Find(".settings-modal .settings-status.error").TextContent);
    }

    [Fact]
    public void StartRecordsTrialAndDeactivateRemovesTheLicenceFile()
    {
        using var ctx = TestApp.NewContext();
        var cut = ctx.Render<MainLayout>();
        // The first start stores a trial start time in Preferences, and the status shows the full
        // trial length as the days left.
        Assert.True(Preferences.ContainsKey("DigitalClay3D.License.TrialStart"));
        Assert.Equal($"Licence: Trial ({LicenseService.TrialLengthDays} days left)", cut.Find(".license-status").TextContent);

        // The file holds no valid licence, yet Deactivate must still delete it and report success.
        File.WriteAllText(LicenseFile, "not a licence");
        OpenSettings(cut);
        cut.Find(".settings-deactivate").Click();
        Assert.False(File.Exists(LicenseFile));
        Assert.Equal("The licence was removed from this device.", cut.Find(".settings-status").TextContent);
    }

    [Theory]
    [InlineData("absent")]
    [InlineData("malformed")]
    [InlineData("other key")]
    public void LicenceFileThatIsNotSignedByTheAppsKeyGivesNoLicence(string kind)
    {
        var license = TestApp.NewServices().GetRequiredService<LicenseService>();
        // This is a well-formed payload. Its signature comes from a freshly generated 2048-bit
        // key, so it can never match the app's key.
        var payload = Encoding.UTF8.GetBytes("{\"licensedTo\":\"Someone\",\"licenseKey\":\"K\"}");
        using var otherKey = RSA.Create(2048);
        var signature = otherKey.SignData(payload, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // "malformed" writes a payload with no signature part. "other key" writes the
        // "payload:signature" form, both in Base64. "absent" writes nothing.
        if (kind == "malformed") File.WriteAllText(LicenseFile, Convert.ToBase64String(payload));
        if (kind == "other key") File.WriteAllText(LicenseFile, Convert.ToBase64String(payload) + ":" + Convert.ToBase64String(signature));
        // Reload rereads the licence file, so each case is judged on what was just written.
        license.Reload();
        Assert.False(license.IsLicenseValid);
        Assert.Null(license.LicensedTo);
        Assert.Equal(LicenseState.Trial, license.State);
    }

    [Theory]
    [InlineData(LicenseService.TrialLengthDays - 1, LicenseState.Trial, 1)]
    [InlineData(LicenseService.TrialLengthDays, LicenseState.Expired, 0)]
    public void TrialEndsAfterTrialLengthDays(int daysAgo, LicenseState state, int left)
    {
        var license = TestApp.NewServices().GetRequiredService<LicenseService>();
        // The start time is stored in the round-trip "O" format and backdated by daysAgo. One day
        // short of the trial length still leaves 1 day. Exactly the trial length gives Expired
        // with 0 days left.
        Preferences.Set("DigitalClay3D.License.TrialStart", DateTime.UtcNow.AddDays(-daysAgo).ToString("O"));
        license.Reload();
        Assert.Equal((state, left), (license.State, license.TrialDaysRemaining));
    }

    [Fact]
    public void LanguagePickerListsAvailableLanguagesAndSetsAKnownOne()
    {
        using var ctx = TestApp.NewContext();
        var loc = ctx.Services.GetRequiredService<LocalizationService>();
        string? applied = null;
        // The handler records the culture in effect when the event fires, so a null value means
        // the event never ran.
        loc.CultureChanged += () => applied = CultureInfo.CurrentUICulture.Name;
        var cut = ctx.Render<MainLayout>();
        OpenSettings(cut);
        // The picker options must be the display names of every available language, in the same
        // order.
        Assert.Equal(loc.Available.Select(l => l.DisplayName), cut.FindAll(".language-picker option").Select(o => o.TextContent));

        // An unknown culture name must be ignored. It raises no event and stores no preference.
        cut.Find(".language-picker").Change("xx-YY");
        Assert.Null(applied);
        Assert.False(Preferences.ContainsKey("DigitalClay3D.UICulture"));

        cut.Find(".language-picker").Change("en-US");
        Assert.Equal("en-US", applied);
        Assert.Equal("en-US", Preferences.Get("DigitalClay3D.UICulture", ""));
    }
}
