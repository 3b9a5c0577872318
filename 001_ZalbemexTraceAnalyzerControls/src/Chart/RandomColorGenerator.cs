using System;
using System.Drawing;

namespace Zalbemex.TraceAnalyzer.Controls.Chart {
    /// <summary>
    /// Random-looking colours that stay the same for the same index, so a chart's slices and its
    /// legend agree.
    /// </summary>
    public class RandomColorGenerator {
        public static Color GetColorAt(int index) {
            Random random = new Random(index);
            return Color.FromArgb(random.Next(40, 230), random.Next(40, 230), random.Next(40, 230));
        }
    }
}
