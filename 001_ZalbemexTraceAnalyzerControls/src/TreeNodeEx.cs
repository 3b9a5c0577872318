/*
 * A TreeNode subclass that adds nothing beyond an empty constructor.
 */
using System.Windows.Forms;

namespace Zalbemex.TraceAnalyzer.Controls
{
	public class TreeNodeEx : TreeNode
	{
		public TreeNodeEx()
		{
		}
	}
}
