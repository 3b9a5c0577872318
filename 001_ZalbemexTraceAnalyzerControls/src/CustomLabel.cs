/*
 * Label that draws its own text rotated by 0, 90 or 270 degrees, moving the origin first so the
 * turned text lands inside the control.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Design;

namespace Zalbemex.TraceAnalyzer.Controls {
    public class CustomLabel: Label {
        private int _angle = 0;
        protected override void OnPaint(PaintEventArgs e) {
            SizeF textSize = e.Graphics.MeasureString(this.Text, this.Font);
            if (this._angle == 90) {
                // At 90 degrees the text runs downward and extends left of the origin, so the
                // origin moves right by the text height.
                e.Graphics.TranslateTransform(textSize.Height, 0);
            }
            else if (this._angle == 270) {
                // At 270 degrees the text runs upward, so it starts from the bottom edge.
                e.Graphics.TranslateTransform(0, ClientSize.Height);
            }
            e.Graphics.RotateTransform(this._angle);
            using (System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(this.ForeColor)) {
                e.Graphics.DrawString(this.Text, this.Font, brush, 0, 0);
            }
         }

        [DefaultValue(0)]
        public int Angle {
            get {
                return this._angle;
            }
            set {
                // Any other angle is ignored and the current one kept.
                if (value != 0 && value != 90 && value != 270) {
                    return;
                }
                this._angle = value;
                this.Refresh();
            }
        }
    }
}
