/*
 * Static helpers for Windows Forms trees and controls. They search a TreeView by Tag, copy a
 * node's ancestor chain into another TreeView before removing the node, find the innermost control
 * under a screen point, test values for emptiness, and walk nodes calling a handler for each.
 * MainForm is static state read by the one-argument GetControlAt, so it must be set before that
 * overload can find anything.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace Zalbemex.TraceAnalyzer.Controls
{
    public class WinFormsServices
    {
        private static Form _mainForm;

        public static TreeNode FindTreeNodeByTag(TreeView view, object value)
        {
            return NodeByTag(view.Nodes, value);
        }

        /// <summary>
        /// Depth-first and pre-order: each node is tested before its children, so the first match
        /// in display order is returned, or null if none matches. Nodes with a null Tag are
        /// skipped.
        /// </summary>
        public static TreeNode NodeByTag(TreeNodeCollection nodes, object tag)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].Tag != null && (nodes[i].Tag.Equals(tag)))
                {
                    return nodes[i];
                }
                TreeNode node = NodeByTag(nodes[i].Nodes, tag);
                if (node != null)
                {
                    return node;
                }
            }
            return null;
        }

        public static void MoveTreeNode(TreeNode originalNode, TreeView dest)
        {
            // Collects the node and its ancestors root first, e.g. [A, B, C] for C under B under
            // A.
            List<TreeNode> path = new List<TreeNode>();
            TreeNode oriNode = originalNode;
            for (; oriNode != null; oriNode = oriNode.Parent)
            {
                path.Insert(0, oriNode);
            }

            TreeNodeCollection nodes = dest.Nodes;
            int index = 0;
            for (int i = 0; i < path.Count; i++)
            {
                index = 0;
                TreeNode current = null;
                while (index < nodes.Count)
                {
                    // A level matches on both Text and Name; the first match is reused, otherwise
                    // a copy with Text, Tag, image keys and Name is appended. Children of
                    // originalNode are not recreated in dest and leave with it on Remove.
                    if (nodes[index].Text == path[i].Text && nodes[index].Name == path[i].Name)
                    {
                        current = nodes[index];
                        break;
                    }
                    index++;
                }
                if (current == null)
                {
                    current = nodes.Add(path[i].Text);
                    current.Tag = path[i].Tag;
                    current.SelectedImageKey = path[i].SelectedImageKey;
                    current.ImageKey = path[i].ImageKey;
                    current.Name = path[i].Name;
                }
                nodes = current.Nodes;
            }
            originalNode.Remove();
        }

        public static Control GetControlAt(System.Drawing.Point screenPoint)
        {
            // Descends from MainForm into the child under the point until none is found, keeping
            // the last hit. A point over no child returns MainForm itself, and a null MainForm
            // returns null.
            Control control = WinFormsServices.MainForm;
            Control currentControl = control;
            while (control != null)
            {
                control = control.GetChildAtPoint(control.PointToClient(screenPoint));
                if (control != null)
                {
                    currentControl = control;
                }
            }
            return currentControl;
        }

        public static Control GetControlAt(Control topLevelControl, System.Drawing.Point screenPoint)
        {
            Control control = topLevelControl;
            Control currentControl = control;
            while (control != null)
            {
                control = control.GetChildAtPoint(control.PointToClient(screenPoint));
                if (control != null)
                {
                    currentControl = control;
                }
            }
            return currentControl;
        }

        public static bool EmptyValue(object value)
        {
            // Only null, DBNull.Value and a zero-length string count as empty; whitespace or 0 do
            // not.
            if (value == null || value == System.DBNull.Value)
                return true;

            string valueString = value as string;
            if (valueString != null)
            {
                if (valueString.Length == 0)
                {
                    return true;
                }
            }
            return false;
        }

        public static void EnumTreeNodes(TreeNodeCollection nodes, EnumTreeNodesEventHandler handler, ref EnumTreeNodesEventArgs e)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                // One args object serves every visit: Node is overwritten each time, so Tag1 can
                // carry state across calls. Descent reads e.Node after the handler runs, so a
                // handler that replaces Node redirects the walk into that node's children.
                e.Node = nodes[i];
                handler.Invoke(nodes, e);
                EnumTreeNodes(e.Node.Nodes, handler, ref e);
            }
        }

        public static Form MainForm
        {
            get
            {
                return _mainForm;
            }
            set
            {
                _mainForm = value;
            }
        }
    }

    public delegate void EnumTreeNodesEventHandler(object sender, EnumTreeNodesEventArgs e);

    public class EnumTreeNodesEventArgs : System.EventArgs
    {
        private object _tag1 = null;
        private TreeNode _node;

        public EnumTreeNodesEventArgs(TreeNode node)
        {
            _node = node;
        }

        public TreeNode Node
        {
            get { return _node; }
            set { _node = value; }
        }

        public object Tag1
        {
            get { return _tag1; }
            set { _tag1 = value; }
        }
    }
}
