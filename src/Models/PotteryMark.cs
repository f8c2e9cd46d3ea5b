/*
 * Describes one pottery mark on the surface: where it sits (angle Theta and HeightRatio), its
 * radius, depth and falloff, the tool shape, blade orientation, punch pattern and rotation, and an
 * optional pattern id that may be null.
 */
namespace DigitalClay3D.Models
{
    public class PotteryMark
    {
        public PotteryMarkType Type { get; set; } = PotteryMarkType.Relief;
        public double Theta { get; set; } = 0.0;
        public double HeightRatio { get; set; } = 0.5;
        public double Radius { get; set; } = 4.0;
        public double Depth { get; set; } = 1.0;
        public double Falloff { get; set; } = 0.6;
        public PotteryToolShape Shape { get; set; } = PotteryToolShape.Round;
        public BladeOrientation Orientation { get; set; } = BladeOrientation.Angled;
        public PunchPattern Punch { get; set; } = PunchPattern.None;
        public double RotationDeg { get; set; } = 0.0;
        public string? PatternId { get; set; }
    }
}
