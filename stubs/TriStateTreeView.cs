// Stand-in for the outside control Prinorex.UserControls.TriStateTreeView, which no package
// registry serves. It is a TreeView with the tri-state behaviour the program relies on: a node's
// check is handed down to all its children, and a category stays checked while any of its
// packages is (the mixed state counts as checked), so that clearing it clears them all.
using System.Windows.Forms;

namespace Prinorex.UserControls
{
    public class TriStateTreeView : TreeView
    {
        private bool m_bUpdating = false;

        protected override void OnAfterCheck(TreeViewEventArgs e)
        {
            if (!m_bUpdating)
            {
                m_bUpdating = true;
                SetChildren(e.Node);
                for (TreeNode tnParent = e.Node.Parent; tnParent != null; tnParent = tnParent.Parent)
                {
                    bool bAny = false;
                    foreach (TreeNode tnChild in tnParent.Nodes)
                    {
                        bAny = bAny || tnChild.Checked;
                    }
                    tnParent.Checked = bAny;
                }
                m_bUpdating = false;
            }
            base.OnAfterCheck(e);
        }

        private void SetChildren(TreeNode tn)
        {
            foreach (TreeNode tnChild in tn.Nodes)
            {
                tnChild.Checked = tn.Checked;
                SetChildren(tnChild);
            }
        }
    }
}
