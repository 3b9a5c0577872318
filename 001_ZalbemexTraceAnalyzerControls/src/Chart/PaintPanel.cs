using System.Windows.Forms;

namespace Zalbemex.TraceAnalyzer.Controls.Chart {
    /// <summary>
    /// Panel painted double-buffered, so the chart does not flicker when it is redrawn.
    /// </summary>
    public class PaintPanel : Panel {
        public PaintPanel() {
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
        }
    }
}
