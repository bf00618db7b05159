/*
 * Each test starts the main form on a fresh TestLibrary, answers the delete prompt with Yes
 * through Dialogs, then checks the prompt text, database rows, list and device folders.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace GoMan.Tests
{
    public class UserAndDeviceTests
    {
        [Fact]
        public void DeleteKeyRemovesUserAndMenuDeleteIsLocked()
        {
            TestLibrary lib = new TestLibrary();
            MainForm form = lib.Start();

            ToolStripItem[] items = Ui.OpenMenu(form, "contextMenuUser", "OnContextMenuUser");
            Assert.Equal(new[] { "Aktualisieren", "Den User 'anna@example.org' löschen" }, items.Select(i => i.Text));
            // The menu's delete entry is disabled, so the user is removed with the Delete key
            // instead.
            Assert.False(items[1].Enabled);

            // The answer is set before the key event, because the handler asks for confirmation
            // during that call.
            Dialogs.Answer = DialogResult.Yes;
            Ui.Call(form, "listBoxUser_KeyDown", null, new KeyEventArgs(Keys.Delete));

            Assert.Equal("Soll der User 'anna@example.org' wirklich gelöscht werden?", Dialogs.Last);
            Assert.Equal("bernd@example.org", lib.Sql("select email from UserInfos"));
            Assert.Equal(new[] { "bernd@example.org" }, Ui.Get<ListBox>(form, "listBoxUser").Items.Cast<string>());
        }

        [Fact]
        public void SelectedDeviceShowsIdAndDeleteKeyRemovesItsRowAndFolder()
        {
            TestLibrary lib = new TestLibrary();
            MainForm form = lib.Start();

            // The item at index 1 is the 'Auto' device; selecting it fills the ID label and makes
            // it the target of the Delete key.
            Ui.Get<ListBox>(form, "listBoxDevice").SelectedIndex = 1;
            Assert.Equal("ID: D0001-4711", Ui.Get<Label>(form, "DeviceID").Text);

            Dialogs.Answer = DialogResult.Yes;
            Ui.Call(form, "listBoxDevice_KeyDown", null, new KeyEventArgs(Keys.Delete));

            Assert.Equal("Soll das Gerät 'Auto' wirklich gelöscht werden?", Dialogs.Last);
            Assert.Equal("D0002-0815", lib.Sql("select id from Devices"));
            // Deleting a device also removes its folder under deviceIDs, while the other device's
            // folder stays.
            Assert.False(Directory.Exists(Path.Combine(lib.Dir, "deviceIDs", "D0001-4711")));
            Assert.True(Directory.Exists(Path.Combine(lib.Dir, "deviceIDs", "D0002-0815")));
        }
    }
}
