/*
 * Code-behind for a Blazor editor that draws a texture node graph in SVG. It builds an EditorGraph
 * from the initial JSON and lets the user add nodes, drag them, wire outputs to inputs, set
 * numbers, choices and the root node, and pan or zoom the canvas. Most edits serialize the graph
 * with ToJson and send it through the live-preview callback, and Done sends it through the
 * completion callback. After the first render a script object is attached with a reference to this
 * component, so it can call SetSplitWidthPct, and Dispose detaches it. Mouse positions become
 * content coordinates through cached SVG bounds, pan and zoom.
 */
using DigitalClay3D.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace DigitalClay3D.Components
{
  public partial class TextureGraphEditor : ComponentBase, IDisposable
  {
    /// <summary>
    /// Parameters are write-only and are kept in these fields; the initial JSON is read only once,
    /// in OnInitialized.
    /// </summary>
    private string _initialJson;
    private EventCallback<string> _onComplete;
    private EventCallback _onCanceled;
    private EventCallback<string> _onLivePreview;
    private EventCallback<(bool Collapsed, double WidthPct)> _onLayoutChanged;
    [Parameter]
    public string InitialJson { set { _initialJson = value; } }
    [Parameter]
    public EventCallback<string> OnComplete { set { _onComplete = value; } }
    [Parameter]
    public EventCallback OnCanceled { set { _onCanceled = value; } }
    [Parameter]
    public EventCallback<string> OnLivePreview { set { _onLivePreview = value; } }
    [Parameter]
    public EventCallback<(bool Collapsed, double WidthPct)> OnLayoutChanged { set { _onLayoutChanged = value; } }

    // ── Left rail categories ──
    private static readonly string[] NodeCategories = new[] { "Source", "Combine", "Transform", "Curve" };

    /// <summary>
    /// Replaced in OnInitialized by the graph parsed from the initial JSON.
    /// </summary>
    private EditorGraph _graph = new EditorGraph();
    private string _selectedNodeId = null;
    /// <summary>
    /// Id of the node whose output socket was clicked, waiting for an input socket click to
    /// complete the wire.
    /// </summary>
    private string _pendingWire = null;
    private string _loadPresetKey = "";
    private double _mouseX = 0, _mouseY = 0;

    // ── Node dragging ──
    private bool _draggingNode = false;
    private string _dragNodeId = null;
    private double _dragOffsetX = 0, _dragOffsetY = 0;

    // ── Element IDs / SVG geometry ──
    private readonly string svgElementId;
    private double _rectLeft = 0, _rectTop = 0, _rectWidth = 0, _rectHeight = 0;
    private bool _rectCached = false;

    // ── Pan & zoom (canvas-only) ──
    private double _zoom = 1, _panX = 0, _panY = 0;

    // ── Panning ──
    private bool _panning = false, _panMoved = false;
    private double _panStartX = 0, _panStartY = 0, _panStartPanX = 0, _panStartPanY = 0;

    // SVG node geometry
    private const int NodeWidth = 280, NodeHeaderH = 32, SocketRowH = 26;

    /// <summary>
    /// The translate sits outside the scale, so pan is in screen pixels and zoom scales only the
    /// content; ScreenToContent undoes both.
    /// </summary>
    private string CanvasTransform => $"translate({_panX},{_panY}) scale({_zoom})";
    private const int InputSocketR = 8, OutputSocketR = 9;

    // ── Mode / split ──
    private const int NodeMinHeight = 90;

    public enum Mode { Split, Fullscreen }
    private Mode _mode = Mode.Split;
    private double _splitWidthPct = 38; // overlay width % in split mode
    private DotNetObjectReference<TextureGraphEditor> _selfRef;
    private IJSRuntime _js;
    string OverlayClass => "tge-overlay" + (_mode == Mode.Split ? " tge-split" : " tge-fullscreen");
    string OverlayStyle => _mode == Mode.Split ? $"width: {_splitWidthPct}%;" : "";

    [JSInvokable]
    public void SetSplitWidthPct(double pct)
    {
      // Clamped to 15..85, so a reported 90 becomes 85.
      _splitWidthPct = Math.Max(15, Math.Min(85, pct));
      // Not awaited; the first tuple value is true while in split mode.
      _ = _onLayoutChanged.InvokeAsync((_mode == Mode.Split, _splitWidthPct));
      StateHasChanged();
    }

    public void Dispose()
    {
      _ = _js.InvokeVoidAsync("TextureGraphEditor.detach");
      _selfRef?.Dispose();
    }

    protected override void OnInitialized()
    {
      _selfRef = DotNetObjectReference.Create(this);
      _graph = EditorGraph.FromJson(_initialJson);
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
      // Lets a drag of the split edge report the new width through SetSplitWidthPct.
      if (!firstRender) return;
      await _js.InvokeVoidAsync("TextureGraphEditor.attach", _selfRef, svgElementId);
      await CacheRect();
      // The host learns the layout the editor opens in.
      await _onLayoutChanged.InvokeAsync((_mode == Mode.Split, _splitWidthPct));
    }

    /// <summary>
    /// Example: clientX 500, rect left 100, pan 50, zoom 2 gives (500 - 100 - 50) / 2 = 175.
    /// </summary>
    private (double X, double Y) ScreenToContent(double clientX, double clientY)
      => ((clientX - _rectLeft - _panX) / _zoom, (clientY - _rectTop - _panY) / _zoom);

    // Reads the SVG's screen bounds between gestures (never during one, as a drag's grab offset was
    // measured from them); ScreenToContent measures from them.
    private async Task CacheRect()
    {
      if (_rectCached) return;
      var r = await _js.InvokeAsync<double[]>("layerCanvasBinder.getRect", svgElementId);
      // Bounds change only when four numbers come back; otherwise the old ones stay, yet the cache
      // is still marked valid.
      if (r is { Length: 4 }) (_rectLeft, _rectTop, _rectWidth, _rectHeight) = (r[0], r[1], r[2], r[3]);
      _rectCached = true;
    }

    // ── Mouse move / up (node drag + pan) ──

    private void OnMouseMove(MouseEventArgs e)
    {
      if (_draggingNode)
      {
        // Find returns null when no node has the dragged id, and the move is then ignored.
        if (_dragNodeId != null && _graph.Nodes.Find(x => x.Id == _dragNodeId) is { } n)
        {
          // Convert screen mouse → content coords: un-apply pan offset and divide by zoom
          var (cx, cy) = ScreenToContent(e.ClientX, e.ClientY);
          // Subtracting the grab offset keeps the node's grabbed point under the cursor.
          n.X = cx - _dragOffsetX;
          n.Y = cy - _dragOffsetY;
        }
      }
      else if (_panning)
      {
        _panMoved = true;

        // Pan follows raw pixel movement from the gesture start, undivided by zoom, because
        // translate is applied before scaling.
        _panX = _panStartPanX + (e.ClientX - _panStartX);
        _panY = _panStartPanY + (e.ClientY - _panStartY);
      }
    }

    private async Task OnMouseUp(MouseEventArgs e)
    {
      // Read before the reset so a preview is sent only after a node drag, not after a pan.
      var dragged = _draggingNode;
      _draggingNode = false;
      _dragNodeId = null;
      _panning = false;
      // Invalidates the cached SVG bounds after a drag, pan or zoom and re-reads them here, between
      // gestures.
      _rectCached = false;
      await CacheRect();
      if (dragged) await LivePreview();
    }

    // ── Zoom ──
    private void OnCanvasContextMenu(MouseEventArgs e) => OnZoomIn();
    /// <summary>
    /// Each step multiplies by 1.25 up to 4; zoom out divides down to 0.2; starting from 1, six
    /// steps in give 3.81 and the seventh is capped at 4.
    /// </summary>
    private void OnZoomIn() { _zoom = Math.Min(4, _zoom * 1.25); _rectCached = false; }
    private void OnZoomOut() { _zoom = Math.Max(0.2, _zoom / 1.25); _rectCached = false; }
    private void OnZoomReset() { _zoom = 1; _panX = 0; _panY = 0; _rectCached = false; }

    // ── Wiring ──

    private void OnCanvasClick() { _pendingWire = null; _selectedNodeId = null; }

    private async Task OnInputSocketClick(EditorNode n, string socket)
    {
      // Does nothing when no wire is pending or when the output and input belong to the same node.
      if (string.IsNullOrEmpty(_pendingWire) || _pendingWire == n.Id) return;
      // Keyed by the SockHex form of the socket name; an existing connection on that socket is
      // overwritten.
      n.Connections[TextureGraphIo.SockHex(socket)] = _pendingWire;
      _pendingWire = null;
      await LivePreview();
    }

    private void OnNodeMouseDown(MouseEventArgs e, EditorNode n)
    {
      // The grab offset is stored in content units, which OnMouseMove subtracts from later
      // positions.
      var (cx, cy) = ScreenToContent(e.ClientX, e.ClientY);
      (_draggingNode, _dragNodeId, _dragOffsetX, _dragOffsetY, _selectedNodeId) = (true, n.Id, cx - n.X, cy - n.Y, n.Id);
    }

    private void OnCanvasMouseDown(MouseEventArgs e)
    {
      (_panning, _panMoved, _panStartX, _panStartY, _panStartPanX, _panStartPanY) = (true, false, e.ClientX, e.ClientY, _panX, _panY);
    }

    // ── Editing ──

    private async Task AddNode(NodeTypeDef def)
    {
      // The id is "n" plus the first eight hex digits of a GUID. The node appears 40 screen pixels
      // inside the visible top-left corner, shifted down 30 units per existing node modulo 8, so
      // the ninth node lands where the first did.
      var n = new EditorNode { Id = $"n{Guid.NewGuid():N}"[..9], TypeKey = def.Key, X = (40 - _panX) / _zoom, Y = (40 - _panY) / _zoom + 30 * (_graph.Nodes.Count % 8) };
      foreach (var p in def.Numbers) n.Numbers[p.Key] = new NodeNumber { Value = p.Default };
      foreach (var c in def.Choices) n.Choices[c.Key] = c.Default;
      _graph.Nodes.Add(n);
      // The first node added becomes the root.
      if (_graph.Nodes.Count == 1) _graph.RootNodeId = n.Id;
      _selectedNodeId = n.Id;
      await LivePreview();
    }

    private async Task SetNumber(EditorNode n, string key, object? value)
    {
      // Parsed with the invariant culture; text that fails to parse leaves the old value and sends
      // no preview.
      if (!double.TryParse(value?.ToString(), System.Globalization.CultureInfo.InvariantCulture, out var v)) return;
      n.Numbers[key] = new NodeNumber { Value = v };
      await LivePreview();
    }

    /// <summary>
    /// A null value is stored as an empty string.
    /// </summary>
    private async Task SetChoice(EditorNode n, string key, object? value) { n.Choices[key] = value?.ToString() ?? ""; await LivePreview(); }

    private async Task SetRoot(EditorNode n) { _graph.RootNodeId = n.Id; await LivePreview(); }

    private Task LivePreview() => _onLivePreview.InvokeAsync(_graph.ToJson());

    private Task OnDone() => _onComplete.InvokeAsync(_graph.ToJson());

    private Task OnCancel() => _onCanceled.InvokeAsync();

    private Task SetMode(Mode mode)
    {
      _mode = mode;
      return _onLayoutChanged.InvokeAsync((_mode == Mode.Split, _splitWidthPct));
    }

    /// <summary>
    /// Clicking an output makes that node the wire source and selects it, replacing any pending
    /// source.
    /// </summary>
    private void OnOutputSocketClick(EditorNode n)
    {
      if (string.IsNullOrEmpty(_pendingWire))
      {
        _pendingWire = n.Id;
        _selectedNodeId = n.Id;
      }
      else { _pendingWire = n.Id; _selectedNodeId = n.Id; }
    }

    [Inject]
    private IJSRuntime JS { set => _js = value; }

    public TextureGraphEditor()
    {
      // A per-instance id lets several editors on one page be told apart by the script calls that
      // take it.
      svgElementId = $"tge-svg-{Guid.NewGuid():N}";
    }
  }
}
