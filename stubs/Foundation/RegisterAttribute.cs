// Stand-in for Foundation.RegisterAttribute (Mac Catalyst / iOS): only records the Objective-C name.
namespace Foundation;

[AttributeUsage(AttributeTargets.Class)]
public sealed class RegisterAttribute(string name) : Attribute
{
    public string Name { get; } = name;
}
