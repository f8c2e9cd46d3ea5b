/*
 * Holds a numeric range stepper's settings, a value with its min, max and step; Blazor assigns
 * most parameters through set-only properties that copy into private fields.
 */
using Microsoft.AspNetCore.Components;

namespace DigitalClay3D.Components;

public partial class RangeStepper : ComponentBase
{
    [Parameter] public double Value { set => _value = value; }
    [Parameter] public EventCallback<double> ValueChanged { set => _valueChanged = value; }

    [Parameter] public double Min  { set => _min = value; }
    [Parameter] public double Max  { set => _max = value; }
    [Parameter] public double Step { set => _step = value; }
    [Parameter] public EventCallback OnAfterChange { get; set; }
    [Parameter] public string Title { set => _title = value; }

    private double _value;
    private EventCallback<double> _valueChanged;
    private double _min;
    private double _max;
    /// <summary>
    /// Step stays 1 when the parent passes no Step, since the setter never runs.
    /// </summary>
    private double _step = 1;
    private string _title;
}
