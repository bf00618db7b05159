/*
 * Shows an info text and the licence state in a fixed dialog, and lets the user enter a licence
 * key. SetInfo reads the public fields g_strInfoText and m_bLicensed, so they must be set before
 * it is called. buttonKey_Click asks the main form's CheckLicense about the trimmed key. An
 * accepted key is stored in the current user's registry, m_bLicensed is set and the texts are
 * refreshed while the dialog stays open.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;

namespace GoMan
{   public class InfoForm : Form
    {
        #region Controls
            private System.Windows.Forms.TextBox textBoxInfo;
            private System.Windows.Forms.Label labelLicense;
            private System.Windows.Forms.Label labelKey;
            private System.Windows.Forms.TextBox textBoxKey;
            private System.Windows.Forms.Button buttonKey;
            private System.Windows.Forms.Button buttonClose;
        #endregion

        #region Variablen
            /// <summary>
            /// Raw info text; SetInfo turns each "\n" in it into a line break.
            /// </summary>
            public string  g_strInfoText = "";
            /// <summary>
            /// Picks which licence line SetInfo shows; an accepted key sets it to true.
            /// </summary>
            public Boolean m_bLicensed   = false;
            /// <summary>
            /// Used only for CheckLicense in buttonKey_Click; a null main form would throw there on
            /// the first click.
            /// </summary>
            private MainForm m_MainForm;
        #endregion

        #region InitializeComponent()
            private void InitializeComponent()
            {
            this.textBoxInfo = new System.Windows.Forms.TextBox();
            this.labelLicense = new System.Windows.Forms.Label();
            this.labelKey = new System.Windows.Forms.Label();
            this.textBoxKey = new System.Windows.Forms.TextBox();
            this.buttonKey = new System.Windows.Forms.Button();
            this.buttonClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // textBoxInfo
            // 
            this.textBoxInfo.Location = new System.Drawing.Point(12, 12);
            this.textBoxInfo.Multiline = true;
            this.textBoxInfo.Name = "textBoxInfo";
            this.textBoxInfo.ReadOnly = true;
            this.textBoxInfo.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxInfo.Size = new System.Drawing.Size(560, 300);
            this.textBoxInfo.TabIndex = 0;
            this.textBoxInfo.TabStop = false;
            // 
            // labelLicense
            // 
            this.labelLicense.Location = new System.Drawing.Point(12, 320);
            this.labelLicense.Name = "labelLicense";
            this.labelLicense.Size = new System.Drawing.Size(560, 20);
            this.labelLicense.TabIndex = 1;
            // 
            // labelKey
            // 
            this.labelKey.Location = new System.Drawing.Point(12, 350);
            this.labelKey.Name = "labelKey";
            this.labelKey.Size = new System.Drawing.Size(80, 20);
            this.labelKey.TabIndex = 2;
            this.labelKey.Text = "Lizenz-Key:";
            // 
            // textBoxKey
            // 
            this.textBoxKey.Location = new System.Drawing.Point(95, 348);
            this.textBoxKey.MaxLength = 32;
            this.textBoxKey.Name = "textBoxKey";
            this.textBoxKey.Size = new System.Drawing.Size(330, 20);
            this.textBoxKey.TabIndex = 3;
            // 
            // buttonKey
            // 
            this.buttonKey.Location = new System.Drawing.Point(432, 346);
            this.buttonKey.Name = "buttonKey";
            this.buttonKey.Size = new System.Drawing.Size(140, 24);
            this.buttonKey.TabIndex = 4;
            this.buttonKey.Text = "Freischalten";
            this.buttonKey.UseVisualStyleBackColor = true;
            this.buttonKey.Click += new System.EventHandler(this.buttonKey_Click);
            // 
            // buttonClose
            // 
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonClose.Location = new System.Drawing.Point(432, 380);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new System.Drawing.Size(140, 24);
            this.buttonClose.TabIndex = 5;
            this.buttonClose.Text = "Schließen";
            this.buttonClose.UseVisualStyleBackColor = true;
            // 
            // InfoForm
            // 
            this.AcceptButton = this.buttonKey;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new System.Drawing.Size(584, 416);
            this.Controls.Add(this.textBoxInfo);
            this.Controls.Add(this.labelLicense);
            this.Controls.Add(this.labelKey);
            this.Controls.Add(this.textBoxKey);
            this.Controls.Add(this.buttonKey);
            this.Controls.Add(this.buttonClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InfoForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
            }
        #endregion

        #region public InfoForm(MainForm mainForm)
            public InfoForm(MainForm mainForm)
            {
                InitializeComponent();
                m_MainForm = mainForm;
            }
        #endregion

        #region public void SetInfo()
            /// <summary>
            /// Shows the info text with its "\n" as line breaks and whether the extended functions
            /// are unlocked.
            /// </summary>
            public void SetInfo()
            {
                // A multiline TextBox breaks lines on Environment.NewLine, so each bare "\n" is
                // replaced before the text is shown.
                textBoxInfo.Text = g_strInfoText.Replace("\n", Environment.NewLine);
                if (m_bLicensed)
                {
                    labelLicense.Text = "Die erweiterten Funktionen sind freigeschaltet.";
                }
                else
                {
                    labelLicense.Text = "Die erweiterten Funktionen sind nicht freigeschaltet.";
                }
            }
        #endregion

        #region void buttonKey_Click(object sender, EventArgs e)
            /// <summary>
            /// A key that CheckLicense accepts is saved where the main form reads it at start.
            /// Any other key is refused, and m_bLicensed keeps its value.
            /// </summary>
            private void buttonKey_Click(object sender, EventArgs e)
            {
                // Trim drops spaces around a pasted key; the box itself caps input at 32
                // characters.
                string strKey = textBoxKey.Text.Trim();
                if (!m_MainForm.CheckLicense(strKey))
                {
                    MessageBox.Show("Der eingegebene Lizenz-Key ist ungültig!", "Lizenz-Key", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // CreateSubKey opens the key, or creates it if missing, under HKEY_CURRENT_USER,
                // so only this user's profile changes.
                RegistryKey rk = Registry.CurrentUser.CreateSubKey("Software\\Lanbero\\GoMan");
                // Stores the trimmed key and overwrites any value already there.
                rk.SetValue("License-Key", strKey);
                rk.Close();
                m_bLicensed = true;
                // Refreshes the licence line at once, because the dialog is still open.
                SetInfo();
                MessageBox.Show("Die erweiterten Funktionen sind jetzt freigeschaltet.", "Lizenz-Key", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        #endregion
    }
}
