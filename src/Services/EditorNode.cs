using System.Text.Json;
using System.Text.Json.Serialization;

namespace DigitalClay3D.Services;

/// <summary>
/// One node of a saved <see cref="EditorGraph"/>: its type, where it sits on the editor canvas,
/// what is wired into its sockets, and its inline numbers and choices.
/// </summary>
public class EditorNode
{
    public string Id { get; set; } = "";
    /// <summary>The <see cref="NodeTypeDef.Key"/> of this node's type.</summary>
    public string TypeKey { get; set; } = "";
    public double X { get; set; }
    public double Y { get; set; }
    /// <summary>Socket key (<see cref="TextureGraphIo.SockHex"/> of the socket name) → Id of the node wired into it.</summary>
    public Dictionary<string, string> Connections { get; set; } = new();
    public Dictionary<string, NodeNumber> Numbers { get; set; } = new();
    public Dictionary<string, string> Choices { get; set; } = new();

    /// <summary>
    /// A wired node wins over the stored number and gives its value at the default surface point;
    /// otherwise the stored number, else <paramref name="defaultValue"/>.
    /// </summary>
    public double Num(string key, double defaultValue = 0, TextureNode? wired = null)
        => wired?.Evaluate(new SurfaceContext())
           ?? (Numbers.TryGetValue(key, out var v) ? v.Value : defaultValue);

    public T Choice<T>(string key, string defaultValue, Func<string, T> map)
        => map(Choices.GetValueOrDefault(key, defaultValue));
}

/// <summary>An inline number of an <see cref="EditorNode"/>; saved as a plain JSON number.</summary>
[JsonConverter(typeof(NodeNumberConverter))]
public class NodeNumber
{
    public double Value { get; set; }
}

internal class NodeNumberConverter : JsonConverter<NodeNumber>
{
    public override NodeNumber Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        => new() { Value = reader.GetDouble() };

    public override void Write(Utf8JsonWriter writer, NodeNumber value, JsonSerializerOptions options)
        => writer.WriteNumberValue(value.Value);
}
