/*
 * Draws the tabs of one of an XPTabControl's two headers and turns clicks on them into page
 * selection. Every tab position comes from GetPageOffset, which walks the pages that
 * GetHeaderPages filters by their Fixed flag on each call, so painting, hit-testing and scrolling
 * always agree. Scrolling shifts this control's own Left to a negative value, and the remembered
 * first visible page is re-checked whenever it is read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Zalbemex.TraceAnalyzer.Controls
{
	/// <summary>
	/// Tab strip of an XPTabControl, for either its fixed or its movable pages. Movable tabs
	/// overlap by DistBetweenMovablePages and scroll by moving the strip's Left; fixed tabs are
	/// spaced by DistBetweenFixedPages.
	/// </summary>
	public class XPTabControlHeader : Control
	{
		private XPTabControl _tabControl;
		private bool _fixedPages;
		private XPTabPage _firstVisiblePage;

		public XPTabControlHeader(XPTabControl tabControl, bool fixedPages)
		{
			_tabControl = tabControl;
			_fixedPages = fixedPages;
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
		}

		public XPTabControl TabControl
		{
			get { return _tabControl; }
			set { _tabControl = value; }
		}

		public XPTabPage[] GetHeaderPages()
		{
			List<XPTabPage> pages = new List<XPTabPage>();
			// A null page list yields an empty array, so the header then simply has no tabs.
			if (_tabControl.TabPages != null)
			{
				for (int n = 0; n < _tabControl.TabPages.Count; n++)
				{
					if (_tabControl.TabPages[n].Fixed == _fixedPages)
						pages.Add(_tabControl.TabPages[n]);
				}
			}
			return pages.ToArray();
		}

		/// <summary>
		/// Offset of the page's tab from the strip's left edge.
		/// </summary>
		internal int GetPageOffset(XPTabPage page)
		{
			// Fixed tabs start at LeftIndent and movable ones at DistBetweenFixedPages; for
			// example, a start of 10, a spacing of 4 and widths of 60 and 80 put the tabs at 10,
			// 74 and 158.
			int x = _fixedPages ? _tabControl.LeftIndent : _tabControl.DistBetweenFixedPages;
			int dist = _fixedPages ? _tabControl.DistBetweenFixedPages : _tabControl.DistBetweenMovablePages;
			foreach (XPTabPage p in GetHeaderPages())
			{
				if (p == page)
					return x;
				x += p.Width + dist;
			}
			// A page that is not in this header gets the offset just past the last tab.
			return x;
		}

		public XPTabPage FirstVisiblePage
		{
			get
			{
				XPTabPage[] pages = GetHeaderPages();
				// If the remembered page was removed or moved to the other header, this falls back
				// to the first tab, or to null when the header is empty.
				if (Array.IndexOf(pages, _firstVisiblePage) < 0)
					_firstVisiblePage = pages.Length > 0 ? pages[0] : null;
				return _firstVisiblePage;
			}
			set
			{
				SetFirstVisiblePageWithoutScrolling(value);
				_tabControl.RefreshButtonStates();
			}
		}

		/// <summary>
		/// Moves the strip so the page's tab is the first one seen, leaving the scroll buttons as
		/// they are.
		/// </summary>
		public void SetFirstVisiblePageWithoutScrolling(XPTabPage page)
		{
			_firstVisiblePage = page;
			// Offsets are taken relative to the first tab, so showing that tab gives Left 0, and
			// offsets of 10 and 74 give Left -64. A non-null page needs at least one page in this
			// header.
			Left = page == null ? 0 : -(GetPageOffset(page) - GetPageOffset(GetHeaderPages()[0]));
			Invalidate();
		}

		private XPTabPage PageAt(int x)
		{
			// The selected tab is drawn last, over any neighbours it overlaps, so it is hit-tested
			// first. The other tabs are then tested from the last one back, which mirrors the
			// order they are painted in.
			XPTabPage selected = _tabControl.SelectedTabPage;
			if (selected != null && selected.HeaderControl == this)
			{
				int left = GetPageOffset(selected);
				if (x >= left && x < left + selected.Width)
					return selected;
			}
			XPTabPage[] pages = GetHeaderPages();
			for (int n = pages.Length - 1; n >= 0; n--)
			{
				int left = GetPageOffset(pages[n]);
				if (x >= left && x < left + pages[n].Width)
					return pages[n];
			}
			return null;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			XPTabPage page = PageAt(e.X);
			if (page == null)
				return;
			// The page is selected before the click is forwarded or the menu opens, so both act on
			// the clicked page.
			_tabControl.SelectedTabPage = page;
			if (e.Button == MouseButtons.Left)
			{
				_tabControl.OnPageLeftMouseButtonClicked(page);
			}
			else if (e.Button == MouseButtons.Right && _tabControl.PageContextMenuStrip != null)
			{
				_tabControl.PageContextMenuStrip.Show(this, e.Location);
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.Clear(SystemColors.Control);
			g.DrawLine(SystemPens.ControlDark, 0, Height - 1, Width, Height - 1);
			XPTabPage selected = _tabControl.SelectedTabPage;
			foreach (XPTabPage page in GetHeaderPages())
			{
				if (page != selected)
					PaintTab(g, page, false);
			}
			if (selected != null && selected.HeaderControl == this)
				PaintTab(g, selected, true);
		}

		private void PaintTab(Graphics g, XPTabPage page, bool selected)
		{
			int x = GetPageOffset(page);
			Rectangle r = new Rectangle(x, 2, page.Width, Height - 2);
			g.FillRectangle(selected ? SystemBrushes.Window : SystemBrushes.ControlLight, r);
			// A selected tab's outline reaches one pixel lower than an unselected tab's.
			g.DrawRectangle(SystemPens.ControlDark, r.X, r.Y, r.Width - 1, r.Height - (selected ? 1 : 2));
			int textLeft = r.X + 8;
			if (page.Image != null)
			{
				g.DrawImage(page.Image, textLeft, r.Y + (r.Height - page.Image.Height) / 2);
				textLeft += page.Image.Width + 2;
			}
			TextRenderer.DrawText(g, page.Text, Font, new Rectangle(textLeft, r.Y, r.Right - textLeft, r.Height),
				SystemColors.ControlText, TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
		}
	}
}
