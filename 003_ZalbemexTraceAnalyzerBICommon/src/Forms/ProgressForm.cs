using System;
using System.Threading;
using System.Windows.Forms;

namespace Zalbemex.TraceAnalyzer.BI.Common.Forms
{
    /// <summary>
    /// Modal dialog showing a text while a worker thread runs; it closes when the thread ends.
    /// </summary>
    public class ProgressForm : Form
    {
        private const int DelayMilliseconds = 500;

        private Thread _thread;
        private System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer();

        public ProgressForm(string text, Thread thread)
        {
            _thread = thread;

            Label label = new Label();
            label.Text = text;
            label.Dock = DockStyle.Fill;
            label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            Controls.Add(label);

            Text = text;
            Width = 300;
            Height = 100;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            StartPosition = FormStartPosition.CenterScreen;

            _timer.Interval = 100;
            _timer.Tick += new EventHandler(OnTick);
        }

        /// <summary>
        /// Shows the dialog only when the thread is still running after a short delay.
        /// </summary>
        public void ShowDialogWithDelay()
        {
            if (_thread.Join(DelayMilliseconds))
            {
                return;
            }
            _timer.Start();
            ShowDialog();
            _timer.Stop();
        }

        private void OnTick(object sender, EventArgs e)
        {
            if (!_thread.IsAlive)
            {
                Close();
            }
        }
    }
}
