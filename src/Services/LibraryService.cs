using DigitalClay3D.Models;
using Microsoft.Maui.Storage;
using System.Text.Json;

namespace DigitalClay3D.Services;

/// <summary>Single row in the project library listing.</summary>
public sealed class LibraryEntry
{
    public string Name { get; set; } = "";
    public string ProjectPath { get; set; } = "";
    public string? ThumbnailPath { get; set; }

    /// <summary>Thumbnail as a data URL, if any.</summary>
    public string? ThumbnailDataUrl { get; set; }

    public DateTime ModifiedAt { get; set; }
    public string Category { get; set; } = "";
}

/// <summary>
/// Enumerates and mutates `.claydesign` projects in the user's library folder.
/// </summary>
public class LibraryService
{
    private readonly AppSettingsService _settings;

    private static readonly JsonSerializerOptions JsonOpts = new()
    {
        WriteIndented = true,
    };

    public LibraryService(AppSettingsService settings) => _settings = settings;

    public string FolderPath => _settings.LibraryFolderPath;

    public async Task<IReadOnlyList<LibraryEntry>> ListAsync(CancellationToken ct = default)
    {
        var folder = FolderPath;
#if BROWSER
        return [];
#else
        if (!Directory.Exists(folder)) return [];

        var list = new List<LibraryEntry>();
        foreach (var claydesign in Directory.EnumerateFiles(folder, "*.claydesign"))
        {
            ct.ThrowIfCancellationRequested();
            var stem = Path.GetFileNameWithoutExtension(claydesign);
            var png = Path.Combine(folder, stem + ".png");
            var row = new LibraryEntry
            {
                Name = stem,
                ProjectPath = claydesign,
                ThumbnailPath = File.Exists(png) ? png : null,
            };
            row.ModifiedAt = File.GetLastWriteTimeUtc(claydesign);

            var json = await File.ReadAllTextAsync(claydesign, ct).ConfigureAwait(false);
            // A file that is not a readable design is still listed, as Uncategorized.
            CeramicModel? model = null;
            try { model = await Task.Run(() => JsonSerializer.Deserialize<CeramicModel>(json), ct).ConfigureAwait(false); }
            catch (JsonException) { }
            row.Category = model?.TemplateCategory is { Length: > 0 } cat ? cat : "Uncategorized";

            list.Add(row);
        }

        list.Sort((a, b) => b.ModifiedAt.CompareTo(a.ModifiedAt));
        return list;
#endif
    }

    /// <summary>Load the model of a library entry for opening.</summary>
    public async Task<CeramicModel?> LoadModelAsync(LibraryEntry entry)
    {
#if BROWSER
        return null;
#else
        if (!File.Exists(entry.ProjectPath)) return null;
        var json = await File.ReadAllTextAsync(entry.ProjectPath);
        try { return JsonSerializer.Deserialize<CeramicModel>(json, JsonOpts); }
        catch (JsonException) { return null; }
#endif
    }

    public Task<bool> DeleteAsync(string claydesignPath)
    {
#if BROWSER
        return Task.FromResult(false);
#else
        try
        {
            if (File.Exists(claydesignPath)) File.Delete(claydesignPath);
            var stem = Path.GetFileNameWithoutExtension(claydesignPath);
            var dir = Path.GetDirectoryName(claydesignPath)!;
            foreach (var sidecar in new[] { ".png", ".claydesign.tmp" })
            {
                var p = Path.Combine(dir, stem + sidecar);
                if (File.Exists(p)) File.Delete(p);
            }
            return Task.FromResult(true);
        }
        catch
        {
            return Task.FromResult(false);
        }
#endif
    }

    /// <summary>
    /// Writes the model and its thumbnail PNG to <see cref="FolderPath" /> and
    /// returns the library row of the fresh <c>.claydesign</c>.
    /// </summary>
    public async Task<LibraryEntry?> SaveFromViewportAsync(CeramicModel model, byte[] thumbnailPngBytes)
    {
#if BROWSER
        return null;
#else
        var folder = FolderPath;
        Directory.CreateDirectory(folder);

        var invalid = Path.GetInvalidFileNameChars();
        var safe = new string((model.Name ?? "").Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        if (string.IsNullOrWhiteSpace(safe))
            safe = "Untitled";

        var projectPath = Path.Combine(folder, safe + ".claydesign");
        var thumbnailPath = Path.Combine(folder, safe + ".png");

        await File.WriteAllTextAsync(projectPath, JsonSerializer.Serialize(model, JsonOpts));

        if (thumbnailPngBytes is { Length: > 0 })
            await File.WriteAllBytesAsync(thumbnailPath, thumbnailPngBytes);

        return new LibraryEntry
        {
            Name = safe,
            ProjectPath = projectPath,
            ThumbnailPath = File.Exists(thumbnailPath) ? thumbnailPath : null,
            ModifiedAt = File.GetLastWriteTimeUtc(projectPath),
            Category = model.TemplateCategory is { Length: > 0 } cat ? cat : "Uncategorized",
        };
#endif
    }
}
