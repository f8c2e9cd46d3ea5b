/*
 * Declares private nested data types for MainLayout: an anatomy record with a five-value
 * deconstruction, a pottery undo snapshot pairing marks with profile points, three pick-result
 * shapes that combine status flags with payload fields, and contour records.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Timers;
using DigitalClay3D.Models;
using DigitalClay3D.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace DigitalClay3D.Components.Layout;

public partial class MainLayout : ComponentBase, IDisposable
{
    // Cross-section aspect per anatomical location (D_mm / W_mm).
    private partial record AnatomyPoint
    {
        /// <summary>
        /// Each value is seeded from the same-named primary-constructor parameter, and an object
        /// initializer or with-expression can still replace it.
        /// </summary>
        public double Hr { get; init; } = Hr;
        public double DxMm { get; init; } = DxMm;
        public double DzMm { get; init; } = DzMm;

        /// <summary>
        /// Values come out as Letter, Name, Hr, DxMm, DzMm, so var (l, n, hr, dx, dz) = point binds
        /// them by position.
        /// </summary>
        public void Deconstruct(out string Letter, out string Name, out double Hr, out double DxMm, out double DzMm)
        {
            Letter = this.Letter;
            Name = this.Name;
            Hr = this.Hr;
            DxMm = this.DxMm;
            DzMm = this.DzMm;
        }
    }

    // Shape snapshot for pottery undo/redo.
    private class PotteryUndoSnapshot
    {
        /// <summary>
        /// null! only silences warnings, so both lists stay null unless set in the object
        /// initializer.
        /// </summary>
        public List<PotteryMark> Marks { get; init; } = null!;
        public List<ProfilePoint> Profile { get; init; } = null!;
    }

    private sealed class OpenPickResult
    {
        public bool Ok { get; set; }
        public bool Cancelled { get; set; }
        public bool ApiUnavailable { get; set; }
        public string? Name { get; set; }
        public string? Content { get; set; }
        public string? Reason { get; set; }
    }

    private sealed class MeshPickResult
    {
        public bool Ok { get; set; }
        public bool Cancelled { get; set; }
        /// <summary>
        /// Unlike OpenPickResult's nullable strings, these default to empty, so they need no null
        /// check unless null is assigned.
        /// </summary>
        public string Reason { get; set; } = "";
        public string ContentB64 { get; set; } = "";
        public string Name { get; set; } = "";
        public long Size { get; set; }
        public string Type { get; set; } = "";
    }

    private sealed class ImagePickResult
    {
        public bool Ok { get; set; }
        public bool Cancelled { get; set; }
        public string Reason { get; set; } = "";
        public string DataUrl { get; set; } = "";
        public string Name { get; set; } = "";
        public long Size { get; set; }
        public string Type { get; set; } = "";
    }

    private record ContourPoint(double x, double y);

    /// <summary>
    /// The lowercase parameters become the public property names, as in result.aspect and
    /// result.points.
    /// </summary>
    private record ContourResult(bool ok, double aspect, ContourPoint[] points, string reason);
}
