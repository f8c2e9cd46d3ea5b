using System;
using System.Collections.Generic;

namespace DigitalClay3D.Models
{
    /// <summary>
    /// 长板纹理设置（整合 BugClay1D + 2D 纹理面板 + 花纹组高级设置）
    /// </summary>
    public class TextureSettings
    {
        /// <summary>
        /// The default None means a new instance applies no texture until a dimension is chosen,
        /// even though the 1D and 2D types below already hold defaults.
        /// </summary>
        public TextureDimension Dimension { get; set; } = TextureDimension.None;

        // ===== 1D =====
        public Texture1DType Type1D { get; set; } = Texture1DType.SmoothSymmetric;

        // ===== 2D =====
        public Texture2DType Type2D { get; set; } = Texture2DType.Contour;
        /// <summary>
        /// Direction selects the axis a 2D pattern runs along; the 1D settings do not use it.
        /// </summary>
        public PatternDirection Direction { get; set; } = PatternDirection.Horizontal;

        // 通用参数
        public double TextureAmplitude { get; set; } = 2.5;   // 纹理振幅（mm）
        public double ContourGap { get; set; } = 0.6;         // 纹路间距（mm）
        public int SpacingLayer { get; set; } = 0;             // 纹路间距（层数手动微调）
        public int TextureLayer { get; set; } = 3;             // 纹理层（第几层应用纹理）

        public double RowPatternSize { get; set; } = 6.0;       // 行花纹大小（mm）
        public double ColumnPatternSize { get; set; } = 6.0;    // 列花纹大小（mm）
        /// <summary>
        /// The group is meant to range from 1 to 5, but the setter does not clamp the value.
        /// </summary>
        public int RotateGroup { get; set; } = 2;               // 旋转位置组（1-5，2=左右不对称）
        public double RotateAngle { get; set; } = 90;           // 旋转角度（度）
        public double RotateEffect { get; set; } = 0.35;        // 旋转效果（相邻组补偿）

        // 纹理作用范围（作用于全长板还是第几层）
        public double TextureScopeStart { get; set; } = 0;     // %
        /// <summary>
        /// Start and end are percentages of the slab length, 0 to 100, unlike TextureBand and the
        /// boundaries, which are in millimetres.
        /// </summary>
        public double TextureScopeEnd { get; set; } = 100;     // %
        public bool ScopeFadeStart { get; set; } = false;
        public bool ScopeFadeEnd { get; set; } = false;
        /// <summary>
        /// Fade length is in millimetres and is used only when ScopeFadeStart or ScopeFadeEnd is
        /// set.
        /// </summary>
        public double ScopeFadeMm { get; set; } = 5.0;         // 渐淡范围（mm）

        // ===== 2D 新增 =====
        /// <summary>纹理位置多段列表（可叠加 N 段，每段有独立范围和渐变）</summary>
        public List<TextureBand> ExtraBands { get; set; } = new();

        // ===== 2D 特有 =====
        public bool DoubleDeck { get; set; } = true;            // 双叠
        public bool Inverted { get; set; } = false;             // 反位

        /// <summary>
        /// 翻转 sin/cos 的正负方向，让失败纹理的脊沿反向涂抹。
        /// </summary>
        public bool SymmetricDisplacement { get; set; } = false; // 对称展开纹理

        /// <summary>
        /// 整体纹理缩放倍率（1.0 = 不变，0.5 = 大纹，2.0 = 小纹）。
        /// 影响 base 场和 Noise 缩放的所有频率。
        /// </summary>
        public double UvScale { get; set; } = 1.0;

        /// <summary>
        /// U 方向偏移（0-1，按 UvScale 量纲）。
        /// </summary>
        public double UvOffsetU { get; set; } = 0.0;

        /// <summary>
        /// V 方向偏移（0-1）。
        /// </summary>
        public double UvOffsetV { get; set; } = 0.0;

        /// <summary>
        /// 纹理本身的旋转角（度）——和 RotateDegree 不同（那是 Op12 相邻组旋转）。
        /// </summary>
        public double UvRotationDeg { get; set; } = 0.0;

        public bool CrossArrangement { get; set; } = false;     // 交叉排列（波浪类型）

        public ContourDesignType ContourDesign { get; set; } = ContourDesignType.Origin;

        /// <summary>
        /// 左边界（mm）：0 = 板材最左端。
        /// 当 LeftBoundary > 0 时，从该位置开始应用纹理（左侧保持平整）。
        /// </summary>
        public double LeftBoundary { get; set; } = 0;

        /// <summary>
        /// 右边界（mm）：0 = 板材最右端。
        /// 当 RightBoundary > 0 时，纹理只应用到该位置（右侧保持平整）。
        /// </summary>
        public double RightBoundary { get; set; } = 0;

        /// <summary>
        /// 相邻位置挤压角度（°）——CG 委婉度，叠加批次的令牌，
        /// 让每次生成都有微小变化。
        /// </summary>
        public double RotateDegree { get; set; } = 0;

        /// <summary>
        /// 相邻位置挤压振幅（mm）——CG 委婉度，叠加批次的令牌。
        /// </summary>
        public double RotateAmplitude { get; set; } = 0;

        /// <summary>
        /// 会影响相邻位置最终压低挤压的深度（mm）。
        /// </summary>
        public double PatternSparse { get; set; } = 0;    // 花纹稀疏(mm)

        /// <summary>
        /// Sharpness is meant to range from 0 to 1, but the setter does not clamp the value.
        /// </summary>
        public double Sharpness { get; set; } = 0;         // 锐度(0-1) — 纹理块边缘陡峭程度

        /// <summary>
        /// 纹理平滑度（0-1）：控制纹理周期性顺滑的全局权重。
        /// 0 = 纯噪声纹理（无周期性），1 = 纯周期性纹理（无噪声）。
        /// 适用于所有Dims 2D 生成器（噪声驱动的都生效）。
        /// </summary>
        public double Smoothing { get; set; } = 0.5;       // 平滑度(0-1) — 周期性顺滑的全局权重

        /// <summary>
        /// 纹理抖动（0-1）：噪声场的 2D 随机抖动强度。
        /// 左右上下随机漂移，打破纹理的规则感。
        /// 适用于所有噪声驱动的 Dims 2D 生成器。
        /// </summary>
        public double Jitter { get; set; } = 0.3;

        /// <summary>
        /// 方格旋转角（度，-45~45）：让每个 cell 的分割方向随机旋转 ±角度。
        /// 不规则纹理类型（ChaosTexture/NatureSim/Watercolor/Mineral/NaturalFlow）生效。
        /// </summary>
        public double CellRotationDeg { get; set; } = 0;

        // ===== 2D 方格位置控制（cell 中心分离）=====
        /// <summary>
        /// cell 位置间距（mm，X 方向）：让每个方格的"中心点"沿 X 平移。
        /// 0 = 不偏移；正值 = 右移。
        /// </summary>
        public double SpacingMmX { get; set; } = 0;

        /// <summary>
        /// cell 位置间距（mm，Y 方向）：y 方向相同。
        /// </summary>
        public double SpacingMmY { get; set; } = 0;

        
        /// <summary>
        /// Mask is optional; a null Mask and MaskEnabled are separate settings, so any consumer
        /// must check both before reading pixel data.
        /// </summary>
        public TextureMask? Mask { get; set; } = null;
        public bool MaskEnabled { get; set; } = false;
        
        /// <summary>
        /// The graph is kept as a raw JSON string; null means no user graph.
        /// </summary>
        public string? UserGraphJson { get; set; } = null;

        /// <summary>
        /// The stock sketch a bump grid is laid over. An empty sketch has no span, so bump grids stay flat.
        /// </summary>
        public StockSketch CurrentStockSketch { get; set; } = new();

        /// <summary>Gear tier 0..3 (1, 3, 5 or 7 times), lowering the smallest base radius a bump grid uses.</summary>
        public int GearModeIndex { get; set; } = 0;

        /// <summary>A <c>VerticalBoundaryPolicy</c> (Services) as its index: 0 = Wrap, 1 = IgnoreSeam.</summary>
        public int VerticalBoundaryPolicyIndex { get; set; } = 0;

        /// <summary>Turns the stock sketch's brick seams around the cylinder axis (radians).</summary>
        public double CylinderAxisRotationRadians { get; set; } = 0;

        /// <summary>Whether a grid step (cells around or up) makes a grid at all.</summary>
        public bool GridStepGreaterThanZero(double z) => z > 0;

        /// <summary>
        /// Unwrapped noise around the circumference spans UMarkers + CandyCanes units per unit of
        /// frequency, so Frequency counts features around as the wrapped noise does.
        /// </summary>
        public const double UMarkers = 1.0;
        public const double CandyCanes = 0.0;
    }

    /// <summary>
    /// 纹理位置段——描述一段纹理作用范围（mm 单位，绝对坐标）。
    /// 改为 double mm 字段（去掉原 double% 模式）。
    /// </summary>
    public class TextureBand
    {
        /// <summary>
        /// Start and End are absolute millimetre positions on the slab, not percentages of its
        /// length.
        /// </summary>
        public double Start { get; set; }   // 起始位置（mm）
        public double End { get; set; }     // 结束位置（mm）
        public bool FadeStart { get; set; }
        public bool FadeEnd { get; set; }
        /// <summary>
        /// Fade length is in millimetres and is used only when FadeStart or FadeEnd is true; it
        /// defaults to 5 mm, matching ScopeFadeMm.
        /// </summary>
        public double FadeMm { get; set; } = 5.0;  // 渐淡范围（mm）
    }

    /// <summary>
    /// 打印行为仿真设置
    /// </summary>
    public class PrintSimulationSettings
    {
        /// <summary>
        /// Lengths in this class are in millimetres unless a comment says otherwise.
        /// </summary>
        public double LayerHeight { get; set; } = 2.0;       // 每层高度（mm）
        public double ClayDiameter { get; set; } = 1.5;       // 黏土挤出直径（mm）
        public double ClayDensity { get; set; } = 1.2;        // 黏土密度系数（越高姿变越大）
        public double DroopCoefficient { get; set; } = 0.5;    // 重力下垂系数
        public double GravityScale { get; set; } = 0.8;        // 重力衰减系数
        public double EdgeDropFactor { get; set; } = 0.7;      // 边缘自然下落系数
        public double EdgePullbackFactor { get; set; } = 0.3;  // 内缘回拉系数
        public double SettleBiasFactor { get; set; } = 0.6;    // 纹理塑形向下偏置系数
        /// <summary>
        /// The window counts neighbouring contours used for droop smoothing.
        /// </summary>
        public int DroopSmoothingWindow { get; set; } = 3;     // 相邻轮廓下垂平滑窗口
        public double PerCellJitter { get; set; } = 0.1;       // per-cell 微自混
        /// <summary>
        /// This sets how many simulation steps make up one revolution; larger values give a finer
        /// path at a higher cost.
        /// </summary>
        public int StepsPerRevolution { get; set; } = 30;      // 每圈步数（旋转步数调节）
        public bool SimulateDrooping { get; set; } = false;
        public bool ShowIdealPath { get; set; } = false;
        /// <summary>
        /// The colour is a hex string in #RRGGBB form.
        /// </summary>
        public string ClayColorHex { get; set; } = "#8B4513";  // 黏土颜色
        public bool TubeMode { get; set; } = false;            // 管状渲染模式
        /// <summary>
        /// A value of 0 applies no edge flattening.
        /// </summary>
        public double FlattenPerMm { get; set; } = 0;           // 边缘压扁 mm/mm 比例

        // ===== 弹簧-阻尼-重力物理模拟模式 =====
        /// <summary>
        /// 启用物理模拟模式（true）或关闭（false）。
        /// 物理模式：每根挤出条上的一个"点"受弹力(向上) + 阻尼 + 重力(向下) 共同作用。
        /// 深度大 → 弹力/阻尼大 + 重力小 → 上浮
        /// 深度小 → 弹力/阻尼小 → 重力主导 → 掉落（超出 UiHeight 的边角）
        /// UI 上"自然 vs 物理"开关（CheckBoxTrueOff）。
        /// </summary>
        public bool UsePhysicsSim { get; set; } = false;

        /// <summary>
        /// 弹簧刚度 k（N/m 量纲；F = -k × 偏差）。
        /// 每根挤出条上的每个点都被这个弹力作用（弹向理想位置）。
        /// 典型 100-5000。
        /// </summary>
        public double SpringStiffness { get; set; } = 1000;

        /// <summary>
        /// 粘性阻尼 c（N·s/m 量纲；F = -c × 速度）。
        /// 防止弹簧振荡（让系统收敛到平衡位置）。
        /// 典型 10-100。
        /// </summary>
        public double ViscousDamping { get; set; } = 30;

        /// <summary>
        /// 模拟时长（秒）；决定 Verlet 积分迭代步数。
        /// 典型 1-3 秒；越短越"瞬时响应"，越长越稳定。
        /// </summary>
        public double SimulationDurationSec { get; set; } = 2.0;
    }

    /// <summary>
    /// 路径模拟中的一个段——模拟器在某个 X 位置跑物理后的结果。
    /// </summary>
    public class PathSegment
    {
        /// <summary>
        /// Coordinates are in millimetres.
        /// </summary>
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        /// <summary>理想下垂线（mm 单位，画 Polyline 显示"如果重力很大会怎样"伏帆）</summary>
        public double IdealY { get; set; }
        /// <summary>悬垂距离（mm，相邻段 Y 差）</summary>
        public double OverhangMm { get; set; }
        /// <summary>下坠距离（mm，Z 向下偏）</summary>
        public double DroopMm { get; set; }
        /// <summary>
        /// 是否在纹理穿透区域（多层压到一起、每岔侧的下落浮动刈掉了 Y 范围）。
        /// 前端 Polyline 段色上，InPierce=true → 穿插色。
        /// </summary>
        public bool InPierce { get; set; }
        /// <summary>
        /// 风险等级（0-4，对应 Severity 映射）。
        /// 前端用于生成 DragSegment.Severity。
        /// </summary>
        public int RiskLevel { get; set; }
    }

    /// <summary>
    /// 路径模拟结果集 — 不再是简单 mm/%，是"段点列表 + 聚合统计"，
    /// 前端拿到后直接构建 SimPtCollection（ObservableCollection<SimPt>）。
    /// </summary>
    public class PathSimulationResult
    {
        public List<PathSegment> Segments { get; set; } = new();
        /// <summary>
        /// The aggregate fields start at zero and hold meaningful values only after a simulator
        /// fills them in.
        /// </summary>
        public double TotalPathLengthMm { get; set; }
        public double MaxSagMm { get; set; }
        public int OverhangRegionCount { get; set; }
        /// <summary>
        /// Severe overhangs are counted separately from OverhangRegionCount.
        /// </summary>
        public int SevereOverhangCount { get; set; }
        /// <summary>
        /// 实际挤出的总旋转圈数（cycleCount × TotalRevs × 1.5）。
        /// 前端用于末端效果计算：圈数越多，累积误差越大。
        /// </summary>
        public double TotalRevolutions { get; set; } = 0;
    }

    /// <summary>
    /// 纹理作用范围蒙版——CPU 端栅格 RGBA 图。
    /// 格式为 RGBA，A=0 为黑色（不作用）/ A=255 为白色（全作用），
    /// RGB 全为生成器亮度的单色灰度，禁止彩色。
    /// mask.png 写出去时磁盘仍是单通道，但从 GUI / 工具传入时 RGBA。
    /// </summary>
    public class TextureMask
    {
        /// <summary>
        /// Width and Height are pixel counts that must match the length of Data.
        /// </summary>
        public int Width { get; set; }        // 蒙版图宽（像素）
        public int Height { get; set; }       // 蒙版图高（像素）
        /// <summary>4 字节/像素（RGBA8），行优先。A=0=黑=不作用，A=255=白=全纹理。</summary>
        public byte[] Data { get; set; } = Array.Empty<byte>();
    }
}
