/*
 * Builds a panel from a plug-in. It shows the plug-in's parameters as text rows and a checklist of
 * every catalogued trace event, with the events whose ids appear in the plug-in's EVENTS parameter
 * ticked. Cancel closes the hosting form with a Cancel result.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Zalbemex.DbTools.Plugins.Tracer.Data;

namespace Zalbemex.DbTools.Plugins.Tracer
{
    /// <summary>
    /// Trace properties panel of a plugin: its parameters and the event catalogue with the events
    /// the trace records ticked.
    /// </summary>
    public class PluginControl : UserControl
    {
        internal ListView lvParameters;
        internal CheckedListBox clbEvents;
        internal Button btnCancel;

        public PluginControl(Plugin plugin)
        {
            InitializeComponent();

            // A new plug-in without a FILE_NAME parameter gets a default trace name row shown
            // first. That row is only displayed and is not added to the plug-in's parameters.
            if (plugin.State == Plugin.PluginState.New && !plugin.Parameters.ContainsKey("FILE_NAME"))
            {
                lvParameters.Items.Add(new ListViewItem(new string[] { "FILE_NAME", PluginFactory.GetDefaultTraceName() }));
            }
            foreach (KeyValuePair<string, object> parameter in plugin.Parameters)
            {
                lvParameters.Items.Add(new ListViewItem(new string[] { parameter.Key, Convert.ToString(parameter.Value) }));
            }

            List<int> traced = new List<int>();
            if (plugin.Parameters.ContainsKey("EVENTS"))
            {
                // When EVENTS is present it must hold a List of EventInfo, or the cast throws.
                foreach (Plugin.EventInfo info in (List<Plugin.EventInfo>)plugin.Parameters["EVENTS"])
                {
                    traced.Add(info.EventId);
                }
            }
            foreach (TraceEvent traceEvent in TraceEvents.Events)
            {
                // Events are listed in catalogue order; ids from EVENTS that match no catalogue
                // event are not shown.
                clbEvents.Items.Add(traceEvent.Name, traced.Contains(traceEvent.Id));
            }
        }

        private void InitializeComponent()
        {
            this.lvParameters = new ListView();
            this.clbEvents = new CheckedListBox();
            this.btnCancel = new Button();
            this.SuspendLayout();

            this.lvParameters.View = View.Details;
            this.lvParameters.Columns.Add("Parameter", 150);
            this.lvParameters.Columns.Add("Value", 200);
            this.lvParameters.Dock = DockStyle.Left;
            this.lvParameters.Width = 360;

            this.clbEvents.Dock = DockStyle.Fill;
            this.clbEvents.CheckOnClick = true;

            this.btnCancel.Text = "Cancel";
            this.btnCancel.Dock = DockStyle.Bottom;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);

            this.Controls.Add(this.clbEvents);
            this.Controls.Add(this.lvParameters);
            this.Controls.Add(this.btnCancel);
            this.Name = "PluginControl";
            this.Size = new System.Drawing.Size(700, 390);
            this.ResumeLayout(false);
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Form form = FindForm();
            if (form != null)
            {
                form.DialogResult = DialogResult.Cancel;
                form.Close();
            }
        }
    }
}
