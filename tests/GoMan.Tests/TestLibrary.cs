/*
 * Test helpers that build a fresh library for each test and drive the WinForms main form without a
 * user. TestLibrary runs make-library.sh into a new temporary folder, makes the working folder
 * current and starts MainForm on the new database. Tests use Sql and Package to reach that
 * library. Dialogs answers modal windows from the Application.Idle event, so a test can call a
 * handler that opens a dialog and still get control back. Ui reaches the form's private fields and
 * handlers by reflection, using the designer's names.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// MainForm keeps static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GoMan.Tests
{
    /// <summary>
    /// A library made by stubs/make-library.sh in a folder of its own, beside the working folder
    /// that the program writes Settings/ and Log/ into.
    /// </summary>
    internal sealed class TestLibrary
    {
        /// <summary>
        /// Found once, by searching upward from the test binary's folder.
        /// </summary>
        public static readonly string Stubs = FindStubs();
        public readonly string Dir;
        public readonly string Work;

        public TestLibrary()
        {
            // A new GUID folder for each instance keeps tests from sharing files.
            string strRoot = Path.Combine(Path.GetTempPath(), "goman-" + Guid.NewGuid().ToString("N"));
            Dir = Path.Combine(strRoot, "lib");
            Work = Path.Combine(strRoot, "work");
            Directory.CreateDirectory(Work);
            // Needs bash on the path; a non-zero exit fails the test inside Run.
            Run("bash", "\"" + Path.Combine(Stubs, "make-library.sh") + "\" \"" + Dir + "\"");
            // The current directory is process-wide, one more reason tests must not run in
            // parallel.
            Environment.CurrentDirectory = Work;
            // The invariant culture fixes number formats, e.g. the "13.00 KB" the tree tests
            // expect.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // Clears the texts and answers left behind by an earlier test.
            Dialogs.Reset();
        }

        /// <summary>
        /// Joined with a backslash, the form the tests expect in paths the program shows.
        /// </summary>
        public string DbArg { get { return "-db=" + Dir + "\\content.db"; } }

        /// <summary>Starts the program on this library and shows its window, as Program does.</summary>
        public MainForm Start(params string[] args)
        {
            // -db is appended last, after any arguments the test passes.
            MainForm form = new MainForm(args.Concat(new[] { DbArg }).ToArray());
            if (!form.IsDisposed)
            {
                form.Show();
                // Lets the shown form handle its pending messages, such as load and layout, before
                // the test goes on.
                Application.DoEvents();
            }
            return form;
        }

        public string Sql(string strQuery)
        {
            // The query is wrapped in double quotes on the command line, so it must not contain
            // any itself; trimmed output such as "1" for a count is returned.
            return Run("sqlite3", "\"" + Path.Combine(Dir, "content.db") + "\" \"" + strQuery + "\"");
        }

        public string Package(string strTag)
        {
            // Package folders are the tag plus a fixed suffix, e.g. waise001 gives
            // waise001-0000-0000-0000-000000000000.
            return Path.Combine(Dir, strTag + "-0000-0000-0000-000000000000");
        }

        public string SetupDir { get { return Path.Combine(Dir, "_PNA-Setup"); } }

        /// <summary>
        /// Replaces Settings.xml, so it must run before Start. strElements is raw XML placed after
        /// Name_DB3, which stays empty unless strDB3 is given.
        /// </summary>
        public void WriteSettings(string strElements, string strDB3 = "")
        {
            Directory.CreateDirectory(Path.Combine(Work, "Settings"));
            File.WriteAllText(Path.Combine(Work, "Settings", "Settings.xml"), "<Configuration><Name_DB3>" + strDB3 + "</Name_DB3>" + strElements + "</Configuration>");
        }

        private static string Run(string strFile, string strArgs)
        {
            // Only standard output is redirected; standard error still goes to the console.
            ProcessStartInfo psi = new ProcessStartInfo(strFile, strArgs) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process p = Process.Start(psi))
            {
                // Reading to the end before WaitForExit keeps the child from blocking on a full
                // output buffer.
                string strOut = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
                return strOut.Trim();
            }
        }

        private static string FindStubs()
        {
            DirectoryInfo di = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // If no folder above has the script, di becomes null past the root and the loop
            // throws.
            while (!File.Exists(Path.Combine(di.FullName, "stubs", "make-library.sh")))
            {
                di = di.Parent;
            }
            return Path.Combine(di.FullName, "stubs");
        }
    }

    /// <summary>
    /// Answers the program's modal windows while their loop is idle: message boxes with Answer
    /// (their texts are kept in Texts), any other window through Other.
    /// </summary>
    internal static class Dialogs
    {
        /// <summary>
        /// Message texts in the order shown; Last returns the newest, or "" if there is none.
        /// </summary>
        public static readonly List<string> Texts = new List<string>();
        public static DialogResult Answer;
        /// <summary>
        /// Receives the open modal form and returns the result it should close with.
        /// </summary>
        public static Func<Form, DialogResult> Other;
        /// <summary>
        /// Keeps OnIdle from calling Other again while Other is still running, e.g. while the info
        /// window's own message box is being answered.
        /// </summary>
        private static bool m_bBusy;

        static Dialogs()
        {
            // Registered once, when the class is first used; Idle fires on every message loop,
            // including a modal dialog's.
            Application.Idle += OnIdle;
        }

        public static void Reset()
        {
            Texts.Clear();
            Answer = DialogResult.OK;
            Other = f => DialogResult.Cancel;
        }

        public static string Last { get { return Texts.LastOrDefault() ?? ""; } }

        private static void OnIdle(object sender, EventArgs e)
        {
            // OpenForms lists forms in opening order, so the last modal one is the innermost
            // dialog.
            Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
            // A result that is already set means the window is closing, so it is not answered
            // twice.
            if (top == null || top.DialogResult != DialogResult.None)
            {
                return;
            }
            // Recognised by the type name and private field that the WinForms implementation in
            // use gives its message box; with other names, GetField would return null.
            if (top.GetType().Name == "MessageBoxForm")
            {
                Texts.Add((string)top.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(top));
                // Every message box gets the same Answer.
                top.DialogResult = Answer;
            }
            else if (!m_bBusy)
            {
                m_bBusy = true;
                try
                {
                    // Setting DialogResult ends the modal loop with that value.
                    top.DialogResult = Other(top);
                }
                finally
                {
                    m_bBusy = false;
                }
            }
        }
    }

    /// <summary>Reaches the form's own fields and handlers, as the designer wires them.</summary>
    internal static class Ui
    {
        /// <summary>
        /// Includes static and private members, e.g. the static m_bLogging.
        /// </summary>
        private const BindingFlags Flags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;

        public static T Get<T>(object form, string strName)
        {
            // If no field has that name, GetField returns null and the call throws.
            return (T)form.GetType().GetField(strName, Flags).GetValue(form);
        }

        public static object Call(object form, string strName, params object[] args)
        {
            // A null argument matches any parameter type; otherwise the type must be exactly the
            // argument's or object. Single throws if no method, or more than one, matches.
            MethodInfo mi = form.GetType().GetMethods(Flags).Single(m => m.Name == strName && m.GetParameters().Length == args.Length
                && m.GetParameters().Select((p, i) => args[i] == null || p.ParameterType == typeof(object) || p.ParameterType == args[i].GetType()).All(b => b));
            return mi.Invoke(form, args);
        }

        public static void Click(MainForm form, string strHandler)
        {
            // The sender is null, and EventArgs.Empty matches an EventArgs parameter exactly.
            Call(form, strHandler, null, EventArgs.Empty);
        }

        public static TreeNode Node(MainForm form, string strText)
        {
            // Searches the top nodes and their direct children in tree order and takes the first
            // text containing strText, so a category wins over its own packages.
            return Get<TreeView>(form, "TriStateTreeView").Nodes.Cast<TreeNode>()
                .SelectMany(tn => new[] { tn }.Concat(tn.Nodes.Cast<TreeNode>())).First(tn => tn.Text.Contains(strText));
        }

        /// <summary>Opens a context menu as the UI does and returns its items.</summary>
        public static ToolStripItem[] OpenMenu(MainForm form, string strMenu, string strHandler)
        {
            ContextMenuStrip menu = Get<ContextMenuStrip>(form, strMenu);
            // The handler gets the menu as sender, so it can set its items up before they are
            // read.
            Call(form, strHandler, menu, EventArgs.Empty);
            return menu.Items.Cast<ToolStripItem>().ToArray();
        }
    }
}
