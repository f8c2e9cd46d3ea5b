using System.Text.Json;
using DigitalClay3D.Models;
using DigitalClay3D.Resources.Strings;
using DigitalClay3D.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace DigitalClay3D.Components.Layout;

public partial class MainLayout : IDisposable
{
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private IStringLocalizer<SharedStrings> Loc { get; set; } = default!;
    [Inject] private SdfLoftService SdfLoft { get; set; } = default!;
    [Inject] private PatternLibraryService PatternLib { get; set; } = default!;
    [Inject] private LibraryService Library { get; set; } = default!;
    [Inject] private ClayonImportService ClayonImport { get; set; } = default!;
    [Inject] private LicenseService License { get; set; } = default!;
    [Inject] private AppSettingsService AppSettings { get; set; } = default!;
    [Inject] private LocalizationService LocSvc { get; set; } = default!;
    [Inject] private PrinterConfigService PrinterCfgSvc { get; set; } = default!;

    // ── Services ──
    private FileService fileService = new();
    private GCodeService gcodeService = new();
    private PrintabilityCheck printabilityCheck = new();
    private AnalysisService analysisService = new();
    private SurfaceEffectService surfaceEffectService = new();
    private TextureService textureService = new();
    private PathSimulationService pathService = new();
    private ModelingService modelingService = new();

    // ── State ──
    private CeramicModel model = new();
    private PrinterConfig printerConfig = new();
    private string activeTab = "craft";
    private string displayMode = "real";
    private string textureDimension = "2d"; // "1d" or "2d"
    private bool gridVisible = true;
    private double estimatedPrintTime = 0;
    private List<PrinterConfig> printerPresets = [];
    private List<LibraryEntry> libraryEntries = [];
    private LibraryEntry? loadedFromLibraryEntry;
    private bool multiObjectLoftAvailable;
    private double[]? currentVertices;
    private int[]? currentIndices;

#if DEBUG
    private static readonly bool ShowLicenseStatusInFooter = true;
#else
    private static readonly bool ShowLicenseStatusInFooter = false;
#endif


    // ── Application menubar dropdowns.
    private bool showFileMenu = false;
    private bool showEditMenu = false;
    private bool showToolsMenu = false;
    private bool showHelpMenu = false;
    private bool showHelpViewer = false;
    private bool showViewMenu = false;
    private bool showViewPicker = false;

    // ── Themed modals ──
    // App-styled replacements for native alert()/confirm()/prompt().
    private bool showInfoModal = false;
    private string infoModalTitle = "";
    private string infoModalBody = "";
    private bool infoModalShowLogo = false;
    private bool showConfirmModal = false;
    private string confirmTitle = "";
    private string confirmMessage = "";
    private string confirmOkLabel = "";
    private string confirmCancelLabel = "";
    private TaskCompletionSource<bool>? confirmTcs;
    private bool showTriModal = false;
    private string triTitle = "";
    private string triMessage = "";
    private string triPrimaryLabel = "";
    private string triSecondaryLabel = "";
    private string triCancelLabel = "";
    private TaskCompletionSource<TriResult>? triTcs;
    private bool showPromptModal = false;
    private string promptTitle = "";
    private string promptMessage = "";
    private string promptValue = "";
    private string promptOkLabel = "";
    private string promptCancelLabel = "";
    private TaskCompletionSource<string?>? promptTcs;

    private const string AppVersion = "1.0.0";

    // ── EULA modal (first launch) ──
    private const string EulaCurrentVersion = "1.0";
    private const string EulaFileName = "eula.txt";
    private bool showEulaModal = false;
    private string eulaText = "";
    private bool eulaAgreeChecked = false;
    private string? eulaLoadError;

    // ── Splash screen ──
    // Minimum visible duration (ms).
    private const int SplashMinMs = 5000;
    private const int SplashFadeMs = 600;
    private bool showSplash = true;
    private bool splashFading = false;

    // ── Settings ──
    private bool showSettingsModal = false;
    private const int MaxImportTriangles = 1_500_000;
    // Reject oversized inputs before parsing.
    private const long MaxMeshBytes = 80L * 1024 * 1024;
    private const long MaxClayBytes = 20L * 1024 * 1024;
    private string settingsTab = "general";
    private string settingsSaveStatus = "";      // last save result shown next to buttons
    private bool settingsSaveError = false;
    private string licenseImportStatus = "";
    private bool licenseImportError = false;
    // Snapshots of the experimental flags as last persisted to settings.json —
    // drive the restart prompt after a save.
    private bool _settingsSavedPotteryMode;
    private bool _settingsSavedProfileDocked;
    private bool _settingsSavedShowGraphEditor;

    // mesh-quality selection drives the Export mesh button.
    private MeshQuality exportQuality = MeshQuality.Medium;

    // ── Surface effect state ──
    private bool _prevCutThrough = false;

    private bool ringEditorOn = false;

    private bool showPatternGraph = false;

    private bool showGraphEditor = false;
    private bool _graphEditorIsSplit = false;
    private double _graphEditorSplitWidthPct = 50.0;

    private void OpenGraphEditor() { showGraphEditor = true; CloseAllMenus(); }

    /// <summary>Done: the edited graph becomes the model's texture graph.</summary>
    private void OnGraphEditorDone(string json) { model.Texture.UserGraphJson = json; showGraphEditor = false; }

    private void OnGraphEditorCanceled() => showGraphEditor = false;

    private void OnGraphEditorLayoutChanged((bool Collapsed, double WidthPct) layout)
        => (_graphEditorIsSplit, _graphEditorSplitWidthPct) = (layout.Collapsed, layout.WidthPct);

    private bool profileDocked = false;

    private bool dimensionsOn = false;
    private string dimensionUnit = "inch"; // "inch" | "mm" | "px"
    private bool dimensionsShowAnatomy = false;

    private bool renderedWithGravity = false;
    private bool showPath   = false;

    private PathSimulationResult? lastPathResult;

    private int activeLayerIndex = 0;

    // The layer the multi-object editor shows; the first layer is created when the model has none.
    private DrawnCrossSection ActiveDrawnLayer
    {
        get
        {
            if (model.DrawnLayers.Count == 0) model.DrawnLayers.Add(new DrawnCrossSection());
            return model.DrawnLayers[activeLayerIndex];
        }
    }

    private void ToggleProfileDock() { profileDocked = !profileDocked; CloseAllMenus(); }

    private void OnEditorChanged() => _modelDirty = true;

    // ── Pottery mode ──
    private bool potteryMode = false;
    private bool potteryExpanded = false;
    private PotteryTool potteryTool = PotteryTool.None;
    // Lathe
    private double potterySpeedRps = 1.0;
    private double potteryRadius   = 20.0;
    private double potteryStrength = 0.5;
    // Mark
    private double potteryMarkRadius = 6.0;
    private double potteryFalloff    = 0.6;
    // Depth-tool shared knobs
    private double potterySize      = 1.0;
    private double potteryInfluence = 0.7;
    private PotteryToolShape potteryToolShape = PotteryToolShape.Circle;
    private BladeOrientation potteryBladeOrientation = BladeOrientation.Horizontal;
    private PunchPattern potteryPunchPattern = PunchPattern.Single;
    private StampPattern potteryStampPattern = StampPattern.None;
    private RollerPattern potteryRollerPattern = RollerPattern.None;
    private double potteryPatternSpacing = 4.0;
    private double potteryCutRotationDeg = 22.5;
    private bool potteryWheelRunning = false;
    private DotNetObjectReference<MainLayout>? potteryDotnetRef;

    private const int PotterySprayRefreshIntervalMs = 250; // ~4 Hz during a drag
    private const int PotteryWheelRefreshIntervalMs = 80;
    private bool _potterySprayDirty = false;
    private bool _potteryWheelStrokeActive = false;
    private int _lastIndicesLengthSent = -1;
    private int _lastOuterVertexCount = 0;

    private bool _refreshInFlight = false;
    private const int RefreshWatchdogMs = 5000;
    private bool _modelDirty = false;
    private bool _modelLoadedSuccessfully = false;
    private bool _modelDirtyJsSynced = false;
    private bool _refreshDirty = false;
    private byte[]? _hmCache;
    private long _hmCacheKey = long.MinValue;

    private readonly List<PotteryUndoSnapshot> _potteryUndoStack = new();
    private const int MaxPotteryUndo = 50;
    private bool _potteryStrokeHasEdit = false;
    private double _potteryLastTheta = double.NaN;
    private double _potteryLastHr = double.NaN;

    private const int MaxPotteryMarks = 4000;

    private static bool? _isMobileCache;
    private static bool? _isDesktopMauiCache;

    private double scaleOpFactor = 1.0;

    private string? _activeProfileStarter;
    private readonly Dictionary<string, int> _profileShapeParams = new();

    private List<ProfilePoint>? _potteryEntryProfile;

    private bool potteryRollerAutoSpace = true;

    private bool showPickShapesModal = false;     // PICK SHAPE modal visibility
    private string _pickShapesTitle = "";
    private HashSet<string>? _pickShapesStaged;
    private Action<HashSet<string>>? _pickShapesOnConfirm;
    private bool showPatternLibraryModal = false;
    private string _patternLibStatus = "";
    private bool showPickPatternsModal = false; // pick-a-pattern modal visibility
    // true = roller tool (sets potteryRollerPattern).
    // false = stamp/punch tool (sets potteryStampPattern).
    private bool _pickIsRoller = false;
    private HashSet<string> _pickStaged = new();

    private string potteryPerformanceLevel = "";

    private const double PotteryGrowMmPerTick = 1.0;
    private string _potteryGrowAxis = "yxis";
    private bool _potteryGrowApplied = false;

    private DotNetObjectReference<MainLayout>? profileDragDotnetRef;
    private bool _profileDragActive = false; // mouse button currently down

    // ── Slider debouncing ──
    private CancellationTokenSource? _debouncePreviewCts;
    private CancellationTokenSource? _debounceFullCts;
    private const int DebouncePreviewMs = 120;
    private const int DebounceFullMs = 400;
    private bool _draftRebuild = false;

    // ── 3D mesh import (template) ──
    private bool importMode = false;
    private int meshRotX = 0;
    private int meshRotY = 0;
    private int meshRotZ = 0;

    private string surfaceColorHex = "#00ffff";

    private RenderingSettings rendering = ClayonRenderSettings.Defaults();
    private string? renderingJsonPaste;
    private string? renderingMessage;

    private string statusMessage = "";
    private string? lastSavedFilenameStem;
    private bool showImportMenu = false;
    private bool showExportMenu = false;
    // ── Intelligent Scaling: image-driven uniform scale ──
    private string intelligentImagePreviewUrl = ""; // data: URL for the preview
    private double intelligentImageAspect = 1;       // >1 = wider-than-tall, <1 = taller-than-wide
    private int intelligentImageSamples = 0;
    private string intelligentImageStatus = "";      // result/error label under the preview
    private bool intelligentImageError = false;
    // ── template import: transform state ──
    private bool templateActive = false;
    private bool templateVisible = false;
    private double templateOpacity = 0.6;
    private string templateName = "";
    private int templateTriangles = 0;
    private double templateMinX = 0, templateMinY = 0, templateMinZ = 0, templateMaxX = 0, templateMaxY = 0, templateMaxZ = 0;
    private double templateTx = 0, templateTy = 0, templateTz = 0;
    private double templateRx = 0, templateRy = 0, templateRz = 0; // degrees
    private double templateScale = 1;
    private bool showExportingModal = false;
    private string exportingTitle = "";
    private string exportingStatus = "";

    private void CloseAllMenus() {
        showFileMenu = false;
        showEditMenu = false;
        showToolsMenu = false;
        showHelpMenu = false;
        showViewMenu = false;
        showViewPicker = false;
        showImportMenu = false;
        showExportMenu = false;
    }

    // Menu title clicks toggle the menu; only one menu is open at a time.
    private void ToggleFileMenu() { bool wasOpen = showFileMenu; CloseAllMenus(); showFileMenu = !wasOpen; }
    private void ToggleEditMenu() { bool wasOpen = showEditMenu; CloseAllMenus(); showEditMenu = !wasOpen; }
    private void ToggleToolsMenu() { bool wasOpen = showToolsMenu; CloseAllMenus(); showToolsMenu = !wasOpen; }
    private void ToggleHelpMenu() { bool wasOpen = showHelpMenu; CloseAllMenus(); showHelpMenu = !wasOpen; }

    // ── Help & info modal ──

    /// <summary>Open the generic info modal with title + body.</summary>
    private void OpenInfoModal(string title, string body, bool showLogo = false) { infoModalTitle = title; infoModalBody = body; infoModalShowLogo = showLogo; showInfoModal = true; }
    private void CloseInfoModal() { showInfoModal = false; showHelpViewer = false; showTriModal = false; }

    /// <summary>Resolve the pending Confirm modal with OK (true) or Cancel (false).</summary>
    private void ResolveConfirm(bool ok) { showConfirmModal = false; showInfoModal = false; confirmTcs?.TrySetResult(ok); }

    /// <summary>Resolve the pending Tri modal with a result (Primary/Secondary/Cancel).</summary>
    private void ResolveTri(TriResult r) { showTriModal = false; showInfoModal = false; triTcs?.TrySetResult(r); }

    /// <summary>Resolve the pending Prompt modal with the entered string (null on Cancel/Escape).</summary>
    private void ResolvePrompt(string? value) { showPromptModal = false; showInfoModal = false; promptTcs?.TrySetResult(value); }

    private void OnPromptKeyDown(KeyboardEventArgs e) {
        if (e.Key == "Escape") ResolvePrompt(null);
        else if (e.Key == "Enter") ResolvePrompt(promptValue);
    }

    private void AcceptEula()
    {
        showEulaModal = false;
        // Record agreement and persist it.
        AppSettings.RecordEulaAcceptance(EulaCurrentVersion, AppVersion);
        // Mark the T&C as shown.
        AppSettings.TermsAndConditionsShown = true;
        try { AppSettings.SaveToFileQuietly(); }
        catch (Exception ex) { Console.WriteLine($"[MainLayout] Failed to persist the agreement: {ex.Message}. Kept in memory for this session only."); }
    }

    private void HelpQuickStart() => OpenInfoModal(Loc["Help.QuickStart"], Loc["Help.QuickStartBody"]);

    private void HelpShortcuts() => OpenInfoModal(Loc["Help.Shortcuts"], Loc["Help.ShortcutsBody"]);

    private void HelpAbout() => OpenInfoModal(Loc["Help.About"], Loc["Help.AboutBody"], showLogo: true);

    // ----- Settings -------------------------------------------

    private void SaveSettingsToFile() {
        var (ok, err) = AppSettings.TrySaveToFile(
            AppSettings.PropCombosEnabled, _settingsSavedPotteryMode,
            _settingsSavedProfileDocked, _settingsSavedShowGraphEditor);
        if (ok) {
            settingsSaveStatus = $"Settings saved to {AppSettings.SettingsFilePath}";
            settingsSaveError = false;
            // Re-baseline the experimental snapshots and close the modal. If a
            // restart-requiring flag flipped since the last save, show the restart prompt.
            bool paletteFlagChanged = AppSettings.ExperimentalPotteryWheel != _settingsSavedPotteryMode
                                  || AppSettings.ShowProfileDockPanel != _settingsSavedProfileDocked
                                  || AppSettings.ShowGraphEditor != _settingsSavedShowGraphEditor;
            _settingsSavedPotteryMode = AppSettings.ExperimentalPotteryWheel;
            _settingsSavedProfileDocked = AppSettings.ShowProfileDockPanel;
            _settingsSavedShowGraphEditor = AppSettings.ShowGraphEditor;
            if (paletteFlagChanged)
                OpenInfoModal(Loc["ExperimentPaletteRestartTitle"],
                              Loc["ExperimentPaletteRestartBody", AppSettings.Device]);
            showSettingsModal = false;
        } else {
            settingsSaveStatus = $"Couldn't write {AppSettings.SettingsFilePath}: {err}";
            settingsSaveError = true;
        }
        StateHasChanged();
    }

    /// <summary>
    /// Release the license seat held by this install.
    /// </summary>
    private void DeactivateLicense() {
        bool ok = true;
        try { License.Deactivate(); } catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { ok = false; }
        settingsSaveStatus = ok ? Loc["SettingsDeactivateOk"] : Loc["SettingsDeactivateFail"];
        settingsSaveError = !ok;
        StateHasChanged();
    }

    private void OnExperimentalPotteryChanged(ChangeEventArgs e)
    {
        AppSettings.ExperimentalPotteryWheel = e.Value is bool b && b;
        StateHasChanged();
    }

    private void OnExperimentalPrinterSimChanged(ChangeEventArgs e) {
        AppSettings.ExperimentalPrinterSimulation = e.Value is bool b && b;
        StateHasChanged();
    }

    private void OnExperimentalMultiLoftChanged(ChangeEventArgs e) {
        AppSettings.ExperimentalMultiObjectLoft = e.Value is bool b && b;
        StateHasChanged();
    }

    private void OnExperimentalClayonImportChanged(ChangeEventArgs e) {
        AppSettings.ExperimentalClayonImport = e.Value is bool b && b;
        StateHasChanged();
    }

    /// <summary>
    /// Reports features a loaded project's experimentalExtensions turned on.
    /// </summary>
    private void NotifyAutoEnabledExperimentals(List<string> enabled, string projectName) {
        OpenInfoModal(Loc["ExperimentAutoTitle"],
                        Loc["ExperimentAutoIntro", projectName, string.Join("\n• ", enabled)]
                      + "\n\n" + Loc["FeatureNote.Experimental"]);
    }

    private void SetLanguage(string code) => LocSvc.SetCulture(code);

    // ── Start-up: licence, settings snapshots, EULA, splash ──
    private readonly CancellationTokenSource _splashCts = new();

    protected override void OnInitialized()
    {
        License.Reload();
        _settingsSavedPotteryMode = AppSettings.ExperimentalPotteryWheel;
        _settingsSavedProfileDocked = AppSettings.ShowProfileDockPanel;
        _settingsSavedShowGraphEditor = AppSettings.ShowGraphEditor;
        showEulaModal = AppSettings.AcceptedEulaVersion != EulaCurrentVersion;
        if (showEulaModal)
        {
            // Read before the first render; app package files open synchronously on the platform.
            try { using var reader = new StreamReader(FileSystem.OpenAppPackageFileAsync(EulaFileName).GetAwaiter().GetResult()); eulaText = reader.ReadToEnd(); }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { eulaLoadError = $"Couldn't read the licence agreement: {ex.Message}"; }
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) return;
        try
        {
            // The splash stays for its minimum time, then fades out; closing the screen stops the wait.
            await Task.Delay(SplashMinMs, _splashCts.Token);
            splashFading = true;
            StateHasChanged();
            await Task.Delay(SplashFadeMs, _splashCts.Token);
            showSplash = false;
            StateHasChanged();
        }
        catch (TaskCanceledException) { }
    }

    private void ToggleViewMenu()
    {
        bool wasOpen = showViewMenu;
        CloseAllMenus();
        showViewMenu = !wasOpen;
    }

    // Toggle the in-place canvas-preset picker dropdown.
    private void ToggleViewPicker()
    {
        bool wasOpen = showViewPicker;
        CloseAllMenus();
        showViewPicker = !wasOpen;
        if (showViewPicker) StateHasChanged();
    }

    private void CloseViewPicker()
    {
        if (showViewPicker) { showViewPicker = false; StateHasChanged(); }
    }

    // Re-applies per-preset material defaults when the 1D/2D selector changes.
    private static readonly DropdownItem<string>[] TextureDimensionItems = [new DropdownItem<string>("1D", "1d"), new DropdownItem<string>("2D", "2d")];
    private void OnTextureDimensionChanged()
    {
        _ = JS.InvokeVoidAsync("slidersActivate", "TextureDimension", textureDimension == "2d");
        if (textureDimension == "2d")
            ApplyTextureDefaults(model.Texture.Type2D);
        else
            ApplyTextureDefaults(model.Texture.Type1D);
        StateHasChanged();
    }

    // Applies metallic/roughness/bump presets when a new texture type is selected.
    private void ApplyTextureDefaults(Texture1DType type)
    {
        var defaults = TextureSchema.For1D(type).MaterialDefaults;
        if (defaults.Metallic is >= 0) model.Metallic = defaults.Metallic.Value;
        if (defaults.Roughness is >= 0) model.Roughness = defaults.Roughness.Value;
        if (defaults.BumpStrength is >= 0) model.BumpStrength = defaults.BumpStrength.Value;
    }

    private void ApplyTextureDefaults(Texture2DType type)
    {
        if (!TextureSchemaRegistry.Schemas2D.TryGetValue(type, out var schema)) return;
        var d = schema.MaterialDefaults;
        if (d.Metallic is >= 0) model.Metallic = d.Metallic.Value;
        if (d.Roughness is >= 0) model.Roughness = d.Roughness.Value;
        if (d.BumpStrength is >= 0) model.BumpStrength = d.BumpStrength.Value;
    }

    private void RunAnalysis() {
        CloseAllMenus();
        model.LastAnalysis = AnalysisSvc.Analyze(model);
        statusMessage = model.LastAnalysis.Summary;
        StateHasChanged();
    }

    private void OnPresetSelected(ChangeEventArgs e)
    {
        string? presetId = e.Value?.ToString();
        var preset = PresetStore.Presets.FirstOrDefault(p => p.Id == presetId);
        if (preset != null)
        {
            PresetStore.Apply(preset, model);
            statusMessage = $"Preset '{preset.Name}' loaded!";
        }
        StateHasChanged();
    }

    /// <summary>
    /// Rough print-time estimate: number of layers for the model height plus a fixed overhead.
    /// </summary>
    private void EstimatePrintTime()
    {
        if (printerConfig.LayerHeight <= 0) { estimatedPrintTime = 0; return; }
        double totalHeight = model.HeightMm;
        if (totalHeight <= 0) { estimatedPrintTime = 0; return; }
        int layers = (int)Math.Ceiling(totalHeight / printerConfig.LayerHeight);
        estimatedPrintTime = layers + 50;
    }

    /// <summary>Manufacturer of the selected printer, falling back to the default.</summary>
    private string SelectedManufacturer => printerConfig?.Manufacturer ?? PrinterConfig.DefaultManufacturer;

    /// <summary>
    /// Apply an imported .clayon file, given as raw bytes, to the current session.
    /// </summary>
    private void ApplyClayonBytes(byte[] bytes, string displayName) {
        var clayon = ClayonImport.TryImportBytes(bytes, displayName, SelectedManufacturer);
        ApplyClayonModel(clayon, displayName, showWarnings: true);
    }

    /// <summary>Apply an imported .clayon file, given as JSON text, to the current session.</summary>
    /// <param name="displayName">Name of the imported file.</param>
    /// <param name="json">The file's JSON content.</param>
    private void ApplyClayonText(string displayName, string json)
    {
        var clayon = ClayonImport.TryImportText(json, displayName, SelectedManufacturer);
        ApplyClayonModel(clayon, displayName, showWarnings: true);
    }

    /// <summary>
    /// Replaces the current model with an imported .clayon model; a failed import reports why and
    /// keeps the current model. With showWarnings the import's warnings follow in the info dialog.
    /// </summary>
    private void ApplyClayonModel(ClayonImportResult? clayon, string displayName, bool showWarnings)
    {
        if (clayon == null)
        {
            statusMessage = $"'{displayName}' could not be imported.";
            OpenInfoModal("ClayOn import failed", ClayonImport.LastError ?? statusMessage);
            return;
        }
        model = clayon.Model;
        loadedFromLibraryEntry = null;
        lastSavedFilenameStem = Path.GetFileNameWithoutExtension(clayon.SourceFileName);
        statusMessage = $"Imported '{clayon.SourceFileName}'" + (clayon.Warnings.Count > 0 ? $" with {clayon.Warnings.Count} warning(s)." : ".");
        if (showWarnings && clayon.Warnings.Count > 0)
            OpenInfoModal("ClayOn import warnings", $"'{clayon.SourceFileName}' was imported. Please note:\n\n• " + string.Join("\n\n• ", clayon.Warnings));
    }

    /// <summary>Reads a picked .clayon file (at most MaxClayBytes) and imports it.</summary>
    private async Task ImportClayonFileAsync(Microsoft.AspNetCore.Components.Forms.InputFileChangeEventArgs e)
    {
        CloseAllMenus();
        if (e.File.Size > MaxClayBytes) { statusMessage = $"'{e.File.Name}' is larger than {MaxClayBytes / (1024 * 1024)} MB."; return; }
        using var ms = new MemoryStream();
        await e.File.OpenReadStream(MaxClayBytes).CopyToAsync(ms);
        ApplyClayonBytes(ms.ToArray(), e.File.Name);
    }

    // File → New: a fresh model with the saved defaults applied.
    private void NewModel()
    {
        CloseAllMenus();
        model = new CeramicModel();
        AppSettings.ApplyDefaultsToNewModel(model);
    }

    private void ToggleImportMenu() { bool wasOpen = showImportMenu; CloseAllMenus(); showImportMenu = !wasOpen; }

    private void ToggleExportMenu() { bool wasOpen = showExportMenu; CloseAllMenus(); showExportMenu = !wasOpen; }

    private void ResetTemplateTransform()
    {
        templateTx = templateTy = templateTz = 0; templateRx = templateRy = templateRz = 0; templateScale = 1;
    }

    // ── Library & project files ──
    private bool showLibraryPanel = false;

    /// <summary>Show the Confirm modal and wait for OK (true) or Cancel (false).</summary>
    private Task<bool> ConfirmAsync(string title, string message, string okLabel = "OK")
    {
        confirmTitle = title; confirmMessage = message; confirmOkLabel = okLabel; confirmCancelLabel = "Cancel";
        confirmTcs = new(); showConfirmModal = true;
        return confirmTcs.Task;
    }

    /// <summary>Show the Prompt modal and wait for the entered string (null on Cancel).</summary>
    private Task<string?> PromptAsync(string title, string message, string value, string okLabel = "OK")
    {
        promptTitle = title; promptMessage = message; promptValue = value; promptOkLabel = okLabel; promptCancelLabel = "Cancel";
        promptTcs = new(); showPromptModal = true;
        return promptTcs.Task;
    }

    private async Task OpenLibraryAsync()
    {
        CloseAllMenus();
        libraryEntries = [.. await Library.ListAsync()];
        showLibraryPanel = true;
    }

    private async Task OpenLibraryEntryAsync(LibraryEntry entry)
    {
        var loaded = await Library.LoadModelAsync(entry);
        if (loaded == null) { statusMessage = $"'{entry.Name}' could not be opened."; return; }
        model = loaded;
        loadedFromLibraryEntry = entry;
        lastSavedFilenameStem = entry.Name;
        showLibraryPanel = false;
        statusMessage = $"Opened '{entry.Name}' from the library.";
    }

    private async Task DeleteLibraryEntryAsync(LibraryEntry entry)
    {
        if (!await ConfirmAsync("Delete design", $"Delete '{entry.Name}' from the library?", "Delete")) return;
        await Library.DeleteAsync(entry.ProjectPath);
        if (loadedFromLibraryEntry?.ProjectPath == entry.ProjectPath) loadedFromLibraryEntry = null;
        libraryEntries = [.. await Library.ListAsync()];
        statusMessage = $"Deleted '{entry.Name}'.";
    }

    private async Task SaveToLibraryAsync()
    {
        CloseAllMenus();
        var name = await PromptAsync("Save to library", "Design name:", lastSavedFilenameStem ?? model.Name, "Save");
        if (string.IsNullOrWhiteSpace(name)) return;
        model.Name = name;
        // No viewport to capture here, so the design is saved without a thumbnail.
        var entry = await Library.SaveFromViewportAsync(model, []);
        if (entry == null) return;
        loadedFromLibraryEntry = entry;
        lastSavedFilenameStem = entry.Name;
        if (showLibraryPanel) libraryEntries = [.. await Library.ListAsync()];
        statusMessage = $"Saved '{entry.Name}' to the library.";
    }

    private async Task ExportClayProjectAsync()
    {
        CloseAllMenus();
        FileSvc.EnsureUserDirectoryExists();
        var invalid = Path.GetInvalidFileNameChars();
        var stem = new string((lastSavedFilenameStem ?? model.Name).Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        var path = Path.Combine(FileSystem.AppDataDirectory, "UserModels", (stem.Trim().Length > 0 ? stem : "Untitled") + ".claydesign");
        await FileSvc.SaveModelAsync(model, path);
        statusMessage = $"Exported to {path}";
    }

    private async Task ImportClayProjectAsync(Microsoft.AspNetCore.Components.Forms.InputFileChangeEventArgs e)
    {
        CloseAllMenus();
        if (e.File.Size > MaxClayBytes) { statusMessage = $"'{e.File.Name}' is larger than {MaxClayBytes / (1024 * 1024)} MB."; return; }
        // FileService reads from a path, so the picked file is copied to a temporary one first.
        var temp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".claydesign");
        try
        {
            await using (var src = e.File.OpenReadStream(MaxClayBytes))
            await using (var fs = File.Create(temp))
                await src.CopyToAsync(fs);
            model = await FileSvc.LoadModelAsync(temp);
        }
        catch (Exception ex) when (ex is IOException or JsonException)
        {
            statusMessage = $"'{e.File.Name}' could not be imported: {ex.Message}";
            return;
        }
        finally { File.Delete(temp); }
        loadedFromLibraryEntry = null;
        lastSavedFilenameStem = Path.GetFileNameWithoutExtension(e.File.Name);
        statusMessage = $"Imported '{e.File.Name}'.";
    }

    public void Dispose() => _splashCts.Cancel();
}
