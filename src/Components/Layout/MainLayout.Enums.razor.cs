/*
 * Declares nested enums of MainLayout for pottery tools, roller and stamp patterns, side popouts
 * and three-way dialog results. No member sets an explicit value, so each value is the member's
 * zero-based position.
 */
using DigitalClay3D.Models;
using Microsoft.AspNetCore.Components;

namespace DigitalClay3D.Components.Layout
{
    public partial class MainLayout : ComponentBase, IDisposable
    {
        // ══════════════════════════════════════════════════════════════════════
        //  POTTERY TOOLS
        // ══════════════════════════════════════════════════════════════════════

        public enum PotteryTool
        {
            /// <summary>
            /// Push is 0, so an unassigned PotteryTool defaults to Push rather than None, which is
            /// 15.
            /// </summary>
            Push,
            Pull,
            Carve,
            Smooth,
            Widen,
            Narrow,
            LocalCarve,
            Pierce,
            Stud,
            Stamp,
            Roller,
            Lathe,
            Cut,
            Spray,
            Roll,
            None
        }

        /// <summary>
        /// Uses the same member names as StampPattern but in a different order, so casting by
        /// number does not carry a pattern across: Circle is 3 here but 0 there.
        /// </summary>
        public enum RollerPattern
        {
            Dots,
            Diamonds,
            ZigZag,
            Circle,
            Star,
            Heart,
            Triangle,
            Square,
            Hexagon,
            None
        }

        public enum StampPattern
        {
            Circle,
            Star,
            Heart,
            Dots,
            Diamonds,
            ZigZag,
            Triangle,
            Square,
            Hexagon,
            None
        }

        // ══════════════════════════════════════════════════════════════════════
        //  SIDE POPOUTS / TRI MENU
        // ══════════════════════════════════════════════════════════════════════

        private enum SidePopout
        {
            /// <summary>
            /// Private to MainLayout, so only its partial class parts can use it.
            /// </summary>
            ProfileDock,
            GraphEditor,
            Pottery
        }

        public enum TriResult
        {
            /// <summary>
            /// Cancel is 0, so default(TriResult) is Cancel.
            /// </summary>
            Cancel,
            Primary,
            Secondary
        }
    }
}
