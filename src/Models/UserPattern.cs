/*
 * Records a user pattern: its id, display name, source file path, and outline as a polygon of X, Y
 * pairs.
 */
namespace DigitalClay3D.Models
{
    public sealed class UserPattern
    {
        public string Id { get; set; } = "";

        public string DisplayName { get; set; } = "";

        public string SourcePath { get; set; } = "";

        public (double X, double Y)[] Polygon { get; set; } = System.Array.Empty<(double X, double Y)>();
    }
}
