using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Zalbemex.TraceAnalyzer.Controls
{
	public delegate void XPTabPageEventHadler(object sender, XPTabPageEventArgs e);
	public delegate void XPTabPageChangeEventHandler(object sender, XPTabPageChangeEventArgs e);
	public delegate void XPTabPageCancelEventHandler(object sender, XPTabPageCancelEventArgs e);

	/// <summary>
	/// One page of an XPTabControl: its tab text and image and the control it shows. A fixed page
	/// stays in the fixed header at the left and never scrolls.
	/// </summary>
	public class XPTabPage
	{
		private string _text;
		private Image _image;
		private Control _control;
		private bool _fixed;
		private int _internalPageIndex = -1;
		internal XPTabControlHeader _headerControl;

		public XPTabPage(string text, Control control)
		{
			_text = text;
			_control = control;
		}

		public string Text
		{
			get { return _text; }
			set { _text = value; if (_headerControl != null) _headerControl.TabControl.RecalculateHeaderContainers(); }
		}

		public Image Image
		{
			get { return _image; }
			set { _image = value; if (_headerControl != null) _headerControl.TabControl.RecalculateHeaderContainers(); }
		}

		public Control Control
		{
			get { return _control; }
		}

		/// <summary>
		/// Set before the page is added to the control.
		/// </summary>
		public bool Fixed
		{
			get { return _fixed; }
			set { _fixed = value; }
		}

		/// <summary>
		/// Width of the tab: the text, the image and a margin on both sides.
		/// </summary>
		public int Width
		{
			get
			{
				int w = TextRenderer.MeasureText(_text, Control.DefaultFont).Width + 16;
				if (_image != null) w += _image.Width + 2;
				return w;
			}
		}

		/// <summary>
		/// Left edge of the tab in the visible part of its header; negative when scrolled out to
		/// the left.
		/// </summary>
		public int Left
		{
			get { return _headerControl == null ? 0 : _headerControl.Left + _headerControl.GetPageOffset(this); }
		}

		public int InternalPageIndex
		{
			get { return _internalPageIndex; }
			set { _internalPageIndex = value; }
		}

		public XPTabControlHeader HeaderControl
		{
			get { return _headerControl; }
		}
	}

	public class XPTabPageCollection
	{
		private XPTabControl _control;
		private List<XPTabPage> _pages = new List<XPTabPage>();

		public XPTabPageCollection(XPTabControl control)
		{
			_control = control;
		}

		public XPTabPage this[int index]
		{
			get { return _pages[index]; }
		}

		public int Count
		{
			get { return _pages.Count; }
		}

		public int IndexOf(XPTabPage page)
		{
			return _pages.IndexOf(page);
		}

		/// <summary>
		/// Puts the page into its header; the first page added becomes the selected one.
		/// </summary>
		public void Add(XPTabPage page)
		{
			_pages.Add(page);
			page._headerControl = page.Fixed ? _control.FixedHeaderContainer : _control.HeaderContainer;
			_control.RecalculateHeaderContainers();
			if (_control.SelectedIndex == -1)
				_control.SelectedIndex = _pages.Count - 1;
		}

		/// <summary>
		/// Removes the page; the selection stays on the same page, or moves to the one that took
		/// the removed page's place.
		/// </summary>
		public void RemoveAt(int index)
		{
			XPTabPage page = _pages[index];
			int selected = _control.SelectedIndex;
			_pages.RemoveAt(index);
			if (index < selected || selected >= _pages.Count)
				selected--;
			page._headerControl = null;
			_control.RecalculateHeaderContainers();
			_control.ResetSelectedPageIndex(selected);
			_control.OnPageRemoved(page);
		}
	}

	public class XPTabPageEventArgs : EventArgs
	{
		private XPTabPage _page;

		public XPTabPageEventArgs(XPTabPage page)
		{
			_page = page;
		}

		public XPTabPage Page
		{
			get { return _page; }
		}
	}

	public class XPTabPageCancelEventArgs : XPTabPageEventArgs
	{
		private bool _cancel;

		public XPTabPageCancelEventArgs(XPTabPage page) : base(page)
		{
		}

		public bool Cancel
		{
			get { return _cancel; }
			set { _cancel = value; }
		}
	}

	public class XPTabPageChangeEventArgs : EventArgs
	{
		private XPTabPage _oldPage;
		private XPTabPage _newPage;

		public XPTabPageChangeEventArgs(XPTabPage oldPage, XPTabPage newPage)
		{
			_oldPage = oldPage;
			_newPage = newPage;
		}

		public XPTabPage OldPage
		{
			get { return _oldPage; }
		}

		public XPTabPage NewPage
		{
			get { return _newPage; }
		}
	}
}
