/*
 * Builds a runnable texture tree by resolving the root node and, through each type's factory,
 * every node reachable from it over socket connections; a node feeding several sockets is built
 * once and shared.
 */
using TN = DigitalClay3D.Services.TextureNode;

namespace DigitalClay3D.Services;

/// <summary>
/// Turns a serializable <see cref="EditorGraph"/> into a runnable tree of
/// <see cref="TextureNode"/>s.
/// </summary>
public static class EditorGraphBuilder
{
    public static TN? Build(EditorGraph? g, Dictionary<string, double>? _)
    {
        if (g == null || g.Nodes.Count == 0) return null;
        // ToDictionary throws on a duplicate Id.
        var byId = g.Nodes.ToDictionary(n => n.Id);
        if (!byId.ContainsKey(g.RootNodeId)) return null;

        var built = new Dictionary<string, TN?>();
        var visiting = new HashSet<string>();

        TN? New(EditorNode en)
        {
            return NodeTypeRegistry.For(en.TypeKey).Build(en, hex => en.Connections.TryGetValue(hex, out var tid)
                && byId.TryGetValue(tid, out var tgt)
                ? Resolve(tgt)
                : null);
        }

        TN? Resolve(EditorNode en)
        {
            if (built.TryGetValue(en.Id, out var cached)) return cached;
            // Meeting a node already on the current path means a cycle; that socket resolves to
            // null and its factory's fallback applies.
            if (visiting.Contains(en.Id)) return null;
            visiting.Add(en.Id);
            var result = New(en);
            visiting.Remove(en.Id);
            built[en.Id] = result;
            return result;
        }

        return Resolve(byId[g.RootNodeId]);
    }
}
