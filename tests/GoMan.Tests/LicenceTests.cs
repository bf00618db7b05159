/*
 * Drives the info window from the main form to show that invalid licence keys are refused and
 * change nothing. EnterKey answers the modal info window through Dialogs.Other: it reads the
 * window's text, types a key and presses the unlock button, so the message box that follows ends
 * up in Dialogs.Last. The tests then expect the form to stay unlicensed, no key in the registry,
 * and the extended menu items and deletions to stay locked.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace GoMan.Tests
{
    public class LicenceTests
    {
        /// <summary>Enters a key in the info window and returns the text the window showed.</summary>
        private static string EnterKey(MainForm form, string strKey)
        {
            // Set inside the callback, which runs while buttonInfo_Click waits on the modal
            // window.
            string strShown = null;
            Dialogs.Other = f =>
            {
                strShown = Ui.Get<TextBox>(f, "textBoxInfo").Text;
                Ui.Get<TextBox>(f, "textBoxKey").Text = strKey;
                Ui.Get<Button>(f, "buttonKey").PerformClick();
                // Closes the info window after the key has been tried.
                return DialogResult.OK;
            };
            // Returns only after the modal window has closed, so strShown has been filled by then.
            Ui.Click(form, "buttonInfo_Click");
            return strShown;
        }

        [Fact]
        public void InfoWindowShowsInfoAndRefusesInvalidKey()
        {
            TestLibrary lib = new TestLibrary();
            MainForm form = lib.Start();

            string strShown = EnterKey(form, "1234");

            Assert.Contains(Environment.NewLine + "Name der GoPal-Datenbank: " + lib.Dir + "\\content.db" + Environment.NewLine, strShown);
            Assert.Contains("Funktionen sind nicht aktiviert.", strShown);
            Assert.Equal("Der eingegebene Lizenz-Key ist ungültig!", Dialogs.Last);
            Assert.False(form.m_bLicensed);
            RegistryKey rk = Registry.CurrentUser.OpenSubKey("Software\\Lanbero\\GoMan");
            // Reads the real user registry, so either the key does not exist or it holds no
            // License-Key value.
            Assert.True(rk == null || rk.GetValue("License-Key") == null);
        }

        [Fact]
        public void RefusedKeyLeavesLockedItemsLocked()
        {
            TestLibrary lib = new TestLibrary();
            MainForm form = lib.Start();

            // 32 characters, the most the key box takes, and still not accepted.
            EnterKey(form, new string('R', 32));

            Assert.False(form.m_bLicensed);
            Ui.Get<TreeView>(form, "TriStateTreeView").SelectedNode = Ui.Node(form, "Zentraleuropa");
            Assert.False(Ui.OpenMenu(form, "contextMenuUser", "OnContextMenuUser")[1].Enabled);
            Assert.False(Ui.OpenMenu(form, "contextMenuDevice", "OnContextMenuDevice")[1].Enabled);
            // With a package selected, every tree menu item after the first stays disabled.
            Assert.All(Ui.OpenMenu(form, "contextMenuTreeView", "OnContextMenuTreeView").Skip(1), i => Assert.False(i.Enabled));
            Ui.Click(form, "buttonCheck_Click");
            Assert.Contains("Mit dem Erwerb des Lizenz-Keys", Dialogs.Last);
            // The waise001 folder that the check reports survives, because no deletion runs
            // without a licence.
            Assert.True(System.IO.Directory.Exists(lib.Package("waise001")));
        }

        [Fact]
        public void CheckPKRefusesWrongCheckDigit()
        {
            TestLibrary lib = new TestLibrary();
            MainForm form = lib.Start();

            // The first character must be the check digit of the others.
            Assert.False(form.CheckPK("x" + new string('1', 31)));
        }
    }
}
