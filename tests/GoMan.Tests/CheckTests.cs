/*
 * Runs the check over the test library twice. The first run has one problem tied to the folder
 * waise001 and one tied to karte002, whose row is in Packages. Without a licence, both are only
 * logged and nothing is deleted. Once the folders are put right, the second run finds nothing.
 */
using System.IO;
using Xunit;

namespace GoMan.Tests
{
    public class CheckTests
    {
        [Fact]
        public void CheckLogsBothKindsOfProblemAndDeletesNothingWithoutLicence()
        {
            TestLibrary lib = new TestLibrary();
            MainForm form = lib.Start();
            string strLog = Path.Combine(lib.Work, "Log", "Check.log");

            Ui.Click(form, "buttonCheck_Click");

            string strText = File.ReadAllText(strLog);
            Assert.Contains(lib.Dir + "\\waise001-0000-0000-0000-000000000000/", strText);
            Assert.Contains(lib.Dir + "\\karte002-0000-0000-0000-000000000000/", strText);
            Assert.Contains("Mit dem Erwerb des Lizenz-Keys", Dialogs.Last);
            Assert.True(Directory.Exists(lib.Package("waise001")));
            Assert.Equal("1", lib.Sql("select count(*) from Packages where id like 'karte002%'"));

            // Removing the one folder and creating the other clears both problems.
            Directory.Delete(lib.Package("waise001"), true);
            Directory.CreateDirectory(lib.Package("karte002"));
            Ui.Click(form, "buttonCheck_Click");

            Assert.Equal("Es konnten keine Probleme festgestellt werden!", Dialogs.Last);
            // A check without problems leaves no Check.log behind.
            Assert.False(File.Exists(strLog));
        }
    }
}
