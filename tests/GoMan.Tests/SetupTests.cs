/*
 * Builds setup packages from the checked tree nodes and checks the files that land in the
 * library's _PNA-Setup folder. The tests cover backing up an old setup, merging subfolders that
 * packages share, and reporting a file that cannot be overwritten. They also cover dropping the
 * languages of the delete list, refusing navigators older than version six, and the lean setup,
 * which clears speech and extras. Results are read from the last message box and from the file
 * names in the setup folder.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace GoMan.Tests
{
    public class SetupTests
    {
        /// <summary>
        /// Top-level file names only; subfolders such as MapRegions or Data are checked separately.
        /// </summary>
        private static string[] SetupFiles(TestLibrary lib)
        {
            return Directory.GetFiles(lib.SetupDir).Select(Path.GetFileName).ToArray();
        }

        [Fact]
        public void IndividualSetupCopiesCheckedPackagesAfterBackingUpOldSetup()
        {
            TestLibrary lib = new TestLibrary();
            MainForm form = lib.Start();
            // An existing setup folder with an old file, so the run has something to back up.
            Directory.CreateDirectory(lib.SetupDir);
            File.WriteAllText(Path.Combine(lib.SetupDir, "alt.txt"), "alt");
            Ui.Node(form, "Tankstellen").Checked = true;
            Ui.Node(form, "Spracherkennung").Checked = true;

            Ui.Click(form, "buttonSetup_Click");

            // Single fails unless exactly one backup folder with the _PNA-Setup_ prefix was made.
            string backup = Directory.GetDirectories(lib.Dir, "_PNA-Setup_*").Single();
            Assert.True(File.Exists(Path.Combine(backup, "alt.txt")));
            Assert.StartsWith("Das Setup-Paket wurde erfolgreich erstellt", Dialogs.Last);
            // The success message names the backup folder.
            Assert.Contains(Path.GetFileName(backup), Dialogs.Last);
            // Both sprach01 and sprach02 are copied because checking the Spracherkennung category
            // checks both of its packages.
            Assert.Equal(new[] { "poi00001_0480x0272.bmp", "poi00001_xxxxxxxxx_de_x.txt", "sprach01_0480x0272.bmp", "sprach01_xxxxxxxxx_de_x.txt",
                "sprach02_0480x0272.bmp", "sprach02_xxxxxxxxx_de_x.txt" }, SetupFiles(lib).OrderBy(f => f));
            // Subfolders of a package are copied along with its files.
            Assert.True(File.Exists(Path.Combine(lib.SetupDir, "MapRegions", "sprach02.psf")));
            // The run also writes Transfer.xml to the working folder's Settings.
            Assert.True(File.Exists(Path.Combine(lib.Work, "Settings", "Transfer.xml")));
        }

        [Fact]
        public void SetupWithoutBackupKeepsSharedSubfoldersAndReportsFilesNotCopied()
        {
            TestLibrary lib = new TestLibrary();
            // Turns off the backup of the old setup.
            lib.WriteSettings("<PaketSicherung>false</PaketSicherung>");
            // Both packages get a Data subfolder, so the setup has to merge two folders of the
            // same name.
            foreach (string strTag in new[] { "poi00001", "sprach01" })
            {
                Directory.CreateDirectory(Path.Combine(lib.Package(strTag), "Data"));
                File.WriteAllText(Path.Combine(lib.Package(strTag), "Data", strTag + ".dat"), strTag);
            }
            MainForm form = lib.Start();
            Ui.Node(form, "Tankstellen").Checked = true;
            Ui.Node(form, "Spracherkennung").Checked = true;

            Ui.Click(form, "buttonSetup_Click");

            Assert.StartsWith("Das Setup-Paket wurde erfolgreich erstellt", Dialogs.Last);
            // The files of both Data folders end up side by side in one Data folder.
            Assert.Equal(new[] { "poi00001.dat", "sprach01.dat" }, Directory.GetFiles(Path.Combine(lib.SetupDir, "Data")).Select(Path.GetFileName).OrderBy(f => f));

            // A file of the setup that is held open cannot be overwritten.
            using (new FileStream(Path.Combine(lib.SetupDir, "poi00001_xxxxxxxxx_de_x.txt"), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                // The second run has to overwrite the same file and fails on the locked one.
                Ui.Click(form, "buttonSetup_Click");
            }

            // The failure is reported in a message box, not thrown.
            Assert.StartsWith("Beim Zusammenstellen des Setup-Pakets kam es leider zu Fehlern.", Dialogs.Last);
        }

        [Fact]
        public void SetupRemovesEveryLanguageOfTheDeleteList()
        {
            TestLibrary lib = new TestLibrary();
            // Two languages in the list, so both have to be handled, not only the first.
            lib.WriteSettings("<LanguagesToDelete>cz,dk</LanguagesToDelete>");
            MainForm form = lib.Start();
            Ui.Node(form, "Tankstellen").Checked = true;

            Ui.Click(form, "buttonSetup_Click");

            // Of poi00001's text files only de and tr remain; none for cz or dk is copied.
            Assert.Equal(new[] { "poi00001_0480x0272.bmp", "poi00001_xxxxxxxxx_de_x.txt", "poi00001_xxxxxxxxx_tr_x.txt" }, SetupFiles(lib).OrderBy(f => f));
        }

        [Fact]
        public void SetupRefusesNavigatorOlderThanSix()
        {
            TestLibrary lib = new TestLibrary();
            MainForm form = lib.Start();
            // Node matches by substring, so the first node whose text contains v5.4 is checked.
            Ui.Node(form, "v5.4").Checked = true;

            Ui.Click(form, "buttonSetup_Click");

            Assert.StartsWith("Das Zusammenstellen des Setup-Pakets gilt nur", Dialogs.Last);
            // The refusal comes before anything is written, so not even the setup folder exists.
            Assert.False(Directory.Exists(lib.SetupDir));
        }

        [Fact]
        public void LeanSetupClearsSpeechAndExtrasAndKeepsOneNavigator()
        {
            TestLibrary lib = new TestLibrary();
            MainForm form = lib.Start();
            foreach (string strText in new[] { "Zentraleuropa", "Sprachsteuerung Englisch", "Kreuzungsansicht", "Radarwarnungen", "Dialer", "Sudoku" })
            {
                Ui.Node(form, strText).Checked = true;
            }

            Ui.Click(form, "buttonSchlankesSetup_Click");

            Assert.StartsWith("Das Setup-Paket wurde erfolgreich erstellt", Dialogs.Last);
            // Speech, radar warnings and Sudoku are cleared, and of the two navigators only v6.1
            // ends up checked.
            Assert.Equal(new[] { "Zentraleuropa", "Kreuzungsansicht", "Dialer", "v6.1" }, new[] { "Zentraleuropa", "Sprachsteuerung", "Kreuzungsansicht",
                "Radarwarnungen", "Dialer", "Sudoku", "v5.4", "v6.1" }.Where(t => Ui.Node(form, t).Checked));
            // The first eight characters of each file name are the package tag, so this lists the
            // packages copied.
            Assert.Equal(new[] { "dialer01", "karte001", "kreuz001", "navi0610" }, SetupFiles(lib).Select(f => f.Substring(0, 8)).Distinct().OrderBy(f => f));
        }

        [Fact]
        public void LeanSetupKeepsSoftwareNamedInSettings()
        {
            TestLibrary lib = new TestLibrary();
            // A trailing comma is dropped, and so is a last entry of two characters.
            lib.WriteSettings("<LeanSetupPackages>Sudoku,Di,</LeanSetupPackages>");
            MainForm form = lib.Start();
            Ui.Node(form, "Dialer").Checked = true;
            Ui.Node(form, "Sudoku").Checked = true;

            Ui.Click(form, "buttonSchlankesSetup_Click");

            // Sudoku, named first in the list, survives the lean setup.
            Assert.True(Ui.Node(form, "Sudoku").Checked);
            // Dialer is cleared, so the entry "Di" kept nothing.
            Assert.False(Ui.Node(form, "Dialer").Checked);
        }
    }
}
