// Stand-in for MAUI Essentials' Preferences and FileSystem, which throw on plain net10.0: a JSON file
// per shared name and plain folders, in the app-data folder from MAUI_APP_DATA_DIR, else
// ~/.local/share/<app>. Installed through their internal setters, as no public route exists.
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Microsoft.Maui.Storage;

public static class AppDataStandIn
{
    /// <summary>Installs file-backed Preferences and FileSystem; returns the app-data folder.</summary>
    public static string Install(string appName)
    {
        var folder = Environment.GetEnvironmentVariable("MAUI_APP_DATA_DIR") is { Length: > 0 } dir ? dir
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", appName);
        Directory.CreateDirectory(folder);
        const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        typeof(Preferences).GetMethod("SetDefault", flags)!.Invoke(null, [new FilePreferences(folder)]);
        typeof(FileSystem).GetMethod("SetCurrent", flags)!.Invoke(null, [new FolderFileSystem(folder)]);
        return folder;
    }

    sealed class FilePreferences(string folder) : IPreferences
    {
        static readonly JsonSerializerOptions Json = new() { NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals };
        readonly object _gate = new();

        string FileOf(string? sharedName) => Path.Combine(folder, (sharedName ?? "preferences") + ".json");

        Dictionary<string, JsonElement> Load(string? sharedName) => File.Exists(FileOf(sharedName))
            ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FileOf(sharedName)), Json)!
            : [];

        void Update(string? sharedName, Action<Dictionary<string, JsonElement>> change)
        {
            lock (_gate)
            {
                var values = Load(sharedName);
                change(values);
                File.WriteAllText(FileOf(sharedName), JsonSerializer.Serialize(values, Json));
            }
        }

        public bool ContainsKey(string key, string? sharedName = null) { lock (_gate) return Load(sharedName).ContainsKey(key); }
        public void Remove(string key, string? sharedName = null) => Update(sharedName, v => v.Remove(key));
        public void Clear(string? sharedName = null) => Update(sharedName, v => v.Clear());

        /// <summary>
        /// This version stores any value JSON can serialize, and a null value removes the key.
        /// MAUI's Preferences accepts only its fixed primitive, string and date types and throws
        /// NotSupportedException for any other type.
        /// </summary>
        public void Set<T>(string key, T value, string? sharedName = null) => Update(sharedName, v =>
        {
            if (value is null) v.Remove(key);
            else v[key] = JsonSerializer.SerializeToElement(value, Json);
        });

        public T Get<T>(string key, T defaultValue, string? sharedName = null)
        {
            lock (_gate)
                return Load(sharedName).TryGetValue(key, out var value) ? value.Deserialize<T>(Json)! : defaultValue;
        }
    }

    sealed class FolderFileSystem(string folder) : IFileSystem
    {
        public string AppDataDirectory => folder;
        public string CacheDirectory => Directory.CreateDirectory(Path.Combine(folder, "cache")).FullName;
        public Task<Stream> OpenAppPackageFileAsync(string filename) =>
            Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
        public Task<bool> AppPackageFileExistsAsync(string filename) =>
            Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
    }
}
