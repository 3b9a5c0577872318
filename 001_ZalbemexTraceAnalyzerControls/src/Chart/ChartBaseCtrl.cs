/*
 * Base control for charts, with a header, footer and legend around a square drawing area whose
 * contents come from overridable hooks. Setting DataSource runs OnDataSourceChanged, then rebuilds
 * the legend from GetLegendItems, then repaints. That order lets a subclass prepare its data
 * before the legend and DrawChart read it. Subclasses also override SelectElement and may call
 * RefreshChart to repaint only the drawing area.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace Zalbemex.TraceAnalyzer.Controls.Chart {
    public class ChartBaseCtrl : UserControl {
        private System.ComponentModel.IContainer components;

        private object _dataSource;
        private Panel panelLegend;
        private PaintPanel panelData;
        private Panel panelHeader;
        private Panel panelFooter;
        private Label labelTop;
        private Label labelBottom;
        private GroupBox groupLegend;

        public ChartBaseCtrl() {
            this.InitializeComponent();
        }

        /// <summary>
        /// Each legend entry is a 12 by 5 colour swatch plus a label, stacked 18 pixels apart in
        /// the order GetLegendItems enumerates them.
        /// </summary>
        private void UpdateLegend() {
            // The old entries are disposed, which also takes them out of the group.
            for (int i = groupLegend.Controls.Count - 1; i >= 0; i--) {
                groupLegend.Controls[i].Dispose();
            }
            groupLegend.Controls.Clear();
            Dictionary<string, Color> legendItems = GetLegendItems();
            Dictionary<String, Color>.Enumerator enumerator = legendItems.GetEnumerator();
            int offset = 0;
            while (enumerator.MoveNext()) {
                Panel swatch = new Panel();
                swatch.Left = 5;
                swatch.Width = 12;
                swatch.Height = 5;
                swatch.BackColor = enumerator.Current.Value;
                Label label = new Label();
                label.Text = enumerator.Current.Key;
                label.Left = 22;
                label.Height = 18;
                label.Width = 300;
                groupLegend.Controls.Add(swatch);
                groupLegend.Controls.Add(label);
                // Tops are set after the controls are added; the third entry (offset 2) gets a
                // swatch at 54 and a label at 50, so the 18-pixel label starts 4 pixels above its
                // swatch.
                swatch.Top = 18 + offset * 18;
                label.Top = swatch.Top - 4;
                offset ++;
            }
        }


        /// <summary>
        /// Hook run first when DataSource changes, before the legend is rebuilt and the control
        /// repainted.
        /// </summary>
        public virtual void OnDataSourceChanged() {

        }
        /// <summary>
        /// Each entry of the returned map becomes a legend row, keyed by label text with the swatch
        /// colour as value; the base returns an empty map, so no rows.
        /// </summary>
        public virtual Dictionary<String, Color> GetLegendItems() {
            return new Dictionary<string, Color>(); 
                
        }
        /// <summary>
        /// Called on every paint of the drawing area with a square size; the base draws nothing.
        /// </summary>
        public virtual void DrawChart(Graphics g, Size size) {
        }
        public virtual void SelectElement(Object key) {
        }

        public string HeaderText {
            get { return this.labelTop.Text; }
            set { this.labelTop.Text = value; }
        }
        public string FooterText {
            get { return this.labelBottom.Text; }
            set { this.labelBottom.Text = value; }
        }
        public bool ShowHeader {
            get { return panelHeader.Visible; }
            set { this.panelHeader.Visible = value; }
        }
        public bool ShowFooter {
            get { return panelFooter.Visible; }
            set { this.panelFooter.Visible = value; }
        }
        public bool ShowLegend {
            get { return this.panelLegend.Visible; }
            set { this.panelLegend.Visible = value; }
        }
        public object DataSource {
            get { return this._dataSource; }
            set {
                // The order matters: both the legend and the repaint rely on state that
                // OnDataSourceChanged prepares.
                this._dataSource = value;
                this.OnDataSourceChanged();
                this.UpdateLegend();
                this.Refresh();
            }
        }

        private void panelData_Paint(object sender, PaintEventArgs e) {
            Size size = this.panelData.Size;
            // The drawing size is the panel less a 10-pixel margin, then cut to a square on the
            // shorter side; a 327 by 395 panel gives 317 by 385 and then 317 by 317.
            Size chartSize = new Size(size.Width - 10, this.panelData.Size.Height - 10);
            if (chartSize.Width > chartSize.Height) {
                chartSize.Width = chartSize.Height;
            }
            if (chartSize.Height > chartSize.Width) {
                chartSize.Height = chartSize.Width;
            }
            this.DrawChart(e.Graphics, chartSize);
        }

        private void panelData_Resize(object sender, EventArgs e) {
            // Repainting on resize is needed because the drawing size is read from the panel at
            // paint time.
            panelData.Refresh();
        }

        internal void RefreshChart() {
            panelData.Refresh();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent() {
            this.panelLegend = new System.Windows.Forms.Panel();
            this.groupLegend = new System.Windows.Forms.GroupBox();
            this.panelData = new Zalbemex.TraceAnalyzer.Controls.Chart.PaintPanel();
            this.panelHeader = new System.Windows.Forms.Panel();
            this.labelTop = new System.Windows.Forms.Label();
            this.panelFooter = new System.Windows.Forms.Panel();
            this.labelBottom = new System.Windows.Forms.Label();
            this.panelLegend.SuspendLayout();
            this.panelHeader.SuspendLayout();
            this.panelFooter.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelLegend
            // 
            this.panelLegend.Controls.Add(this.groupLegend);
            this.panelLegend.Dock = System.Windows.Forms.DockStyle.Right;
            this.panelLegend.Location = new System.Drawing.Point(327, 26);
            this.panelLegend.Name = "panelLegend";
            this.panelLegend.Size = new System.Drawing.Size(171, 395);
            this.panelLegend.TabIndex = 0;
            // 
            // groupLegend
            // 
            this.groupLegend.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupLegend.Location = new System.Drawing.Point(6, 6);
            this.groupLegend.Name = "groupLegend";
            this.groupLegend.Size = new System.Drawing.Size(161, 388);
            this.groupLegend.TabIndex = 0;
            this.groupLegend.TabStop = false;
            this.groupLegend.Text = "Legend";
            // 
            // panelData
            // 
            this.panelData.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelData.Location = new System.Drawing.Point(0, 26);
            this.panelData.Name = "panelData";
            this.panelData.Size = new System.Drawing.Size(327, 395);
            this.panelData.TabIndex = 1;
            this.panelData.Resize += new System.EventHandler(this.panelData_Resize);
            this.panelData.Paint += new System.Windows.Forms.PaintEventHandler(this.panelData_Paint);
            // 
            // panelHeader
            // 
            this.panelHeader.Controls.Add(this.labelTop);
            this.panelHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelHeader.Location = new System.Drawing.Point(0, 0);
            this.panelHeader.Name = "panelHeader";
            this.panelHeader.Size = new System.Drawing.Size(498, 26);
            this.panelHeader.TabIndex = 2;
            // 
            // labelTop
            // 
            this.labelTop.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelTop.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelTop.Location = new System.Drawing.Point(3, 3);
            this.labelTop.Name = "labelTop";
            this.labelTop.Size = new System.Drawing.Size(492, 23);
            this.labelTop.TabIndex = 0;
            this.labelTop.Text = "chartHeader";
            this.labelTop.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // panelFooter
            // 
            this.panelFooter.Controls.Add(this.labelBottom);
            this.panelFooter.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelFooter.Location = new System.Drawing.Point(0, 421);
            this.panelFooter.Name = "panelFooter";
            this.panelFooter.Size = new System.Drawing.Size(498, 25);
            this.panelFooter.TabIndex = 3;
            // 
            // labelBottom
            // 
            this.labelBottom.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelBottom.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelBottom.Location = new System.Drawing.Point(3, 2);
            this.labelBottom.Name = "labelBottom";
            this.labelBottom.Size = new System.Drawing.Size(492, 23);
            this.labelBottom.TabIndex = 0;
            this.labelBottom.Text = "chartFooter";
            this.labelBottom.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // ChartBaseCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panelData);
            this.Controls.Add(this.panelLegend);
            this.Controls.Add(this.panelFooter);
            this.Controls.Add(this.panelHeader);
            this.Name = "ChartBaseCtrl";
            this.Size = new System.Drawing.Size(498, 446);
            this.panelLegend.ResumeLayout(false);
            this.panelHeader.ResumeLayout(false);
            this.panelFooter.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
