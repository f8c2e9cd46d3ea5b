/*
 * Declares the service with a private enum naming four shape kinds.
 */
using DigitalClay3D.Models;

namespace DigitalClay3D.Services;

public class TextureService
{
    private enum ShapeKind { Bump, Spike, FlatTop, Pyramid }
}
