using System;
using System.Collections.Generic;

namespace DigitalClay3D.Models
{
    /// <summary>
    /// Mutable settings bag for one vessel; every collection and settings object starts non-null,
    /// so a freshly constructed model can be read without null checks.
    /// </summary>
    public class CeramicModel
    {
        // Identification
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        public DateTime CreatedAt { get; set; }
        public DateTime ModifiedAt { get; set; }

        // Modeling parameters
        public ModelingMode Mode { get; set; } = ModelingMode.Revolution;
        public LoftingMode LoftingMode { get; set; } = LoftingMode.SingleObject;
        public double LoftSmoothness { get; set; } = 2.5;
        /// <summary>
        /// Height and Diameter are stored in centimetres, and scale factors multiply these base
        /// sizes rather than replace them.
        /// </summary>
        public double Height { get; set; } = 15; // cm
        public double Diameter { get; set; } = 10; // cm (at maximum)
        /// <summary>
        /// All scale factors default to 1.0, leaving the size unchanged; zero would collapse that
        /// axis.
        /// </summary>
        public double ScaleUniform { get; set; } = 1.0;
        public double ScaleX { get; set; } = 1.0;
        public double ScaleY { get; set; } = 1.0;
        public double ScaleZ { get; set; } = 1.0;
        /// <summary>
        /// Starts empty, so an empty profile is a valid state that readers must handle.
        /// </summary>
        public List<ProfilePoint> RevolutionProfile { get; set; } = new();

        public List<ProfilePoint> CrossSectionProfile { get; set; } = new();

        public ProfileMode ProfileShape { get; set; } = ProfileMode.Line;

        public double ChamferRadius { get; set; } = 0;

        // Loft mode
        public List<LoftSection> LoftSections { get; set; } = new();
        public double LoftContourRotate { get; set; } = 0;

        public bool LoftRandom { get; set; } = false;

        public List<DrawnCrossSection> DrawnLayers { get; set; } = new();

        public string IntelligentModelImagePath { get; set; } = "";

        public double BaseLayerOffset { get; set; } = 0;
        public double BaseLayerHeight { get; set; } = 0;
        /// <summary>
        /// Defaults to one base layer, while offset, height and ratio default to zero.
        /// </summary>
        public int BaseLayerCount { get; set; } = 1;
        public double BaseLayersRatio { get; set; } = 0;

        public bool ClosedSolid { get; set; } = false;
        /// <summary>
        /// Wall and floor thickness share the 0.8 cm default and the same unit as Height.
        /// </summary>
        public double WallThickness { get; set; } = 0.8;   // cm
        public double BottomThickness { get; set; } = 0.8; // cm
        public bool OpenTop { get; set; } = true;

        public List<PotteryMark> PotteryMarks { get; set; } = new();
        public double PotteryStampSnapStrength { get; set; } = 0;
        public TextureSettings Texture { get; set; } = new();
        public SurfaceEffectSettings SurfaceEffect { get; set; } = new();
        public PrintSimulationSettings PrintSimulation { get; set; } = new();

        public BuildPlate BuildPlate { get; set; } = new BuildPlate();

        public VisualizationMode ViewMode { get; set; } = VisualizationMode.Baseline;

        // Millimetre views of the centimetre sizes above.
        public double HeightMm { get => Height * 10; set => Height = value / 10; }
        public double DiameterMm { get => Diameter * 10; set => Diameter = value / 10; }
        public double WallThicknessMm { get => WallThickness * 10; set => WallThickness = value / 10; }
        public double BottomThicknessMm { get => BottomThickness * 10; set => BottomThickness = value / 10; }

        // Allowed ranges, in millimetres, for imported sizes.
        public const double HeightMinMm = 10, HeightMaxMm = 400;
        public const double RadiusMinMm = 10, RadiusMaxMm = 300;
        public const double LaunchHeightMinMm = 0, LaunchHeightMaxMm = 20;

        /// <summary>
        /// Nozzle height above the bed for the first layer, in millimetres.
        /// </summary>
        public double LaunchHeightMm { get; set; } = 0.2;

        /// <summary>
        /// The printer this design targets: one entry of the build-plate catalog.
        /// </summary>
        public BuildPlatePreset PrinterPreset { get; set; } = BuildPlatePresets.All[0];

        /// <summary>
        /// Snaps the build plate to the printer preset and keeps the vessel inside its volume.
        /// </summary>
        public void ApplyPrinterPreset()
        {
            BuildPlatePresets.ApplyTo(BuildPlate, PrinterPreset);
            HeightMm = Math.Min(HeightMm, PrinterPreset.HeightMm);
            DiameterMm = Math.Min(DiameterMm, PrinterPreset.Shape == BuildPlateShape.Round
                ? PrinterPreset.DiameterMm
                : Math.Min(PrinterPreset.WidthMm, PrinterPreset.DepthMm));
        }

        // Surface colour: the back-end material value and the front-end colour derived from it.
        public LMaterial? LMaterial { get; set; }
        public Rgb? Rgb { get; set; }

        public double Metallic { get; set; } = 0.0;
        public double Roughness { get; set; } = 0.8;
        public double BumpStrength { get; set; } = 1.0;

        /// <summary>
        /// Library category; null or empty means uncategorized.
        /// </summary>
        public string? TemplateCategory { get; set; }

        /// <summary>
        /// Null until an analysis has been stored for this model.
        /// </summary>
        public AnalysisResult? LastAnalysis { get; set; }

        /// <summary>
        /// Profiles the analysis reads, first non-null wins. ShapeProfile is RevolutionProfile itself in
        /// world units (one unit = RadiusMaxMm, so radii run 0..MaxRadius); Thrown and BlownObject are
        /// other outlines that, when set, take its place. UPoints is RevolutionProfile in millimetres.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore] public AxialRevolveProfile? Thrown { get; set; }
        [System.Text.Json.Serialization.JsonIgnore] public AxialRevolveProfile? ShapeProfile
            => Mode == ModelingMode.Revolution ? new AxialRevolveProfile(RevolutionProfile) : null;
        [System.Text.Json.Serialization.JsonIgnore] public AxialRevolveProfile? BlownObject { get; set; }
        [System.Text.Json.Serialization.JsonIgnore] public List<ProfilePoint> UPoints => RevolutionProfile;
        public const double MaxRadius = 1.0;
    }
}
