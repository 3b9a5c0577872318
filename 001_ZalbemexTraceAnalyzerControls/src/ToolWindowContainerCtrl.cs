using System.Windows.Forms;

namespace Zalbemex.TraceAnalyzer.Controls {
    /// <summary>
    /// Holds a tool window; remembers the size the user last gave it when docked at a side or at
    /// the bottom.
    /// </summary>
    public class ToolWindowContainerCtrl : UserControl {
        private int _defaultWidth = 200;
        private int _defaultHeight = 150;

        public int DefaultWidth {
            get { return _defaultWidth; }
            set { _defaultWidth = value; }
        }

        public int DefaultHeight {
            get { return _defaultHeight; }
            set { _defaultHeight = value; }
        }
    }
}
