/*
 * Exercises the custom Windows Forms controls without showing a form. It covers tab paging,
 * closing and scrolling, the auto-hide container, the pie chart, the tree comparer and tree
 * helpers, the checked tree view, and the action list. Where a control reacts only through private
 * handlers or protected mouse methods, the tests reach them by reflection or through small
 * subclasses. Drawing is checked by rendering into a bitmap and looking for colors. Contains scans
 * every pixel, and Node builds tree nodes whose Tag list holds the text followed by the values the
 * comparer reads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using Zalbemex.TraceAnalyzer.Controls;
using Zalbemex.TraceAnalyzer.Controls.Chart;
using ActionList = Zalbemex.TraceAnalyzer.Controls.ActionList.ActionList;

namespace BackEnd.Tests.Controls
{
    public class ControlsTests
    {
        /// <summary>
        /// The toolbar and its click handler are private, so they are reached by reflection and
        /// invoked as a click on the button at the given index would invoke them.
        /// </summary>
        static void ClickToolButton(XPTabControl tabs, int button)
        {
            ToolBar bar = (ToolBar)typeof(XPTabControl).GetField("toolBar1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tabs);
            typeof(XPTabControl).GetMethod("toolBar1_ButtonClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(tabs, new object[] { bar, new ToolBarButtonClickEventArgs(bar.Buttons[button]) });
        }

        [Fact]
        public void TabPagesAreAddedSelectedAndClosed()
        {
            XPTabControl tabs = new XPTabControl();
            Label first = new Label(), second = new Label(), third = new Label();
            XPTabPage page1 = new XPTabPage("First", first);
            XPTabPage page2 = new XPTabPage("Second", second);
            XPTabPage page3 = new XPTabPage("Third", third);
            tabs.TabPages.Add(page1);
            tabs.TabPages.Add(page2);
            tabs.TabPages.Add(page3);
            // The first page added becomes the selected page, and its content is parented into the
            // control.
            Assert.Same(page1, tabs.SelectedTabPage);
            Assert.NotNull(first.Parent);

            List<XPTabPageChangeEventArgs> changes = new List<XPTabPageChangeEventArgs>();
            tabs.SelectedPageChanged += delegate(object sender, XPTabPageChangeEventArgs e) { changes.Add(e); };
            // Selecting index 2 raises one change event, from page1 to page3, and swaps the
            // content so that only the selected page's control has a parent.
            tabs.SelectedIndex = 2;
            Assert.Same(page1, changes[0].OldPage);
            Assert.Same(page3, changes[0].NewPage);
            Assert.NotNull(third.Parent);
            Assert.Null(first.Parent);

            bool cancel = true;
            List<XPTabPage> removed = new List<XPTabPage>();
            tabs.AskPageClosing += delegate(object sender, XPTabPageCancelEventArgs e) { e.Cancel = cancel; };
            tabs.PageRemoved += delegate(object sender, XPTabPageEventArgs e) { removed.Add(e.Page); };
            // The close button acts on the selected page; because AskPageClosing sets Cancel, all
            // three pages stay in place.
            ClickToolButton(tabs, 3);
            Assert.Equal(3, tabs.TabPages.Count);

            cancel = false;
            tabs.SelectedIndex = 1;
            // With cancel cleared the close goes through: page2 is removed and the selection moves
            // to page3, which now sits at index 1.
            ClickToolButton(tabs, 3);
            Assert.Equal(new XPTabPage[] { page2 }, removed.ToArray());
            Assert.Same(page3, tabs.SelectedTabPage);
            Assert.Equal(1, tabs.TabPages.IndexOf(page3));

            // Removing pages through the collection also raises PageRemoved, so the removed list
            // ends as page2, page3, page1. After the last removal no page is selected.
            tabs.TabPages.RemoveAt(1);
            Assert.Same(page1, tabs.SelectedTabPage);
            tabs.TabPages.RemoveAt(0);
            Assert.Equal(-1, tabs.SelectedIndex);
            Assert.Equal(3, removed.Count);
        }

        [Fact]
        public void MovableTabsOverlapAndScrollWhileFixedTabsStay()
        {
            XPTabControl tabs = new XPTabControl();
            XPTabPage pinned = new XPTabPage("Pinned", new Label());
            pinned.Fixed = true;
            tabs.TabPages.Add(pinned);
            XPTabPage a = new XPTabPage("A", new Label());
            XPTabPage b = new XPTabPage("B", new Label());
            tabs.TabPages.Add(a);
            tabs.TabPages.Add(b);

            // Only the movable pages are listed in the header; the fixed page stays outside that
            // list at the left indent.
            Assert.Equal(new XPTabPage[] { a, b }, tabs.FirstVisibleTabPage.HeaderControl.GetHeaderPages());
            // Each movable page starts at the previous page's right edge plus
            // DistBetweenMovablePages.
            Assert.Equal(a.Left + a.Width + tabs.DistBetweenMovablePages, b.Left);
            Assert.Equal(tabs.LeftIndent, pinned.Left);

            // Making B the first visible page moves A to a negative left position, while the fixed
            // page keeps its place.
            tabs.FirstVisibleTabPage = b;
            Assert.Same(b, tabs.FirstVisibleTabPage);
            Assert.True(a.Left < 0);
            Assert.Equal(tabs.LeftIndent, pinned.Left);
        }

        /// <summary>
        /// Turns a drag into calls to the protected mouse handlers: press at x 0, then move and
        /// release at x.
        /// </summary>
        class DraggedContainer : AutoHideContainerCtrl
        {
            public DraggedContainer(ToolWindowContainerCtrl ctrl) : base(ctrl) { }
            public void Drag(int x)
            {
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, x, 10, 0));
                OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, 10, 0));
            }
        }

        [Fact]
        public void AutoHideContainerHostsResizesAndHidesTheToolWindow()
        {
            ToolWindowContainerCtrl tool = new ToolWindowContainerCtrl();
            DraggedContainer container = new DraggedContainer(tool);
            Assert.Same(container.panelContainer, tool.Parent);
            Assert.Equal(DockStyle.Fill, tool.Dock);

            // Dragging to 180 gives a width of 183, three pixels more than the drag distance, and
            // the tool window keeps that as its default width.
            container.Drag(180);
            Assert.Equal(183, container.Width);
            Assert.Equal(183, tool.DefaultWidth);

            // Once docked to the bottom, the resize cursor becomes the horizontal split cursor.
            container.DockLayout = DockStyle.Bottom;
            Assert.Equal(Cursors.HSplit, container.Cursor);
            // AutoHide collapses the container to zero width and hides it.
            container.AutoHide();
            Assert.Equal(0, container.Width);
            Assert.False(container.Visible);
        }

        [Fact]
        public void PieSlicesAndLegendFollowTheRowsWithValues()
        {
            DataTable table = new DataTable();
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add("Value", typeof(double));
            // The DBNull row gets neither a slice nor a legend entry.
            table.Rows.Add("a", 3.0);
            table.Rows.Add("none", DBNull.Value);
            table.Rows.Add("c", 1.0);
            PieChartCtrl chart = new PieChartCtrl();
            chart.DataSource = table;

            Dictionary<string, Color> legend = chart.GetLegendItems();
            Assert.Equal(new string[] { "a", "c" }, new List<string>(legend.Keys).ToArray());
            // Colors are indexed by row position, not by slice: c is the third row, so it takes
            // color 2 even though it is the second slice, and color 1 is never drawn.
            Assert.Equal(RandomColorGenerator.GetColorAt(2), legend["c"]);

            using (Bitmap bitmap = new Bitmap(200, 200))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    chart.DrawChart(g, bitmap.Size);
                }
                Assert.True(Contains(bitmap, RandomColorGenerator.GetColorAt(0)));
                Assert.True(Contains(bitmap, RandomColorGenerator.GetColorAt(2)));
                Assert.False(Contains(bitmap, RandomColorGenerator.GetColorAt(1)));
            }
            chart.SelectElement("c");

            // a new source drops the selection, and a row of zero gets no label
            DataTable next = table.Clone();
            // DataTable.Clone copies only the columns, so next holds just the two new rows.
            next.Rows.Add("b", 2.0);
            next.Rows.Add("zero", 0.0);
            chart.DataSource = next;
            chart.ShowLegend = false;
            using (Bitmap bitmap = new Bitmap(200, 200))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    chart.DrawChart(g, bitmap.Size);
                }
                Assert.False(Contains(bitmap, Color.Red));
                // A new Bitmap starts fully transparent, so an alpha of 0 at (1,1) shows that
                // nothing was painted in that corner.
                Assert.Equal(0, bitmap.GetPixel(1, 1).A);
            }
        }

        /// <summary>
        /// Compares ARGB values because Color equality also compares names, so a named color would
        /// not equal the same pixel value read back.
        /// </summary>
        static bool Contains(Bitmap bitmap, Color color)
        {
            for (int x = 0; x < bitmap.Width; x++)
                for (int y = 0; y < bitmap.Height; y++)
                    if (bitmap.GetPixel(x, y).ToArgb() == color.ToArgb())
                        return true;
            return false;
        }

        /// <summary>
        /// Tag holds the text at index 0 and the values after it, so comparer column 1 reads the
        /// first value.
        /// </summary>
        static TreeNode Node(string text, params double[] values)
        {
            TreeNode node = new TreeNode(text);
            List<object> tag = new List<object>();
            tag.Add(text);
            foreach (double v in values)
                tag.Add(v);
            node.Tag = tag;
            return node;
        }

        [Fact]
        public void TreeNodesSortByTheirNestedSums()
        {
            // Sums include every descendant: big totals 1 + 5 + 4 = 10 against small's 7, so small
            // sorts first in ascending order.
            TreeNode big = Node("big", 1);
            big.Nodes.Add(Node("child", 5));
            big.Nodes[0].Nodes.Add(Node("grandchild", 4));
            TreeNode small = Node("small", 7);

            Assert.True(new TreeViewNodeComparer(SortOrder.Ascending, 1).Compare(small, big) < 0);
            Assert.True(new TreeViewNodeComparer(SortOrder.Descending, 1).Compare(small, big) > 0);
            // Column 0 compares the text, and "big" comes before "small" alphabetically.
            Assert.True(new TreeViewNodeComparer(SortOrder.Ascending, 0).Compare(big, small) < 0);
            TreeNode empty = new TreeNode("z");
            empty.Tag = DBNull.Value;
            // A node whose Tag is DBNull holds no values, yet it still compares before big in
            // descending order.
            Assert.True(new TreeViewNodeComparer(SortOrder.Descending, 1).Compare(empty, big) < 0);
        }

        [Fact]
        public void TreeNodesAreFoundMovedAndEnumerated()
        {
            TreeView source = new TreeView();
            TreeNode server = source.Nodes.Add("srv", "Server");
            TreeNode db = server.Nodes.Add("db", "Sales");
            db.Tag = 42;
            TreeView dest = new TreeView();
            dest.Nodes.Add("srv", "Server");

            // The search covers the whole tree, so it finds the nested db node.
            Assert.Same(db, WinFormsServices.FindTreeNodeByTag(source, 42));
            // The moved node goes under the target's node with the same key, srv, rather than
            // becoming a new root, and it leaves the source tree.
            WinFormsServices.MoveTreeNode(db, dest);
            Assert.Empty(server.Nodes);
            Assert.Single(dest.Nodes);
            Assert.Equal(42, dest.Nodes[0].Nodes[0].Tag);

            List<string> seen = new List<string>();
            EnumTreeNodesEventArgs args = new EnumTreeNodesEventArgs(null);
            // Parents are visited before their children, so Server is seen before Sales.
            WinFormsServices.EnumTreeNodes(dest.Nodes, delegate(object sender, EnumTreeNodesEventArgs e) { seen.Add(e.Node.Text); }, ref args);
            Assert.Equal(new string[] { "Server", "Sales" }, seen.ToArray());
            // DBNull counts as empty, but zero does not.
            Assert.True(WinFormsServices.EmptyValue(DBNull.Value));
            Assert.False(WinFormsServices.EmptyValue(0));
        }

        [Fact]
        public void CheckingATreeBranchChecksItsChildrenAndMixesItsParent()
        {
            TreeViewEx tree = new TreeViewEx();
            TreeNode root = tree.Nodes.Add("root");
            TreeNode left = root.Nodes.Add("left");
            TreeNode right = root.Nodes.Add("right");
            left.Nodes.Add("leaf");

            // Checking the root checks every descendant. The root's image index becomes 1 when all
            // its children are checked and 2 when they are mixed, using a list of three images.
            root.Checked = true;
            Assert.True(left.Nodes[0].Checked);
            Assert.Equal(1, root.ImageIndex);

            right.Checked = false;
            Assert.Equal(2, root.ImageIndex);
            Assert.Equal(3, tree.imageList1.Images.Count);

            // without AutoCheck a link node still answers a click
            ClickedTree links = new ClickedTree();
            links.AutoCheck = false;
            // CreateControl gives the tree a handle, so node bounds are real before the click.
            links.CreateControl();
            TreeNode link = links.Nodes.Add("open");
            link.Tag = "Link";
            List<TreeNode> clicked = new List<TreeNode>();
            links.NodeLinkClick += delegate(object sender, TreeNodeMouseClickEventArgs e) { clicked.Add(e.Node); };
            // A point two pixels inside the node's top-left corner lands on the node.
            links.Click(link.Bounds.Left + 2, link.Bounds.Top + 2);
            Assert.Equal(new TreeNode[] { link }, clicked.ToArray());
        }

        /// <summary>
        /// Exposes the protected OnMouseDown so a click at a given point can be simulated.
        /// </summary>
        class ClickedTree : TreeViewEx
        {
            public void Click(int x, int y)
            {
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
            }
        }

        [Fact]
        public void ActionListKeepsItsItemsInStep()
        {
            ToolStripButton button = new ToolStripButton();
            ToolStripMenuItem menu = new ToolStripMenuItem();
            int clicks = 0;
            ActionList actions = new ActionList();
            // One action drives both the button and the menu item, with a single click handler.
            actions.AddAction("Save", new ToolStripItem[] { button, menu }, delegate(object sender, EventArgs e) { clicks++; });

            // Setting Enabled on the action is pushed to every item it holds.
            actions["Save"].Enabled = false;
            Assert.False(button.Enabled);
            Assert.False(menu.Enabled);
            actions["Save"].Enabled = true;
            menu.PerformClick();
            Assert.Equal(1, clicks);

            Bitmap image = new Bitmap(16, 16);
            // No AddAction call names Open; the test expects indexing that unknown name to give a
            // usable action.
            actions["Open"].Image = image;
            actions["Open"].Enabled = false;
            ToolStripButton late = new ToolStripButton();
            // An item added later takes on the action's current image and enabled state.
            actions["Open"].Add(late);
            Assert.Same(image, late.Image);
            Assert.False(late.Enabled);
        }
    }
}
