/*
 * Checks that settings are written to and read back from Settings.xml in the working folder. The
 * first test picks a setup folder through the folder dialog. It expects the program to append
 * _PNA-Setup, save the result at once and show it in the button's tooltip. The second test changes
 * options and checks a package, then closes the form and starts a new one on the same library. It
 * expects all of these to be restored.
 */
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace GoMan.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void ChosenSetupFolderGetsSuffixAndIsSavedAtOnce()
        {
            TestLibrary lib = new TestLibrary();
            MainForm form = lib.Start();
            string strChosen = Path.Combine(Path.GetDirectoryName(lib.Dir), "ziel");
            Directory.CreateDirectory(strChosen);
            Dialogs.Other = f =>
            {
                // Sets the path on the form's own dialog object, which the program reads after
                // ShowDialog returns OK.
                Ui.Get<FolderBrowserDialog>(form, "folderBrowserDialog").SelectedPath = strChosen;
                return DialogResult.OK;
            };

            Ui.Click(form, "buttonSetupPath_Click");

            // The chosen folder is not used as it is; _PNA-Setup is appended to it.
            string strExpected = Path.Combine(strChosen, "_PNA-Setup");
            Assert.Equal(strExpected, form.m_strTransferDir);
            Assert.Contains("<TransferPath>" + strExpected + "</TransferPath>", File.ReadAllText(Path.Combine(lib.Work, "Settings", "Settings.xml")));
            Assert.Contains(strExpected, Ui.Get<ToolTip>(form, "toolTip").GetToolTip(Ui.Get<Button>(form, "buttonSetupPath")));
        }

        [Fact]
        public void OptionsAndCheckedPackagesComeBackAfterClosing()
        {
            TestLibrary lib = new TestLibrary();
            MainForm form = lib.Start();
            Ui.Get<RadioButton>(form, "radioButton320").Checked = true;
            Ui.Get<CheckBox>(form, "checkBoxSicherung").Checked = false;
            Ui.Get<CheckBox>(form, "checkBoxLogging").Checked = false;
            Ui.Node(form, "Tankstellen").Checked = true;
            // Closing the form is what has to save the options for the next start.
            form.Close();
            // A new start is a new process: the logging flag is back at its default.
            typeof(MainForm).GetField("m_bLogging", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);

            form = lib.Start();

            Assert.True(Ui.Get<RadioButton>(form, "radioButton320").Checked);
            Assert.False(Ui.Get<CheckBox>(form, "checkBoxSicherung").Checked);
            Assert.False(Ui.Get<CheckBox>(form, "checkBoxLogging").Checked);
            Assert.True(Ui.Node(form, "Tankstellen").Checked);
            // Only the saved package comes back checked; the others stay clear.
            Assert.False(Ui.Node(form, "Zentraleuropa").Checked);
        }
    }
}
