/*
 * Orders TreeNode objects for a column-sorted tree view. Column 0 compares node text. Any other
 * column compares a numeric total: the node's own Tag list entry for that column plus the entries
 * of all its descendants.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Zalbemex.TraceAnalyzer.Controls
{
	/// <summary>
	/// Implements the manual sorting of items by columns.
	/// </summary>
	public class TreeViewNodeComparer : IComparer
	{
		private int _col;
		private SortOrder _sortOrder;

		public TreeViewNodeComparer() 
		{
			_col = 0;
		}

		public TreeViewNodeComparer( SortOrder order, int column ) 
		{ 
			_col = column;
			_sortOrder = order;
		}

		/// <summary>
		/// Get all nested aggregated values from nested nodes
		/// </summary>
		private double GetNestedAggregations(TreeNode node, int column)
		{
			double val = 0;
			for (int i = 0; i < node.Nodes.Count; i++)
			{
				TreeNode nested = node.Nodes[i];
				object agg = this.GetAggregation(nested, column);
				try
				{
					val += Convert.ToDouble(agg);
				}
				catch { }
			}

			return val;
		}

		private object GetAggregation(TreeNode node, int column)
		{
			if (column == 0)
			{
				return node.Text;
			}
			double val = 0;
			// A non-list tag, or a list too short for the column, adds nothing of its own, but
			// descendants are still summed.
			List<object> values = node.Tag as List<object>;
			if (values != null && values.Count > column)
			{
				try
				{
					val += Convert.ToDouble(values[column]);
				}
				catch { }
			}
			// For column 1, a node with Tag list [t, 3] and children holding 2 and "x" totals 3 +
			// 2 + 0 = 5, since unconvertible values are skipped.
			val += this.GetNestedAggregations(node, column);
			return val;
		}

		public int Compare(object x, object y) 
		{ 
			TreeNode tx;
			TreeNode ty;

			tx = (TreeNode)x;
			ty = (TreeNode)y;

			// DBNull-tagged nodes are returned before the sort order is applied, so they stay
			// first even when descending.
			if (tx.Tag == DBNull.Value && ty.Tag == DBNull.Value)
			{
				return 0;
			}
			else if (tx.Tag == DBNull.Value)
			{
				return -1;
			}
			else if (ty.Tag == DBNull.Value)
			{
				return 1;
			}
			
			object x1 = this.GetAggregation(tx, _col);
			object y1 = this.GetAggregation(ty, _col);

			// Column 0 yields strings and other columns yield doubles. Any order but Ascending
			// reverses the result, including the default None from the parameterless constructor.
			if (x1 != null && y1 != null && x1.GetType() == y1.GetType())
			{
				int res = Comparer.Default.Compare(x1, y1);
				if (_sortOrder != SortOrder.Ascending)
					return -res;
				else
					return res;
			}
			return 0;
		}
	}
}
