using System.Text.Json;
using DigitalClay3D.Models;
using Microsoft.Maui.Storage;

namespace DigitalClay3D.Services;

/// <summary>
/// Handles File I/O for user models (.claydesign) and GCode export.
/// </summary>
public class FileService
{
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
    };

    /// <summary>
    /// Ensures the UserModels directory exists in LocalApplicationData.
    /// </summary>
    public void EnsureUserDirectoryExists()
    {
        var dir = Path.Combine(FileSystem.AppDataDirectory, "UserModels");
        if (!Directory.Exists(dir))
        {
            Directory.CreateDirectory(dir);
        }
    }

    /// <summary>
    /// Saves a CeramicModel to a .claydesign JSON file.
    /// </summary>
    public async Task SaveModelAsync(CeramicModel model, string filePath)
    {
        // FileMode.Create truncates an existing file, so a save replaces the previous design
        // entirely.
        using var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write);
        await JsonSerializer.SerializeAsync(stream, model, JsonOptions);
    }

    /// <summary>
    /// Loads a CeramicModel from a .claydesign JSON file.
    /// </summary>
    public async Task<CeramicModel> LoadModelAsync(string filePath)
    {
        using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
        var model = await JsonSerializer.DeserializeAsync<CeramicModel>(stream, JsonOptions);
        // A file holding the JSON literal null yields a fresh default model rather than null.
        return model ?? new CeramicModel();
    }

    /// <summary>
    /// Exports vertices and indices as a .obj file.
    /// </summary>
    public async Task ExportObjAsync(double[] vertices, int[] indices, string filePath)
    {
        using var writer = new StreamWriter(filePath);
        
        // Write vertices
        for (var i = 0; i < vertices.Length; i += 3)
        {
            // OBJ needs a '.' decimal point whatever the current culture.
            await writer.WriteLineAsync(FormattableString.Invariant($"v {vertices[i]:F6} {vertices[i + 1]:F6} {vertices[i + 2]:F6}"));
        }

        // Write faces
        for (var i = 0; i < indices.Length; i += 3)
        {
            // OBJ indices are 1-based
            await writer.WriteLineAsync($"f {indices[i] + 1} {indices[i + 1] + 1} {indices[i + 2] + 1}");
        }
    }
}
