using System.Globalization;

namespace DigitalClay3D.Services;

/// <summary>One language row in the language picker.</summary>
public sealed record LanguageOption(string Code, string DisplayName);

/// <summary>
/// Owns the user's UI culture preference, applies it at runtime, and notifies
/// subscribers when the culture changes.
///
/// Preference key: <c>DigitalClay3D.UICulture</c> in <see cref="Preferences" />.
/// Default (no preference): <c>en-US</c>.
/// </summary>
public sealed class LocalizationService
{
    private const string PreferenceKey = "DigitalClay3D.UICulture";

    private readonly IReadOnlyList<LanguageOption> _available;
    private Action? _subscribers;

    /// <summary>Languages the picker exposes.</summary>
    public IReadOnlyList<LanguageOption> Available => _available;

    /// <summary>Fires after the culture changes; UI pages subscribe to refresh.</summary>
    public event Action? CultureChanged
    {
        add => _subscribers += value;
        remove => _subscribers -= value;
    }

    public LocalizationService()
    {
        // SetCulture accepts only codes listed here; with just en-US every other code is ignored.
        _available =
        [
            new("en-US", "English"),
        ];

        // Applied at construction so the stored choice takes effect before any page renders.
        ApplyCulture(CurrentCulture);
    }

    /// <summary>Currently-applied culture code (e.g. "en-US").</summary>
    public string CurrentCulture => Preferences.Get(PreferenceKey, "en-US");

    /// <summary>
    /// Persists the user's choice, applies the culture, and notifies subscribers.
    /// </summary>
    public void SetCulture(string code)
    {
        // Unknown codes return silently without saving or notifying.
        if (_available.All(l => l.Code != code)) return;

        Preferences.Set(PreferenceKey, code);
        ApplyCulture(code);
        _subscribers?.Invoke();
    }

    private static void ApplyCulture(string code)
    {
        try
        {
            var culture = CultureInfo.GetCultureInfo(code);
            // CurrentCulture drives number and date formatting, CurrentUICulture drives resource
            // lookup; both are set so they stay consistent.
            CultureInfo.CurrentCulture = culture;
            CultureInfo.CurrentUICulture = culture;
        }
        catch (CultureNotFoundException)
        {
            // Invalid stored culture; leave the default in place.
        }
    }
}
