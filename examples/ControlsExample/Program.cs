/*
 * Builds the window entirely in code and hands it to Application.Run, which blocks until the form
 * closes. The ActionList handlers and the PageRemoved handler all capture the same tabs variable,
 * so pages closed through one button change what the other button cycles through.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Zalbemex.TraceAnalyzer.Controls;
using Zalbemex.TraceAnalyzer.Controls.ActionList;
using Zalbemex.TraceAnalyzer.Controls.Chart;
using Zalbemex.TraceAnalyzer.Controls.WelcomePageRegionControl;

// One window showing the control library: tab pages with a pie chart, a tree, a label and a
// welcome page region, an auto-hide tool window and a tool strip driven by an action list.
class Program
{
    [STAThread]
    static void Main()
    {
        // Has to run before any control is created for visual styles to apply.
        Application.EnableVisualStyles();
        Form form = new Form();
        form.Text = "Controls example";
        form.Width = 900;
        form.Height = 600;

        DataTable durations = new DataTable();
        durations.Columns.Add("Event", typeof(string));
        durations.Columns.Add("Duration", typeof(double));
        // The durations total 200, so they are 60, 30 and 10 percent of it.
        durations.Rows.Add("SQL:BatchCompleted", 120.0);
        durations.Rows.Add("RPC:Completed", 60.0);
        durations.Rows.Add("SP:StmtCompleted", 20.0);
        PieChartCtrl chart = new PieChartCtrl();
        chart.HeaderText = "Duration by event";
        chart.DataSource = durations;

        TreeViewEx tree = new TreeViewEx();
        TreeNode server = tree.Nodes.Add("Server");
        server.Nodes.Add("Database 1");
        server.Nodes.Add("Database 2");
        server.ExpandAll();

        CustomLabel label = new CustomLabel();
        label.Text = "Turned label";
        label.Angle = 30;
        WelcomePageRegionControl region = new WelcomePageRegionControl();
        region.RegionCaption = "Welcome";
        Panel welcome = new Panel();
        region.Dock = DockStyle.Fill;
        label.Dock = DockStyle.Top;
        welcome.Controls.Add(region);
        // Added last, the label is docked first, along the top, and the region fills the rest.
        welcome.Controls.Add(label);

        XPTabControl tabs = new XPTabControl();
        tabs.Dock = DockStyle.Fill;
        tabs.TabPages.Add(new XPTabPage("Chart", chart));
        tabs.TabPages.Add(new XPTabPage("Tree", tree));
        tabs.TabPages.Add(new XPTabPage("Welcome", welcome));

        ToolWindowContainerCtrl toolWindow = new ToolWindowContainerCtrl();
        toolWindow.Controls.Add(new Label());
        toolWindow.Controls[0].Text = "Tool window";
        AutoHideContainerCtrl autoHide = new AutoHideContainerCtrl(toolWindow);
        autoHide.Dock = DockStyle.Left;
        autoHide.DockLayout = DockStyle.Left;

        ToolStrip strip = new ToolStrip();
        ToolStripButton next = new ToolStripButton("Next page");
        ToolStripButton close = new ToolStripButton("Close page");
        strip.Items.Add(next);
        strip.Items.Add(close);
        ActionList actions = new ActionList();
        actions.AddAction("Next", new ToolStripItem[] { next }, delegate(object sender, EventArgs e)
        {
            // Wraps past the last page, e.g. index 2 of 3 pages gives 0; with no pages this would
            // divide by zero, and the PageRemoved handler below disables this action once the
            // count reaches zero.
            tabs.SelectedIndex = (tabs.SelectedIndex + 1) % tabs.TabPages.Count;
        });
        actions.AddAction("Close", new ToolStripItem[] { close }, delegate(object sender, EventArgs e)
        {
            tabs.TabPages.RemoveAt(tabs.SelectedIndex);
        });
        tabs.PageRemoved += delegate(object sender, XPTabPageEventArgs e)
        {
            // Pages are never added back, so once none remain both actions stay disabled.
            actions["Close"].Enabled = tabs.TabPages.Count > 0;
            actions["Next"].Enabled = tabs.TabPages.Count > 0;
        };

        // Docking goes in reverse order of adding: the strip takes the top, the auto-hide
        // container the left edge, and the tabs fill the rest.
        form.Controls.Add(tabs);
        form.Controls.Add(autoHide);
        form.Controls.Add(strip);
        Application.Run(form);
    }
}
