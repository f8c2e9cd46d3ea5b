using DigitalClay3D.Models;
using DigitalClay3D.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace DigitalClay3D.Components;

/// <summary>
/// Draggable profile editor. Renders an SVG with the current profile silhouette mirrored across
/// the vertical centerline, and draggable handles at each point. X is measured in millimetres
/// from the rotation axis (right-hand side); mirroring produces the left-hand side.
/// </summary>
public partial class ProfileEditor : ComponentBase, IDisposable
{
    // Maximum undo depth — beyond this the oldest snapshot is discarded on each Push.
    private const int MaxUndo = 100;

    // SVG viewBox dimensions, padding and the drawing area inside it.
    private const double ViewW   = 360.0;
    private const double ViewH   = 360.0;
    private const double LeftPad = 40.0;
    private const double TopPad  = 16.0;
    /// <summary>
    /// Equals ViewW minus LeftPad and a 16 px right margin: 360 - 40 - 16 = 304.
    /// </summary>
    private const double CanvasW = 304.0;
    /// <summary>
    /// Equals ViewH minus TopPad top and bottom: 360 - 16 - 32 = 312.
    /// </summary>
    private const double CanvasH = 312.0;

    [Parameter] public List<ProfilePoint> Points { get; set; } = new();
    [Parameter] public EventCallback OnChanged           { get; set; }

    [Parameter] public double ModelHeightMm       { get; set; }
    [Parameter] public double ModelDiameterMm     { get; set; }
    /// <summary>When true, point handles and their labels are drawn smaller.</summary>
    [Parameter] public bool CompactHandles { get; set; }

    /// <summary>
    /// Handle sizes halve or shrink together so labels stay clear of the circle in both modes.
    /// </summary>
    private double HandleRadius      => CompactHandles ? 6.0  : 12.0;
    private double HandleHaloRadius  => CompactHandles ? 10.0 : 16.0;
    private double HandleLabelOffsetX => CompactHandles ? -10 : -16;
    private double HandleLabelOffsetY => CompactHandles ? -8  : -12;
    private double HandleLabelFontSize => CompactHandles ? 7  : 10;

    private int SelectedIndex           { get; set; }
    public bool Expanded         { get; private set; }
    private void ToggleExpanded() => Expanded = !Expanded;

    private readonly List<HistoryEntry> _undoStack = new();
    private readonly List<HistoryEntry> _redoStack = new();

    private bool _showHistory;
    private void ToggleHistory() => _showHistory = !_showHistory;

    private bool _addMode;
    private void ToggleAddMode() => _addMode = !_addMode;

    /// <summary>Self-reference handed to the JS modules. Created on first render; disposed on
    /// component shutdown.</summary>
    private DotNetObjectReference<ProfileEditor>? _selfRef;

    [Inject] private IJSRuntime? JS { get; set; }

    // Cached bounding rect of the SVG element.
    private double rectLeft;
    private double rectTop;
    private double rectWidth;
    private double rectHeight;
    private bool rectCached;

    private readonly string svgElementId = "profile-canvas-" + Guid.NewGuid().ToString("N");

    private int draggingIndex = -1;
    private double dragOffsetX;
    private double dragOffsetY;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Hand the runtime to the static helper that needs JS interop outside a component.
        CylinderRotateState.JSRuntime = JS;

        if (firstRender)
        {
            // Created only once; Dispose releases it so the JS side stops holding the component.
            _selfRef = DotNetObjectReference.Create(this);
            if (JS is not null)
            {
                await JS.InvokeVoidAsync("cdRotateSpin.register", _selfRef);
                await JS.InvokeVoidAsync("cdRotateFlip.register", _selfRef);
                await JS.InvokeVoidAsync("cdCullFilter.register", _selfRef);
            }
        }
    }

    private void PushUndo(string label)
    {
        // The snapshot is a new list so later edits to Points don't alter stored history; the
        // points themselves are shared, not cloned.
        _undoStack.Add(new HistoryEntry(label, new List<ProfilePoint>(Points)));
        // Trims from the front, so the 101st push drops the oldest entry and depth stays at 100.
        if (_undoStack.Count > MaxUndo) _undoStack.RemoveAt(0);
        // Any new edit invalidates the redo branch.
        _redoStack.Clear();
    }

    private void ApplyState(List<ProfilePoint> snapshot)
    {
        // Refills the existing list instead of replacing it, so the parent that passed Points sees
        // the restored shape.
        Points.Clear();
        Points.AddRange(snapshot);
        ComputeDerivedMetrics();
        // Keeps the selection in range after restoring a shorter profile; an empty snapshot leaves
        // it at -1.
        if (SelectedIndex >= Points.Count)
            SelectedIndex = Points.Count - 1;
    }

    // Shown under the canvas; recomputed after every edit.
    private double profileHeightMm;
    private double widestDiameterMm;

    private void ComputeDerivedMetrics()
    {
        profileHeightMm = Points.Count == 0 ? 0 : Points.Max(p => p.Y) - Points.Min(p => p.Y);
        widestDiameterMm = Points.Count == 0 ? 0 : 2 * Points.Max(p => p.X);
    }

    protected override void OnParametersSet() => ComputeDerivedMetrics();

    // mm to viewBox pixels: the canvas spans the model's diameter about the centreline and its
    // height up from the bottom edge.
    private double ToSvgX(double mm) => LeftPad + CanvasW / 2 + mm * CanvasW / ModelDiameterMm;
    private double ToSvgY(double mm) => TopPad + CanvasH - mm * CanvasH / ModelHeightMm;

    private async Task<(double X, double Y)> ClientToMm(double clientX, double clientY)
    {
        if (!rectCached && JS is not null)
        {
            var rect = await JS.InvokeAsync<double[]>("layerCanvasBinder.getRect", svgElementId);
            rectLeft = rect[0]; rectTop = rect[1]; rectWidth = rect[2]; rectHeight = rect[3]; rectCached = true;
        }
        double sx = (clientX - rectLeft) * ViewW / rectWidth;
        double sy = (clientY - rectTop) * ViewH / rectHeight;
        return ((sx - LeftPad - CanvasW / 2) * ModelDiameterMm / CanvasW, (TopPad + CanvasH - sy) * ModelHeightMm / CanvasH);
    }

    private async Task OnHandleDown(int index, Microsoft.AspNetCore.Components.Web.PointerEventArgs e)
    {
        rectCached = false; // the editor may have moved since the last drag
        var (mx, my) = await ClientToMm(e.ClientX, e.ClientY);
        PushUndo($"Move point {index + 1}");
        // The drag edits a copy, so the snapshot just pushed keeps the point where it was.
        var old = Points[index];
        var p = Points[index] = new ProfilePoint { X = old.X, Y = old.Y, Interpolation = old.Interpolation };
        SelectedIndex = index;
        draggingIndex = index;
        dragOffsetX = p.X - mx;
        dragOffsetY = p.Y - my;
    }

    private async Task OnPointerMove(Microsoft.AspNetCore.Components.Web.PointerEventArgs e)
    {
        if (draggingIndex < 0) return;
        var (mx, my) = await ClientToMm(e.ClientX, e.ClientY);
        var p = Points[draggingIndex];
        p.X = Math.Clamp(mx + dragOffsetX, 0, ModelDiameterMm / 2);
        p.Y = Math.Clamp(my + dragOffsetY, 0, ModelHeightMm);
        ComputeDerivedMetrics();
        await OnChanged.InvokeAsync();
    }

    private void OnPointerUp() => draggingIndex = -1;

    private async Task OnCanvasClick(MouseEventArgs e)
    {
        if (!_addMode) return;
        rectCached = false;
        var (mx, my) = await ClientToMm(e.ClientX, e.ClientY);
        PushUndo("Add point");
        var p = new ProfilePoint { X = Math.Clamp(Math.Abs(mx), 0, ModelDiameterMm / 2), Y = Math.Clamp(my, 0, ModelHeightMm) };
        // Kept in height order, bottom to top.
        int at = Points.FindIndex(q => q.Y > p.Y);
        Points.Insert(at < 0 ? Points.Count : at, p);
        SelectedIndex = Points.IndexOf(p);
        ComputeDerivedMetrics();
        await OnChanged.InvokeAsync();
    }

    private async Task Undo()
    {
        if (_undoStack.Count == 0) return;
        var entry = _undoStack[^1];
        _undoStack.RemoveAt(_undoStack.Count - 1);
        _redoStack.Add(new HistoryEntry(entry.Label, new List<ProfilePoint>(Points)));
        ApplyState(entry.State);
        await OnChanged.InvokeAsync();
    }

    private async Task Redo()
    {
        if (_redoStack.Count == 0) return;
        var entry = _redoStack[^1];
        _redoStack.RemoveAt(_redoStack.Count - 1);
        _undoStack.Add(new HistoryEntry(entry.Label, new List<ProfilePoint>(Points)));
        ApplyState(entry.State);
        await OnChanged.InvokeAsync();
    }

    public void Dispose()
    {
        _selfRef?.Dispose();
    }

    private sealed record HistoryEntry(string Label, List<ProfilePoint> State);
}
