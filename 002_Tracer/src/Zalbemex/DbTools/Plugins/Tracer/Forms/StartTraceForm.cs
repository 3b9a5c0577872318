/*
 * Dialog titled "Trace Properties" that shows a PluginControl built from the given plugin, filling
 * a fixed-size window centred on the screen.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Zalbemex.DbTools.Plugins.Tracer.Properties;
using System.Data.SqlClient;
using Zalbemex.DbTools.Plugins.Tracer.Data;

namespace Zalbemex.DbTools.Plugins.Tracer.Forms
{
    public class StartTraceForm : Form
    {
        private IContainer components = null;

        public StartTraceForm(Plugin plugin)
        {
            InitializeComponent();
            this.Icon = Properties.Resources.Trace16x16;

            // Docking the control fills the client area; making its btnCancel the form's
            // CancelButton lets the Escape key press that button.
            PluginControl ctrl = new PluginControl(plugin);
            this.Controls.Add(ctrl);
            ctrl.Dock = DockStyle.Fill;
            this.CancelButton = ctrl.btnCancel;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(704, 397);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "StartTraceForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Trace Properties";
            this.ResumeLayout(false);
        }
    }
}
