// Every function that the components call through IJSRuntime, by area.

// ── model panel ──
// Marks every element of the named slider group as active or inactive.
function slidersActivate(group, active) {
    document.querySelectorAll('[data-slider-group="' + group + '"]')
        .forEach(el => el.classList.toggle('active', !!active));
}

// Pattern previews: the canvases bound by id, and the last paints of each, so a canvas that
// Blazor re-creates is painted again when it is bound.
const permanenceCanvases = {};
const permanenceLastPaints = {};

function permanenceBind(canvasId) {
    permanenceCanvases[canvasId] = document.getElementById(canvasId);
    if (permanenceLastPaints[canvasId]) permanencePaint(canvasId, permanenceLastPaints[canvasId]);
}

// paints: [{ color, runs: [x, y, width, height, ...] }], drawn in order over a cleared canvas.
function permanencePaint(canvasId, paints) {
    permanenceLastPaints[canvasId] = paints;
    const canvas = permanenceCanvases[canvasId] || document.getElementById(canvasId);
    if (!canvas) return;
    const ctx = canvas.getContext('2d');
    ctx.clearRect(0, 0, canvas.width, canvas.height);
    for (const paint of paints) {
        ctx.fillStyle = paint.color;
        const r = paint.runs;
        for (let i = 0; i + 3 < r.length; i += 4) ctx.fillRect(r[i], r[i + 1], r[i + 2], r[i + 3]);
    }
}

// ── help viewer ──
// Escape closes the help viewer: set(ref) while it is open, clear() once it closes.
window.dc3dKeydown = (() => {
    let viewer = null;
    document.addEventListener('keydown', e => {
        if (e.key === 'Escape' && viewer) viewer.invokeMethodAsync('CloseOnEscape');
    });
    return {
        set(ref) { viewer = ref; },
        clear() { viewer = null; },
    };
})();

// ── editors ──
// ProfileEditor hands its reference to these on first render; they keep it.
for (const name of ['cdRotateSpin', 'cdRotateFlip', 'cdCullFilter'])
    window[name] = { ref: null, register(ref) { window[name].ref = ref; } };

// A press in an editor's canvas captures the pointer on the pressed element, so the moves and the
// release that ends a drag reach the editor even outside its SVG. Node fields keep the pointer.
document.addEventListener('pointerdown', e => {
    if (e.target.closest('.profile-canvas, .layer-canvas, .tge-canvas') && !e.target.closest('foreignObject'))
        e.target.setPointerCapture(e.pointerId);
});

// On-screen rect of an editor's SVG, as [left, top, width, height].
window.layerCanvasBinder = {
    getRect(id) {
        const r = document.getElementById(id).getBoundingClientRect();
        return [r.left, r.top, r.width, r.height];
    }
};

// ── texture graph ──
// The graph editor's split edge: dragging it reports the overlay's new width (percent of its
// container, docked right) to the component's [JSInvokable] SetSplitWidthPct.
window.TextureGraphEditor = {
    _state: null,
    attach(dotnetRef, svgId) {
        this.detach();
        const svg = document.getElementById(svgId);
        const overlay = svg && svg.closest('.tge-overlay');
        if (!overlay) return;
        let dragging = false;
        const down = e => {
            if (!e.target.closest('.tge-split-edge')) return;
            dragging = true;
            e.preventDefault();
        };
        const move = e => {
            if (!dragging) return;
            const r = overlay.parentElement.getBoundingClientRect();
            if (r.width > 0) dotnetRef.invokeMethodAsync('SetSplitWidthPct', (r.right - e.clientX) / r.width * 100);
        };
        const up = () => { dragging = false; };
        overlay.addEventListener('pointerdown', down);
        window.addEventListener('pointermove', move);
        window.addEventListener('pointerup', up);
        this._state = { overlay, down, move, up };
    },
    detach() {
        const s = this._state;
        if (!s) return;
        s.overlay.removeEventListener('pointerdown', s.down);
        window.removeEventListener('pointermove', s.move);
        window.removeEventListener('pointerup', s.up);
        this._state = null;
    },
};

