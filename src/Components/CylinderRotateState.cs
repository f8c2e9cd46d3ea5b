using Microsoft.JSInterop;

namespace DigitalClay3D.Components;

/// <summary>
/// Holds the JS runtime for code that needs JS interop outside a component.
/// </summary>
public static class CylinderRotateState
{
    public static IJSRuntime? JSRuntime { get; set; }
}
