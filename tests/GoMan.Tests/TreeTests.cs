/*
 * Checks the main form's package tree. Selecting a node shows its folder path, in red when the
 * folder is missing, and a click on the tree totals the checked packages. The tree menu offers
 * refresh and deletions; without a licence the deletions are disabled. Refresh reloads the users
 * and puts back the selection saved by LastTransfer in place of the current checks.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace GoMan.Tests
{
    public class TreeTests
    {
        [Fact]
        public void SelectedPackageShowsPathAndCheckedPackagesTheirSize()
        {
            TestLibrary lib = new TestLibrary();
            MainForm form = lib.Start();
            TreeView tv = Ui.Get<TreeView>(form, "TriStateTreeView");
            TextBox path = Ui.Get<TextBox>(form, "textBoxTreeView_Path");

            tv.SelectedNode = Ui.Node(form, "Alpenländer");
            Assert.Equal(lib.Dir + "\\karte002-0000-0000-0000-000000000000", path.Text);
            // karte002 has no folder, so its path is shown in red.
            Assert.Equal(Color.Red, path.ForeColor);
            tv.SelectedNode = Ui.Node(form, "Zentraleuropa");
            Assert.Equal(lib.Dir + "\\karte001-0000-0000-0000-000000000000", path.Text);
            Assert.Equal(Color.Black, path.ForeColor);

            Ui.Node(form, "Zentraleuropa").Checked = true;
            Ui.Node(form, "Tankstellen").Checked = true;
            Ui.Click(form, "TriStateTreeView_Click");
            // The total covers Zentraleuropa and the Tankstellen category, with two decimals under
            // the invariant culture.
            Assert.Equal("Gesamt: 13.00 KB (16)", Ui.Get<Label>(form, "labelTreeView_Size").Text);
        }

        [Fact]
        public void TreeMenuLocksDeletionAndRefreshRestoresSavedSelection()
        {
            TestLibrary lib = new TestLibrary();
            MainForm form = lib.Start();
            Ui.Get<TreeView>(form, "TriStateTreeView").SelectedNode = Ui.Node(form, "Zentraleuropa");

            ToolStripItem[] items = Ui.OpenMenu(form, "contextMenuTreeView", "OnContextMenuTreeView");
            Assert.Equal(new[] { "Aktualisieren", "Den Eintrag '" + Ui.Node(form, "Zentraleuropa").Text + "' löschen", "Alle ausgewählten Einträge löschen",
                "Alle ungültigen Einträge löschen", "Auswahl zurücksetzen" }, items.Select(i => i.Text));
            Assert.True(items[0].Enabled);
            Assert.All(items.Skip(1), i => Assert.False(i.Enabled));

            Ui.Node(form, "Tankstellen").Checked = true;
            // Saves the current checks as the last transfer.
            Ui.Call(form, "LastTransfer", "Save");
            Ui.Node(form, "Tankstellen").Checked = false;
            Ui.Node(form, "Dialer").Checked = true;
            // A user removed from the database should vanish after the refresh.
            lib.Sql("delete from UserInfos where email like 'anna%'");
            // Clicks the first item, Aktualisieren.
            Ui.Call(form, "OnContextMenuTreeView", Ui.Get<ContextMenuStrip>(form, "contextMenuTreeView"), new ToolStripItemClickedEventArgs(items[0]));

            // The refresh restores the saved checks and drops the ones made since.
            Assert.True(Ui.Node(form, "Tankstellen").Checked);
            Assert.False(Ui.Node(form, "Dialer").Checked);
            Assert.Single(Ui.Get<ListBox>(form, "listBoxUser").Items);
        }
    }
}
