/*
 * Declares an empty PathSimulationService class with no members.
 */
namespace DigitalClay3D.Services;

public class PathSimulationService
{
}
