using System;
using System.Windows.Forms;

namespace GoMan
{
    static class Program
    {
        /// <summary>
        /// The constructor closes the form for "/?" and when no database is found, so the form is
        /// run only when it is still there.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            MainForm mainForm = new MainForm(args);
            if (!mainForm.IsDisposed)
            {
                Application.Run(mainForm);
            }
        }
    }
}
