/*
 * Extends the tree view with image-drawn tri-state checkboxes and clickable link nodes. Each
 * node's ImageIndex stands for its box: 0 off, 1 on, 2 mixed. A click in the narrow band left of a
 * node's text flips Checked, pushes that state down to every descendant, then recomputes each
 * ancestor's image from its children up to the root. A change reported through AfterCheck runs the
 * same two passes. Nodes whose Tag reads "Link" show a hand cursor and raise NodeLinkClick when
 * clicked outside that band.
 */
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace Zalbemex.TraceAnalyzer.Controls
{
	public class TreeViewEx : System.Windows.Forms.TreeView
	{
		private bool _autoCheck = true;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Backing delegate for NodeLinkClick; it is null while nobody subscribes, which
		/// OnMouseDown checks before raising it.
		/// </summary>
		private TreeNodeMouseClickEventHandler NodeLinkClickEvent;

		public TreeViewEx()
		{
			InitializeComponent();
		}

		public event TreeNodeMouseClickEventHandler NodeLinkClick
		{
			add
			{
				NodeLinkClickEvent += value;
			}
			remove
			{
				NodeLinkClickEvent -= value;
			}
		}

		public System.Windows.Forms.ImageList imageList1;

		/// <summary>
		/// Loads the off, on and mixed box images into indices 0, 1 and 2 and makes 0 the default,
		/// so nodes without an explicit image start with an empty box.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TreeViewEx));
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.SuspendLayout();
			// 
			// imageList1
			// 
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Magenta;
			this.imageList1.Images.SetKeyName(0, "CheckOff.bmp");
			this.imageList1.Images.SetKeyName(1, "CheckOn.bmp");
			this.imageList1.Images.SetKeyName(2, "CheckMixed.bmp");
			// 
			// TreeViewEx
			// 
			this.ImageIndex = 0;
			this.ImageList = this.imageList1;
			this.LineColor = System.Drawing.Color.Black;
			this.SelectedImageIndex = 0;
			this.ResumeLayout(false);

		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			TreeNode node = this.GetNodeAt(e.Location);
			if (node != null)
			{
				Rectangle rect = node.Bounds;
				if (node.Tag != null && node.Tag.ToString() == "Link")
				{
					// From two pixels left of the text leftward is the checkbox area, where the
					// cursor stays default even on a link node.
					if (e.X <= rect.Left - 2)
					{
						this.Cursor = Cursors.Default;
						return;
					}
					this.Cursor = Cursors.Hand;
					return;
				}
				this.Cursor = Cursors.Default;
				return;
			}
			this.Cursor = Cursors.Default;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);

			TreeNode node = this.GetNodeAt(e.Location);
			if (node != null)
			{
				Rectangle rect = node.Bounds;
				// The checkbox image sits left of the text bounds; with AutoCheck on, clicks from 2
				// to 16 pixels left of the text, within the row's height, toggle it.
				if ((e.X <= (rect.Left - 2)) && (e.X >= (rect.Left - 16)))
				{
					if (this._autoCheck && (e.Y >= rect.Y) && (e.Y <= rect.Bottom))
					{
						this.ChangeCheckBoxState(node);
					}
				}
				else if (node.Tag != null && node.Tag.ToString() == "Link" && this.NodeLinkClickEvent != null)
				{
					// Clicks outside the checkbox band on a "Link" node are forwarded with the
					// mouse button, click count and coordinates.
					TreeNodeMouseClickEventArgs args = new TreeNodeMouseClickEventArgs(node, e.Button, e.Clicks, e.X, e.Y);
					this.NodeLinkClickEvent(this, args);
				}
			}
		}

		protected override void OnAfterCheck(TreeViewEventArgs e)
		{
			base.OnAfterCheck(e);

			if (e.Node == null)
			{
				return;
			}

			if (!this._autoCheck)
			{
				return;
			}

			// Order matters here: CheckAllNestedNodes sets this node's own image, which
			// GrayParentIfNecessary then reads among its siblings.
			this.CheckAllNestedNodes(e.Node);
			this.GrayParentIfNecessary(e.Node);
		}

		private void GrayParentIfNecessary(TreeNode node)
		{
			TreeNode parent = node.Parent;
			bool fChecked = false;
			bool fUnChecked = false;
			bool fOther = false;
			
			if (parent != null)
			{
				for (int i = 0; i < parent.Nodes.Count; i++)
				{
					if (parent.Nodes[i].ImageIndex == 0)
					{
						fUnChecked = true;
					}
					else if (parent.Nodes[i].ImageIndex == 1)
					{
						fChecked = true;
					}
					else
					{
						fOther = true;
					}
				}
				// Any mixed child, or both on and off children, makes the parent mixed; for
				// example, child images 1, 1, 0 give 2. Only the parent's images change, not its
				// Checked.
				if (fOther || (fChecked & fUnChecked) || (fChecked & fOther) || (fUnChecked & fOther) || (fChecked & fUnChecked & fOther))
				{
					parent.ImageIndex = (parent.SelectedImageIndex = 2);
				}
				else if (fChecked && !fUnChecked && !fOther)
				{
					parent.ImageIndex = (parent.SelectedImageIndex = 1);
				}
				else if (fUnChecked && !fChecked && !fOther)
				{
					parent.ImageIndex = (parent.SelectedImageIndex = 0);
				}
				// Recurses until a node has no parent, so a mixed state climbs to the root.
				this.GrayParentIfNecessary(parent);
			}
		}

		private void ChangeCheckBoxState(TreeNode node)
		{
			node.Checked = !node.Checked;
			this.CheckAllNestedNodes(node);
			this.GrayParentIfNecessary(node);
		}

		private void CheckAllNestedNodes(TreeNode node)
		{
			// Only the images follow Checked here; the same value is copied to every descendant,
			// which replaces any mixed subtree.
			bool check = node.Checked;
			if (node.Checked)
			{
				node.ImageIndex = 1;
				node.SelectedImageIndex = 1;
			}
			else
			{
				node.ImageIndex = 0;
				node.SelectedImageIndex = 0;
			}

			for (int i = 0; i < node.Nodes.Count; i++)
			{
				TreeNode nestedNode = node.Nodes[i];
				nestedNode.Checked = check;

				this.CheckAllNestedNodes(nestedNode);
			}
		}

		/// <summary>
		/// When false, mouse toggling, branch propagation and parent mixing are all disabled; link
		/// clicks still raise NodeLinkClick.
		/// </summary>
		[DefaultValue(true)]
		public bool AutoCheck
		{
			get 
			{ 
				return _autoCheck; 
			}

			set 
			{
				_autoCheck = value;
			}
		}
	}
}
