using System.Text.Json;
using DigitalClay3D.Models;

namespace DigitalClay3D.Services;

/// <summary>
/// Reads numbers and vectors out of JSON, falling back where a value is missing or not a number.
/// </summary>
public static class GeometryUtil
{
    /// <summary>
    /// An array of at least three numbers gives [x, y, z]; anything else gives the fallback.
    /// </summary>
    public static Vec3 Vec3Json(JsonElement element, Vec3 fallback)
    {
        if (element.ValueKind != JsonValueKind.Array || element.GetArrayLength() < 3
            || element.EnumerateArray().Take(3).Any(e => e.ValueKind != JsonValueKind.Number))
            return fallback;
        return new Vec3(element[0].GetDouble(), element[1].GetDouble(), element[2].GetDouble());
    }

    public static double GetDoubleOrDefault(JsonElement obj, string propertyName, double fallback) =>
        obj.ValueKind == JsonValueKind.Object && obj.TryGetProperty(propertyName, out var v) && v.ValueKind == JsonValueKind.Number
            ? v.GetDouble()
            : fallback;
}
