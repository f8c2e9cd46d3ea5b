/*
 * Paints a preview of a 1D or 2D background texture onto a canvas through JS interop. On first
 * render it binds the canvas; after that, each render compares the current type, shaded flag and
 * cell count with the values last painted and repaints only on a change. To repaint,
 * PatternPreviewRenderer generates pixel paints, and the result is sent to permanencePaint. Type1D
 * is checked before Type2D, so if both were set only the 1D pattern would be drawn. Size is not
 * part of the change test, so changing it alone does not repaint.
 */
using DigitalClay3D.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Mode = DigitalClay3D.Rendering.PatternPreviewRenderer.Mode;

namespace DigitalClay3D.Components;

/// <summary>
/// Read-only render of a layer's background pattern onto a canvas. The pattern is drawn at a
/// fixed size and only repainted when its settings change.
/// </summary>
public partial class PatternPreview : ComponentBase
{
    /// <summary>Exactly one of these is set -- they target different background kinds (1D
    /// vs. 2D) and aren't interchangeable.</summary>
    [Parameter] public Texture1DType? Type1D { get; set; }
    [Parameter] public Texture2DType? Type2D { get; set; }

    /// <summary>The fixed render resolution.</summary>
    [Parameter] public int Size { get; set; } = 512;
    /// <summary>
    /// Passed to the renderer and compared with a 1e-6 tolerance when deciding whether to repaint.
    /// </summary>
    [Parameter] public double Cells { get; set; } = 1;
    [Parameter] public bool Shaded { get; set; }

    /// <summary>Per-instance ID so several previews can coexist in the same DOM without
    /// element-ID collisions.</summary>
    private string canvasId = "pattern-preview-" + Guid.NewGuid().ToString("N");
    /// <summary>
    /// Values from the last paint, used by the change test in OnAfterRenderAsync.
    /// </summary>
    private Texture1DType? _lastType1D;
    private Texture2DType? _lastType2D;
    private bool _lastShaded;
    private double _lastCells;
    [Inject] private IJSRuntime JS { get; set; } = null!;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        Texture1DType? type1D = Type1D;
        Texture2DType? type2D = Type2D;
        int size = Size;
        double cells = Cells;
        bool shaded = Shaded;

        // Only re-render when something actually changed, so unrelated re-renders don't
        // repaint a pattern that's still exactly the same.
        bool changed = true;
        if (firstRender)
        {
            // The first render binds the canvas and always paints, since changed starts true.
            await JS.InvokeVoidAsync("permanenceBind", canvasId);
        }
        else
        {
            // The tuples compare element by element, and two null enums count as equal; a Cells
            // change from 1.0 to 1.0000001 stays under the tolerance and does not repaint.
            changed = (type1D, type2D, shaded) != (_lastType1D, _lastType2D, _lastShaded)
                || Math.Abs(cells - _lastCells) > 1e-6;
        }

        if (!changed)
            return;

        // Recorded before the paint is awaited.
        _lastType1D = type1D;
        _lastType2D = type2D;
        _lastShaded = shaded;
        _lastCells = cells;

        // 1D takes precedence over 2D.
        if (type1D is Texture1DType t1)
        {
            await Render1DAsync(t1, size, cells, shaded);
            return;
        }

        if (type2D is Texture2DType t2)
            await Render2DAsync(t2, size, cells, shaded);
    }

    private async Task Render1DAsync(Texture1DType type1D, int size, double cells, bool shaded)
    {
        // Any 1D type not listed falls back to the MultiplyPeak mode.
        Mode modelMode = type1D switch
        {
            Texture1DType.MultiplyPeak => Mode.MultiplyPeak,
            Texture1DType.GlazePeak => Mode.GlazePeak,
            Texture1DType.GlazeWave => Mode.GlazeWave,
            _ => Mode.MultiplyPeak,
        };
        // The generated paints are converted by PaintsForJs into the form passed across JS
        // interop.
        Rendering.CanvasInterop.PixelPaint[] paints = Rendering.PatternPreviewRenderer.Generate1D(
            modelMode, size, cells, shaded);
        await JS.InvokeVoidAsync(
            "permanencePaint",
            canvasId,
            Rendering.PatternPreviewRenderer.PaintsForJs(paints));
    }

    private async Task Render2DAsync(Texture2DType type2D, int size, double cells, bool shaded)
    {
        // 2D kinds not listed here paint nothing.
        switch (type2D)
        {
            // These seven kinds share the single-colour stripe generator, which returns a fill and
            // an optional stroke.
            case Texture2DType.FineDiagonal:
            case Texture2DType.Diagonal:
            case Texture2DType.Horizontal:
            case Texture2DType.Vertical:
            case Texture2DType.Checkerboard:
            case Texture2DType.XMesh:
            case Texture2DType.CrossSectional:
            {
                (Rendering.CanvasInterop.PixelPaint fill, Rendering.CanvasInterop.PixelPaint? stroke) =
                    Rendering.PatternPreviewRenderer.Generate2DSingleColorStripes(type2D, size, cells, shaded);
                await JS.InvokeVoidAsync(
                    "permanencePaint",
                    canvasId,
                    Rendering.PatternPreviewRenderer.PaintsForJs(fill, stroke));
                break;
            }
            // Islands uses its own generator, which returns an array of paints like the 1D path.
            case Texture2DType.Islands:
            {
                Rendering.CanvasInterop.PixelPaint[] paints =
                    Rendering.PatternPreviewRenderer.GenerateIslands(size, cells, shaded);
                await JS.InvokeVoidAsync(
                    "permanencePaint",
                    canvasId,
                    Rendering.PatternPreviewRenderer.PaintsForJs(paints));
                break;
            }
        }
    }
}
