/*
 * Draws a pie chart from a DataTable whose first column holds each row's label and second column
 * its numeric value. OnDataSourceChanged sums the values and reserves a path slot per usable row
 * and a label slot per positive row. DrawChart fills each positive row's slice, sized by its share
 * of that sum and coloured by row index, keeps the slice outline and records where its label goes.
 * SelectElement picks a kept outline by label and repaints it traced in red; labels appear on the
 * chart only while the legend is hidden.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Data;

namespace Zalbemex.TraceAnalyzer.Controls.Chart {
    [Obsolete("Substituted to Dundas")]
    public class PieChartCtrl : ChartBaseCtrl {
        private System.ComponentModel.IContainer components;

        public PieChartCtrl() {
            this.InitializeComponent();
        }

        /// <summary>
        /// Both maps are keyed by row index; paths hold the rows with a usable value and labels those
        /// above zero. Paths stay null until the first draw.
        /// </summary>
        private Dictionary<int, Point> _labelPositions = new Dictionary<int, Point>();
        private Dictionary<int, GraphicsPath> _pieElementPaths = new Dictionary<int, GraphicsPath>();
        private Double _sum;
        private GraphicsPath _selectedPath = null;

        /// <summary>
        /// The key is compared with each row's first column, and when several rows match, the last
        /// one with a slot wins. A match whose slot is still null before the first draw sets no
        /// outline; with no match the previous selection stays.
        /// </summary>
        public override void SelectElement(object key) {
            DataTable dtData = this.DataSource as DataTable;
            if (dtData != null) {
                for (int rowOffset = 0; rowOffset < dtData.Rows.Count; rowOffset++) {
                    if (Object.Equals(dtData.Rows[rowOffset][0], key)) {
                        if (_pieElementPaths.ContainsKey(rowOffset)) {
                            _selectedPath = _pieElementPaths[rowOffset];
                        }
                    }
                }
                this.RefreshChart();
            }
        }

        /// <summary>
        /// Rows with a null or DBNull value are left out; each entry takes the colour DrawChart
        /// uses for the same row index, so swatches match slices. The first column is cast to
        /// String, so it has to hold strings.
        /// </summary>
        public override Dictionary<string, Color> GetLegendItems() {
            Dictionary<string, Color> legendItems = new Dictionary<string, Color>();
            DataTable dtData = this.DataSource as DataTable;
            if (dtData == null) {
                return legendItems;
            }
            for (int rowOffset = 0; rowOffset < dtData.Rows.Count; rowOffset++) {
                Object o = dtData.Rows[rowOffset][1];
                if (o == null || o == DBNull.Value)
                    continue;
                String key = (String)dtData.Rows[rowOffset][0];
                legendItems.Add(key, RandomColorGenerator.GetColorAt(rowOffset));
            }
            return legendItems;
        }

        public override void OnDataSourceChanged() {
            base.OnDataSourceChanged();
            // Everything from the previous source is dropped here, including the old paths, which
            // are disposed, so no outline from an old table stays selected.
            this._sum = 0;
            _labelPositions.Clear();
            foreach (GraphicsPath path in _pieElementPaths.Values) {
                if (path != null) {
                    path.Dispose();
                }
            }
            _pieElementPaths.Clear();
            _selectedPath = null;
            DataTable dtData = this.DataSource as DataTable;
            if (dtData == null) {
                return;
            }
            for (int rowOffset = 0; rowOffset < dtData.Rows.Count; rowOffset++) {
                // A value that fails to convert is passed over by the empty catch, leaving that
                // row without a slot and out of the sum.
                try {
                    Object dur = dtData.Rows[rowOffset][1];
                    if (dur == DBNull.Value || dur == null)
                        continue;
                    double value = Convert.ToDouble(dur);
                    _sum += value;
                    // The slot stays null until DrawChart creates the path; zero or negative
                    // values get a slot but are never drawn.
                    _pieElementPaths.Add(rowOffset, null);
                    // Only rows drawn as a slice get a label.
                    if (value > 0.00) {
                        _labelPositions.Add(rowOffset, new Point());
                    }
                }
                catch {
                }
            }
            this.Refresh();
        }

        public override void DrawChart(Graphics g, Size size) {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            if (this.DataSource == null) {
                return;
            }
            // loc is the centre of the square; the pie rectangle starts at 20,20 and is 40
            // smaller, so it shares that centre.
            Point loc = new Point(size.Width / 2, size.Height / 2);
            float startAngle = 0;
            DataTable dtData = this.DataSource as DataTable;
            Size pieSize = size;
            pieSize.Width -= 40;
            pieSize.Height -= 40;
            for (int rowOffset = 0; rowOffset < dtData.Rows.Count; rowOffset++) {
                double d = 0;
                try {
                    Object dur = dtData.Rows[rowOffset][1];
                    if (dur != DBNull.Value && dur != null) {
                        d = Convert.ToDouble(dtData.Rows[rowOffset][1]);
                    }
                }
                catch {
                }
                float sweepAngle = 0;
                if (d > 0.00) {
                    // Each slice spans its share of 360 degrees: values 30 and 10 give a sum of 40
                    // and sweeps of 270 and 90, the second starting at 270.
                    sweepAngle = (float)(d / _sum) * 360;
                    System.Drawing.Drawing2D.GraphicsPath path = _pieElementPaths[rowOffset];
                    if (path != null) {
                        // Paths are reused across paints, so the outline held in _selectedPath
                        // follows its slice after a resize.
                        path.Reset();
                    } else {
                        path = new System.Drawing.Drawing2D.GraphicsPath();
                        _pieElementPaths[rowOffset] = path;
                    }
                    double midangle = startAngle + sweepAngle / 2;
                    double labelAngle = midangle * Math.PI / 180.0;
                    // GDI+ pie angles run clockwise with y pointing down; negating the angle here
                    // and subtracting y below puts the label on the slice's mid-line. For the
                    // 90-degree slice starting at 270 the mid-angle is 315, up and to the right of
                    // the centre.
                    double rlabelAngle = -labelAngle;
                    // Labels sit on a circle 7.5 pixels outside the pie's radius, taken from the
                    // width alone since the area is square.
                    double x = Math.Cos(rlabelAngle) * (pieSize.Width + 15) / 2;
                    double y = Math.Sin(rlabelAngle) * (pieSize.Width + 15) / 2;
                    // The slice rectangle is pushed 5 pixels outward along the mid-line, which
                    // separates the slices slightly.
                    double x1 = Math.Cos(rlabelAngle) * 5;
                    double y1 = Math.Sin(rlabelAngle) * 5;
                    path.AddPie(new Rectangle(new Point(20 + (int)x1, 20 - (int)y1), pieSize), startAngle, sweepAngle);
                    using (System.Drawing.SolidBrush brush = new System.Drawing.SolidBrush(RandomColorGenerator.GetColorAt(rowOffset))) {
                        g.FillPath(brush, path);
                    }
                    using (System.Drawing.Pen pen = new System.Drawing.Pen(System.Drawing.Color.Black)) {
                        g.DrawPath(pen, path);
                    }
                    this._labelPositions[rowOffset] = new Point(loc.X + (int)x, loc.Y - (int)y);
                }
                // Rows without a positive value add no sweep, so the next slice starts where the
                // last drawn one ended.
                startAngle += sweepAngle;
            }
            // The selected outline is drawn after every slice so that no fill covers it.
            if (_selectedPath != null) {
                using (Pen pen = new Pen(Color.Red, 2)) {
                    g.DrawPath(pen, _selectedPath);
                }
            }
            // Each label gets a tooltip-coloured box 3 pixels larger than its text, shifted 1
            // pixel up and left.
            if (!this.ShowLegend) {
                Dictionary<int, Point>.Enumerator labelPositionsEnumerator = this._labelPositions.GetEnumerator();
                while (labelPositionsEnumerator.MoveNext()) {
                    KeyValuePair<int, Point> labelPosition = labelPositionsEnumerator.Current;
                    Rectangle rect = new Rectangle(labelPosition.Value, new System.Drawing.Size());
                    String str = Convert.ToString(dtData.Rows[labelPositionsEnumerator.Current.Key][0]);
                    SizeF result = g.MeasureString(str, this.Font);
                    rect.X -= 1;
                    rect.Y -= 1;
                    rect.Width = (int)result.Width + 3;
                    rect.Height = (int)result.Height + 3;
                    g.FillRectangle(SystemBrushes.Info, rect);
                    g.DrawRectangle(SystemPens.InfoText, rect);
                    g.DrawString(str, this.Font, SystemBrushes.InfoText, labelPositionsEnumerator.Current.Value);
                }
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
