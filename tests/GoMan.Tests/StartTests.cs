/*
 * Checks what the main form does at start. With the test database, it fills the user and device
 * lists and the package tree; each top node carries a count, and an entry without a folder is
 * shown in red. If the stored database is missing and the open-file dialog is cancelled, the
 * constructor throws after its error messages. "/?" shows the parameter help and leaves the form
 * disposed.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace GoMan.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartListsUsersDevicesAndPackageTree()
        {
            TestLibrary lib = new TestLibrary();
            // A package without a German label is not listed.
            lib.Sql("insert into Packages values ('engl0001', '6.0-600', 3, 100); insert into PackageLabels values ('engl0001', 'en', 'English')");
            // Started with -Logging, which is expected to leave an Error.log behind.
            MainForm form = lib.Start("-Logging");

            Assert.Equal(new[] { "anna@example.org", "bernd@example.org" }, Ui.Get<ListBox>(form, "listBoxUser").Items.Cast<string>());
            Assert.Equal(new[] { "Wohnmobil  (E4245)", "Auto  (P4440)" }, Ui.Get<ListBox>(form, "listBoxDevice").Items.Cast<string>());
            // Each top node ends with a number in brackets; engl0001 appears under none of them,
            // as it has no German label.
            Assert.Equal(new[] { "Kartendaten (1)", "Sonderziele (1)", "Spracherkennung (2)", "Software (4)", "Sonstiges (2)", "Sonderziele #1 (1)" },
                Ui.Get<TreeView>(form, "TriStateTreeView").Nodes.Cast<TreeNode>().Select(tn => tn.Text));
            // Alpenländer belongs to karte002, whose folder does not exist, so it is red.
            Assert.Equal(Color.Red, Ui.Node(form, "Alpenländer").ForeColor);
            Assert.NotEqual(Color.Red, Ui.Node(form, "Zentraleuropa").ForeColor);
            Assert.True(File.Exists(Path.Combine(lib.Work, "Log", "Error.log")));
        }

        [Fact]
        public void StartWithoutDatabaseShowsErrorAndEnds()
        {
            TestLibrary lib = new TestLibrary();
            // Settings name a database file that does not exist, and no -db argument is given.
            lib.WriteSettings("", lib.Dir + "\\fehlt.db");
            bool bAsked = false;
            Dialogs.Other = f => { bAsked = true; return DialogResult.Cancel; };

            // The stored database is missing, and the open-file dialog is cancelled.
            Assert.Throws<ApplicationException>(() => new MainForm(new string[0]));

            // The program asked for another database through a dialog before failing.
            Assert.True(bAsked);
            Assert.Equal("Es konnte keine Datenbank gefunden werden!", Dialogs.Texts[0]);
            Assert.StartsWith("Fehler beim Lesen der Datenbank!", Dialogs.Last);
        }

        [Fact]
        public void HelpShowsParametersAndEnds()
        {
            TestLibrary lib = new TestLibrary();
            // Built directly instead of through Start, so no -db argument is added.
            MainForm form = new MainForm(new[] { "/?" });

            Assert.StartsWith("Folgende Aufrufparameter", Dialogs.Texts.Single());
            // The constructor disposed the form itself, which is what Program checks before
            // running it.
            Assert.True(form.IsDisposed);
        }
    }
}
