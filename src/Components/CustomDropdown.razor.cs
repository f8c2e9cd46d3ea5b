using Microsoft.AspNetCore.Components;

namespace DigitalClay3D.Components;

/// <summary>
/// A generic urban-glass dropdown. Renders as a styled button that shows the current
/// selection (with optional icon) and a chevron; clicking the button opens a glass popover
/// list above it. Escape, click-outside, and item selection all close the popover.
/// </summary>
/// <typeparam name="TValue">The underlying value type of the dropdown.</typeparam>
public partial class CustomDropdown<TValue>
{
    [Parameter]
    public TValue? Value { get; set; }

    [Parameter]
    public EventCallback<TValue> ValueChanged { get; set; }

    [Parameter, EditorRequired]
    public IEnumerable<DropdownItem<TValue>> Items { get; set; } = Enumerable.Empty<DropdownItem<TValue>>();

    [Parameter]
    public string? TriggerClass { get; set; }

    [Parameter]
    public string? Title { get; set; }

    [Parameter]
    public bool Disabled { get; set; }

    private void Toggle()
    {
        // A disabled dropdown ignores clicks entirely, so it can neither open nor close through
        // the button.
        if (Disabled) return;
        // Clicking the button while the list is open closes it again without changing the
        // selection.
        _open = !_open;
    }

    private void Close() => _open = false;
}
