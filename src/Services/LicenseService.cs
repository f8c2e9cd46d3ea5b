using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.Maui.Storage;

namespace DigitalClay3D.Services;

/// <summary>Result of a single key validation attempt.</summary>
public sealed record ActivationResult(bool Ok, string Message);

/// <summary>Active: a verified licence; Trial: inside the trial window; Expired: neither.</summary>
public enum LicenseState { Active, Trial, Expired }

/// <summary>
/// Per-device license state with a trial period and signature verification of
/// license files.
///
/// State flow:
///   • App boot: EnsureTrialStarted() records the trial start in <see cref="Preferences"/>.
///   • The license is a single file <c>license.dat</c> in the app data directory.
///   • License format (base64, colon-joined):
///       payload = JSON { licensedTo, licenseKey, appVersion, issuedAt, expiresAt }
///       signature = RSA/SHA256 signature of the payload
/// </summary>
public sealed class LicenseService
{
    /// <summary>
    /// Public key used to verify license signatures.
    /// </summary>
    private const string PublicKeyPem =
        "-----BEGIN PUBLIC KEY-----\nMIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAqKjmzHFrwk99IKJ785Qk" +
        "\nCM9F72PLJ+y/sgKJU90iafTdRRM8+PaQR/JQzCzOVRTg0704tssY1CrarSMlEWyB\nvNtrL47LUAYsWqDIQznaE1CiQ8Yz0fEC2nzVXup6COvSCrzFBHxyGNWQ2oiDK90S\n020rQrCEye6N" +
        "EWNkBFCXeS6E4BrDK1h2mUZK0elpqJhEnZWwzNKg47r5qJ6x388R\ny3uEABelQB0vqdX5IF9T4ebluJ0Z3j9WwJPJY6xSZf+MrL7t+yjFD6sT" +
        "dySeGYvo\nptHVL0QmEbgrX5K3qn0JxRIQ7dCl1iy1tNcSFslN9rjps4uY9R7u2XIpo7DFipNZ\naQIDAQAB\n-----END PUBLIC KEY-----";

    /// <summary>
    /// Day 0 is the start day; for example, started on the 1st and checked on the 15th gives 14
    /// used and 0 remaining.
    /// </summary>
    public const int TrialLengthDays = 14;

    private const string TrialStartKey = "DigitalClay3D.License.TrialStart";
    private const string LicenseFileName = "license.dat";

    private readonly AppSettingsService _settings;
    private LicensePayload? _payload;
    private Action? _subscribers;

    public LicenseService(AppSettingsService settings) => _settings = settings;

    /// <summary>Boot flow: seed trial on first ever launch, then read and verify the license file.</summary>
    public void Reload()
    {
        EnsureTrialStarted();
        this._payload = null;

        if (File.Exists(LicenseFilePath))
        {
            try
            {
                // A file without a colon leaves parts with one element; parts[1] then throws and
                // falls into the catch, leaving no licence.
                var parts = File.ReadAllText(LicenseFilePath).Trim().Split(':');
                var payload = Convert.FromBase64String(parts[0]);
                var signature = Convert.FromBase64String(parts[1]);

                using var rsa = RSA.Create();
                rsa.ImportFromPem(PublicKeyPem);
                // Only the payload bytes are signed, so the JSON is parsed only after verification
                // succeeds.
                if (rsa.VerifyData(payload, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                {
                    // Web defaults make property names case-insensitive and camelCase, matching
                    // licensedTo, expiresAt and the rest.
                    this._payload = JsonSerializer.Deserialize<LicensePayload>(
                        Encoding.UTF8.GetString(payload),
                        new JsonSerializerOptions(JsonSerializerDefaults.Web));
                }
            }
            catch
            {
                this._payload = null;
            }
        }

        // Subscribers are notified whether or not a valid licence was found.
        _subscribers?.Invoke();
    }

    public event Action? StateChanged
    {
        add { _subscribers += value; }
        remove { _subscribers -= value; }
    }

    /// <summary>
    /// Expired covers both an elapsed trial and an unreadable trial start, since a null
    /// TrialDaysRemaining is not greater than zero.
    /// </summary>
    public LicenseState State => IsLicenseValid
        ? LicenseState.Active
        : TrialDaysRemaining > 0 ? LicenseState.Trial : LicenseState.Expired;

    public string? LicensedTo => this._payload?.LicensedTo;
    public string? LicenseKey => this._payload?.LicenseKey;

    public int? TrialDaysRemaining
    {
        get
        {
            // Returns null while licensed, so callers must treat null as either licensed or start
            // unknown.
            if (IsLicenseValid) return null;

            var stored = Preferences.Get(TrialStartKey, "");
            if (!DateTime.TryParse(stored, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var start))
                return null;

            // Whole UTC calendar days are compared, so the count moves at UTC midnight, not 24
            // hours after the start.
            var used = (DateTime.UtcNow.Date - start.ToUniversalTime().Date).Days;
            return Math.Max(0, TrialLengthDays - used);
        }
    }

    /// <summary>
    /// A licence without ExpiresAt never expires; ExpiresAt is compared against UTC now.
    /// </summary>
    public bool IsLicenseValid =>
        this._payload is not null && (this._payload.ExpiresAt is null || this._payload.ExpiresAt > DateTime.UtcNow);

    /// <summary>
    /// On first boot, records the start of the trial window as "now".
    /// </summary>
    private void EnsureTrialStarted()
    {
        // The start is written only once, so reinstalling with preferences kept does not restart
        // the trial.
        if (Preferences.ContainsKey(TrialStartKey))
            return;

        // The round-trip "O" format is what TrialDaysRemaining parses back with RoundtripKind.
        WritePref(TrialStartKey, DateTime.UtcNow.ToString("O"));
    }

    public void Deactivate()
    {
        this._payload = null;
        // Deleting the file means the next Reload falls back to trial state.
        if (File.Exists(LicenseFilePath)) File.Delete(LicenseFilePath);
        _subscribers?.Invoke();
    }

    private string LicenseFilePath => Path.Combine(FileSystem.AppDataDirectory, LicenseFileName);

    private static void WritePref(string key, string value)
    {
        if (Preferences.ContainsKey(key))
            Preferences.Set(key, value);
        else
            Preferences.Set(key, value);
    }

    /// <summary>Deserialized on-disk license format.</summary>
    private sealed class LicensePayload
    {
        public string? LicensedTo { get; set; }
        public string? LicenseKey { get; set; }
        public string? AppVersion { get; set; }
        public DateTime IssuedAt { get; set; }
        public DateTime? ExpiresAt { get; set; }
    }
}
