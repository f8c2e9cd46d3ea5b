/*
 * Lets the user move and corner-resize the primitives of one drawn cross-section on an SVG canvas
 * with pointer events. A drag starts in BeginMove or BeginResize, which read the canvas's client
 * rectangle through JS interop and record where the drag began. OnCanvasMove then converts each
 * pointer position to sketch coordinates and edits the primitive in place in Layer.Primitives.
 * EndDrag clears the drag state and raises OnChanged. Because the parent's Layer object is edited
 * directly, OnChanged fires only at drag end or after AddPrimitive, not on every move.
 */
using DigitalClay3D.Models;
using DigitalClay3D.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace DigitalClay3D.Components;

public partial class MultiObjectLayerEditor : ComponentBase
{
    // The authoring canvas is a fixed 360x360 pixel viewBox.
    private const double ViewSize = 360;
    /// <summary>
    /// A fresh GUID per instance keeps element ids distinct when several editors share a page, and
    /// getRect finds the canvas by this id.
    /// </summary>
    private readonly string svgElementId = "layer-multi-canvas-" + Guid.NewGuid().ToString("N");
    /// <summary>
    /// The canvas's client-space rectangle, used to map pointer coordinates into sketch space; it
    /// is read again on first render and at the start of each drag.
    /// </summary>
    private double rectLeft, rectTop, rectWidth, rectHeight;
    private bool rectCached;

    private int selectedIndex;
    /// <summary>
    /// A value of -1 means no drag is active; otherwise it indexes Layer.Primitives and is set
    /// together with dragKind.
    /// </summary>
    private int draggingIndex = -1;
    private double dragOffsetX, dragOffsetZ;
    private DragKind dragKind = DragKind.None;
    /// <summary>
    /// Size and pointer position in sketch coordinates at resize start; each move recomputes the
    /// size from these rather than adding to the last value.
    /// </summary>
    private double dragStartW, dragStartH, dragStartX, dragStartZ;
    private enum DragKind { None, Move, ResizeNE, ResizeNW, ResizeSE, ResizeSW }
    private enum ResizeCorner { NE, NW, SE, SW }
    [Parameter] public DrawnCrossSection Layer { get; set; } = new();
    [Parameter] public DrawnCrossSection? PreviousLayer { get; set; }
    [Parameter] public DrawnCrossSection? NextLayer { get; set; }
    [Parameter] public EventCallback OnChanged { get; set; }
    [Inject] private IJSRuntime JS { get; set; } = null!;
    private int SelectedIndex { set { selectedIndex = value; } }
    private static double LayerToCanvasScale { get; }

    private void OnCanvasMove(Microsoft.AspNetCore.Components.Web.PointerEventArgs e)
    {
        // Pointer moves with no active drag, such as hovering, are ignored.
        if (draggingIndex < 0 || dragKind == DragKind.None) return;
        var pt = AddPatternModal.Vm.LayerClientToSketch(e.ClientX, e.ClientY, rectLeft, rectTop, rectWidth, rectHeight);
        var p = Layer.Primitives[draggingIndex];
        switch (dragKind)
        {
            case DragKind.Move:
                // The new centre is the pointer minus the grab offset, clamped to the sketch
                // rectangle; with Sketch.X 0.1 and Width 0.5 it stays within 0.1 to 0.6, and a
                // zero or negative width leaves it unchanged.
                p.CenterX = Layer.Sketch.Width > 0 ? Math.Clamp(pt.X - dragOffsetX, Layer.Sketch.X, Layer.Sketch.X + Layer.Sketch.Width) : p.CenterX;
                p.CenterZ = Layer.Sketch.Height > 0 ? Math.Clamp(pt.Z - dragOffsetZ, Layer.Sketch.Y, Layer.Sketch.Y + Layer.Sketch.Height) : p.CenterZ;
                break;
            case DragKind.ResizeNE: case DragKind.ResizeNW: case DragKind.ResizeSE: case DragKind.ResizeSW:
            {
                double halfExtent = p.Width / 2;
                // East corners grow the width as the pointer moves right and west corners as it
                // moves left; with start width 0.2 at X 0.5, a pointer at 0.6 gives 0.3 on NE and
                // 0.1 on NW.
                if (dragKind == DragKind.ResizeNE || dragKind == DragKind.ResizeSE)
                    p.Width = Math.Max(halfExtent, dragStartW + pt.X - dragStartX);
                else
                    p.Width = Math.Max(halfExtent, dragStartW + dragStartX - pt.X);

                halfExtent = p.Height / 2;
                // North corners grow the height as Z increases, which is upward on screen per Py.
                if (dragKind == DragKind.ResizeNE || dragKind == DragKind.ResizeNW)
                    p.Height = Math.Max(halfExtent, dragStartH + pt.Z - dragStartZ);
                else
                    p.Height = Math.Max(halfExtent, dragStartH + dragStartZ - pt.Z);

                // The final clamp keeps the primitive no larger than the sketch rectangle.
                p.Width = Math.Clamp(p.Width, 0, Layer.Sketch.Width);
                p.Height = Math.Clamp(p.Height, 0, Layer.Sketch.Height);
                break;
            }
        }
        // Each move only re-renders; the parent is notified once, in EndDrag.
        StateHasChanged();
    }

    private async Task BeginResize(int index, ResizeCorner corner, Microsoft.AspNetCore.Components.Web.PointerEventArgs e)
    {
        // getRect is read as [left, top, width, height] in that order. It is read before the drag
        // starts, so the start point below and the later moves are converted through it.
        var rect = await JS.InvokeAsync<double[]>("layerCanvasBinder.getRect", svgElementId);
        rectLeft = rect[0]; rectTop = rect[1]; rectWidth = rect[2]; rectHeight = rect[3]; rectCached = true;
        SelectedIndex = index;
        draggingIndex = index;
        // Maps the handle's corner to the matching resize kind that OnCanvasMove switches on.
        dragKind = corner switch
        {
            ResizeCorner.NE => DragKind.ResizeNE,
            ResizeCorner.NW => DragKind.ResizeNW,
            ResizeCorner.SE => DragKind.ResizeSE,
            _ => DragKind.ResizeSW
        };
        var shape = Layer.Primitives[index];
        dragStartW = shape.Width; dragStartH = shape.Height;
        // The start point goes through the rectangle just read, so it matches the conversions done
        // during the drag.
        var pt = AddPatternModal.Vm.LayerClientToSketch(e.ClientX, e.ClientY, rectLeft, rectTop, rectWidth, rectHeight);
        dragStartX = pt.X; dragStartZ = pt.Z;
    }

    // Caches the rect on first render too; each drag reads it again as it starts.
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender) await CacheRect();
    }

    private async Task CacheRect()
    {
        var rect = await JS.InvokeAsync<double[]>("layerCanvasBinder.getRect", svgElementId);
        rectLeft = rect[0]; rectTop = rect[1]; rectWidth = rect[2]; rectHeight = rect[3]; rectCached = true;
    }

    private async Task BeginMove(int index, Microsoft.AspNetCore.Components.Web.PointerEventArgs e)
    {
        SelectedIndex = index;
        // The rectangle is refreshed first so the grab offset is computed against the canvas's
        // current position.
        await CacheRect();
        // The grab offset keeps the primitive's centre where it was relative to the pointer.
        var pt = AddPatternModal.Vm.LayerClientToSketch(e.ClientX, e.ClientY, rectLeft, rectTop, rectWidth, rectHeight);
        // With the pointer at X 0.55 and the centre at 0.5 the offset is 0.05, so a later pointer
        // at 0.7 puts the centre at 0.65.
        dragOffsetX = pt.X - Layer.Primitives[index].CenterX;
        dragOffsetZ = pt.Z - Layer.Primitives[index].CenterZ;
        draggingIndex = index;
        dragKind = DragKind.Move;
    }

    private async Task EndDrag()
    {
        // A call with no active drag returns without raising OnChanged.
        if (dragKind == DragKind.None) return;
        draggingIndex = -1;
        dragKind = DragKind.None;
        await OnChanged.InvokeAsync();
    }

    private async Task AddPrimitive()
    {
        // At the per-layer cap, adding does nothing.
        if (Layer.Primitives.Count >= LoftPrimitive.MaxPerLayer) return;
        Layer.Primitives.Add(new LoftPrimitive());
        // The new primitive, appended last, becomes the selection.
        SelectedIndex = Layer.Primitives.Count - 1;
        await OnChanged.InvokeAsync();
    }

    // Sketch coordinates to viewBox pixels: the 0-1 square fills the canvas, Z pointing up.
    private static double Px(double x) => x * ViewSize;
    /// <summary>
    /// SVG y grows downward, so z 0.25 maps to 270 px.
    /// </summary>
    private static double Py(double z) => (1 - z) * ViewSize;
}
