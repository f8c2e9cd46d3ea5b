/*
 * Immutable record pairing a label with a typed value, optionally marked as header.
 */
namespace DigitalClay3D.Components;

public sealed record DropdownItem<TValue>(string Label, TValue Value, bool IsHeader = false);
