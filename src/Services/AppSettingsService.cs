/*
 * Keeps app settings in an in-memory dictionary keyed by the Key constants and mirrors it to a
 * settings.json file in the app data folder. The constructor seeds defaults first and then
 * overlays whatever the file holds, so file values win. Most setters go through SetString,
 * SetDouble or SetBool, which store the value, raise Changed and rewrite the whole file. Reads
 * either cast the dictionary entry directly or fall back to a default when the key is absent. The
 * Key strings never reach disk: the file uses SettingsSnapshot's property names, and loading and
 * saving map between the two by hand.
 */
using System.Text.Json;
using DigitalClay3D.Models;

namespace DigitalClay3D.Services;

public sealed partial class AppSettingsService
{
    private const string KeyDefaultMeshQuality = "DigitalClay3D.DefaultMeshQuality";
    private const string KeyDefaultExportQuality = "DigitalClay3D.DefaultExportQuality";
    private const string KeyDefaultHeightMm = "DigitalClay3D.DefaultHeightMm";
    private const string KeyDefaultDiameterMm = "DigitalClay3D.DefaultDiameterMm";
    private const string KeyDefaultWallThickness = "DigitalClay3D.DefaultWallThicknessMm";
    private const string KeyDefaultBottomThickness = "DigitalClay3D.DefaultBottomThicknessMm";
    private const string KeyDefaultClosedSolid = "DigitalClay3D.DefaultClosedSolid";
    private const string KeyDefaultOpenTop = "DigitalClay3D.DefaultOpenTop";
    private const string KeyDefaultPrinterPreset = "DigitalClay3D.DefaultPrinterPreset";
    private const string KeyDefaultSurfaceColor = "DigitalClay3D.DefaultSurfaceColor";
    private const string KeyAutoConfirmExitWithUnsaved = "DigitalClay3D.AutoConfirmExitWithUnsaved";
    private const string KeyLibraryFolderPath = "DigitalClay3D.LibraryFolderPath";
    private const string KeyUiTextScale = "DigitalClay3D.UiTextScale";
    private const string KeyExperimentalPotteryWheel = "DigitalClay3D.ExperimentalPotteryWheel";
    private const string KeyExperimentalPrinterSim = "DigitalClay3D.ExperimentalPrinterSim";
    private const string KeyExperimentalMultiObjectLoft = "DigitalClay3D.ExperimentalMultiObjectLoft";
    private const string KeyExperimentalClayonImport = "DigitalClay3D.ExperimentalClayonImport";
    private const string KeyEnabledStampPatterns = "DigitalClay3D.EnabledStampPatterns";
    private const string KeyEnabledRollerPatterns = "DigitalClay3D.EnabledRollerPatterns";
    private const string KeyEnabledProfileTemplates = "DigitalClay3D.EnabledProfileTemplates";
    private const string KeyEnabledCrossSectionTemplates = "DigitalClay3D.EnabledCrossSectionTemplates";

    /// <summary>
    /// Written in place of a pattern or template set that has no entry, and removed again on load,
    /// so an unset set stays absent in memory rather than becoming an empty list.
    /// </summary>
    private const string ShapeSetUnsetSentinel = "__default";
    private const string SettingsFileName = "settings.json";
    private const string KeyAcceptedEulaVersion = "DigitalClay3D.AcceptedEulaVersion";
    private const string KeyAcceptedEulaTimestamp = "DigitalClay3D.AcceptedEulaTimestamp";
    private const string KeyAcceptedEulaAppVersion = "DigitalClay3D.AcceptedEulaAppVersion";
    private const string KeyTermsAndConditionsShown = "DigitalClay3D.TermsAndConditionsShown";

    /// <summary>
    /// Raised by the Set helpers after the value is stored and before the file is written; loading,
    /// RecordEulaAcceptance and the TermsAndConditionsShown setter do not raise it.
    /// </summary>
    public event Action? Changed;

    /// <summary>
    /// The JSON shape of the settings file, serialized with default options, so property names are
    /// matched case-sensitively. A property missing from the file keeps its CLR default (0, false
    /// or null), and the load step treats 0 and null as "not stored". Renaming a property here
    /// orphans the value already saved under the old name.
    /// </summary>
    private sealed class SettingsSnapshot
    {
        public string? DefaultMeshQuality { get; set; }
        public string? DefaultExportQuality { get; set; }
        public double DefaultHeightMm { get; set; }
        public double DefaultDiameterMm { get; set; }
        public double DefaultWallThicknessMm { get; set; }
        public double DefaultBottomThicknessMm { get; set; }
        public bool DefaultClosedSolid { get; set; }
        public bool DefaultOpenTop { get; set; }
        public string? DefaultPrinterPreset { get; set; }
        public string? DefaultSurfaceColorHex { get; set; }
        public bool AutoConfirmExitWithUnsaved { get; set; }
        public string? LibraryFolderPath { get; set; }
        public double UiTextScale { get; set; }
        public bool ExperimentalPotteryWheel { get; set; }
        public bool ExperimentalPrinterSimulation { get; set; }
        public bool ExperimentalMultiObjectLoft { get; set; }
        public bool ExperimentalClayonImport { get; set; }
        public string? EnabledStampPatterns { get; set; }
        public string? EnabledRollerPatterns { get; set; }
        public string? EnabledProfileTemplates { get; set; }
        public string? EnabledCrossSectionTemplates { get; set; }
        public string? AcceptedEulaVersion { get; set; }
        public string? AcceptedEulaTimestamp { get; set; }
        public string? AcceptedEulaAppVersion { get; set; }
        public bool TermsAndConditionsShown { get; set; }
    }

    /// <summary>
    /// Recomputed on each access from the platform's app data folder.
    /// </summary>
    public string SettingsFilePath => Path.Combine(FileSystem.AppDataDirectory, SettingsFileName);
    private bool _loadedFromFile = false;
    private bool _demoMode;

    /// <summary>
    /// Overlays the file onto the seeded defaults once per instance. Strings count only when
    /// non-null and numbers only when positive; bools are always copied.
    /// </summary>
    private void EnsureLoadedFromFile()
    {
        if (_loadedFromFile)
            return;

        // Set before the read, so a missing, unreadable or malformed file is not retried on a
        // later call.
        _loadedFromFile = true;
        try
        {
            if (!File.Exists(SettingsFilePath))
                return;

            // A file holding only the JSON literal null deserializes to null and is handled just
            // below.
            SettingsSnapshot? snap = JsonSerializer.Deserialize<SettingsSnapshot>(File.ReadAllText(SettingsFilePath));
            if (snap == null)
                return;

            if (snap.DefaultMeshQuality != null)
                _memStore[KeyDefaultMeshQuality] = snap.DefaultMeshQuality;
            if (snap.DefaultExportQuality != null)
                _memStore[KeyDefaultExportQuality] = snap.DefaultExportQuality;
            // A zero, which is also what an absent property reads as, keeps the constructor
            // default: a file without DefaultHeightMm still gives 150.
            if (snap.DefaultHeightMm > 0)
                _memStore[KeyDefaultHeightMm] = snap.DefaultHeightMm;
            if (snap.DefaultDiameterMm > 0)
                _memStore[KeyDefaultDiameterMm] = snap.DefaultDiameterMm;
            if (snap.DefaultWallThicknessMm > 0)
                _memStore[KeyDefaultWallThickness] = snap.DefaultWallThicknessMm;
            if (snap.DefaultBottomThicknessMm > 0)
                _memStore[KeyDefaultBottomThickness] = snap.DefaultBottomThicknessMm;
            // Copied without a check, so a file lacking this property yields false; for
            // DefaultOpenTop that replaces the constructor's true.
            _memStore[KeyDefaultClosedSolid] = snap.DefaultClosedSolid;
            _memStore[KeyDefaultOpenTop] = snap.DefaultOpenTop;
            if (snap.DefaultPrinterPreset != null)
                _memStore[KeyDefaultPrinterPreset] = snap.DefaultPrinterPreset;
            if (snap.DefaultSurfaceColorHex != null)
                _memStore[KeyDefaultSurfaceColor] = snap.DefaultSurfaceColorHex;
            _memStore[KeyAutoConfirmExitWithUnsaved] = snap.AutoConfirmExitWithUnsaved;
            if (snap.LibraryFolderPath != null)
                _memStore[KeyLibraryFolderPath] = snap.LibraryFolderPath;
            if (snap.UiTextScale > 0)
                _memStore[KeyUiTextScale] = snap.UiTextScale;
            _memStore[KeyExperimentalPotteryWheel] = snap.ExperimentalPotteryWheel;
            _memStore[KeyExperimentalPrinterSim] = snap.ExperimentalPrinterSimulation;
            _memStore[KeyExperimentalMultiObjectLoft] = snap.ExperimentalMultiObjectLoft;
            _memStore[KeyExperimentalClayonImport] = snap.ExperimentalClayonImport;
            if (snap.EnabledStampPatterns != null)
                _memStore[KeyEnabledStampPatterns] = snap.EnabledStampPatterns;
            if (snap.EnabledRollerPatterns != null)
                _memStore[KeyEnabledRollerPatterns] = snap.EnabledRollerPatterns;
            if (snap.EnabledProfileTemplates != null)
                _memStore[KeyEnabledProfileTemplates] = snap.EnabledProfileTemplates;
            if (snap.EnabledCrossSectionTemplates != null)
                _memStore[KeyEnabledCrossSectionTemplates] = snap.EnabledCrossSectionTemplates;
            if (snap.AcceptedEulaVersion != null)
                _memStore[KeyAcceptedEulaVersion] = snap.AcceptedEulaVersion;
            if (snap.AcceptedEulaTimestamp != null)
                _memStore[KeyAcceptedEulaTimestamp] = snap.AcceptedEulaTimestamp;
            if (snap.AcceptedEulaAppVersion != null)
                _memStore[KeyAcceptedEulaAppVersion] = snap.AcceptedEulaAppVersion;
            _memStore[KeyTermsAndConditionsShown] = snap.TermsAndConditionsShown;

            // Undoes the marker that SaveToFileQuietly writes for unset sets, so the in-memory
            // state matches what it was before the save.
            foreach (string key in new[] { KeyEnabledStampPatterns, KeyEnabledRollerPatterns, KeyEnabledProfileTemplates, KeyEnabledCrossSectionTemplates })
            {
                // A set the file does not hold has no entry, so it is looked up, not indexed.
                if (_memStore.TryGetValue(key, out var v) && v is string s && s == ShapeSetUnsetSentinel)
                    _memStore.Remove(key);
            }
        }
        catch (Exception ex) when (ex is IOException or JsonException or UnauthorizedAccessException)
        {
            // Whatever was applied before the failure stays; everything else keeps its constructor
            // default.
            Console.WriteLine($"[AppSettingsService] Failed to read settings from {SettingsFilePath}: {ex.Message}. Using defaults.");
        }
    }

    /// <summary>
    /// Values are boxed string, double or bool; each key must always hold one type, because the
    /// getters and ApplyDefaultsToNewModel unbox with direct casts. This initializer runs before
    /// the constructor body even though it is declared below it.
    /// </summary>
    private readonly Dictionary<string, object> _memStore = new();

    /// <summary>
    /// Every key that a getter or ApplyDefaultsToNewModel reads with a plain cast is seeded here,
    /// so those casts find an entry even when no file exists.
    /// </summary>
    public AppSettingsService()
    {
        // Plain defaults for a fresh install; the settings file then overrides what it holds.
        _memStore[KeyDefaultMeshQuality] = MeshQuality.Medium.ToString();
        _memStore[KeyDefaultExportQuality] = MeshQuality.Medium.ToString();
        _memStore[KeyDefaultHeightMm] = 150.0;
        _memStore[KeyDefaultDiameterMm] = 100.0;
        _memStore[KeyDefaultWallThickness] = 8.0;
        _memStore[KeyDefaultBottomThickness] = 8.0;
        _memStore[KeyDefaultClosedSolid] = false;
        _memStore[KeyDefaultOpenTop] = true;
        // The first entry of the preset list stands as the default printer.
        _memStore[KeyDefaultPrinterPreset] = BuildPlatePresets.All[0].Key;
        _memStore[KeyDefaultSurfaceColor] = "#00ffff";
        _memStore[KeyAutoConfirmExitWithUnsaved] = false;
        _memStore[KeyUiTextScale] = 1.0;
        _memStore[KeyExperimentalPotteryWheel] = false;
        _memStore[KeyExperimentalPrinterSim] = false;
        _memStore[KeyExperimentalMultiObjectLoft] = false;
        _memStore[KeyExperimentalClayonImport] = false;
        // Runs last, so the file overrides these defaults rather than the other way round.
        EnsureLoadedFromFile();
    }

    public MeshQuality DefaultMeshQuality
    {
        set => SetString(KeyDefaultMeshQuality, value.ToString());
    }

    public MeshQuality DefaultExportQuality
    {
        set => SetString(KeyDefaultExportQuality, value.ToString());
    }

    public double DefaultHeightMm
    {
        // Anything under 1 mm is raised to 1, so a 0 or negative entry stores 1.
        set => SetDouble(KeyDefaultHeightMm, Math.Max(1, value));
    }

    public double DefaultDiameterMm
    {
        set => SetDouble(KeyDefaultDiameterMm, Math.Max(1, value));
    }

    public double DefaultWallThicknessMm
    {
        set => SetDouble(KeyDefaultWallThickness, Math.Max(1, value));
    }

    public double DefaultBottomThicknessMm
    {
        set => SetDouble(KeyDefaultBottomThickness, Math.Max(1, value));
    }

    public bool DefaultClosedSolid
    {
        set => SetBool(KeyDefaultClosedSolid, value);
    }

    public bool DefaultOpenTop
    {
        set => SetBool(KeyDefaultOpenTop, value);
    }

    public string DefaultPrinterPreset
    {
        set => SetString(KeyDefaultPrinterPreset, value);
    }

    public string DefaultSurfaceColorHex
    {
        set => SetString(KeyDefaultSurfaceColor, value);
    }

    public bool AutoConfirmExitWithUnsaved
    {
        set => SetBool(KeyAutoConfirmExitWithUnsaved, value);
    }

    public string LibraryFolderPath
    {
        // Unset or empty falls back to a Library folder under the app data folder.
        get => _memStore.TryGetValue(KeyLibraryFolderPath, out var v) && v is string { Length: > 0 } s ? s : Path.Combine(FileSystem.AppDataDirectory, "Library");
        set => SetString(KeyLibraryFolderPath, value);
    }

    public double UiTextScale
    {
        // Rounded to two decimals before clamping to the UI scale range, so 1.234 is stored as
        // 1.23 if that lies inside the range.
        set => SetDouble(KeyUiTextScale, Math.Clamp(Math.Round(value, 2), AppUiScaleService.MinScale, AppUiScaleService.MaxScale));
    }

    public bool ExperimentalPotteryWheel
    {
        // The key is seeded in the constructor, and the load step only ever writes a bool to it,
        // so the unboxing cast always finds a bool.
        get => (bool)_memStore[KeyExperimentalPotteryWheel];
        set => SetBool(KeyExperimentalPotteryWheel, value);
    }

    public bool ExperimentalPrinterSimulation
    {
        get => (bool)_memStore[KeyExperimentalPrinterSim];
        set => SetBool(KeyExperimentalPrinterSim, value);
    }

    public bool ExperimentalClayonImport
    {
        get => (bool)_memStore[KeyExperimentalClayonImport];
        set => SetBool(KeyExperimentalClayonImport, value);
    }

    public bool ExperimentalMultiObjectLoft
    {
        get => (bool)_memStore[KeyExperimentalMultiObjectLoft];
        set => SetBool(KeyExperimentalMultiObjectLoft, value);
    }

    public HashSet<string> EnabledStampPatterns
    {
        // Stored as one string joined with the NUL character: {"a", "b"} becomes "a\0b". An empty
        // set stores an empty string, which is saved as is rather than as the unset marker.
        set => SetString(KeyEnabledStampPatterns, string.Join('\0', value));
    }

    public HashSet<string> EnabledRollerPatterns
    {
        set => SetString(KeyEnabledRollerPatterns, string.Join('\0', value));
    }

    public HashSet<string> EnabledProfileTemplates
    {
        set => SetString(KeyEnabledProfileTemplates, string.Join('\0', value));
    }

    public HashSet<string> EnabledCrossSectionTemplates
    {
        set => SetString(KeyEnabledCrossSectionTemplates, string.Join('\0', value));
    }

    public string AcceptedEulaVersion
    {
        // Yields an empty string when nothing has been recorded.
        get => _memStore.GetValueOrDefault(KeyAcceptedEulaVersion) as string ?? "";
        set => SetString(KeyAcceptedEulaVersion, value);
    }

    public string AcceptedEulaTimestamp
    {
        set => SetString(KeyAcceptedEulaTimestamp, value);
    }

    public string AcceptedEulaAppVersion
    {
        set => SetString(KeyAcceptedEulaAppVersion, value);
    }

    /// <summary>
    /// Writes all three acceptance keys straight into the dictionary, bypassing the Set helpers, so
    /// Changed is not raised and the file is written only once.
    /// </summary>
    public void RecordEulaAcceptance(string eulaVersion, string appVersion)
    {
        _memStore[KeyAcceptedEulaVersion] = eulaVersion;
        // The round-trip ("O") format keeps the UTC offset and full precision, so the text parses
        // back to the same instant.
        _memStore[KeyAcceptedEulaTimestamp] = DateTimeOffset.UtcNow.ToString("O");
        _memStore[KeyAcceptedEulaAppVersion] = appVersion;

        try
        {
            // Any exception is caught, because acceptance must not fail the caller; the values
            // remain in memory and are written by the next successful save.
            SaveToFileQuietly();
        }
        catch (Exception ex)
        {
            Console.WriteLine($"[AppSettingsService] Failed to persist EULA acceptance: {ex.Message}. Kept in memory for this session only.");
        }
    }

    public bool TermsAndConditionsShown
    {
        // Changes memory only, with no Changed event and no file write; the value reaches disk
        // with the next save triggered by any other setting.
        set => _memStore[KeyTermsAndConditionsShown] = value;
    }

    // Not stored yet; read by the settings save.
    public bool PropCombosEnabled { get; }
    public bool ShowProfileDockPanel { get; }
    public bool ShowGraphEditor { get; }

    /// <summary>Name of this machine, shown in the restart notice.</summary>
    public string Device => Environment.MachineName;

    /// <summary>
    /// Saves the whole file for the settings dialog; an error comes back as its message instead of
    /// being thrown.
    /// </summary>
    public (bool ok, string err) TrySaveToFile(bool propCombosEnabled, bool savedPotteryMode, bool savedProfileDocked, bool savedShowGraphEditor)
    {
        // Only I/O and access errors become a returned message; any other exception propagates to
        // the caller.
        try
        {
            SaveToFileQuietly();
            return (true, "");
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return (false, ex.Message);
        }
    }

    /// <summary>
    /// Writes the whole snapshot without raising Changed; throws when the file cannot be written.
    /// Unset shape sets are written as the marker, so every set key is present on the next load.
    /// </summary>
    public void SaveToFileQuietly()
    {
        // An absent key gives default(T): 0 for a double, which the next load treats as "not
        // stored", so the constructor default comes back.
        T? Get<T>(string key) => _memStore.TryGetValue(key, out var v) ? (T)v : default;
        // An unset set is written as the marker so its property is present in the file; the load
        // step then removes it again.
        string Set(string key) => Get<string>(key) ?? ShapeSetUnsetSentinel;
        var snap = new SettingsSnapshot
        {
            DefaultMeshQuality = Get<string>(KeyDefaultMeshQuality),
            DefaultExportQuality = Get<string>(KeyDefaultExportQuality),
            DefaultHeightMm = Get<double>(KeyDefaultHeightMm),
            DefaultDiameterMm = Get<double>(KeyDefaultDiameterMm),
            DefaultWallThicknessMm = Get<double>(KeyDefaultWallThickness),
            DefaultBottomThicknessMm = Get<double>(KeyDefaultBottomThickness),
            DefaultClosedSolid = Get<bool>(KeyDefaultClosedSolid),
            DefaultOpenTop = Get<bool>(KeyDefaultOpenTop),
            DefaultPrinterPreset = Get<string>(KeyDefaultPrinterPreset),
            DefaultSurfaceColorHex = Get<string>(KeyDefaultSurfaceColor),
            AutoConfirmExitWithUnsaved = Get<bool>(KeyAutoConfirmExitWithUnsaved),
            LibraryFolderPath = Get<string>(KeyLibraryFolderPath),
            UiTextScale = Get<double>(KeyUiTextScale),
            ExperimentalPotteryWheel = Get<bool>(KeyExperimentalPotteryWheel),
            ExperimentalPrinterSimulation = Get<bool>(KeyExperimentalPrinterSim),
            ExperimentalMultiObjectLoft = Get<bool>(KeyExperimentalMultiObjectLoft),
            ExperimentalClayonImport = Get<bool>(KeyExperimentalClayonImport),
            EnabledStampPatterns = Set(KeyEnabledStampPatterns),
            EnabledRollerPatterns = Set(KeyEnabledRollerPatterns),
            EnabledProfileTemplates = Set(KeyEnabledProfileTemplates),
            EnabledCrossSectionTemplates = Set(KeyEnabledCrossSectionTemplates),
            AcceptedEulaVersion = Get<string>(KeyAcceptedEulaVersion),
            AcceptedEulaTimestamp = Get<string>(KeyAcceptedEulaTimestamp),
            AcceptedEulaAppVersion = Get<string>(KeyAcceptedEulaAppVersion),
            TermsAndConditionsShown = Get<bool>(KeyTermsAndConditionsShown),
        };
        // Replaces the whole file with the current snapshot; an I/O or access error is thrown to
        // the caller.
        File.WriteAllText(SettingsFilePath, JsonSerializer.Serialize(snap));
    }

    public bool DemoMode
    {
        set => _demoMode = value;
    }

    /// <summary>
    /// Reads only keys the constructor seeds, so the casts find values even on a fresh install.
    /// </summary>
    public void ApplyDefaultsToNewModel(CeramicModel model)
    {
        model.HeightMm = (double)_memStore[KeyDefaultHeightMm];
        model.DiameterMm = (double)_memStore[KeyDefaultDiameterMm];
        model.WallThicknessMm = (double)_memStore[KeyDefaultWallThickness];
        model.BottomThicknessMm = (double)_memStore[KeyDefaultBottomThickness];
        model.ClosedSolid = (bool)_memStore[KeyDefaultClosedSolid];
        model.OpenTop = (bool)_memStore[KeyDefaultOpenTop];
        // The stored preset key is turned back into a preset, and ApplyPrinterPreset runs only
        // after that preset has been set on the model.
        model.PrinterPreset = PrinterPresetExtensions.FromStorageValue((string)_memStore[KeyDefaultPrinterPreset]);
        model.ApplyPrinterPreset();
        string colorHex = (string)_memStore[KeyDefaultSurfaceColor];
        // Derive the front end from the back-end value, never the reverse.
        model.Rgb = ColorConversions.FrontFromBack(model.LMaterial, colorHex);
    }

    /// <summary>
    /// The order is store, notify, then persist. If the write throws, memory and listeners already
    /// hold the new value and the exception reaches the property setter's caller. Every call in
    /// this file leaves persistFile at true.
    /// </summary>
    private void SetString(string key, string value, bool persistFile = true)
    {
        _memStore[key] = value;
        Changed?.Invoke();
        if (persistFile)
            SaveToFileQuietly();
    }

    private void SetDouble(string key, double value, bool persistFile = true)
    {
        _memStore[key] = value;
        Changed?.Invoke();
        if (persistFile)
            SaveToFileQuietly();
    }

    private void SetBool(string key, bool value, bool persistFile = true)
    {
        _memStore[key] = value;
        Changed?.Invoke();
        if (persistFile)
            SaveToFileQuietly();
    }
}
