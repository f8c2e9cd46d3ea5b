/*
 * Declares an empty sealed class with only a parameterless constructor.
 */
using System.Collections.Concurrent;

namespace DigitalClay3D.Resources.Strings;

public sealed class SharedStrings
{
    public SharedStrings()
    {
    }
}
