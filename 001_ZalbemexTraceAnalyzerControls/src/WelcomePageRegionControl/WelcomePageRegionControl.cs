/*
 * Draws a rounded panel entirely by hand: a filled background, a title band with a bold white
 * caption, an optional band under the title, a thin strip along the bottom edge in the title
 * colour, and an outline. Each of the six properties only stores its value and calls Refresh. Each
 * change and each resize therefore rebuilds every path from the current client size in OnPaint. No
 * child controls take part; the whole look comes from GraphicsPath geometry computed on each
 * paint.
 */
using System.Windows.Forms;

using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;


namespace Zalbemex.TraceAnalyzer.Controls.WelcomePageRegionControl
{
    public class WelcomePageRegionControl : UserControl
    {
        public WelcomePageRegionControl()
        {
            InitializeComponent();
            // Double buffering with AllPaintingInWmPaint draws off-screen and skips a separate
            // background erase, which keeps the hand-drawn shapes from flickering. ResizeRedraw
            // repaints the whole surface on size changes. SupportsTransparentBackColor allows a
            // transparent BackColor outside the rounded corners.
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            this.SetStyle(ControlStyles.UserPaint, true);
            this.SetStyle(ControlStyles.ResizeRedraw, true);
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);

            // Reapplies the style bits set above to the underlying window.
            this.UpdateStyles();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // radiusBound is the radius of every arc, radiusTitle is the y of the title band's
            // lower edge, and multiRings is the bottom strip's thickness in pixels.
            int radiusBound = 15; // Radius of round corner
            int radiusTitle = 23;
            int multiRings = 5;

            // One pixel is taken off so that the 1-pixel outline on the right and bottom edges
            // stays inside the client area; a 371 x 353 control is outlined to (370, 352). Both
            // sides need at least 2 * radiusBound (30) pixels or the corner arcs overlap.
            int backgroundWidth = this.ClientRectangle.Width - 1;
            int backgroundHeight = this.ClientRectangle.Height - 1;

            GraphicsPath radiusBackground = new GraphicsPath();
            GraphicsPath radiusTitlePath = new GraphicsPath();
            GraphicsPath multiRingsPath = new GraphicsPath();
            GraphicsPath topRegionPath = new GraphicsPath();

            //Draw path of background contains round corners
            radiusBackground.AddArc(new Rectangle(0, 0, radiusBound * 2, radiusBound * 2), 180, 90);
            radiusBackground.AddLine(radiusBound, 0, backgroundWidth - radiusBound, 0);
            radiusBackground.AddArc(new Rectangle(backgroundWidth - radiusBound * 2, 0, radiusBound * 2, radiusBound * 2), 270, 90);
            radiusBackground.AddLine(backgroundWidth, radiusBound, backgroundWidth, backgroundHeight - radiusBound);
            radiusBackground.AddArc(new Rectangle(backgroundWidth - radiusBound * 2, backgroundHeight - radiusBound * 2, radiusBound * 2, radiusBound * 2), 0, 90);
            radiusBackground.AddLine(backgroundWidth - radiusBound, backgroundHeight, radiusBound, backgroundHeight);
            radiusBackground.AddArc(new Rectangle(0, backgroundHeight - radiusBound * 2, radiusBound * 2, radiusBound * 2), 90, 90);
            radiusBackground.AddLine(0, backgroundHeight - radiusBound, 0, radiusBound);

            //Draw path of title background contains round corners
            radiusTitlePath.AddArc(new Rectangle(0, 0, radiusBound * 2, radiusBound * 2), 180, 90);
            radiusTitlePath.AddLine(radiusBound, 0, backgroundWidth - radiusBound, 0);
            radiusTitlePath.AddArc(new Rectangle(backgroundWidth - radiusBound * 2, 0, radiusBound * 2, radiusBound * 2), 270, 90);
            // The title band's sides run down to radiusTitle + radiusBound (38). Its lower edge is
            // closed by arcs of the corner radius and a line at y = radiusTitle (23).
            radiusTitlePath.AddLine(backgroundWidth, radiusBound, backgroundWidth, radiusBound + radiusTitle);
            radiusTitlePath.AddArc(new Rectangle(backgroundWidth - radiusBound * 2, radiusTitle, radiusBound * 2, radiusBound * 2), 270, 90);
            radiusTitlePath.AddLine(backgroundWidth - radiusBound, radiusTitle, radiusBound, radiusTitle);
            radiusTitlePath.AddArc(new Rectangle(0, radiusTitle, radiusBound * 2, radiusBound * 2), 180, 90);
            radiusTitlePath.AddLine(0, radiusTitle + radiusBound, 0, radiusBound);

            // Strip multiRings (5) pixels thick: it follows the outer bottom corners and bottom
            // line, then returns along the same arcs and line shifted up by 5, so the inner line
            // sits at backgroundHeight - 5.
            multiRingsPath.AddLine(backgroundWidth, backgroundHeight - radiusBound - multiRings, backgroundWidth, backgroundHeight - radiusBound);
            multiRingsPath.AddArc(new Rectangle(backgroundWidth - radiusBound * 2, backgroundHeight - radiusBound * 2, radiusBound * 2, radiusBound * 2), 0, 90);
            multiRingsPath.AddLine(backgroundWidth - radiusBound, backgroundHeight, radiusBound, backgroundHeight);
            multiRingsPath.AddArc(new Rectangle(0, backgroundHeight - radiusBound * 2, radiusBound * 2, radiusBound * 2), 90, 90);
            multiRingsPath.AddLine(0, backgroundHeight - radiusBound, 0, backgroundHeight - radiusBound - multiRings);
            multiRingsPath.AddArc(new Rectangle(0, backgroundHeight - radiusBound * 2 - multiRings, radiusBound * 2, radiusBound * 2), 90, 90);
            multiRingsPath.AddLine(radiusBound, backgroundHeight - multiRings, backgroundWidth - radiusBound, backgroundHeight - multiRings);
            multiRingsPath.AddArc(new Rectangle(backgroundWidth - radiusBound * 2, backgroundHeight - radiusBound * 2 - multiRings, radiusBound * 2, radiusBound * 2), 0, 90);

            // Reuses the arcs and line that close the title band, then drops straight sides from y
            // = 38 by _topRegionHeight; with a height of 100 the bottom edge lies at y = 138.
            topRegionPath.AddArc(new Rectangle(backgroundWidth - radiusBound * 2, radiusTitle, radiusBound * 2, radiusBound * 2), 270, 90);
            topRegionPath.AddLine(backgroundWidth - radiusBound, radiusTitle, radiusBound, radiusTitle);
            topRegionPath.AddArc(new Rectangle(0, radiusTitle, radiusBound * 2, radiusBound * 2), 180, 90);
            topRegionPath.AddLine(0, radiusTitle + radiusBound, 0, radiusTitle + radiusBound + _topRegionHeight);
            topRegionPath.AddLine(0, radiusTitle + radiusBound + _topRegionHeight, backgroundWidth, radiusTitle + radiusBound + _topRegionHeight);
            topRegionPath.AddLine(backgroundWidth, radiusTitle + radiusBound + _topRegionHeight, backgroundWidth, radiusTitle + radiusBound);

            // Order matters: background first, then the top band, then the title and bottom strip,
            // so the title colour covers any overlap with the top band. The outline goes last so
            // no fill paints over it.
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using (SolidBrush brush = new SolidBrush(_regionColor))
                e.Graphics.FillPath(brush, radiusBackground);   //fill background
            // A zero or negative TopRegionHeight skips this band entirely.
            if (_topRegionHeight > 0)
            {
                using (SolidBrush brush = new SolidBrush(_topRegionColor))
                    e.Graphics.FillPath(brush, topRegionPath);
            }
            using (SolidBrush brush = new SolidBrush(_titleBackColor))
            {
                e.Graphics.FillPath(brush, radiusTitlePath);    //fill titlebar
                e.Graphics.FillPath(brush, multiRingsPath);     //fill multiRings
            }
            using (System.Drawing.Pen pen = new System.Drawing.Pen(_boundColor))
                e.Graphics.DrawPath(pen, radiusBackground);  //draw path of background

            // Bold copy of the control's Font, drawn at a fixed point inside the title band with
            // no wrapping.
            using (Font bold = new Font(Font, FontStyle.Bold))
                e.Graphics.DrawString(_text, bold, Brushes.White, 15, 5);

            radiusBackground.Dispose();
            radiusTitlePath.Dispose();
            multiRingsPath.Dispose();
            topRegionPath.Dispose();
        }

        private Color _regionColor = Color.White;
        private Color _boundColor = Color.MidnightBlue;
        private Color _titleBackColor = Color.RoyalBlue;
        private Color _topRegionColor = Color.CornflowerBlue;
        private int _topRegionHeight = 0;
        private string _text = string.Empty;


        /// <summary>
        /// DefaultValue tells the designer which value to omit from generated code and what Reset
        /// restores. Each setter below repaints at once through Refresh, even when the value is
        /// unchanged.
        /// </summary>
        [DefaultValue(typeof(Color), "MidnightBlue")]
        public Color BoundaryColor
        {
            get
            {
                return _boundColor;
            }
            set
            {
                _boundColor = value;
                Refresh();
            }
        }

        [DefaultValue(typeof(Color), "RoyalBlue")]
        public Color TitleBackColor
        {
            get
            {
                return _titleBackColor;
            }
            set
            {
                _titleBackColor = value;
                Refresh();
            }
        }

        public string RegionCaption
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
                Refresh();
            }
        }

        [DefaultValue(0)]
        public int TopRegionHeight
        {
            get
            {
                return _topRegionHeight;
            }
            set
            {
                _topRegionHeight = value;
                Refresh();
            }
        }

        public Color RegionColor
        {
            get
            {
                return _regionColor;
            }
            set
            {
                _regionColor = value;
                Refresh();
            }
        }

        public Color TopRegionColor
        {
            get
            {
                return _topRegionColor;
            }
            set
            {
                _topRegionColor = value;
                Refresh();
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is disposed only on an explicit dispose and only when it exists;
            // base.Dispose runs in every case.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // WelcomePageRegionControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "WelcomePageRegionControl";
            this.Size = new System.Drawing.Size(371, 353);
            this.Resize += new System.EventHandler(this.WelcomePageRegionControl_Resize);
            this.EnabledChanged += new System.EventHandler(this.WelcomePageRegionControl_EnabledChanged);
            this.ResumeLayout(false);

        }

        #endregion

        private IContainer components;

        /// <summary>
        /// Repaints synchronously on each resize, because all geometry depends on the client size.
        /// </summary>
        private void WelcomePageRegionControl_Resize(object sender, System.EventArgs e)
        {
            Refresh();
        }

        private void WelcomePageRegionControl_EnabledChanged(object sender, System.EventArgs e)
        {
        }
    }
}
