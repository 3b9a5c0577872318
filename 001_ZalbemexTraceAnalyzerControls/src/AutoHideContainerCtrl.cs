/*
 * A sliding panel that hosts a tool window, lets the user resize it by dragging its edge, and
 * hides itself when the pointer rests elsewhere. The hosted control fills panelContainer, which
 * DockLayout places so a 3-pixel strip is left free on the right (left dock) or top (bottom dock).
 * Mouse events on that strip drive resizing and copy the new size into the hosted control's
 * DefaultWidth or DefaultHeight. A 1.5-second timer checks the pointer and calls AutoHide when it
 * rests over an unrelated control.
 */
using System;
using System.Windows.Forms;

namespace Zalbemex.TraceAnalyzer.Controls {
    public class AutoHideContainerCtrl : UserControl {
        private bool _resizing;
        private ToolWindowContainerCtrl _ctrl;
        private System.ComponentModel.IContainer components;
        private DockStyle _dock = DockStyle.Left;
        public AutoHideContainerCtrl() {
            this.InitializeComponent();
        }

        public AutoHideContainerCtrl(ToolWindowContainerCtrl ctrl) {
            this.InitializeComponent();
            this._ctrl = ctrl;
            this.panelContainer.Controls.Add(_ctrl);
            this._ctrl.Dock = DockStyle.Fill;
        }

        /// <summary>
        /// Only presses on this control itself arrive here, which means the strip not covered by
        /// panelContainer.
        /// </summary>
        private void AutoHideContainerCtrl_MouseDown(object sender, MouseEventArgs e) {
            this._resizing = true;
        }

        private void AutoHideContainerCtrl_MouseMove(object sender, MouseEventArgs e) {
            if (_resizing) {
                if (_dock == DockStyle.Left || _dock == DockStyle.Right) {
                    // The edge follows the pointer with the 3-pixel grip kept outside the content;
                    // a pointer at x 200 gives a width of 203.
                    this.Width = e.X + 3;
                    _ctrl.DefaultWidth = this.Width;
                } else if (_dock == DockStyle.Bottom) {
                    // The pointer is mapped into the parent's coordinates so the height is
                    // measured up from the parent's bottom; with a parent 600 high and the pointer
                    // at y 450 there, the height becomes 150.
                    System.Drawing.Point vctrlPoint = this.Parent.PointToClient(
                        this.PointToScreen(e.Location));
                    this.Height = this.Parent.Height - vctrlPoint.Y;
                    _ctrl.DefaultHeight = this.Height;
                    
                }
            }
        }

        private void AutoHideContainerCtrl_MouseUp(object sender, MouseEventArgs e) {
            this._resizing = false;
        }

        private void AutoHideContainerCtrl_Paint(object sender, PaintEventArgs e) {
            if (_dock == DockStyle.Left) {
                e.Graphics.DrawLine(System.Drawing.SystemPens.ControlDark, new System.Drawing.Point(this.ClientSize.Width - 1, 0), new System.Drawing.Point(this.ClientSize.Width - 1, this.ClientSize.Height));
            } else if (_dock == DockStyle.Bottom) {
                e.Graphics.DrawLine(System.Drawing.SystemPens.ControlDark, new System.Drawing.Point(0, 0), new System.Drawing.Point(this.ClientSize.Width, 0));
            }
        }

        private void timer1_Tick(object sender, EventArgs e) {
            if (Visible && panelContainer.Controls.Count > 0) {
                System.Drawing.Point pt = MousePosition;
                // Nothing happens while the pointer is inside this control.
                if (!RectangleToScreen(ClientRectangle).Contains(pt)) {
                    Control ctrl = WinFormsServices.GetControlAt(TopLevelControl, pt);
                    // Over a ToolStripContainer, or where no control is found, the panel stays
                    // open until a later tick.
                    if (ctrl is ToolStripContainer || ctrl == null)
                        return;
                    // Controls tagged with this instance count as part of the panel and keep it
                    // open.
                    if (ctrl.Tag != this) {
                        AutoHide();
                        return;
                    }
                }
            }
        }

        public void AutoHide() {
            // Width goes to zero as well as the panel being hidden, so whoever shows it again has
            // to restore a width.
            this.Width = 0;
            this.Visible = false;
        }

        public DockStyle DockLayout {
            get{
                return _dock;
            }
            set {
                // Only Left and Bottom are laid out here; other values change the stored dock,
                // which MouseMove also reads for Right, but leave the panel and cursor as they
                // were.
                _dock = value;
                if (_dock == DockStyle.Left) {
                    panelContainer.Location = new System.Drawing.Point(0, 0);
                    panelContainer.Size = new System.Drawing.Size(ClientSize.Width - 3, ClientSize.Height);
                    this.Cursor = System.Windows.Forms.Cursors.VSplit;
                } else if (_dock == DockStyle.Bottom) {
                    panelContainer.Location = new System.Drawing.Point(0, 3);
                    panelContainer.Size = new System.Drawing.Size(ClientSize.Width, ClientSize.Height - 3);
                    this.Cursor = System.Windows.Forms.Cursors.HSplit;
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

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.panelContainer = new System.Windows.Forms.Panel();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // panelContainer
            // 
            this.panelContainer.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelContainer.Cursor = System.Windows.Forms.Cursors.Default;
            this.panelContainer.Location = new System.Drawing.Point(0, 0);
            this.panelContainer.Name = "panelContainer";
            this.panelContainer.Size = new System.Drawing.Size(141, 366);
            this.panelContainer.TabIndex = 0;
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 1500;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // AutoHideContainerCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panelContainer);
            this.Cursor = System.Windows.Forms.Cursors.VSplit;
            this.Name = "AutoHideContainerCtrl";
            this.Size = new System.Drawing.Size(146, 366);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.AutoHideContainerCtrl_MouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.AutoHideContainerCtrl_MouseMove);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.AutoHideContainerCtrl_Paint);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.AutoHideContainerCtrl_MouseUp);
            this.ResumeLayout(false);

        }

        #endregion

        public Panel panelContainer;
        private Timer timer1;
    }
}
