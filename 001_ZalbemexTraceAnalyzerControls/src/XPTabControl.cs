/*
 * Shows pages as tabs in two header strips, fixed pages in a left strip sized to fit them and
 * movable pages in a strip beside it, with a toolbar to scroll, list and close pages. Selecting a
 * page through SelectedIndex docks that page's control into the content panel and raises
 * SelectedPageChanged. RecalculateHeaderContainers resizes the strips and then calls
 * RefreshButtonStates, which enables the toolbar buttons from the header offset and page widths.
 * While LockUpdate is set, selection changes skip swapping the content; clearing it recalculates
 * the layout and reloads the selected page.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;

namespace Zalbemex.TraceAnalyzer.Controls
{
	public class XPTabControl : UserControl
	{
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Only the height is used; it sets the height of both headers, the header row and the
		/// divider line.
		/// </summary>
		private Size _itemSize = new Size(0, 22);
		XPTabControlHeader _header;
		XPTabControlHeader _fixedHeader;
		XPTabPageCollection _pages;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.Panel panelControlContainer;
		private System.Windows.Forms.Panel panelFixedHeaderContainer;
		internal System.Windows.Forms.ToolBar toolBar1;
		internal System.Windows.Forms.ToolBarButton buttonMoveLeft;
		internal System.Windows.Forms.ToolBarButton buttonMoveRight;
		private System.Windows.Forms.ToolBarButton buttonClose;
		private System.Windows.Forms.Panel panelHeaderContainer;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel panelMainHeaderContainer;
		private System.Windows.Forms.ImageList _imageList;
		/// <summary>
		/// -1 means nothing is selected, and the content panel is then empty.
		/// </summary>
		private int _selectedIndex = -1;
		private int _fixedPageDist = 5;
		/// <summary>
		/// Spacing added after each movable tab when widths are summed; at -7 a 100-pixel tab takes
		/// up 93 pixels.
		/// </summary>
		private int _overlappedDist = -7;
		private int _leftIndent = 5;
		private System.Windows.Forms.ToolBarButton buttonItems;
		public event XPTabPageChangeEventHandler SelectedPageChanged;
		public event EventHandler PageLeftMouseButtonClicked;
		public event XPTabPageEventHadler PageRemoved;
		public event XPTabPageCancelEventHandler AskPageClosing;
		private ContextMenuStrip _pageContextMenu;
		private ContextMenuStrip _itemsMenu = new ContextMenuStrip();
		private System.Windows.Forms.ImageList imageList2;
		/// <summary>
		/// While true, the SelectedIndex setter records the index but leaves the content panel as
		/// it is.
		/// </summary>
		bool _lockUpdate;

		public XPTabControl()
		{
			InitializeComponent();
			_header = new XPTabControlHeader(this, false);
			_fixedHeader = new XPTabControlHeader(this, true);
			_pages = new XPTabPageCollection(this);
			panelHeaderContainer.Controls.Add(_header);
			panelFixedHeaderContainer.Controls.Add(_fixedHeader);
			_header.TabControl = this;
			_header.Left = 0;
			_header.Height = _itemSize.Height;
			// RefreshButtonStates treats a negative _header.Left as scrolled, so the header's
			// width is fixed rather than fitted to its container.
			_header.Width = 2000;
			_fixedHeader.TabControl = this;
			_fixedHeader.Left = 0;
			_fixedHeader.Height = _itemSize.Height;
			_fixedHeader.Width = 2000;
			// Puts the 1-pixel divider panel on the bottom row of the header; with the default
			// height of 22 it sits at Top 21.
			panel1.Top = _itemSize.Height - 1;
			panelMainHeaderContainer.Height = _header.Height;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			// _itemsMenu comes from a field initializer, not the designer container, so it is
			// disposed on its own.
			if (disposing)
			{
				_itemsMenu.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Designer
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(XPTabControl));
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.panelControlContainer = new System.Windows.Forms.Panel();
			this.panelMainHeaderContainer = new System.Windows.Forms.Panel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.panelFixedHeaderContainer = new System.Windows.Forms.Panel();
			this.toolBar1 = new System.Windows.Forms.ToolBar();
			this.buttonMoveLeft = new System.Windows.Forms.ToolBarButton();
			this.buttonMoveRight = new System.Windows.Forms.ToolBarButton();
			this.buttonItems = new System.Windows.Forms.ToolBarButton();
			this.buttonClose = new System.Windows.Forms.ToolBarButton();
			this.imageList2 = new System.Windows.Forms.ImageList(this.components);
			this.panelHeaderContainer = new System.Windows.Forms.Panel();
			this.panelMainHeaderContainer.SuspendLayout();
			this.SuspendLayout();
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.White;
			this.imageList1.Images.SetKeyName(0, "");
			this.imageList1.Images.SetKeyName(1, "");
			this.imageList1.Images.SetKeyName(2, "");
			this.imageList1.Images.SetKeyName(3, "");
			this.imageList1.Images.SetKeyName(4, "");
			this.imageList1.Images.SetKeyName(5, "arrow_down.bmp");
			// 
			// panelControlContainer
			// 
			this.panelControlContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelControlContainer.Location = new System.Drawing.Point(0, 32);
			this.panelControlContainer.Name = "panelControlContainer";
			this.panelControlContainer.Size = new System.Drawing.Size(712, 392);
			this.panelControlContainer.TabIndex = 7;
			// 
			// panelMainHeaderContainer
			// 
			this.panelMainHeaderContainer.Controls.Add(this.panel1);
			this.panelMainHeaderContainer.Controls.Add(this.panelFixedHeaderContainer);
			this.panelMainHeaderContainer.Controls.Add(this.toolBar1);
			this.panelMainHeaderContainer.Controls.Add(this.panelHeaderContainer);
			this.panelMainHeaderContainer.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelMainHeaderContainer.Location = new System.Drawing.Point(0, 0);
			this.panelMainHeaderContainer.Name = "panelMainHeaderContainer";
			this.panelMainHeaderContainer.Size = new System.Drawing.Size(712, 32);
			this.panelMainHeaderContainer.TabIndex = 8;
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.panel1.BackColor = System.Drawing.SystemColors.ControlDark;
			this.panel1.Location = new System.Drawing.Point(615, 24);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(96, 1);
			this.panel1.TabIndex = 9;
			// 
			// panelFixedHeaderContainer
			// 
			this.panelFixedHeaderContainer.Location = new System.Drawing.Point(0, 0);
			this.panelFixedHeaderContainer.Name = "panelFixedHeaderContainer";
			this.panelFixedHeaderContainer.Size = new System.Drawing.Size(104, 32);
			this.panelFixedHeaderContainer.TabIndex = 8;
			// 
			// toolBar1
			// 
			this.toolBar1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.toolBar1.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.toolBar1.AutoSize = false;
			this.toolBar1.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
            this.buttonMoveLeft,
            this.buttonMoveRight,
            this.buttonItems,
            this.buttonClose});
			this.toolBar1.ButtonSize = new System.Drawing.Size(12, 12);
			this.toolBar1.Divider = false;
			this.toolBar1.Dock = System.Windows.Forms.DockStyle.None;
			this.toolBar1.DropDownArrows = true;
			this.toolBar1.ImageList = this.imageList2;
			this.toolBar1.Location = new System.Drawing.Point(618, 1);
			this.toolBar1.Name = "toolBar1";
			this.toolBar1.ShowToolTips = true;
			this.toolBar1.Size = new System.Drawing.Size(92, 21);
			this.toolBar1.TabIndex = 7;
			this.toolBar1.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.toolBar1_ButtonClick);
			// 
			// buttonMoveLeft
			// 
			this.buttonMoveLeft.ImageIndex = 0;
			this.buttonMoveLeft.Name = "buttonMoveLeft";
			this.buttonMoveLeft.ToolTipText = "Scroll Left";
			// 
			// buttonMoveRight
			// 
			this.buttonMoveRight.ImageIndex = 2;
			this.buttonMoveRight.Name = "buttonMoveRight";
			this.buttonMoveRight.ToolTipText = "Scroll Right";
			// 
			// buttonItems
			// 
			this.buttonItems.ImageIndex = 5;
			this.buttonItems.Name = "buttonItems";
			this.buttonItems.ToolTipText = "Active Documents";
			// 
			// buttonClose
			// 
			this.buttonClose.ImageIndex = 4;
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.ToolTipText = "Close";
			// 
			// imageList2
			// 
			this.imageList2.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList2.ImageStream")));
			this.imageList2.TransparentColor = System.Drawing.Color.Magenta;
			this.imageList2.Images.SetKeyName(0, "MoveLeft.bmp");
			this.imageList2.Images.SetKeyName(1, "MoveLeft_Disabled.bmp");
			this.imageList2.Images.SetKeyName(2, "MoveRight.bmp");
			this.imageList2.Images.SetKeyName(3, "MoveRight_Disabled.bmp");
			this.imageList2.Images.SetKeyName(4, "CloseMark.bmp");
			this.imageList2.Images.SetKeyName(5, "DropDown.bmp");
			// 
			// panelHeaderContainer
			// 
			this.panelHeaderContainer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
							| System.Windows.Forms.AnchorStyles.Right)));
			this.panelHeaderContainer.Location = new System.Drawing.Point(104, 0);
			this.panelHeaderContainer.Name = "panelHeaderContainer";
			this.panelHeaderContainer.Size = new System.Drawing.Size(511, 32);
			this.panelHeaderContainer.TabIndex = 6;
			this.panelHeaderContainer.Resize += new System.EventHandler(this.panelHeaderContainer_Resize);
			// 
			// XPTabControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.panelControlContainer);
			this.Controls.Add(this.panelMainHeaderContainer);
			this.Name = "XPTabControl";
			this.Size = new System.Drawing.Size(712, 424);
			this.panelMainHeaderContainer.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Move buttons find the first visible page among the header pages and step one place; if
		/// it is not found, pos stays -1, so right jumps to the first header page and left does
		/// nothing.
		/// </summary>
		private void toolBar1_ButtonClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{
			if (e.Button == buttonMoveRight)
			{
				XPTabPage firstPage = FirstVisibleTabPage;
				XPTabPage[] pages = _header.GetHeaderPages();
				int pos = -1;
				for (int n=0; n<pages.Length; n++)
				{
					if (pages[n] == firstPage)
					{
						pos = n;
						break;
					}
				}
				if (pos < pages.Length - 1)
				{
					FirstVisibleTabPage = pages[pos+1];
				}
			}
			else if (e.Button == buttonMoveLeft)
			{
				XPTabPage firstPage = FirstVisibleTabPage;
				XPTabPage[] pages = _header.GetHeaderPages();
				int pos = -1;
				for (int n=0; n<pages.Length; n++)
				{
					if (pages[n] == firstPage)
					{
						pos = n;
						break;
					}
				}
				if (pos > 0)
				{
					FirstVisibleTabPage = pages[pos-1];
				}
			}
			else if (e.Button == buttonClose)
			{
				// The selected page is removed only if no AskPageClosing handler cancels.
				if (AskCanClosePage (TabPages [SelectedIndex])) TabPages.RemoveAt (SelectedIndex);
			}
			else if (e.Button == buttonItems)
			{
				// The menu is rebuilt on every click so it matches the current pages; the old
				// items are disposed.
				ToolStripItem[] oldItems = new ToolStripItem[_itemsMenu.Items.Count];
				_itemsMenu.Items.CopyTo(oldItems, 0);
				_itemsMenu.Items.Clear();
				foreach (ToolStripItem oldItem in oldItems) oldItem.Dispose();
				for (int n=0; n<TabPages.Count; n++)
				{
					ToolStripMenuItem it = new ToolStripMenuItem (TabPages[n].Text);
					it.Tag = TabPages[n];
					it.Click += new EventHandler (TabPageMenuItemClick);
					it.ImageScaling = ToolStripItemImageScaling.None;
					it.Image = TabPages[n].Image;
					_itemsMenu.Items.Add (it);
				}
				// Shown 16 pixels below the top of the toolbar.
				_itemsMenu.Show (toolBar1, new Point(0,16));
			}
		}

		internal void OnPageRemoved (XPTabPage page)
		{
			if (PageRemoved != null) PageRemoved (this, new XPTabPageEventArgs (page));
		}

		/// <summary>
		/// Returns true when no one subscribes; handlers share one args object, so the Cancel value
		/// left after the last handler decides.
		/// </summary>
		internal bool AskCanClosePage (XPTabPage page)
		{
			if (AskPageClosing != null)
			{
				XPTabPageCancelEventArgs args = new XPTabPageCancelEventArgs (page);
				AskPageClosing (this, args);
				return !args.Cancel;
			}
			return true;
		}

		internal void OnPageLeftMouseButtonClicked (XPTabPage page)
		{
			// The sender passed on is the page, not this control.
			if (PageLeftMouseButtonClicked != null) PageLeftMouseButtonClicked (page, EventArgs.Empty);
		}

		internal void TabPageMenuItemClick (object sender, EventArgs e)
		{
			ToolStripMenuItem mi = sender as ToolStripMenuItem;
			// The menu item's Tag holds its page; the setter ignores a page that is no longer in
			// the collection.
			SelectedTabPage = mi.Tag as XPTabPage;
		}

		#region Some Properties

		public Size ItemSize
		{
			get { return _itemSize; }
			set 
			{
				_itemSize = value;
				panel1.Top = value.Height - 1;
				_header.Height = _itemSize.Height;
				_fixedHeader.Height = _itemSize.Height;
				panelMainHeaderContainer.Height = _header.Height;
				// Centers the toolbar in the header row; with heights 22 and 21, integer division
				// gives Top 0.
				toolBar1.Top = (panelMainHeaderContainer.Height - toolBar1.Height) / 2;
				_header.Refresh();
				_fixedHeader.Refresh();
			}
		}

		public XPTabPageCollection TabPages
		{
			get { return _pages; }
		}

		public int SelectedIndex
		{
			get { return _selectedIndex; }
			// Order matters: the content is swapped before ScrollIntoView, and the event fires
			// only when the index actually changed, so setting the same index reloads the content
			// silently.
			set 
			{
				int ixOld = _selectedIndex;
				_selectedIndex = value;
				if (value != -1)
				{
					if (!_lockUpdate)
					{
						XPTabPage page = _pages[value];
						panelControlContainer.Controls.Clear();
						if (page.Control != null)
						{
							panelControlContainer.Controls.Add(page.Control);
							page.Control.Dock = DockStyle.Fill;
						}
					}
					ScrollIntoView (_pages[value]);
					if (ixOld != _selectedIndex && SelectedPageChanged != null)
					{
						XPTabPage oldPage = null;
						// The old index may be out of range, for example after pages were removed;
						// the event then gets a null old page.
						if (ixOld > -1 && ixOld < _pages.Count) oldPage = _pages[ixOld];
						XPTabPage newPage = _pages[_selectedIndex];
						SelectedPageChanged (this, new XPTabPageChangeEventArgs (oldPage, newPage));
					}
				}
				else
				{
					panelControlContainer.Controls.Clear();
				}
				Refresh();
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public XPTabPage SelectedTabPage
		{
			get 
			{
				if (SelectedIndex == -1) return null;
				else return TabPages [SelectedIndex];
			}
			set 
			{
				// A page not in the collection gives -1 and leaves the selection unchanged.
				int ix = TabPages.IndexOf (value);
				if (ix > -1) SelectedIndex = ix;
			}
		}

		public int DistBetweenFixedPages
		{
			get { return _fixedPageDist; }
			set 
			{
				_fixedPageDist = value;
				RecalculateHeaderContainers();
			}
		}

		public int DistBetweenMovablePages
		{
			get { return _overlappedDist; }
			set 
			{
				_overlappedDist = value;
				// Only repaints the movable header; the container sizes do not depend on this
				// spacing.
				_header.Refresh();
			}
		}

		public XPTabPage FirstVisibleTabPage
		{
			get { return _header.FirstVisiblePage; }
			set 
			{ 
				_header.FirstVisiblePage = value; 
			}
		}

		public int LeftIndent
		{
			get { return _leftIndent; }
			set
			{
				_leftIndent = value;
				RecalculateHeaderContainers();
			}
		}

		internal XPTabControlHeader FixedHeaderContainer
		{
			get { return _fixedHeader; }
		}
		
		internal XPTabControlHeader HeaderContainer
		{
			get { return _header; }
		}
		
		public ImageList ImageList
		{
			get { return _imageList; }
			set { _imageList = value; RecalculateHeaderContainers(); }
		}

		public ContextMenuStrip PageContextMenuStrip
		{
			get { return _pageContextMenu; }
			set { _pageContextMenu = value; }
		}

		[DefaultValue (true)]
		public bool ShowToolButtons
		{
			get { return toolBar1.Visible; }
			set { toolBar1.Visible = value; }
		}
		
		public string[] ControlButtonsToolTips
		{
			get 
			{
				List<string> tips = new List<string>();
				for (int n=0; n<toolBar1.Buttons.Count; n++)
					tips.Add (toolBar1.Buttons[n].ToolTipText);
				return tips.ToArray();
			}
			// Entries go to the buttons in toolbar order: left, right, items, close. The array
			// needs at least as many entries as there are buttons, and extra entries are ignored.
			set
			{
				for (int n=0; n<toolBar1.Buttons.Count; n++)
					toolBar1.Buttons[n].ToolTipText = value[n];
			}
		}		

		#endregion
		
		/// <summary>
		/// Example: indent 5 and two fixed pages 80 and 60 wide with spacing 5 give 5+140+5 = 150,
		/// so the fixed strip is 151 wide and the movable strip starts at 151 and takes the width
		/// left over after the toolbar.
		/// </summary>
		internal void RecalculateHeaderContainers()
		{
			int w = _leftIndent;
			int np = 0;
			for (int n=0; n<_pages.Count; n++)
			{
				if (_pages[n].Fixed) {
					w += _pages[n].Width;
					np++;
				}
			}
			if (np > 0) w += (np-1) * DistBetweenFixedPages;
			
			panelFixedHeaderContainer.Width = w + 1;
			panelHeaderContainer.Left = panelFixedHeaderContainer.Width + panelFixedHeaderContainer.Left;
			panelHeaderContainer.Width = this.Width - panelFixedHeaderContainer.Width - toolBar1.Width;
			_header.Refresh();
			_fixedHeader.Refresh();
			RefreshButtonStates();
		}

		internal void RefreshButtonStates()
		{
			if (_header != null && _pages != null)
			{
				buttonClose.Enabled = TabPages.Count > 0;
				
				// A header at Left 0 or more has nothing hidden to its left.
				if (_header.Left >= 0) 
				{
					buttonMoveLeft.Enabled = false;
				}
				else 
				{
					buttonMoveLeft.Enabled = true;
				}
				// Estimates the movable strip's length; for two 100-wide pages, fixed spacing 5
				// and movable spacing -7, that is 5+93+93 = 191, and with Left -50, 141 is
				// compared with the container width.
				int vw = DistBetweenFixedPages;
				XPTabPage[] pages = _header.GetHeaderPages();
				for (int n=0; n<pages.Length; n++)
				{
					vw += pages[n].Width + DistBetweenMovablePages;
				}
				if ((vw + _header.Left) > panelHeaderContainer.Width) buttonMoveRight.Enabled = true;
				else buttonMoveRight.Enabled = false;
				buttonItems.Enabled = _pages.Count > 0;
			}
			else
			{
				buttonClose.Enabled = false;
				buttonMoveLeft.Enabled = false;
				buttonMoveRight.Enabled = false;
				buttonItems.Enabled = false;
			}
		}

		private void panelHeaderContainer_Resize(object sender, System.EventArgs e)
		{
			RefreshButtonStates();
		}
		
		/// <summary>
		/// Stores each page's current position in InternalPageIndex.
		/// </summary>
		internal void SavePagePositions()
		{
			for (int n=0; n<TabPages.Count; n++)
			{
				TabPages[n].InternalPageIndex = n;
			}
		}
		
		internal void ResetSelectedPageIndex (int index)
		{
			// Clearing the index first makes the setter see a change, so SelectedPageChanged fires
			// even when index equals the current one.
			_selectedIndex = -1;
			SelectedIndex = index;
		}
		
		internal void SelectPageOf (Type ctrlType)
		{
			XPTabPage page = GetPageOf (ctrlType);
			if (page != null) SelectedTabPage = page;
		}
		
		/// <summary>
		/// Matches the exact control type only, not derived types, and returns the first such page.
		/// </summary>
		internal XPTabPage GetPageOf (Type ctrlType)
		{
			for (int n=0; n<TabPages.Count; n++)
			{
				XPTabPage page = TabPages[n];
				if (page.Control != null && page.Control.GetType() == ctrlType) 
					return page;
			}
			return null;
		}
		
		private void ScrollIntoView (XPTabPage page)
		{
			// Visible width is the control width minus the toolbar; a page whose Left is negative
			// lies off to the left.
			int w = page.Left + page.Width;
			int i = TabPages.IndexOf (page);
			if (page.Left < 0) {
				int rw = 0;
				int i0 = i;
				for (int n=i0; n<TabPages.Count; n++) rw += TabPages[n].Width;
				// Steps back from the page until it and every page after it fill the visible
				// width. With a visible width of 508 and pages 150 wide, three pages give 450, so
				// it steps back once to reach 600.
				while (rw < (this.Width - toolBar1.Width) && i0 > 0) {
					rw = 0;
					i0--;
					for (int n=i0; n<TabPages.Count; n++) rw += TabPages[n].Width;
				}
				page.HeaderControl.SetFirstVisiblePageWithoutScrolling (TabPages[i0]);
			}
			else if (w > (this.Width - toolBar1.Width)) {
				XPTabPage tab = FirstVisibleTabPage;
				int c = TabPages.IndexOf (tab);
				int rw = 0;
				// Advances the first visible page until the page's right edge fits. Each step adds
				// that tab's width plus DistBetweenMovablePages, the room it frees, to the allowance.
				while (w > (this.Width - toolBar1.Width + rw) && c < TabPages.Count - 1) {
					rw += tab.Width + DistBetweenMovablePages;
					c++;
					tab = TabPages[c];
				}
				page.HeaderControl.SetFirstVisiblePageWithoutScrolling (tab);
			}
		}

		/// <summary>
		/// Set it before a batch of changes; clearing it reassigns SelectedTabPage to itself, which
		/// reloads the content but, with the index unchanged, raises no event.
		/// </summary>
		internal bool LockUpdate 
		{
			get { return _lockUpdate; }
			set { 
				_lockUpdate = value;
				if (!_lockUpdate) { 
					RecalculateHeaderContainers();
					SelectedTabPage = SelectedTabPage;
				}
			}
		}
	}
}
