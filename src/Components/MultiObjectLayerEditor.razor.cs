using DigitalClay3D.Models;
using DigitalClay3D.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

namespace DigitalClay3D.Components;

/// <summary>
/// Editor for one layer's primitives. A drag is active only while draggingIndex &gt;= 0 and
/// dragKind is not None; both are set together when a resize starts.
/// </summary>
public class MultiObjectLayerEditor : ComponentBase
{
    // The authoring canvas is a fixed 360x360 pixel viewBox.
    private const double ViewSize = 360;
    private readonly string svgElementId = "layer-multi-canvas-" + Guid.NewGuid().ToString("N");
    private double rectLeft, rectTop, rectWidth, rectHeight;
    private bool rectCached;

    private int selectedIndex;
    private int draggingIndex = -1;
    private double dragOffsetX, dragOffsetZ;
    private DragKind dragKind = DragKind.None;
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

    private void OnCanvasMove(PointerEventArgs e)
    {
        if (draggingIndex < 0 || dragKind == DragKind.None) return;
        var pt = AddPatternModal.Vm.LayerClientToSketch(e.ClientX, e.ClientY, rectLeft, rectTop, rectWidth, rectHeight);
        var p = Layer.Primitives[draggingIndex];
        switch (dragKind)
        {
            case DragKind.Move:
                // Move clamps the primitive's position into the sketch rectangle. When the sketch
                // has no width (or height), that axis is left where it was instead of clamping
                // into an empty range.
                p.Position.X = Layer.Sketch.Width > 0 ? Math.Clamp(pt.X - dragOffsetX, Layer.Sketch.X, Layer.Sketch.X + Layer.Sketch.Width) : p.Position.X;
                p.Position.Z = Layer.Sketch.Height > 0 ? Math.Clamp(pt.Z - dragOffsetZ, Layer.Sketch.Y, Layer.Sketch.Y + Layer.Sketch.Height) : p.Position.Z;
                break;
            case DragKind.ResizeNE: case DragKind.ResizeNW: case DragKind.ResizeSE: case DragKind.ResizeSW:
            {
                var shape = p.Shape;
                // Each axis can shrink by at most half its current size per pointer event. For
                // example, a width of 40 can drop no lower than 20 on this move.
                double halfExtent = shape.Width / 2;
                if (dragKind == DragKind.ResizeNE || dragKind == DragKind.ResizeSE)
                    shape.Width = Math.Max(halfExtent, dragStartW + pt.X - dragStartX);
                else
                    shape.Width = Math.Max(halfExtent, dragStartW + dragStartX - pt.X);

                halfExtent = shape.Height / 2;
                // NE and NW grow height as the pointer's Z increases past the start; SE and SW
                // grow it as Z decreases.
                if (dragKind == DragKind.ResizeNE || dragKind == DragKind.ResizeNW)
                    shape.Height = Math.Max(halfExtent, dragStartH + pt.Z - dragStartZ);
                else
                    shape.Height = Math.Max(halfExtent, dragStartH + dragStartZ - pt.Z);

                // The final size is capped to the sketch dimensions, so a shape can never be
                // larger than the sketch area.
                shape.Width = Math.Clamp(shape.Width, 0, Layer.Sketch.Width);
                shape.Height = Math.Clamp(shape.Height, 0, Layer.Sketch.Height);
                // Shape is written back after editing, so a copied value would still update the
                // primitive.
                p.Shape = shape;
                break;
            }
        }
        StateHasChanged();
    }

    private async Task BeginResize(int index, ResizeCorner corner, PointerEventArgs e)
    {
        SelectedIndex = index;
        draggingIndex = index;
        dragKind = corner switch
        {
            ResizeCorner.NE => DragKind.ResizeNE,
            ResizeCorner.NW => DragKind.ResizeNW,
            ResizeCorner.SE => DragKind.ResizeSE,
            _ => DragKind.ResizeSW
        };
        var shape = Layer.Primitives[index].Shape;
        dragStartW = shape.Width; dragStartH = shape.Height;
        // The pointer is converted using the rect cached from an earlier call; the fresh rect
        // below only applies to later moves.
        var pt = AddPatternModal.Vm.LayerClientToSketch(e.ClientX, e.ClientY, rectLeft, rectTop, rectWidth, rectHeight);
        dragStartX = pt.X; dragStartZ = pt.Z;
        // getRect is read as [left, top, width, height] in that order.
        var rect = await JS.InvokeAsync<double[]>("layerCanvasBinder.getRect", svgElementId);
        rectLeft = rect[0]; rectTop = rect[1]; rectWidth = rect[2]; rectHeight = rect[3]; rectCached = true;
    }
}
