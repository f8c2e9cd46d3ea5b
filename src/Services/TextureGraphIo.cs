using System.Text;

namespace DigitalClay3D.Services;

/// <summary>Key formats of saved texture graphs and the strip transforms the bump grid reads.</summary>
public static class TextureGraphIo
{
    /// <summary>
    /// The key of a socket in <see cref="EditorNode.Connections"/>: the socket name's UTF-8 bytes
    /// as lowercase hex, e.g. "In" → "496e".
    /// </summary>
    public static string SockHex(string socketName) => Convert.ToHexStringLower(Encoding.UTF8.GetBytes(socketName));

    /// <summary>
    /// Turns the stock sketch's strip boundaries (U, 0..1) by the cylinder axis rotation, wrapped
    /// into 0..1 and sorted. Fewer than two boundaries make no strip, so the result is null.
    /// </summary>
    public static double[]? TransformationStripUs(IReadOnlyList<double> us, double cylinderAxisRotationRadians)
    {
        if (us.Count < 2) return null;
        var turn = cylinderAxisRotationRadians / (2.0 * Math.PI);
        return us.Select(u => ((u + turn) % 1.0 + 1.0) % 1.0).Order().ToArray();
    }
}
