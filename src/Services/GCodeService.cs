namespace DigitalClay3D.Services;

/// <summary>
/// GCode generation service. Actual GCode generation happens in JS.
/// </summary>
public class GCodeService
{
}
