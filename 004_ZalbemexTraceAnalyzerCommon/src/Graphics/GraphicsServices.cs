using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Zalbemex.TraceAnalyzer.Common.Graphics
{
    /// <summary>
    /// Drawing helpers for connector arrows and two-tone rounded rectangles. Every GDI+ object
    /// created here is disposed before the method returns. Pens passed in by the caller are not
    /// disposed.
    /// </summary>
    public class GraphicsServices
    {
        #region Methods

        /// <summary>
        /// The arrowhead comes from the end cap, so it is drawn at p2. The pen is created for this
        /// call only and disposed afterwards.
        /// </summary>
        public void DrawDirectArrow(System.Drawing.Graphics g, Point p1, Point p2, int width, bool selected)
        {
            Pen pen = new Pen(selected ? SystemColors.Highlight : SystemColors.ControlText, width);
            pen.CustomEndCap = new AdjustableArrowCap(4, 4);

            g.DrawLine(pen, p1, p2);
            pen.Dispose();
        }

        /// <summary>
        /// Draws an elbow connector: horizontal, then vertical, then horizontal, with the bend at
        /// half the X distance. For p1=(0,10) and p2=(101,50), width is 101 and the bend is at
        /// x=50, because integer division truncates. If p2 is left of p1, the width is negative and
        /// the bend still falls between them. No arrowhead is added here, so any end cap comes from
        /// the caller's pen.
        /// </summary>
        public static void DrawPolylineArrow(System.Drawing.Graphics g, Point p1, Point p2, Pen pen, bool selected)
        {
            int width = p2.X - p1.X;

            Point[] points = new Point[4];
            points[0] = new Point(p1.X, p1.Y);
            points[1] = new Point(p1.X + width / 2, p1.Y);
            points[2] = new Point(p1.X + width / 2, p2.Y);
            points[3] = new Point(p2.X, p2.Y);

            g.DrawLine(pen, points[0], points[1]);
            g.DrawLine(pen, points[1], points[2]);
            g.DrawLine(pen, points[2], points[3]);
        }

        public static void FillOfficeRect(System.Drawing.Graphics g, Rectangle r)
        {            
            FillOfficeRectTemplate(g, r, OfficeHighlightColor, OfficeBorderColor);
        }

        /// <summary>
        /// Fills the rectangle as two halves split at middle, each with its own vertical gradient,
        /// then draws a border with a 1-pixel radius over them. For r.Top=0 and r.Height=21, middle
        /// is 10.
        /// </summary>
        public static void FillOfficeRectTemplate(System.Drawing.Graphics g, Rectangle r, Color templateColor, Color borderColor)
        {
            int middle = r.Top + r.Height / 2;
            // The fill corners use radius 2 but the border uses radius 1, so the border's corners
            // sit slightly outside the fill's rounded corners.
            int radius = 2;

            GraphicsPath topMidPath = new GraphicsPath();

            topMidPath.AddArc(r.Left, r.Top, radius * 2, radius * 2, 180, 90);   // Top left arc
            topMidPath.AddLine(r.Left + radius, r.Top, r.Right - radius, r.Top); // Top line next to the arc

            topMidPath.AddArc(r.Right - radius * 2, r.Top, radius * 2, radius * 2, 270, 90); // Top right arc
            topMidPath.AddLine(r.Right, r.Top + radius, r.Right, middle);                                         // Right hand line, but only to the middle (not a full radius)

            // Both half-paths run along the same middle line, so the two fills meet without a gap.
            topMidPath.AddLine(r.Right, middle, r.Left, middle);                         // Middle line that separates the top and bottom linear gradient brushes
            topMidPath.AddLine(r.Left, middle, r.Left, r.Top + radius);                 // Left hand line, but only to the middle (not a full radius)

            GraphicsPath botMidPath = new GraphicsPath();

            botMidPath.AddLine(r.Right, middle, r.Right, r.Bottom - radius);        // Right hand line, but only to the middle (not a full radius)
            botMidPath.AddArc(r.Right - radius * 2, r.Bottom - radius * 2, radius * 2, radius * 2, 0, 90);    // Bottom right hand arc
            botMidPath.AddLine(r.Right - radius, r.Bottom, r.Left + radius, r.Bottom);   // Bottom line
            botMidPath.AddArc(r.Left, r.Bottom - radius * 2, radius * 2, radius * 2, 90, 90);   // Bottom left hand arc
            botMidPath.AddLine(r.Left, r.Bottom - radius, r.Left, middle);   // Left hand line, but only to the middle (not a full radius)
            botMidPath.AddLine(r.Left, middle, r.Right, middle);    // Middle line that separates the top and bottom linear gradient brushes

            // Create a brush that fades from white into the template color over the top half of the rect
            Brush topBrush = new LinearGradientBrush(
                new Rectangle(r.Left, r.Top, r.Width, 5 + r.Height / 2),
                Color.Snow,
                Color.FromArgb(150, templateColor),
                LinearGradientMode.Vertical);

            // Create a slightly transparent brush of the template color for the bottom half of the rect
            Brush bottomBrush = new LinearGradientBrush(
                new Rectangle(r.Left, middle - 1, r.Width, 5 + r.Height / 2),
                Color.FromArgb(200, templateColor),
                Color.FromArgb(90, templateColor),
                LinearGradientMode.Vertical);

            // Fill the two halves of the rectangle
            g.FillPath(topBrush, topMidPath);
            // Each gradient rectangle is 5 + Height/2 tall, so it reaches past the middle and its
            // half never repeats the gradient. The bottom one starts at middle - 1 for the same
            // reason.
            g.FillPath(bottomBrush, botMidPath);

            // Draw the surrounding rectangle
            GraphicsPath borderPath = CreateRoundRectPath(r, 1);
                
            Pen borderPen = new Pen(borderColor);
            // The border is drawn after both fills so it stays on top of them.
            g.DrawPath(borderPen, borderPath);

            borderPen.Dispose();
            borderPath.Dispose();
            topBrush.Dispose();
            bottomBrush.Dispose();
            topMidPath.Dispose();
            botMidPath.Dispose();
        }

        /// <summary>
        /// Constructs a round rectangle, with the same radius for rounding all corners.LeftRadius = RightRadius = radius
        /// </summary>
        /// <param name="r">Rectangle in which round-cornered rectangle should be constructed, and outside of which nothing is drawn</param>
        /// <param name="radius">Radius of the arcs used for rounding the rectangle.</param>
        static GraphicsPath CreateRoundRectPath(Rectangle r, int radius)
        {
            return CreateRoundRectPath(r, radius, radius);
        }

        /// <summary>
        /// Constructs a round rectangle, with separate arc radii for the left and right halves of the rectangle.
        /// </summary>
        /// <param name="r">Rectangle to be drawn around and in</param>
        /// <param name="leftRadius">Radius of arc used for drawing rounded corners of left side of rectangle.  Outside of this area, nothing is drawn</param>
        /// <param name="rightRadius">Radius of arc used for drawing rounded corners of right side of rectangle. Outside of this area, nothing is drawn</param>
        static GraphicsPath CreateRoundRectPath(Rectangle r, int leftRadius, int rightRadius)
        {
            // A radius of 0 skips that side's arcs, so the lines meet at square corners. The right
            // line is inset by rightRadius and the left line by leftRadius. For r=(0,0,10,10) with
            // radius 1, each corner arc fits in a 2x2 box.
            GraphicsPath retPath = new GraphicsPath();
            
            // Left top arc
            if (leftRadius > 0)
            {
                retPath.AddArc(r.Left, r.Top, leftRadius * 2, leftRadius * 2, 180, 90);
            }

            // Top line
            retPath.AddLine(r.Left + leftRadius, r.Top, r.Right - rightRadius, r.Top);

            // Right top arc
            if (rightRadius > 0)
            {
                retPath.AddArc(r.Right - rightRadius * 2, r.Top, rightRadius * 2, rightRadius * 2, 270, 90);
            }
            
            // Right line
            retPath.AddLine(r.Right, r.Top + rightRadius, r.Right, r.Bottom - rightRadius);

            // Right bottom arc
            if (rightRadius > 0)
            {
                retPath.AddArc(r.Right - rightRadius * 2, r.Bottom - rightRadius * 2, rightRadius * 2, rightRadius * 2, 0, 90);
            }

            // Bottom line
            retPath.AddLine(r.Right - rightRadius, r.Bottom, r.Left + leftRadius, r.Bottom);

            // Left bottom arc
            if (leftRadius > 0)
            {
                retPath.AddArc(r.Left, r.Bottom - leftRadius * 2, leftRadius * 2, leftRadius * 2, 90, 90);
            }

            // Left line
            retPath.AddLine(r.Left, r.Bottom - leftRadius, r.Left, r.Top + leftRadius);

            return retPath;
        }
        #endregion


        #region Properties
        /// <summary>
        /// Fixed colours used by FillOfficeRect. A new value is returned on each read.
        /// </summary>
        public static Color OfficeBorderColor
        {
            get
            {
                return Color.FromArgb(219, 206, 153);
            }
        }
        public static Color OfficeHighlightColor
        {
            get
            {
                return Color.FromArgb(255, 214, 108);
            }
        }

        #endregion
    }
}
