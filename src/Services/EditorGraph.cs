using System.Text.Json;

namespace DigitalClay3D.Services;

/// <summary>
/// Serializable representation of a node graph, so a node network can be saved,
/// shared, and re-edited.
/// </summary>
public class EditorGraph
{
    /// <summary>
    /// The builder returns null when this list is empty.
    /// </summary>
    public List<EditorNode> Nodes { get; set; } = new();
    /// <summary>
    /// Must equal the Id of one entry in Nodes, or the builder returns null instead of a tree.
    /// </summary>
    public string RootNodeId { get; set; } = "";

    private static readonly JsonSerializerOptions _opts = new()
    {
        PropertyNameCaseInsensitive = true,
    };

    /// <summary>Reads a saved graph; null or blank JSON gives an empty graph.</summary>
    public static EditorGraph FromJson(string? json)
        => string.IsNullOrWhiteSpace(json) ? new EditorGraph() : JsonSerializer.Deserialize<EditorGraph>(json, _opts) ?? new EditorGraph();

    public string ToJson() => JsonSerializer.Serialize(this, _opts);
}
