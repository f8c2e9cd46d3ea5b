/*
 * Holds one loft cross-section: its outline points, where it sits as a height fraction, and a
 * bitmap path.
 */
using System.Collections.Generic;

namespace DigitalClay3D.Models
{
    public class LoftSection
    {
        public double HeightRatio { get; set; } // 0.0 to 1.0 vertical height
        public List<ProfilePoint> Points { get; set; } = new List<ProfilePoint>();
        public string BmpFilePath { get; set; } = "";
    }
}
