/*
 * Main window of a tool that reads a content database through SQLite, lists its packages by
 * category in a tri-state tree, and builds a setup folder by copying the checked packages' library
 * folders into a transfer directory. Construction parses the arguments, loads Settings.xml, finds
 * the database, rebuilds the DateiInfo table that pairs database locations with library folders
 * and their file counts, fills the tree through GetData and restores the last checked packages
 * from Transfer.xml. Most methods share form state: one SQLiteConnection that each method opens
 * and closes around its own work, per-category arrays whose row order matches the tree's child
 * order, the static error flag m_bError, and the static counter g_nDateiAnzahl, which several
 * methods use to hand file counts to each other. Licensed users can also delete users, devices and
 * packages and run a consistency check that removes orphaned folders and rows. Closing the form
 * writes the selection and the settings back to disk.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SQLite;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Media;
using Microsoft.Win32;
using System.Diagnostics;

namespace GoMan
{   public class MainForm : Form
    {
        #region Controls
            private System.ComponentModel.IContainer components;
            private System.Windows.Forms.Label labelUser;
            private System.Windows.Forms.Label labelDevice;
            private System.Windows.Forms.ListBox listBoxDevice;
            private LibraryDataSet libraryDataSet;
            private System.Windows.Forms.ListBox listBoxUser;
            /// <summary>
            /// Shows "ID: " plus the id of the selected device, taken from the second column of
            /// m_arrDevice.
            /// </summary>
            private System.Windows.Forms.Label DeviceID;
            private System.Windows.Forms.ContextMenuStrip contextMenuUser;
            private System.Windows.Forms.ToolStripMenuItem toolStripMenuUser;
            private System.Windows.Forms.ToolStripMenuItem toolStripMenuDevice;
            private System.Windows.Forms.Button buttonInfo;
            private System.Windows.Forms.ContextMenuStrip contextMenuDevice;
            private System.Windows.Forms.ContextMenuStrip contextMenuTreeView;
            private System.Windows.Forms.ToolStripMenuItem toolStripMenuTreeView;
            private System.Windows.Forms.Label labelTreeView_Size;
            private System.Windows.Forms.TextBox textBoxTreeView_Path;
            private System.Windows.Forms.Button buttonSchlankesSetup;
            private System.Windows.Forms.ToolTip toolTip;
            private System.Windows.Forms.Button buttonSetup;
            private System.Windows.Forms.RadioButton radioButton480;
            private System.Windows.Forms.RadioButton radioButton320;
            private System.Windows.Forms.GroupBox groupBoxDisplay;
            private System.Windows.Forms.RadioButton radioButton240;
            private System.Windows.Forms.OpenFileDialog openFileDialog;
            private System.Windows.Forms.Button buttonCheck;
            private System.Windows.Forms.Button buttonSetupPath;
            private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;
            /// <summary>
            /// Top-level nodes are the categories ("Kartendaten (3)" and so on), their children are
            /// packages whose Tag holds the package id; only these two levels are walked anywhere
            /// in this form.
            /// </summary>
            private Prinorex.UserControls.TriStateTreeView TriStateTreeView;
            /// <summary>
            /// Visible only while ExecuteSetup copies; its Maximum is reset there to the number of
            /// files to copy plus one.
            /// </summary>
            private System.Windows.Forms.ProgressBar progressBarCopy;
            private System.Windows.Forms.CheckBox checkBoxSicherung;
            private System.Windows.Forms.CheckBox checkBoxLogging;
            private System.Windows.Forms.GroupBox groupBox1;
        #endregion

        #region Variablen

            /// <summary>
            /// Set by CheckLicense and taken back from the info dialog; it enables the delete and
            /// reset menu items and the cleanup part of the consistency check.
            /// </summary>
            public Boolean m_bLicensed;
            public Boolean m_bCheckLicense;
            /// <summary>
            /// License value read from the registry; CheckLicense is only called when it is exactly
            /// 32 characters long.
            /// </summary>
            public string m_strKey              = "";
            /// <summary>
            /// When true, an existing transfer folder with files is renamed before copying; when
            /// false, MapRegions and each touched target subfolder are emptied instead.
            /// </summary>
            public Boolean m_bPaketSicherung    = true;
            /// <summary>
            /// Holds the full database path until Initialize splits it; afterwards it holds only
            /// the file name and the folder lives in m_strLibrary.
            /// </summary>
            public string m_strDB3_Name         = "";
            /// <summary>
            /// Library folder ending with a backslash; package ids double as folder names below it.
            /// </summary>
            public string m_strLibrary          = "";
            public string m_strSetupLanguageShort = "de";
            /// <summary>
            /// Long language name searched for in Software child texts when the lean setup picks
            /// its navigator package.
            /// </summary>
            public string m_strSetupLanguageLong  = "Deutsch";
            /// <summary>
            /// Comma-separated codes; after copying, files whose names contain "_xxxxxxxxx_" + code
            /// + "_x." are removed. Settings replaces a value shorter than five characters with a
            /// default list.
            /// </summary>
            public string m_strLanguagesToDelete = "";
            /// <summary>
            /// Text of the checked resolution radio button, one of "480x272", "320x240" or
            /// "240x320"; it is persisted in Settings.xml.
            /// </summary>
            public string m_strAuflösung        = "";
            /// <summary>
            /// Folder the setup is assembled in; Initialize falls back to m_strLibrary +
            /// "_PNA-Setup" when it is empty.
            /// </summary>
            public string m_strTransferDir      = "";
            /// <summary>
            /// Comma-separated package names allowed in the lean setup; Settings("Get") splits it
            /// into m_arrLeanSetupPackages.
            /// </summary>
            public string m_strLeanSetupPackages = "";
            public string m_strNoImportLogFile  = "";

            /// <summary>
            /// Carries GetPK's digit sum across its recursive calls; the innermost call leaves the
            /// final single digit here.
            /// </summary>
            private static int    g_nPK         = 0;
            /// <summary>
            /// Number of package nodes drawn red because no library folder matched; it grows with
            /// every tree fill and is only reset after deleting invalid entries or after a
            /// consistency check, and it enables the "delete invalid entries" menu item.
            /// </summary>
            private static Int32  g_nInvalidItems = 0;
            /// <summary>
            /// The three log file names stay empty until Initialize sets them, and Logging drops
            /// any line whose target name is empty.
            /// </summary>
            private static string m_strErrorLogFile = "";
            private static string m_strActionLogFile = "";
            private static string m_strCheckLogFile  = "";
            /// <summary>
            /// Enables the general log; checkBoxLogging and Settings.xml both write it.
            /// </summary>
            private static Boolean m_bLogging   = true;
            /// <summary>
            /// When true together with m_bLogging, Initialize renames the previous Error.log
            /// instead of deleting it.
            /// </summary>
            private static Boolean m_bLoggingBackup = true;
            /// <summary>
            /// True when "-logging" was passed; Settings uses it in place of a stored false so the
            /// argument keeps logging on.
            /// </summary>
            private Boolean        m_bLoggingAufruf = false;
            /// <summary>
            /// Shared error flag: set by the readers, writers and copy code on failure, reset at
            /// the start of SelectData, SetCheckClean and ExecuteSetup, and checked by GetData, the
            /// constructor and ExecuteSetup to stop early.
            /// </summary>
            private static Boolean m_bError     = false;
            /// <summary>
            /// Shared counter used both as a result channel (GetFileCount, walkFolders and GetSize
            /// write into it) and as a running total (CheckSize, GetTotalFileCount); any of these
            /// calls overwrites what the previous one left.
            /// </summary>
            private static Int32 g_nDateiAnzahl = 0;
            /// <summary>
            /// True until Initialize has applied the stored settings, so the checkbox handlers
            /// don't rewrite Settings.xml while Initialize sets their values.
            /// </summary>
            private static Boolean g_bInit      = true;
            /// <summary>
            /// Rows of [folder name without its trailing '/', file count as text] read from
            /// DateiInfo; GetAnzahlDateien searches column 0 for a package id.
            /// </summary>
            private string[,]  m_arrAnzahlDateien;
            /// <summary>
            /// E-mail addresses in the same order as listBoxUser's items, so the list index also
            /// indexes this array.
            /// </summary>
            private string[]   m_arrUser;
            /// <summary>
            /// [row, 0] is the device name and [row, 1] its id, filled in the same loop and order
            /// as listBoxDevice's items, so the list index is also the row index.
            /// </summary>
            private string[,]  m_arrDevice;
            /// <summary>
            /// Per-category results of SelectData. Only the first and the last dimension vary; the
            /// last index holds 0 id, 1 display text, 2 location, 3 size in KB as text, 4 version,
            /// 5 file count. Row i belongs to child i of the category node.
            /// </summary>
            private string[,,,,,] m_arrMap;
            private string[,,,,,] m_arrSonderziele;
            /// <summary>
            /// Rows for the "Sonderziele #1" category; GetPath builds its folder from column 2
            /// (location) rather than column 0 (id).
            /// </summary>
            private string[,,,,,] m_arrSonderziele_1;
            private string[,,,,,] m_arrSpracherkennung;
            private string[,,,,,] m_arrSoftware;
            private string[,,,,,] m_arrSonstiges;
            /// <summary>
            /// Values of DateiInfo.Pfad_FS, each a library folder name ending in '/';
            /// CheckValidPath tests package ids against them as prefixes.
            /// </summary>
            private ArrayList      m_arrPfad_FS = new ArrayList();
            /// <summary>
            /// Parallel to m_arrItemNames: index i holds the id and the "category / package" text
            /// of the i-th checked package written to Transfer.xml.
            /// </summary>
            private ArrayList      m_arrPackageIDs = new ArrayList();
            private ArrayList      m_arrItemNames  = new ArrayList();
            /// <summary>
            /// Target subfolders already created or filled during the current ExecuteSetup, so a
            /// later package writing the same subfolder doesn't empty it again.
            /// </summary>
            private ArrayList      m_arrZielPfade  = new ArrayList();

            /// <summary>
            /// Created once in Initialize; each method opens it and closes it when done, so a
            /// method must not call another that opens it while it is still open.
            /// </summary>
            public SQLiteConnection m_sqLiteConnection;

            /// <summary>
            /// Lean-setup package names; the last slot can be "", which CheckVorgaben treats as the
            /// end of the list.
            /// </summary>
            public string[] m_arrLeanSetupPackages;
            /// <summary>
            /// Selected device text without its " (type)" suffix; empty means no device is
            /// selected, which hides the tree's delete and reset items.
            /// </summary>
            public string m_strSelDevice = "";
            public string m_strSelUser   = "";
            /// <summary>
            /// Index of the selected device in listBoxDevice and m_arrDevice, -1 when none.
            /// </summary>
            public Int32  m_nSelDevice   = -1;
            public Int32  m_nSelUser     = -1;
            public Boolean m_bTV_Expanding   = false;
            public Boolean m_bTV_Collapsing  = false;
            /// <summary>
            /// Last checked child whose text contains the navigator label, as seen by CheckSize;
            /// SetCheckClean reuses it for the software package it keeps.
            /// </summary>
            public TreeNode m_tnSelectedSubNode;
            /// <summary>
            /// Created on the first info click and reused for every later one.
            /// </summary>
            private InfoForm m_InfoForm;
        #endregion

        #region protected override void Dispose(bool disposing)
            /// <summary>
            /// Clean up any resources being used.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                // components owns the tooltip and the three context menus created with it, so
                // disposing it frees them with the form.
                if (disposing && (components != null))
                {
                    components.Dispose();
                }
                base.Dispose(disposing);
            }
        #endregion

        #region InitializeComponent()
            /// <summary>
            /// Builds the controls and wires their events. Each context menu passes the same method
            /// name for Opened and ItemClicked; the overload is chosen by delegate type, so the
            /// EventHandler version rebuilds the items on opening and the ToolStripItemClicked
            /// version acts on the choice. All three resolution radio buttons share one handler,
            /// and radioButton480 starts checked.
            /// </summary>
            private void InitializeComponent()
            {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GoMan.MainForm));
            this.contextMenuDevice = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuDevice = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuUser = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuUser = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuTreeView = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuTreeView = new System.Windows.Forms.ToolStripMenuItem();
            this.labelUser = new System.Windows.Forms.Label();
            this.labelDevice = new System.Windows.Forms.Label();
            this.listBoxDevice = new System.Windows.Forms.ListBox();
            this.listBoxUser = new System.Windows.Forms.ListBox();
            this.DeviceID = new System.Windows.Forms.Label();
            this.buttonInfo = new System.Windows.Forms.Button();
            this.labelTreeView_Size = new System.Windows.Forms.Label();
            this.textBoxTreeView_Path = new System.Windows.Forms.TextBox();
            this.buttonSchlankesSetup = new System.Windows.Forms.Button();
            this.buttonSetup = new System.Windows.Forms.Button();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.groupBoxDisplay = new System.Windows.Forms.GroupBox();
            this.radioButton240 = new System.Windows.Forms.RadioButton();
            this.radioButton320 = new System.Windows.Forms.RadioButton();
            this.radioButton480 = new System.Windows.Forms.RadioButton();
            this.buttonCheck = new System.Windows.Forms.Button();
            this.checkBoxSicherung = new System.Windows.Forms.CheckBox();
            this.checkBoxLogging = new System.Windows.Forms.CheckBox();
            this.buttonSetupPath = new System.Windows.Forms.Button();
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            this.progressBarCopy = new System.Windows.Forms.ProgressBar();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.libraryDataSet = new GoMan.LibraryDataSet();
            this.TriStateTreeView = new Prinorex.UserControls.TriStateTreeView();
            this.contextMenuDevice.SuspendLayout();
            this.contextMenuUser.SuspendLayout();
            this.contextMenuTreeView.SuspendLayout();
            this.groupBoxDisplay.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.libraryDataSet)).BeginInit();
            this.SuspendLayout();
            // 
            // contextMenuDevice
            // 
            this.contextMenuDevice.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuDevice});
            this.contextMenuDevice.Name = "contextMenuDevice";
            this.contextMenuDevice.ShowImageMargin = false;
            this.contextMenuDevice.Size = new System.Drawing.Size(182, 28);
            this.contextMenuDevice.Opened += new System.EventHandler(this.OnContextMenuDevice);
            this.contextMenuDevice.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.OnContextMenuDevice);
            // 
            // toolStripMenuDevice
            // 
            this.toolStripMenuDevice.Name = "toolStripMenuDevice";
            this.toolStripMenuDevice.Size = new System.Drawing.Size(181, 24);
            this.toolStripMenuDevice.Text = "toolStripMenuDevice";
            // 
            // contextMenuUser
            // 
            this.contextMenuUser.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuUser});
            this.contextMenuUser.Name = "contextMenuUser";
            this.contextMenuUser.ShowImageMargin = false;
            this.contextMenuUser.Size = new System.Drawing.Size(170, 28);
            this.contextMenuUser.Opened += new System.EventHandler(this.OnContextMenuUser);
            this.contextMenuUser.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.OnContextMenuUser);
            // 
            // toolStripMenuUser
            // 
            this.toolStripMenuUser.Name = "toolStripMenuUser";
            this.toolStripMenuUser.Size = new System.Drawing.Size(169, 24);
            this.toolStripMenuUser.Text = "toolStripMenuUser";
            // 
            // contextMenuTreeView
            // 
            this.contextMenuTreeView.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuTreeView});
            this.contextMenuTreeView.Name = "contextMenuTreeView";
            this.contextMenuTreeView.ShowImageMargin = false;
            this.contextMenuTreeView.Size = new System.Drawing.Size(197, 28);
            this.contextMenuTreeView.Opened += new System.EventHandler(this.OnContextMenuTreeView);
            this.contextMenuTreeView.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.OnContextMenuTreeView);
            // 
            // toolStripMenuTreeView
            // 
            this.toolStripMenuTreeView.Name = "toolStripMenuTreeView";
            this.toolStripMenuTreeView.Size = new System.Drawing.Size(196, 24);
            this.toolStripMenuTreeView.Text = "toolStripMenuTreeView";
            // 
            // labelUser
            // 
            this.labelUser.AutoSize = true;
            this.labelUser.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.830189F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            this.labelUser.Location = new System.Drawing.Point(6, 61);
            this.labelUser.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelUser.Name = "labelUser";
            this.labelUser.Size = new System.Drawing.Size(70, 17);
            this.labelUser.TabIndex = 1;
            this.labelUser.Text = "User-Info:";
            // 
            // labelDevice
            // 
            this.labelDevice.AutoSize = true;
            this.labelDevice.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.830189F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            this.labelDevice.Location = new System.Drawing.Point(19, 177);
            this.labelDevice.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.labelDevice.Name = "labelDevice";
            this.labelDevice.Size = new System.Drawing.Size(56, 17);
            this.labelDevice.TabIndex = 3;
            this.labelDevice.Text = "Geräte:";
            // 
            // listBoxDevice
            // 
            this.listBoxDevice.ContextMenuStrip = this.contextMenuDevice;
            this.listBoxDevice.DisplayMember = "device";
            this.listBoxDevice.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.830189F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            this.listBoxDevice.FormattingEnabled = true;
            this.listBoxDevice.ItemHeight = 16;
            this.listBoxDevice.Location = new System.Drawing.Point(78, 177);
            this.listBoxDevice.Margin = new System.Windows.Forms.Padding(4);
            this.listBoxDevice.Name = "listBoxDevice";
            this.listBoxDevice.Size = new System.Drawing.Size(230, 68);
            this.listBoxDevice.TabIndex = 20;
            this.listBoxDevice.ValueMember = "device";
            this.listBoxDevice.Click += new System.EventHandler(this.listBoxDevice_Click);
            this.listBoxDevice.SelectedIndexChanged += new System.EventHandler(this.listBoxDevice_SelectedIndexChanged);
            this.listBoxDevice.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listBoxDevice_KeyDown);
            // 
            // listBoxUser
            // 
            this.listBoxUser.ContextMenuStrip = this.contextMenuUser;
            this.listBoxUser.DisplayMember = "user";
            this.listBoxUser.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.830189F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            this.listBoxUser.FormattingEnabled = true;
            this.listBoxUser.ItemHeight = 16;
            this.listBoxUser.Location = new System.Drawing.Point(78, 61);
            this.listBoxUser.Margin = new System.Windows.Forms.Padding(4);
            this.listBoxUser.Name = "listBoxUser";
            this.listBoxUser.Size = new System.Drawing.Size(230, 68);
            this.listBoxUser.TabIndex = 19;
            this.listBoxUser.ValueMember = "user";
            this.listBoxUser.Click += new System.EventHandler(this.listBoxUser_Click);
            this.listBoxUser.SelectedIndexChanged += new System.EventHandler(this.listBoxUser_SelectedIndexChanged);
            this.listBoxUser.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listBoxUser_KeyDown);
            // 
            // DeviceID
            // 
            this.DeviceID.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.150944F);
            this.DeviceID.Location = new System.Drawing.Point(20, 152);
            this.DeviceID.Name = "DeviceID";
            this.DeviceID.Size = new System.Drawing.Size(292, 24);
            this.DeviceID.TabIndex = 7;
            this.DeviceID.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // buttonInfo
            // 
            this.buttonInfo.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonInfo.Image = ((System.Drawing.Image) (resources.GetObject("buttonInfo.Image")));
            this.buttonInfo.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonInfo.Location = new System.Drawing.Point(648, 5);
            this.buttonInfo.Name = "buttonInfo";
            this.buttonInfo.Size = new System.Drawing.Size(194, 27);
            this.buttonInfo.TabIndex = 18;
            this.buttonInfo.Text = "Programminformationen";
            this.buttonInfo.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolTip.SetToolTip(this.buttonInfo, "Infos über das Programm und mögliche Einstellungen");
            this.buttonInfo.UseVisualStyleBackColor = true;
            this.buttonInfo.Click += new System.EventHandler(this.buttonInfo_Click);
            // 
            // labelTreeView_Size
            // 
            this.labelTreeView_Size.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.labelTreeView_Size.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.150944F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            this.labelTreeView_Size.Location = new System.Drawing.Point(643, 40);
            this.labelTreeView_Size.Name = "labelTreeView_Size";
            this.labelTreeView_Size.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.labelTreeView_Size.Size = new System.Drawing.Size(191, 15);
            this.labelTreeView_Size.TabIndex = 12;
            this.labelTreeView_Size.Text = "Gesamt-Größe";
            this.labelTreeView_Size.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // textBoxTreeView_Path
            // 
            this.textBoxTreeView_Path.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxTreeView_Path.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.textBoxTreeView_Path.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBoxTreeView_Path.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.150944F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            this.textBoxTreeView_Path.Location = new System.Drawing.Point(9, 40);
            this.textBoxTreeView_Path.Multiline = true;
            this.textBoxTreeView_Path.Name = "textBoxTreeView_Path";
            this.textBoxTreeView_Path.ReadOnly = true;
            this.textBoxTreeView_Path.Size = new System.Drawing.Size(638, 15);
            this.textBoxTreeView_Path.TabIndex = 13;
            this.textBoxTreeView_Path.Text = "Pfad";
            this.textBoxTreeView_Path.WordWrap = false;
            this.textBoxTreeView_Path.DoubleClick += new System.EventHandler(this.textBoxTreeView_Path_DoubleClick);
            // 
            // buttonSchlankesSetup
            // 
            this.buttonSchlankesSetup.Location = new System.Drawing.Point(9, 5);
            this.buttonSchlankesSetup.Name = "buttonSchlankesSetup";
            this.buttonSchlankesSetup.Size = new System.Drawing.Size(148, 27);
            this.buttonSchlankesSetup.TabIndex = 14;
            this.buttonSchlankesSetup.Text = "Schlankes Setup";
            this.toolTip.SetToolTip(this.buttonSchlankesSetup, "Zusammenstellen einer Setupstruktur mit der aktuellsten Version (ab GoPal v6), di" +
                    "e nur das Allernötigste enthält, auch ohne Bluetooth (Ordner 11)");
            this.buttonSchlankesSetup.UseVisualStyleBackColor = true;
            this.buttonSchlankesSetup.Click += new System.EventHandler(this.buttonSchlankesSetup_Click);
            // 
            // buttonSetup
            // 
            this.buttonSetup.Location = new System.Drawing.Point(162, 5);
            this.buttonSetup.Name = "buttonSetup";
            this.buttonSetup.Size = new System.Drawing.Size(148, 27);
            this.buttonSetup.TabIndex = 15;
            this.buttonSetup.Text = "Individuelles Setup";
            this.toolTip.SetToolTip(this.buttonSetup, "Zusammenstellen einer Setupstruktur (ab GoPal v6) anhand der ausgewählten Paket" +
                    "e");
            this.buttonSetup.UseVisualStyleBackColor = true;
            this.buttonSetup.Click += new System.EventHandler(this.buttonSetup_Click);
            // 
            // toolTip
            // 
            this.toolTip.AutoPopDelay = 5000;
            this.toolTip.InitialDelay = 1000;
            this.toolTip.IsBalloon = true;
            this.toolTip.ReshowDelay = 1000;
            // 
            // groupBoxDisplay
            // 
            this.groupBoxDisplay.Controls.Add(this.radioButton240);
            this.groupBoxDisplay.Controls.Add(this.radioButton320);
            this.groupBoxDisplay.Controls.Add(this.radioButton480);
            this.groupBoxDisplay.Location = new System.Drawing.Point(9, 281);
            this.groupBoxDisplay.Name = "groupBoxDisplay";
            this.groupBoxDisplay.Size = new System.Drawing.Size(296, 56);
            this.groupBoxDisplay.TabIndex = 21;
            this.groupBoxDisplay.TabStop = false;
            this.groupBoxDisplay.Text = "Display-Auflösung";
            this.toolTip.SetToolTip(this.groupBoxDisplay, "Hier bitte unbedingt die richtige Auflösung des PNAs angeben!");
            // 
            // radioButton240
            // 
            this.radioButton240.Location = new System.Drawing.Point(204, 21);
            this.radioButton240.Name = "radioButton240";
            this.radioButton240.Size = new System.Drawing.Size(85, 21);
            this.radioButton240.TabIndex = 23;
            this.radioButton240.Text = "240x320";
            this.radioButton240.UseVisualStyleBackColor = true;
            this.radioButton240.CheckedChanged += new System.EventHandler(this.radioButtonDisplay_CheckedChanged);
            // 
            // radioButton320
            // 
            this.radioButton320.Location = new System.Drawing.Point(107, 21);
            this.radioButton320.Name = "radioButton320";
            this.radioButton320.Size = new System.Drawing.Size(85, 21);
            this.radioButton320.TabIndex = 22;
            this.radioButton320.Text = "320x240";
            this.radioButton320.UseVisualStyleBackColor = true;
            this.radioButton320.CheckedChanged += new System.EventHandler(this.radioButtonDisplay_CheckedChanged);
            // 
            // radioButton480
            // 
            this.radioButton480.Checked = true;
            this.radioButton480.Location = new System.Drawing.Point(10, 21);
            this.radioButton480.Name = "radioButton480";
            this.radioButton480.Size = new System.Drawing.Size(85, 21);
            this.radioButton480.TabIndex = 21;
            this.radioButton480.TabStop = true;
            this.radioButton480.Text = "480x272";
            this.radioButton480.UseVisualStyleBackColor = true;
            this.radioButton480.CheckedChanged += new System.EventHandler(this.radioButtonDisplay_CheckedChanged);
            // 
            // buttonCheck
            // 
            this.buttonCheck.Location = new System.Drawing.Point(468, 5);
            this.buttonCheck.Name = "buttonCheck";
            this.buttonCheck.Size = new System.Drawing.Size(148, 27);
            this.buttonCheck.TabIndex = 17;
            this.buttonCheck.Text = "Konsistenz-Check";
            this.toolTip.SetToolTip(this.buttonCheck, "Es wird überprüft, welche Pfade in der DB und auch im Filesystem nicht mehr gült" +
                    "ig bzw. vorhanden sind. Die Infos darüber werden in der .\\Log\\Check.log abgelegt" +
                    ".");
            this.buttonCheck.UseVisualStyleBackColor = true;
            this.buttonCheck.Click += new System.EventHandler(this.buttonCheck_Click);
            // 
            // checkBoxSicherung
            // 
            this.checkBoxSicherung.Location = new System.Drawing.Point(9, 22);
            this.checkBoxSicherung.Name = "checkBoxSicherung";
            this.checkBoxSicherung.Size = new System.Drawing.Size(243, 24);
            this.checkBoxSicherung.TabIndex = 24;
            this.checkBoxSicherung.Text = "Sicherung bei festen Laufwerken";
            this.toolTip.SetToolTip(this.checkBoxSicherung, "Option, ob vor dem Erzeugen der Setup-Pakete das bisherige Verz., was auf \'\\_PNA-S" +
                    "etup\' enden, gesichert werden soll");
            this.checkBoxSicherung.UseVisualStyleBackColor = true;
            this.checkBoxSicherung.CheckedChanged += new System.EventHandler(this.checkBoxSicherung_CheckedChanged);
            // 
            // checkBoxLogging
            // 
            this.checkBoxLogging.Location = new System.Drawing.Point(9, 51);
            this.checkBoxLogging.Name = "checkBoxLogging";
            this.checkBoxLogging.Size = new System.Drawing.Size(148, 24);
            this.checkBoxLogging.TabIndex = 25;
            this.checkBoxLogging.Text = "Logging aktivieren";
            this.toolTip.SetToolTip(this.checkBoxLogging, "Option zum Aktivieren des Loggings (Fehlerprotokoll)");
            this.checkBoxLogging.UseVisualStyleBackColor = true;
            this.checkBoxLogging.CheckedChanged += new System.EventHandler(this.checkBoxLogging_CheckedChanged);
            // 
            // buttonSetupPath
            // 
            this.buttonSetupPath.AccessibleDescription = "Setup-Pfad";
            this.buttonSetupPath.Location = new System.Drawing.Point(315, 5);
            this.buttonSetupPath.Name = "buttonSetupPath";
            this.buttonSetupPath.Size = new System.Drawing.Size(148, 27);
            this.buttonSetupPath.TabIndex = 16;
            this.buttonSetupPath.Text = "Verzeichnis";
            this.buttonSetupPath.UseVisualStyleBackColor = true;
            this.buttonSetupPath.Click += new System.EventHandler(this.buttonSetupPath_Click);
            // 
            // openFileDialog
            // 
            this.openFileDialog.FileName = "openFileDialog";
            // 
            // progressBarCopy
            // 
            this.progressBarCopy.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBarCopy.Cursor = System.Windows.Forms.Cursors.WaitCursor;
            this.progressBarCopy.Location = new System.Drawing.Point(9, 36);
            this.progressBarCopy.Maximum = 500;
            this.progressBarCopy.Name = "progressBarCopy";
            this.progressBarCopy.Size = new System.Drawing.Size(833, 20);
            this.progressBarCopy.Step = 1;
            this.progressBarCopy.TabIndex = 22;
            this.progressBarCopy.UseWaitCursor = true;
            this.progressBarCopy.Value = 1;
            this.progressBarCopy.Visible = false;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.checkBoxLogging);
            this.groupBox1.Controls.Add(this.checkBoxSicherung);
            this.groupBox1.Location = new System.Drawing.Point(9, 356);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(296, 82);
            this.groupBox1.TabIndex = 25;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Programmoptionen";
            // 
            // libraryDataSet
            // 
            this.libraryDataSet.DataSetName = "LibraryDataSet";
            this.libraryDataSet.SchemaSerializationMode = System.Data.SchemaSerializationMode.IncludeSchema;
            // 
            // TriStateTreeView
            // 
            this.TriStateTreeView.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                        | System.Windows.Forms.AnchorStyles.Left) 
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.TriStateTreeView.CheckBoxes = true;
            this.TriStateTreeView.ContextMenuStrip = this.contextMenuTreeView;
            this.TriStateTreeView.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.18868F);
            this.TriStateTreeView.Location = new System.Drawing.Point(316, 61);
            this.TriStateTreeView.Name = "TriStateTreeView";
            this.TriStateTreeView.Size = new System.Drawing.Size(526, 517);
            this.TriStateTreeView.TabIndex = 26;
            this.TriStateTreeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.TriStateTreeView_AfterSelect);
            this.TriStateTreeView.Click += new System.EventHandler(this.TriStateTreeView_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(854, 590);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.groupBoxDisplay);
            this.Controls.Add(this.progressBarCopy);
            this.Controls.Add(this.DeviceID);
            this.Controls.Add(this.listBoxUser);
            this.Controls.Add(this.buttonSetup);
            this.Controls.Add(this.textBoxTreeView_Path);
            this.Controls.Add(this.buttonSchlankesSetup);
            this.Controls.Add(this.listBoxDevice);
            this.Controls.Add(this.buttonSetupPath);
            this.Controls.Add(this.TriStateTreeView);
            this.Controls.Add(this.labelDevice);
            this.Controls.Add(this.labelUser);
            this.Controls.Add(this.labelTreeView_Size);
            this.Controls.Add(this.buttonCheck);
            this.Controls.Add(this.buttonInfo);
            this.Cursor = System.Windows.Forms.Cursors.Default;
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.830189F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
            this.Icon = ((System.Drawing.Icon) (resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MinimumSize = new System.Drawing.Size(870, 600);
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "GoPal-Manager (GoMan)";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.contextMenuDevice.ResumeLayout(false);
            this.contextMenuUser.ResumeLayout(false);
            this.contextMenuTreeView.ResumeLayout(false);
            this.groupBoxDisplay.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.libraryDataSet)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
            }
        #endregion
        #region public MainForm(string[] args)
            /// <summary> ###########################################
            /// Main
            /// </summary>
            public MainForm(string[] args)
            {
                // Controls must exist before Initialize sets the checkboxes, radio buttons and
                // tree.
                InitializeComponent();
                // Starts empty so Settings can supply the stored database path, unless a "-db="
                // argument below sets one of five or more characters.
                m_strDB3_Name = "";
                if (args.Length > 0)
                {
                    for (int i=0; i < args.Length; i++) 
                    {
                        // Lower-cased only for matching; the "-db=" value is cut from the original
                        // argument so the path keeps its case.
                        string x = args[i].ToLower();
                        // Help shows the message box and closes the form; the return skips
                        // Initialize, the database and the license check.
                        if (x == "/?" || x == "-?")
                        {
                            ShowHelp();
                            Exit("");
                            return;
                        }
                        else if (x.StartsWith("-logging"))
                        {
                            // Both flags must be set before Initialize calls Settings("Get"),
                            // where m_bLoggingAufruf replaces a stored false.
                            m_bLogging = true;
                            m_bLoggingAufruf = true;
                        }
                        else if (x == "-checklicense")
                        {
                            m_bCheckLicense = true;
                        }
                        else if (x.StartsWith("-db="))
                        {
                            // Cuts after the first "=", so a value may contain further "="
                            // characters; "-db=C:\Lib\content.db" gives "C:\Lib\content.db".
                            int a = args[i].IndexOf("=");
                            if (a > -1)
                            {
                                m_strDB3_Name = args[i].Substring(a + 1, args[i].Length - a - 1);
                            }
                        }
                    }
                }
                // Reads the settings, locates the database, rebuilds DateiInfo and fills the tree;
                // m_bError reports a database that could not be found or read.
                Initialize();
                // Exit closes the form and the exception then stops construction, so the caller
                // never receives a form whose data failed to load.
                if (m_bError)
                {
                    Exit("Fehler beim Lesen der Datenbank!");
                    throw new System.ApplicationException("Schwerer Fehler beim Lesen der Datenbank -> GoMan muss beendet werden!");
                }
                
                // GetDB_Path leaves the name empty when the user cancels the file dialog.
                if (m_strDB3_Name.Length == 0)
                {
                    Exit("Keine Datenbank festgelegt!");                
                }

                // Lizenz prüfen
                m_strKey  = "";
                // The license lives in a subkey under HKEY_CURRENT_USER\Software; without that key
                // the program runs unlicensed and the constructor ends here.
                RegistryKey rk = Registry.CurrentUser.OpenSubKey("Software\\Lanbero");
                if (rk == null)
                {
                    m_bLicensed = false;
                    return;
                }

                // Looks for the program's own subkey by exact name and reads its "License-Key"
                // value; a missing value leaves m_strKey empty.
                foreach (string subkey_name in rk.GetSubKeyNames())
                {
                    if (subkey_name == "GoMan")
                    {
                        RegistryKey subkey = rk.OpenSubKey(subkey_name);
                        Object value = subkey.GetValue("License-Key");
                        if (value != null)
                        {
                            m_strKey = value.ToString();
                        }
                        break;
                    }
                }
                rk.Close(); 
                // Only a key of exactly 32 characters is checked; any other length leaves
                // m_bLicensed at its default false.
                if (m_strKey.Length == 32)
                {
                    m_bLicensed = CheckLicense(m_strKey);
                }
            }
            /// <summary>
            /// Shows the accepted arguments; the "-db=" example path is %appdata% expanded for the
            /// current user, and the caption carries the product version.
            /// </summary>
            public void ShowHelp()
            {
                string strText = "Folgende Aufrufparameter werden ausgewertet:";
                string strInfo = "GoPal-Manager (GoMan) V" + this.ProductVersion.ToString() + ", Copyright © Lanbero (2012)";
                strText += "\n-Logging\n         protokolliert (fast) alle Schritte mit";
                strText += "\n\n-db=\"" + Environment.ExpandEnvironmentVariables("%appdata%\\GoPal Assistant\\Library\\content.db") + "\"\n         Angabe zum Speicherort der Datenbank";
                MessageBox.Show(strText, strInfo, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        #endregion
        
        #region static void Logging(string strLine, string strModus = "", Boolean bLooging = false)
            /// <summary>
            /// Writes one line to one of three logs: mode "CHECK" to Check.log and "ACTION" to
            /// Action.log, both always, and every other mode, "Error" included, to Error.log only
            /// when m_bLogging or bLooging is true. Each call opens the file in append mode and
            /// closes it again, so nothing is held open between lines.
            /// </summary>
            internal static void Logging(string strLine, string strModus = "", Boolean bLooging = false)
            {
                DateTime dtNow = DateTime.Now;
                // Timestamp prefix for Error.log: year, month and day joined by dots, then "_" and
                // hour, minute and milliseconds separated by colons.
                string strNow  = dtNow.Date.Year + "." + dtNow.Date.Month.ToString("00") + "." + dtNow.Date.Day.ToString("00") + "_" + dtNow.Hour.ToString("00") + ":" + dtNow.Minute.ToString("00") + ":" + dtNow.Millisecond.ToString("000");
                // Modes are compared upper-cased, so "Check", "check" and "CHECK" all reach
                // Check.log; these lines are written without a timestamp.
                if (strModus.ToUpper() == "CHECK")
                {
                    if (m_strCheckLogFile.Length > 0)
                    {
                        using (StreamWriter writer = new StreamWriter(m_strCheckLogFile, true))
                        {
                            writer.WriteLine(strLine);
                        }
                    }
                }
                else if (strModus.ToUpper() == "ACTION")
                {
                    if (m_strActionLogFile.Length > 0)
                    {
                        using (StreamWriter writer = new StreamWriter(m_strActionLogFile, true))
                        {
                            writer.WriteLine(strLine);
                        }
                    }
                }
                else if (m_bLogging || bLooging)
                {
                    if (m_strErrorLogFile.Length > 0)
                    {
                        using (StreamWriter writer = new StreamWriter(m_strErrorLogFile, true))
                        {
                            writer.WriteLine(strNow + ": " + strLine);
                        }
                    }
                }
            }
            /// <summary>
            /// Derives the Log folder from the current directory, not from the executable's path,
            /// removing "\bin", "\Debug" and "\Release"; "C:\Tool\bin\Debug" becomes "C:\Tool\Log".
            /// CreateDirectory does nothing when the folder exists.
            /// </summary>
            public string GetLog_Path()
            {
                string strPath =  Environment.CurrentDirectory;
                strPath = strPath.Replace("\\bin", "");
                strPath = strPath.Replace("\\Debug", "");
                strPath = strPath.Replace("\\Release", "");
                strPath += "\\Log";
        
                Directory.CreateDirectory(strPath);
                return strPath;
            }
        #endregion

        #region CheckLicense(string strKey), CheckPK(string strKey), GetPK(string strPK), CalcPK(string strNeuerKey)
            /// <summary>
            /// Two-stage check: fixed characters at fixed positions, then the check character via
            /// CheckPK. The result is both stored in m_bLicensed and returned.
            /// </summary>
            public Boolean CheckLicense(string strKey)
            {
                // Reset first so any failing stage leaves the form unlicensed.
                m_bLicensed = false;
                
                // b, d, f, h, j and l are positions in the key; a, c, e, g, i and k are the
                // character codes that must stand at them.
                Int32 a = 82;
                Int32 b = 7;
                Int32 c = 65;
                Int32 d = 11;
                Int32 e = 76;
                Int32 f = 15;
                Int32 g = 70;
                Int32 h = 19;
                Int32 i = 50;
                Int32 j = 24;
                Int32 k = 53;
                Int32 l = 31;

                // Convert.ToInt32 on a char yields its UTF-16 code, so each test compares one key
                // character with one code.
                if (strKey.Length == 32)
                {
                    if (Convert.ToInt32(strKey[b]) == a
                    &&  Convert.ToInt32(strKey[d]) == c
                    &&  Convert.ToInt32(strKey[f]) == e
                    &&  Convert.ToInt32(strKey[h]) == g
                    &&  Convert.ToInt32(strKey[j]) == i
                    &&  Convert.ToInt32(strKey[l]) == k)
                    m_bLicensed = true;
                }
                // CheckPK runs only when all six positions matched.
                if (m_bLicensed)
                {
                    m_bLicensed = CheckPK(strKey);
                }
                
                return m_bLicensed;
            }
            /// <summary>
            /// The key's first character must equal the single digit CalcPK derives from the
            /// remaining characters.
            /// </summary>
            public Boolean CheckPK(string strKey)
            {
                Boolean b = false;
                if (CalcPK(strKey) == strKey.Substring(0, 1))
                {
                    b = true;
                }
                return b;
            }
                             
            /// <summary>
            /// Sums the decimal digits of strPK and repeats until one digit is left: "2345" gives
            /// 14, then "14" gives 5. The recursive call's return value is ignored; the result
            /// travels through the static g_nPK, which the innermost call leaves at the final
            /// digit.
            /// </summary>
            private string GetPK(string strPK)
            {
                Int32 a;
                Int32 b = 0;
                for (a = 0; a < strPK.Length; a++)
                {
                    // Each substring is one decimal digit, since the input always comes from an
                    // Int32's ToString.
                    b += Convert.ToInt32(strPK.Substring(a, 1));
                }
                g_nPK = b;
                if (g_nPK > 9)
                {
                    GetPK(g_nPK.ToString());
                }
                return Convert.ToString(g_nPK);
            }
            
            /// <summary>
            /// Adds the character codes of every character except the first (char.Parse returns the
            /// char, which adds as its code) and reduces the sum with GetPK. For "9AB": 65 + 66 =
            /// 131, then 1 + 3 + 1 = 5, so "5" is returned and CheckPK compares it with "9".
            /// </summary>
            private string CalcPK(string strNeuerKey)
            {
                Int32 a;
                Int32 b = 0;
                for (a = 1; a < strNeuerKey.Length; a++)
                {
                    b += char.Parse(strNeuerKey.Substring(a, 1));
                }
                return GetPK(b.ToString());
            }
        #endregion
            
        /// <summary>
        /// Same start-up as the argument constructor but with no arguments and no license lookup,
        /// so m_bLicensed stays false.
        /// </summary>
        public MainForm()
        {           
            InitializeComponent();
            Initialize();
            if (m_strDB3_Name.Length == 0)
            {
                Exit("Keine Datenbank festgelegt!");                
            }
        }

        /// <summary>
        /// Shows the error box only for a non-empty text, then closes the form.
        /// </summary>
        public void Exit(string strErrorText)
        {
            if  (strErrorText.Length > 0)
            {
                MessageBox.Show(strErrorText + "\n\nGoMan muss beendet werden!", "Fehler beim Aufruf", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            this.Close();
        }

        #region public void Initialize()
            /// <summary>
            /// Brings the form into a usable state: settings first, then the log files, the display
            /// options, the database location, the connection and finally the tree and the restored
            /// selection. It stops early, with m_bError set, when no database can be found or its
            /// data can't be read.
            /// </summary>
            public void Initialize()
            {
                // The progress bar only appears while a setup is being copied.
                progressBarCopy.Visible = false;
                progressBarCopy.Value = 1;

                // Must run first because it supplies the database path, transfer folder, language
                // lists and flags used below. The log file names aren't set yet, so errors inside
                // Settings are not written to any log.
                Settings("Get");
                
                // Transferliste löschen
                m_strActionLogFile = GetLog_Path() + "\\Action.log";
                // Action.log and Check.log start empty on every run.
                if(File.Exists(m_strActionLogFile))
                {
                    File.Delete(m_strActionLogFile);
                }
                // Paketliste löschen
                m_strCheckLogFile = GetLog_Path() + "\\Check.log";
                if(File.Exists(m_strCheckLogFile))
                {
                    File.Delete(m_strCheckLogFile);
                }
                // Errorliste löschen
                m_strErrorLogFile = GetLog_Path() + "\\Error.log";
                // With logging and log backup both on, the previous Error.log is renamed to
                // Error_<timestamp>.log in the Log folder; otherwise it is deleted.
                if(File.Exists(m_strErrorLogFile))
                {
                    if (m_bLogging && m_bLoggingBackup)
                    {
                        DateTime dtNow = DateTime.Now;
                        // Timestamp for the backup name: year, month and day joined by dots, "_",
                        // then hour, minute and milliseconds without separators.
                        string strNow  = dtNow.Date.Year + "." + dtNow.Date.Month.ToString("00") + "." + dtNow.Date.Day.ToString("00") + "_" + dtNow.Hour.ToString("00") + dtNow.Minute.ToString("00") + dtNow.Millisecond.ToString("000");
                        string strNewFile = Path.Combine(GetLog_Path(), "Error_" + strNow + ".log");
                        File.Move(m_strErrorLogFile, strNewFile);
                    }
                    else
                    {
                        File.Delete(m_strErrorLogFile);
                    }
                }
                // Set while g_bInit is still true, so the CheckedChanged handlers don't write
                // Settings.xml during start-up.
                checkBoxSicherung.Checked = m_bPaketSicherung;
                checkBoxLogging.Checked   = m_bLogging;
                // An empty stored resolution becomes "480x272" and checks that button.
                if (m_strAuflösung == "480x272" || m_strAuflösung.Length < 1)
                {
                    m_strAuflösung = "480x272";
                    radioButton480.Checked = true;
                }
                else if (m_strAuflösung == "320x240")
                {
                    radioButton320.Checked = true;
                }
                else if (m_strAuflösung == "240x320")
                {
                    radioButton240.Checked = true;
                }
                
                Logging("Datenbank suchen...", "", true);
                // May open a file dialog; afterwards m_strDB3_Name holds a full path or is empty.
                GetDB_Path();
                // SetDbError shows "no database found" because the name is empty; m_bError lets
                // the constructor close the form.
                if (m_strDB3_Name.Length == 0)
                {
                    SetDbError("Error in Initialize:GetDB_Path(): Datenbank bestimmen", "Datenbank bestimmen");
                    m_bError = true;
                    return;
                }
                
                // Splits the full path at the last backslash: "C:\Lib\Content.db" gives
                // m_strLibrary "C:\Lib\" and m_strDB3_Name "Content.db".
                int x = m_strDB3_Name.ToLower().LastIndexOf("\\");
                if (x > 0)
                {
                    m_strLibrary  = m_strDB3_Name.Substring(0, x) + "\\";
                    m_strDB3_Name = m_strDB3_Name.Substring(x + 1, m_strDB3_Name.Length - x - 1);
                }
                else
                {
                    // A name without a backslash after position 0 falls back to the default
                    // library folder and "Content.db".
                    m_strLibrary  = Environment.ExpandEnvironmentVariables("%appdata%\\GoPal Assistant\\Library\\");
                    m_strDB3_Name = "Content.db";
                }       
                
                // Connection erzeugen und öffnen
                if (m_sqLiteConnection == null)
                {
                    m_sqLiteConnection = new SQLiteConnection();
                    // Created only once; later refreshes reuse the same connection object.
                    m_sqLiteConnection.ConnectionString = "data source=" + m_strLibrary + m_strDB3_Name;                 
                }
                // An empty transfer folder defaults to the library plus "_PNA-Setup", e.g.
                // "C:\Lib\_PNA-Setup".
                if (m_strTransferDir.Length < 1)
                {
                    m_strTransferDir = m_strLibrary + "_PNA-Setup";
                }
                
                // From here on, checkbox changes save the settings immediately.
                g_bInit = false;
                Logging("Library:\t\t\t" + m_strLibrary                    , "", true);
                Logging("Name_DB3:\t\t\t" + m_strDB3_Name                  , "", true);
                // Not forced, so the connection string appears only when general logging is on.
                Logging("ConnectionString: " + m_sqLiteConnection.ConnectionString                  , "", false);
                Logging("TransferPath:\t" + m_strTransferDir               , "", true);
                Logging("Language short:\t" + m_strSetupLanguageShort      , "", true);
                Logging("Language long:\t" + m_strSetupLanguageLong        , "", true);
                Logging("LanguagesToDelete:\t" + m_strLanguagesToDelete    , "", true);
                Logging("Display:\t\t"     + m_strAuflösung                , "", true);
                Logging("PaketSicherung:\t"+ m_bPaketSicherung.ToString()  , "", true);
                Logging("Logging:\t\t\t\t" + m_bLogging.ToString()         , "", true);            
                Logging("LoggingBackup:\t" + m_bLoggingBackup.ToString()   , "", true);            
                Logging("LeanSetupPackages:\t\t" + m_strLeanSetupPackages          , "", true);            
                
                // With no package selected, the path box shows the database location.
                textBoxTreeView_Path.Text = m_strLibrary + m_strDB3_Name;
                toolTip.SetToolTip(textBoxTreeView_Path, "Speicherort der Datenbank");
                
                string strHint = "Hier kann der Ordner angegeben werden, in dem das Setup-Paket zusammengestellt wird. Aktuell wird alles nach \"";
                strHint += m_strTransferDir + "\" kopiert";
                toolTip.SetToolTip(buttonSetupPath, strHint);

                // Builds the tree; LastTransfer("Load") must follow it because it checks tree
                // nodes by their package id.
                GetData();
                if (m_bError)
                {
                    return;
                }
                LastTransfer("Load");
            }
        #endregion

        #region void GetDB_Path()
            /// <summary>
            /// Ensures m_strDB3_Name names an existing database: a stored name pointing to an
            /// existing file is kept, then the default %appdata% location is tried, and finally the
            /// user is asked with a file dialog. It leaves the name empty when the user cancels.
            /// </summary>
            public void GetDB_Path()
            {
                // A stored name is a full path including the library folder, so File.Exists can
                // test it directly.
                if (m_strDB3_Name.Length > 0)
                {
                    if (File.Exists(m_strDB3_Name)) // incl. Lib-Pfad
                    {
                        return;
                    }
                }
                string strTest = Environment.ExpandEnvironmentVariables("%appdata%\\GoPal Assistant\\Library\\Content.db");
                // When the default database exists, it replaces an earlier name that pointed to a
                // missing file. Otherwise that name is dropped, so the file dialog asks.
                if (File.Exists(strTest))
                {
                    m_strDB3_Name = strTest;
                }
                else
                {
                    m_strDB3_Name = "";
                }
                if (m_strDB3_Name.Length == 0)
                {
                    // Reset clears whatever an earlier use of the dialog left, so the settings
                    // below apply alone.
                    openFileDialog.Reset();
                    openFileDialog.RestoreDirectory = true;
                    openFileDialog.Multiselect      = false;
                    openFileDialog.Title            = "Datenbank (...\\Library\\content.db) auswählen";
                    openFileDialog.InitialDirectory = Environment.ExpandEnvironmentVariables("%appdata%\\GoPal Assistant\\Library");
                    openFileDialog.DefaultExt       = "db";
                    openFileDialog.Filter           = "db files (*.db)|*.db";
                    // Cancel leaves the name empty, which Initialize reports as a missing
                    // database.
                    if (openFileDialog.ShowDialog() == DialogResult.OK)
                    {
                        m_strDB3_Name = openFileDialog.FileName;
                        // A typed path that doesn't exist restarts the search, which checks the
                        // default location again and reopens the dialog.
                        if (!File.Exists(m_strDB3_Name))  // Rekursion!
                        {
                            GetDB_Path();
                        }
                    }
                }
            }
        #endregion

        #region LoadEvent(s)
            /// <summary>
            /// Saves the checked packages first, while the tree still holds its nodes, then the
            /// settings including the current window size.
            /// </summary>
            void MainForm_FormClosed(object sender, FormClosedEventArgs e)
            {
                LastTransfer("Save");
                Settings("Set");
                if (m_sqLiteConnection != null)
                {
                    // Only the reference is dropped; every method has already closed the
                    // connection after its own work.
                    m_sqLiteConnection = null;
                }
            }
            /// <summary>
            /// Users and devices are loaded here rather than in Initialize; both use the connection
            /// Initialize created.
            /// </summary>
            void MainForm_Load(object sender, EventArgs e)
            {                
                 GetUser();
                 GetDevices();
            }
        #endregion

        #region void Settings(string strModus)
            /// <summary>
            /// "Set" rewrites Settings/Settings.xml from the fields; "Get" reads it back into the
            /// fields, applies defaults and splits the lean-setup list. The Settings folder is
            /// derived from the current directory the same way GetLog_Path derives the Log folder.
            /// Any exception is logged and the fields keep what was read so far.
            /// </summary>
            private void Settings(string strModus)
            {
                string strPath =  Environment.CurrentDirectory;
                strPath = strPath.Replace("\\bin", "");
                strPath = strPath.Replace("\\Debug", "");
                strPath = strPath.Replace("\\Release", "");
                strPath += "\\Settings";
                
                Directory.CreateDirectory(strPath);
                
                string strFileName = "\\Settings.xml";                
                string strXML_File = strPath + strFileName;
                try
                {
                    // Captured before the branches: "Set" writes these values, and "Get" starts
                    // from them so a file without a height leaves the window size unchanged.
                    Int32 w = this.Size.Width;
                    Int32 h = this.Size.Height;
                    // The return inside the writer's using block leaves before the lean-package
                    // parsing below, which therefore only runs on "Get".
                    if (strModus.ToLower() == "set")
                    {
                        try
                        {
                            // A failed delete is ignored and the writer below still opens the file
                            // in append mode.
                            if (File.Exists(strXML_File))
                            {
                                File.Delete(strXML_File);
                            }
                        }
                        catch (Exception)
                        {
                        }
                        using (StreamWriter writer = new StreamWriter(strXML_File, true))
                        {
                            string s;
                            s = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                            writer.WriteLine(s);
                            s = "<Configuration>";
                            writer.WriteLine(s);
                            s = "\t<Name_DB3>" + m_strLibrary + m_strDB3_Name + "</Name_DB3>";
                            writer.WriteLine(s);
                            s = "\t<TransferPath>" + m_strTransferDir + "</TransferPath>";
                            writer.WriteLine(s);
                            s = "\t<MainForm_Width>" + w.ToString() + "</MainForm_Width>";
                            writer.WriteLine(s);
                            s = "\t<MainForm_Height>" + h.ToString() + "</MainForm_Height>";
                            writer.WriteLine(s);
                            s = "\t<SetupLanguage_Short>" + m_strSetupLanguageShort + "</SetupLanguage_Short>";
                            writer.WriteLine(s);
                            s = "\t<SetupLanguage_Long>" + m_strSetupLanguageLong + "</SetupLanguage_Long>";
                            writer.WriteLine(s);
                            s = "\t<LanguagesToDelete>" + m_strLanguagesToDelete + "</LanguagesToDelete>";
                            writer.WriteLine(s);
                            s = "\t<Display>" + m_strAuflösung + "</Display>";
                            writer.WriteLine(s);
                            s = "\t<PaketSicherung>" + m_bPaketSicherung + "</PaketSicherung>";
                            writer.WriteLine(s);
                            s = "\t<Logging>" + m_bLogging + "</Logging>";
                            writer.WriteLine(s);
                            s = "\t<LoggingBackup>" + m_bLoggingBackup + "</LoggingBackup>";
                            writer.WriteLine(s);
                            s = "\t<LeanSetupPackages>" + m_strLeanSetupPackages + "</LeanSetupPackages>";
                            writer.WriteLine(s);
                            s = "</Configuration>";
                            writer.WriteLine(s);
                            return;
                        }
                    }

                    string strXMLTagName;
                    string strDB3_Name = "";
                    
                    // Without a settings file every field keeps its initial value and only the
                    // defaults below apply.
                    if (File.Exists(strXML_File))
                    {
                        XmlDocument doc = new XmlDocument();
                        // A null XmlResolver keeps XmlDocument from fetching any external DTD or
                        // entity the file might reference.
                        doc.XmlResolver = null;
                        doc.Load(strXML_File);
                        XmlElement root  = doc.DocumentElement;
                        // Reading starts at the Name_DB3 element and walks its following siblings,
                        // so elements placed before it are never read; without a Name_DB3 element
                        // list[0] is null and nothing is read. XmlDocument drops insignificant
                        // whitespace by default, so NextSibling steps from element to element.
                        XmlNodeList list = root.SelectNodes(".//Name_DB3");
                        XmlNode node     = list[0];
                        while (node != null)
                        {
                            strXMLTagName = node.Name.ToString();
                            if (strXMLTagName == "Name_DB3")
                            {
                                strDB3_Name = node.InnerText;
                            }
                            else if (strXMLTagName == "TransferPath")
                            {
                                m_strTransferDir = node.InnerText;
                            }
                            else if (strXMLTagName == "MainForm_Width")
                            {
                                // The width is only remembered here; the size is applied when
                                // MainForm_Height is reached after it.
                                w = Convert.ToInt32(node.InnerText);
                            }
                            else if (node != null && strXMLTagName == "MainForm_Height")
                            {
                                h = Convert.ToInt32(node.InnerText);
                                // Both values must exceed 100 pixels, so a damaged entry can't
                                // shrink the window to nothing.
                                if (w > 100 && h > 100)
                                {
                                    this.Size = new System.Drawing.Size(w, h);
                                }
                            }
                            else if (strXMLTagName == "SetupLanguage_Short")
                            {
                                m_strSetupLanguageShort = node.InnerText;
                            }
                            else if (strXMLTagName == "SetupLanguage_Long")
                            {
                                m_strSetupLanguageLong = node.InnerText;
                            }
                            else if (strXMLTagName == "LanguagesToDelete")
                            {
                                m_strLanguagesToDelete = node.InnerText;
                            }
                            else if (strXMLTagName == "Display")
                            {
                                m_strAuflösung = node.InnerText;
                            }
                            else if (strXMLTagName == "PaketSicherung" || strXMLTagName == "Backup") // Backup ist überholt                        
                            {
                                // Only the text "true" in any case counts as true; anything else,
                                // empty included, means false.
                                if (node.InnerText.ToString().ToLower() == "true")
                                {
                                    m_bPaketSicherung = true;
                                }
                                else 
                                {
                                    m_bPaketSicherung = false;
                                }
                            }
                            else if (strXMLTagName == "Logging")
                            {
                                if (node.InnerText.ToString().ToLower() == "true")
                                {
                                    m_bLogging = true;
                                }
                                else 
                                {
                                    // The parameter '-Logging' wins over a stored false.
                                    m_bLogging = m_bLoggingAufruf;
                                }
                            }
                            else if (strXMLTagName == "LoggingBackup")
                            {
                                if (node.InnerText.ToString().ToLower() == "true")
                                {
                                    m_bLoggingBackup = true;
                                }
                                else 
                                {
                                    m_bLoggingBackup = false;
                                }
                            }
                            else if (strXMLTagName == "LeanSetupPackages")
                            {
                                m_strLeanSetupPackages = node.InnerText;
                            }
                            node = node.NextSibling;
                        }
                    }
                    // A stored list shorter than five characters is replaced by the default list
                    // of language codes.
                    if (m_strLanguagesToDelete.Length < 5)
                    {
                        m_strLanguagesToDelete  = "cz,dk,es,fi,fr,gb,gr,hu,it,nl,no,pl,pt,ru,se,sl,tr";
                    }
                    // A name of five or more characters, as set by "-db=", wins over the stored
                    // Name_DB3.
                    if (m_strDB3_Name.Length < 5)
                    {
                        m_strDB3_Name = strDB3_Name;
                    }
                    
                    string strDefault = "Premium TMC,Dialer,ContactManager,Travelguide,Online Help,FirstAid,more POI";
                    try
                    {
                        // An empty list falls back to the default package names.
                        if (m_strLeanSetupPackages.Length < 1)
                        {
                            m_strLeanSetupPackages = strDefault;
                        }
                        int nStart = 0;
                        int nEnd   = 0;
                        Int32 a    = 0;
                        string strTest = "";
                        // A trailing comma is removed so it doesn't count as an extra, empty
                        // entry: "A,B," becomes "A,B".
                        if (m_strLeanSetupPackages.Substring(m_strLeanSetupPackages.Length - 1, 1) == ",")
                        {
                            m_strLeanSetupPackages = m_strLeanSetupPackages.Remove(m_strLeanSetupPackages.Length - 1);
                        }
                        // Counts the entries: each comma found after position 0 adds one and the
                        // final failing search adds the last one. "A,B,C" finds commas at 1 and 3,
                        // then -1, so a ends at 3.
                        while (nStart >= 0)
                        {
                            nStart = m_strLeanSetupPackages.IndexOf(",", nStart + 1);
                            a++;
                        }
                        
                        m_arrLeanSetupPackages = new string[a];
                        nStart = 0;
                        a      = 0;
                        // Splits at each comma: for "A,B,C" it stores "A" (0..1), then "B" (2..3),
                        // and a ends as 2 when no comma follows position 4.
                        while (nStart >= 0)
                        {
                            nEnd = m_strLeanSetupPackages.IndexOf(",", nStart);
                            if (nEnd < 0)
                            {
                                // The last entry is stored only when it has at least three
                                // characters; for "A,B,C" the remaining "C" is skipped and its
                                // slot is filled with "" below.
                                if (nStart + 2 < m_strLeanSetupPackages.Length)
                                {
                                    strTest = m_strLeanSetupPackages.Substring(nStart, m_strLeanSetupPackages.Length - nStart);
                                    m_arrLeanSetupPackages[a] = strTest; 
                                }
                                break;
                            }
                            strTest = m_strLeanSetupPackages.Substring(nStart, nEnd - nStart);
                            m_arrLeanSetupPackages[a] = strTest; 
                            nStart = nEnd + 1;
                            a++;
                        }
                        // a is the index of the last slot; an unfilled one becomes "" so
                        // CheckVorgaben stops there.
                        if (m_arrLeanSetupPackages[a] == null)
                        {
                            m_arrLeanSetupPackages[a] = "";
                        }
                    }
                    catch 
                    {
                        // Only the text falls back to the default here; the array keeps whatever
                        // state this call left it in.
                        MessageBox.Show("Es gibt einen Fehler bei der Auswertung der Pakete für das \"schlanke Setup\"!" + "\n\nHier ein Beispiel: " + strDefault, "Device", MessageBoxButtons.YesNo, MessageBoxIcon.Error);
                        m_strLeanSetupPackages = strDefault;
                    }                    
                }
                catch (Exception e) 
                {
                    Logging("Error in Settings(): " + e.Message.ToString(), "Error", true);
                }
            }
        #endregion

        #region void LastTransfer(string strModus)
            /// <summary>
            /// "Save" writes the ids of all checked packages to Settings/Transfer.xml; any other
            /// mode reads that file back and checks the matching nodes. Save is called on closing
            /// and at each setup, Load after each tree rebuild in Initialize and on refresh; errors
            /// are only logged.
            /// </summary>
            private void LastTransfer(string strModus)
            {
                try
                {
                    string strFilePathName;
                    string strPath =  Environment.CurrentDirectory;
                    strPath = strPath.Replace("\\bin", "");
                    strPath = strPath.Replace("\\Debug", "");
                    strPath = strPath.Replace("\\Release", "");
                    strPath += "\\Settings";
                    
                    Directory.CreateDirectory(strPath);
                    strFilePathName = Path.Combine(strPath, "Transfer.xml");

                    if (strModus.ToLower() == "save")
                    {
                        // Deleted first, so a save without any checked package leaves no file and
                        // the next load restores nothing.
                        if (File.Exists(strFilePathName))
                        {
                            File.Delete(strFilePathName);
                        }
                        m_arrPackageIDs.Clear();
                        m_arrItemNames.Clear();
                        // Walks the top-level nodes through NextNode and their direct children; on
                        // an empty tree Nodes[0] throws, which the catch below logs.
                        for (TreeNode tntmp = TriStateTreeView.Nodes[0]; tntmp != null; tntmp = tntmp.NextNode)
                        {
                            foreach (TreeNode tnChildtmp in tntmp.Nodes)
                            {
                                if (tnChildtmp.Checked)
                                {
                                    m_arrPackageIDs.Add(tnChildtmp.Tag.ToString());
                                    m_arrItemNames.Add(tntmp.Text.ToString() + " / " + tnChildtmp.Text.ToString());
                                }
                            }
                        }
                        if (m_arrPackageIDs.Count < 1)
                        {
                            return;
                        }
                        using (StreamWriter writer = new StreamWriter(strFilePathName, true))
                        {
                            string s;
                            s = "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
                            writer.WriteLine(s);
                            s = "<TreeView>";
                            writer.WriteLine(s);
                            
                            int i = 0;
                            string str = "";
                            for (; i < m_arrPackageIDs.Count; i++)
                            {
                                // Tag names are numbered from Item_01; "##00" pads to at least two
                                // digits, so 1 gives "01", 12 gives "12" and 100 gives "100".
                                str = "Item_" + (i+1).ToString("##00") + ">";
                                // The element text is "id * category (n) / package text";
                                // SecurityElement.Escape replaces &, <, >, quotes and apostrophes
                                // so the line stays valid XML.
                                s = "\t<" + str + System.Security.SecurityElement.Escape(m_arrPackageIDs[i] + " * " + m_arrItemNames[i]) + "</" + str;
                                writer.WriteLine(s);
                            }
                            s = "</TreeView>";
                            writer.WriteLine(s);
                            return;
                        }
                    }
                    // restore transfer related selections
                    if (File.Exists(strFilePathName))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.XmlResolver = null;
                        doc.Load(strFilePathName);
                        XmlElement root   = doc.DocumentElement;
                        // Reads from the first item through its siblings in file order; a file
                        // without Item_01 restores nothing.
                        XmlNodeList list  = root.SelectNodes(".//Item_01");
                        XmlNode     node  = list[0];
                        string      s = "";
                        string      strID = "";
                        while (node != null)
                        {
                            s = node.InnerText.ToString();
                            // The id is the text before " * "; i > 0 skips entries with an empty
                            // id.
                            Int32 i = s.IndexOf(" * ");
                            if (i > 0)
                            {
                                strID = s.Substring(0, i).ToString().TrimEnd();
                                // Ids no longer present in the tree are silently ignored.
                                CheckEntry(strID);
                            }
                            node = node.NextSibling;
                        }
                    }
                }
                catch (Exception e) 
                {
                    Logging("Error in LastTransfer(): " + e.Message.ToString(), "Error", true);
                }
            }
        #endregion

        #region object SetSQLStatement(string strCmd)
            /// <summary>
            /// Runs one SQL statement on the shared connection and closes it again. Queries
            /// starting with "select " or "SELECT " and "VACUUM" return the first column of the
            /// first row (a count(*) comes back as a long); every other statement runs in its own
            /// transaction and returns the affected row count. Failures are logged; the result is
            /// then false for a failed statement inside the transaction and "Error" for a failure
            /// outside it.
            /// </summary>
            public object SetSQLStatement(string strCmd, Boolean bLogging = true)
            {
                object objReturn = false;
                SQLiteCommand sqLiteCommand = new SQLiteCommand(strCmd);
                SQLiteTransaction sqLiteTransaction = null;
                
                // Opens on every call, so no caller may still have the connection open, as opening
                // an already open connection throws.
                m_sqLiteConnection.Open();
                sqLiteCommand.Connection = m_sqLiteConnection;
                try
                {
                    // The prefix test is case-sensitive, so "Select ..." takes the transaction
                    // branch. VACUUM stays outside that branch because SQLite refuses to vacuum
                    // inside a transaction.
                    if (strCmd.StartsWith("select ") || strCmd.StartsWith("SELECT ") || strCmd.StartsWith("VACUUM"))
                    {
                        objReturn = sqLiteCommand.ExecuteScalar();
                    }
                    else
                    {
                        strCmd = sqLiteCommand.CommandText;
                        sqLiteTransaction = m_sqLiteConnection.BeginTransaction();
                        try
                        {
                            // ExecuteNonQuery returns the number of affected rows, boxed into the
                            // object result.
                            objReturn = sqLiteCommand.ExecuteNonQuery();
                            sqLiteTransaction.Commit();
                        }
                        catch(Exception e)
                        {
                            // The statement's changes are undone and objReturn stays false.
                            sqLiteTransaction.Rollback();
                            if (m_sqLiteConnection != null)
                                m_sqLiteConnection.Close();
                            Console.WriteLine(e.Message);
                            Logging(e.Message + " <- " + strCmd, "Error", true);
                        }
                    }
                }
                catch(Exception ex)
                {
                    if (m_sqLiteConnection != null)
                        m_sqLiteConnection.Close();
                    Console.WriteLine(ex.Message);
                    Logging(ex.Message + " <- " + strCmd, "Error", true);
                    objReturn = "Error";
                }
                finally
                {
                    // With bLogging the command and its result go to the general log, which only
                    // writes when logging is enabled.
                    if (bLogging)
                    {
                       if (objReturn != null)
                       {
                           Logging(objReturn.ToString() + " <- " + strCmd);
                       }
                       else
                       {
                           Logging(strCmd);
                       }
                    }
                    sqLiteCommand.Dispose();
                    if (m_sqLiteConnection != null)
                        m_sqLiteConnection.Close();
                }
                return objReturn;
            }
        #endregion

        #region User-Events

        /// <summary>
        /// SelectedIndex is -1 when nothing is selected; the name is only updated for a real
        /// selection.
        /// </summary>
        private void listBoxUser_SelectedIndexChanged(object sender, EventArgs e)
        {
            m_nSelUser = listBoxUser.SelectedIndex;
            if (m_nSelUser >= 0)
            {
                m_strSelUser = listBoxUser.SelectedItem.ToString();
            }
        }
        /// <summary>
        /// Rebuilds the menu on every opening: "Aktualisieren" always, the delete item only when a
        /// user is selected, and that item disabled without a license. The click handler recognises
        /// the items by their text.
        /// </summary>
        private void OnContextMenuUser(object sender, EventArgs e)
        {
            ContextMenuStrip menu = (ContextMenuStrip)sender;
            string strInfo = "Den User '" + m_strSelUser + "' löschen";
            menu.Items.Clear();
            menu.Items.Add("Aktualisieren").Name = "Item1";
            if (m_strSelUser.Length > 0)
            {
                menu.Items.Add(strInfo).Name = "Item2";
            }
            
            foreach (ToolStripItem sbItem in menu.Items)
            {
                if (sbItem.ToString().EndsWith(" löschen"))
                {
                    if (!m_bLicensed)
                    {
                        sbItem.Enabled = false;
                    }
                }
            }
        }
        /// <summary>
        /// Matches on the item text: "Aktualisieren" reloads the list, any text ending in "
        /// löschen" deletes the selected user.
        /// </summary>
        private void OnContextMenuUser(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e.ClickedItem.ToString().Equals("Aktualisieren"))
            {
                GetUser();
            }
            else if (e.ClickedItem.ToString().EndsWith(" löschen"))
            {
                DeleteUser();
            }
        }
        private void listBoxUser_Click(object sender, EventArgs e)
        {
            if (listBoxUser.SelectedItem != null)
            {
                m_strSelUser = listBoxUser.SelectedItem.ToString();
            }
        }
        private void listBoxUser_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                // Reads the user through m_nSelUser, the index set by the selection handler.
                string strInfo = "Soll der User '" + m_arrUser[m_nSelUser] + "' wirklich gelöscht werden?";
                DialogResult dlgres = MessageBox.Show(strInfo, "User", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (dlgres == DialogResult.Yes)
                {
                    DeleteUser();
                }
            }
        }
        /// <summary>
        /// Deletes the UserInfos rows of the selected e-mail (apostrophes doubled for the SQL
        /// literal) and reloads the list, which selects the first user again.
        /// </summary>
        private void DeleteUser()
        {
            Cursor.Current = Cursors.WaitCursor;
            SetSQLStatement("delete from UserInfos where email = '" + m_arrUser[m_nSelUser].Replace("'", "''") + "'");
            GetUser();
            Cursor.Current = Cursors.Default;
        }
        #endregion

        #region Device-Events
        private void listBoxDevice_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The index is stored first because the click handler reads m_arrDevice through it.
            m_nSelDevice = listBoxDevice.SelectedIndex;
            listBoxDevice_Click(null, null);
        }
        /// <summary>
        /// Same menu pattern as for users: "Aktualisieren" always, the delete item only with a
        /// selected device, disabled without a license.
        /// </summary>
        private void OnContextMenuDevice(object sender, EventArgs e)
        {
            ContextMenuStrip menu = (ContextMenuStrip)sender;
            string strInfo = "Das Gerät '" + m_strSelDevice + "' löschen";
            menu.Items.Clear();
            menu.Items.Add("Aktualisieren").Name = "Item1";
            if (m_strSelDevice.Length > 0)
            {
                menu.Items.Add(strInfo).Name = "Item2";
            }
            
            foreach (ToolStripItem sbItem in menu.Items)
            {
                if (sbItem.ToString().EndsWith(" löschen"))
                {
                    if (!m_bLicensed)
                    {
                        sbItem.Enabled = false;
                    }
                }
            }
        }
        private void OnContextMenuDevice(object sender, ToolStripItemClickedEventArgs e)
        {
            if (e.ClickedItem.ToString().Equals("Aktualisieren"))
            {
                GetDevices();
            }
            else if (e.ClickedItem.ToString().EndsWith(" löschen"))
            {
                DeleteDevice();
            }
        }
        #endregion

        #region TreeView-Events
        /// <summary>
        /// Rebuilds the tree menu on opening. The single-entry delete appears only for a package
        /// node, and the bulk delete, invalid-entry delete and reset items only while a device is
        /// selected. Any exception is swallowed so the menu still opens with the items added so
        /// far.
        /// </summary>
        private void OnContextMenuTreeView(object sender, EventArgs e)
        {
            try
            {
                ContextMenuStrip menu = (ContextMenuStrip)sender;
                menu.Items.Clear();
                menu.Items.Add("Aktualisieren").Name = "Item1";
                TreeNode tn = TriStateTreeView.SelectedNode;
                if (tn != null)
                {
                    if (tn != null && tn.IsSelected)
                    {
                        string strInfo = "";
                        // Level 0 is a category node; only package nodes can be deleted one by
                        // one.
                        if (tn.Level > 0)
                        {
                            strInfo = "Den Eintrag '" + tn.Text + "' löschen";
                            if (m_strSelDevice.Length > 0)
                            {
                                menu.Items.Add(strInfo).Name = "Item2";
                            }
                        }
                        strInfo = "Alle ausgewählten Einträge löschen";
                        if (m_strSelDevice.Length > 0)
                        {
                            menu.Items.Add(strInfo).Name = "Item3";
                        }
                        strInfo = "Alle ungültigen Einträge löschen";
                        if (m_strSelDevice.Length > 0)
                        {
                            menu.Items.Add(strInfo).Name = "Item4";
                        }
                        strInfo = "Auswahl zurücksetzen";
                        if (m_strSelDevice.Length > 0)
                        {
                            menu.Items.Add(strInfo).Name = "Item5";
                        }
                    }
                }
                
                // Without a license every delete and reset item is disabled; with one, the
                // invalid-entry delete stays disabled while no red nodes have been counted.
                foreach (ToolStripItem sbItem in menu.Items)
                {
                    if (!m_bLicensed)
                    {
                        if (sbItem.ToString().EndsWith(" löschen") || sbItem.ToString().EndsWith(" zurücksetzen"))
                        {
                            sbItem.Enabled = false;
                        }
                    }
                    else if (sbItem.ToString() == "Alle ungültigen Einträge löschen")
                    {
                        if (g_nInvalidItems == 0)
                        {
                            sbItem.Enabled = false;
                        }
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Acts on the chosen tree menu item. After any choice, including a refresh, the database
        /// is vacuumed unless an error was flagged.
        /// </summary>
        private void OnContextMenuTreeView(object sender, ToolStripItemClickedEventArgs e)
        {
            ContextMenuStrip menu = (ContextMenuStrip)sender;
            
            // A refresh reloads users, devices and the tree; the checks come back from
            // Transfer.xml, not from the tree's state before the refresh. Execution then falls
            // through to the checks below.
            if (e.ClickedItem.ToString().Equals("Aktualisieren"))
            {
                Cursor.Current  = Cursors.WaitCursor;
                GetUser();
                GetDevices();
                GetData();
                LastTransfer("Load");
                Cursor.Current  = Cursors.Default;
            }
            
            // SourceControl is the tree the menu was opened on; without it nothing else is done.
            TreeView tv = (TreeView)menu.SourceControl;
            if  (tv == null)
            { 
                return;
            }
            Cursor.Current  = Cursors.WaitCursor;
            TreeNode tn = tv.SelectedNode;
            if (e.ClickedItem.ToString().StartsWith("Den Eintrag '"))
            {
                // The node's Tag is its package id; GetData rebuilds the tree without the deleted
                // package.
                DeleteEntry(null, (string)(tn.Tag));
                GetData();
            }
            else if (e.ClickedItem.ToString().Equals("Alle ausgewählten Einträge löschen"))
            {
                // Deletes every checked package under every category, starting from the first
                // top-level node.
                DeleteEntry(tv.Nodes[0], "");
                GetData();
            }
            else if (e.ClickedItem.ToString().Equals("Alle ungültigen Einträge löschen"))
            {
                // Deletes the packages drawn red, then resets the counter so the menu item is
                // disabled again.
                DeleteEntry(tv.Nodes[0], "invalid");
                GetData();               
                g_nInvalidItems = 0;
            }            
            else if (e.ClickedItem.ToString().Equals("Auswahl zurücksetzen"))
            {
                // Removing Transfer.xml drops the saved selection; GetData itself restores no
                // checks, so the rebuilt tree shows nothing checked.
                string strPath = Environment.CurrentDirectory;
                strPath = strPath.Replace("\\bin", "");
                strPath = strPath.Replace("\\Debug", "");
                strPath = strPath.Replace("\\Release", "");
                strPath += "\\Settings";
                Directory.CreateDirectory(strPath);
                string strFilePathName = Path.Combine(strPath, "Transfer.xml");
                if (File.Exists(strFilePathName))
                {
                    File.Delete(strFilePathName);
                }
                GetData();
            }
            if (!m_bError)
            {
                // Passing false keeps the VACUUM out of the general log.
                SetSQLStatement("VACUUM", false);
            }
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// With an empty strID, deletes every checked package below treeNode and its following
        /// siblings; with "invalid", every red package there; otherwise the package strID itself.
        /// Deletions run one package at a time, each in its own transaction.
        /// </summary>
        private void DeleteEntry(TreeNode treeNode, string strID, SQLiteConnection sqLiteConnection = null)
        {
            string strSql = "";
            string strSender = "";
            SQLiteTransaction tnTransaction = null;
            SQLiteCommand sqlCommand = new SQLiteCommand("");
            if (strID == "invalid")
            {
                // Each red child is deleted through a recursive call with its own id.
                while (treeNode != null)
                {
                    foreach (TreeNode tnChild in treeNode.Nodes)
                    {
                        if (tnChild.ForeColor.Name == "Red")
                        {
                            DeleteEntry(null, (string)(tnChild.Tag));
                        }
                    }
                    treeNode = treeNode.NextNode;
                }
            }
            if (strID.Length > 0)
            {
                string strIDSql = strID.Replace("'", "''");
                try
                {
                   // Without a passed connection the field connection is opened here and closed
                   // after the commit. A passed connection replaces the field, is used as the
                   // caller opened it, stays open, and the log lines go to Check.log instead of
                   // the general log.
                   if (sqLiteConnection == null)
                   {
                      m_sqLiteConnection.Open();
                   }
                   else
                   {
                      m_sqLiteConnection = sqLiteConnection;
                      strSender = "Check";
                   }
                   sqlCommand.Connection = m_sqLiteConnection;
                   // One transaction covers all tables, so a failure in any statement leaves the
                   // package fully in place.
                   tnTransaction = m_sqLiteConnection.BeginTransaction();
                   
                   // aus Tabelle entfernen
                   strSql = "delete from MiscPackageMetaInfo where package_id = '" + strIDSql + "'";
                   sqlCommand.CommandText = strSql;
                   sqlCommand.ExecuteNonQuery();
                   Logging("========================================", strSender, true);
                   Logging("Erfolgreich: " + strSql, strSender, true);

                   // The tables referring to the package are cleared before the Packages row
                   // itself, and the DateiInfo rows follow last.
                   strSql = "delete from POIPkgMetaInfos where package_id = '" + strIDSql + "'";
                   sqlCommand.CommandText = strSql;
                   sqlCommand.ExecuteNonQuery();
                   Logging("Erfolgreich: " + strSql, strSender, true);
                   
                   strSql = "delete from PackageDeviceType where Packageid = '" + strIDSql + "'";
                   sqlCommand.CommandText = strSql;
                   sqlCommand.ExecuteNonQuery();
                   Logging("Erfolgreich: " + strSql, strSender, true);
                   
                   strSql = "delete from PackageDownLoadProcesses where package_id = '" + strIDSql + "'";
                   sqlCommand.CommandText = strSql;
                   sqlCommand.ExecuteNonQuery();
                   Logging("Erfolgreich: " + strSql, strSender, true);
                   
                   strSql = "delete from PackageLabels where package_id = '" + strIDSql + "'";
                   sqlCommand.CommandText = strSql;
                   sqlCommand.ExecuteNonQuery();
                   Logging("Erfolgreich: " + strSql, strSender, true);
                   
                   strSql = "delete from PackageLocations where package_id = '" + strIDSql + "'";
                   sqlCommand.CommandText = strSql;
                   sqlCommand.ExecuteNonQuery();
                   Logging("Erfolgreich: " + strSql, strSender, true);
                   
                   strSql = "delete from PackageSubscriptions where package_id = '" + strIDSql + "'";
                   sqlCommand.CommandText = strSql;
                   sqlCommand.ExecuteNonQuery();
                   Logging("Erfolgreich: " + strSql, strSender, true);

                   strSql = "delete from SoftwarePkgMetaInfos where package_id = '" + strIDSql + "'";
                   sqlCommand.CommandText = strSql;
                   sqlCommand.ExecuteNonQuery();
                   Logging("Erfolgreich: " + strSql, strSender, true);

                   strSql = "delete from Packages where id = '" + strIDSql + "'";
                   sqlCommand.CommandText = strSql;
                   sqlCommand.ExecuteNonQuery();
                   Logging("Erfolgreich: " + strSql, strSender, true);

                   // DateiInfo keeps folder-only rows (Pfad_DB empty, Pfad_FS the folder) and
                   // database-only rows (Pfad_FS null); buttonCheck strips the trailing '/' from
                   // both columns before calling, so these comparisons match plain ids.
                   strSql = "delete from DateiInfo where Pfad_FS = '" + strIDSql + "' and Pfad_DB = ''";
                   sqlCommand.CommandText = strSql;
                   sqlCommand.ExecuteNonQuery();
                   Logging("Erfolgreich: " + strSql, strSender, true);
                   
                   strSql = "delete from DateiInfo where Pfad_DB = '" + strIDSql + "' and Pfad_FS is null";
                   sqlCommand.CommandText = strSql;
                   sqlCommand.ExecuteNonQuery();
                   Logging("Erfolgreich: " + strSql, strSender, true);
                   
                   // Only a connection opened here is closed here; a passed one stays open for the
                   // caller.
                   tnTransaction.Commit();
                   if (sqLiteConnection == null)
                   {
                      m_sqLiteConnection.Close();
                   }
                   try
                   {
                       // The package folder is removed only after the commit, and a failure, for
                       // example a folder that no longer exists, is ignored.
                       Directory.Delete(Path.Combine(m_strLibrary, strID), true);
                   }
                   catch
                   {
                   }                   
                }
                catch (Exception e)
                {
                   // After a failure the changes are rolled back and the field connection is
                   // closed, even when the caller passed it.
                   if (tnTransaction != null)
                      tnTransaction.Rollback();
                   if (m_sqLiteConnection != null)
                      m_sqLiteConnection.Close();
                   Console.WriteLine(e.Message);
                   Logging(e.Message + " <- " + strSql, "Error", true);
                }
                finally
                {
                    // Cleared in every case because the displayed node may no longer exist.
                    textBoxTreeView_Path.Text = "";
                    labelTreeView_Size.Text = "";
                }
                return;
            }
            // Reached only for an empty strID: walks the given node and its following siblings and
            // deletes each checked child.
            while (treeNode != null)
            {
                foreach (TreeNode tnChild in treeNode.Nodes)
                {
                    if (tnChild.Checked)
                    {
                        DeleteEntry(null, (string)(tnChild.Tag));
                    }
                }
                treeNode = treeNode.NextNode;
            }
        }

        /// <summary>
        /// Checks the first child whose Tag equals strID and stops there; errors, such as an empty
        /// tree, are ignored.
        /// </summary>
        private void CheckEntry(string strID)
        {
            bool bFound = false;
            try
            {
                for (TreeNode tn = TriStateTreeView.Nodes[0]; tn != null; tn = tn.NextNode)
                {
                    foreach (TreeNode tnChild in tn.Nodes)
                    {
                        if (tnChild.Tag.ToString() == strID)
                        {
                            tnChild.Checked = true;
                            bFound = true;
                            break;
                        }
                    }
                    if (bFound == true)
                    {
                        break;
                    }
                }
            }
            catch
            {
            }
        }
        #endregion

        #region OnSelectedIndexChanged-Event
        /// <summary>
        /// Cuts the device type added in GetDevices: "Navi  (PNA)" becomes "Navi".
        /// </summary>
        private void listBoxDevice_Click(object sender, EventArgs e)
        {
            if (listBoxDevice.SelectedItem != null)
            {
                m_strSelDevice = listBoxDevice.SelectedItem.ToString();
                if (m_strSelDevice.Length > 0)
                {                    
                    Int32 nIndex = m_strSelDevice.LastIndexOf("(");
                    if (nIndex > -1)
                    {
                        m_strSelDevice = m_strSelDevice.Substring(0, nIndex);
                        m_strSelDevice = m_strSelDevice.TrimEnd();
                    }
                    // The label reads the id through the list index, which matches the m_arrDevice
                    // row because both were filled in the same loop.
                    if (m_nSelDevice >= 0)
                    {
                        DeviceID.Text = ("ID: " + m_arrDevice[m_nSelDevice, 1]);
                    }
                    else
                    {
                        DeviceID.Text = "";
                    }
                }
            }
        }
        #endregion

        #region void listBoxDevice_KeyDown(object sender, KeyEventArgs e)
            private void listBoxDevice_KeyDown(object sender, KeyEventArgs e)
            {
                if (e.KeyCode == Keys.Delete) 
                {
                    // Reads the device name through m_nSelDevice, the index set by the selection
                    // handler.
                    string strInfo = "Soll das Gerät '" + m_arrDevice[m_nSelDevice, 0] + "' wirklich gelöscht werden?";
                    DialogResult dlgres = MessageBox.Show(strInfo, "Device", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (dlgres == DialogResult.Yes)
                    {
                        DeleteDevice();
                    }
                }
            }
            /// <summary>
            /// Deletes the Devices row with the selected id (apostrophes doubled) and its folder
            /// below deviceIDs in the library, then reloads the list, which selects the first
            /// device again.
            /// </summary>
            private void DeleteDevice()
            {
                Cursor.Current = Cursors.WaitCursor;
                SetSQLStatement("delete from Devices where id = '" + m_arrDevice[m_nSelDevice, 1].Replace("'", "''") + "'");
                string strPath = m_strLibrary + "\\deviceIDs\\" + m_arrDevice[m_nSelDevice, 1];
                if (Directory.Exists(strPath))
                {
                    Directory.Delete(strPath, true);
                }
                GetDevices();
                Cursor.Current = Cursors.Default;
            }
        #endregion

        #region void GetData()
            /// <summary>
            /// Rebuilds the whole tree: DateiInfo and its counts, the folder list, then one
            /// SelectData per package type (1, 2, 6, 3, 9, 8) with one category node each, in that
            /// order. Each category is skipped when it has no rows, and the build stops at the
            /// first error.
            /// </summary>
            private void GetData()
            {
                TriStateTreeView.Nodes.Clear();
                // An empty argument keeps the existing DateiInfo table and its counts; only
                // missing counts are recounted.
                FillTableDateiInfo("");
                // Counts and folder names must be loaded before SelectData reads file counts and
                // FillTriStateTreeView checks folders.
                SelectAnzahlDateien();
                FillFileSystemInfo();
                // The category nodes appear in call order, and each node's children follow its
                // array's row order, which GetPath, GetSize and GetVersion rely on.
                m_arrMap = SelectData(1);
                if (!m_bError)
                {
                    if (m_arrMap != null)
                    {
                        if (m_arrMap.GetLength(0) > 0)
                        {
                            FillTriStateTreeView(m_arrMap, "Kartendaten");
                        }
                    }
                }
                if (m_bError)
                {
                    return;
                }
                m_arrSonderziele = SelectData(2);
                if (!m_bError)
                {
                    if (m_arrSonderziele != null)
                    {
                        if (m_arrSonderziele.GetLength(0) > 0)
                        {
                            FillTriStateTreeView(m_arrSonderziele, "Sonderziele");
                        }
                    }
                }
                if (m_bError)
                {
                    return;
                }
                m_arrSpracherkennung = SelectData(6);
                if (!m_bError)
                {
                    if (m_arrSpracherkennung != null)
                    {
                        if (m_arrSpracherkennung.GetLength(0) > 0)
                        {
                            FillTriStateTreeView(m_arrSpracherkennung, "Spracherkennung");
                        }
                    }
                }
                if (m_bError)
                {
                    return;
                }
                m_arrSoftware = SelectData(3);
                if (!m_bError)
                {
                    if (m_arrSoftware != null)
                    {
                        if (m_arrSoftware.GetLength(0) > 0)
                        {
                            FillTriStateTreeView(m_arrSoftware, "Software");
                        }
                    }
                }
                if (m_bError)
                {
                    return;
                }
                m_arrSonstiges = SelectData(9);
                if (!m_bError)
                {
                    if (m_arrSonstiges != null)
                    {
                        if (m_arrSonstiges.GetLength(0) > 0)
                        {
                            FillTriStateTreeView(m_arrSonstiges, "Sonstiges");
                        }
                    }
                }
                if (m_bError)
                {
                    return;
                }
                m_arrSonderziele_1 = SelectData(8);
                if (!m_bError)
                {
                    if (m_arrSonderziele_1 != null)
                    {
                        if (m_arrSonderziele_1.GetLength(0) > 0)
                        {
                            FillTriStateTreeView(m_arrSonderziele_1, "Sonderziele #1");
                        }
                    }
                }
                if (m_bError)
                {
                    return;
                }
                // Gives the tree the focus after the rebuild.
                TriStateTreeView.Select();
                textBoxTreeView_Path.Text = m_strLibrary + m_strDB3_Name;
                toolTip.SetToolTip(textBoxTreeView_Path, "Speicherort der Datenbank");
            }
            /// <summary>
            /// Loads all non-null DateiInfo.Pfad_FS values into m_arrPfad_FS; on failure the error
            /// is logged and m_bError set.
            /// </summary>
            private void FillFileSystemInfo()
            {
                string strSql = "";
                try
                {
                    strSql = "SELECT Pfad_FS FROM DateiInfo WHERE Pfad_FS is not null";
                    SQLiteCommand sqLiteCommand = new SQLiteCommand(strSql);
                    m_sqLiteConnection.Open();
                    sqLiteCommand.Connection = m_sqLiteConnection;
                    SQLiteDataReader sqlite_datareader = sqLiteCommand.ExecuteReader();
                    
                    m_arrPfad_FS.Clear();
                    while (sqlite_datareader.Read())
                    {
                        m_arrPfad_FS.Add(sqlite_datareader[0].ToString());
                    }
                    sqlite_datareader.Close();
                    m_sqLiteConnection.Close();

                }
                catch (Exception e)
                {
                    Logging("Error in FillFileSystemInfo(): " + e.Message.ToString() + ": " + strSql, "Error", true);
                    m_bError = true;
                }
            }
            /// <summary>
            /// True when any folder name starts with strPath: the id "abc" matches the stored
            /// "abc/".
            /// </summary>
            private Boolean CheckValidPath(string strPath)
            {
                Boolean b = false;
                for (Int32 a = 0; a < m_arrPfad_FS.Count; a++)
                {
                    if (m_arrPfad_FS[a].ToString().StartsWith(strPath))
                    {
                        b = true;
                        break;
                    }
                }
                return b;
            }
            /// <summary>
            /// Reads all packages of one type with a German label into a row-per-package array (see
            /// m_arrMap for the columns), ordered by label name and version. Returns null when the
            /// type has no packages or when reading fails, in which case m_bError is set.
            /// </summary>
            private string[,,,,,] SelectData(Int32 nType)
            {
                // Reset here so each category starts without the previous category's error.
                m_bError    = false;
                string strSelect = "";
                string strLog    = "";
                string strID     = "";
                string strVersion= "";
                Int32 nReturned  = 0;
                Int32 nCount     = 0;

                try
                {
                    string strSQL = "select count(*) as Anzahl from Packages where type = " + nType.ToString();
                    object oCount = SetSQLStatement(strSQL);
                    // The count only sizes the array; rows without a German label are filtered
                    // later by the join, so fewer rows can be read.
                    nCount = Convert.ToInt32(oCount);
                    if (nCount < 1)
                    {
                        return null;
                    }
                    string[,,,,,] arry;
                    // Only the first dimension (rows) and the last (six fields) are larger than
                    // one.
                    arry  = new string[nCount, 1, 1,1,1,6];
                    
                    // Type 2 joins the POI meta data, so its version column reads "<version>,
                    // Anzahl: <item count>".
                    if (nType == 2) // Sonderziele
                    {
                        strSelect = "select p.id, p.version || ', Anzahl: ' || POI.item_count, PLabel.name, PLoc.location_name || '\\' || PLoc.location_URL, p.size";
                        strSelect += " from Packages p, PackageLabels PLabel, PackageLocations PLoc, POIPkgMetaInfos POI";
                        strSelect += " where p.type = " + nType.ToString();
                        strSelect += " and p.id = PLabel.package_id and PLabel.language = 'de'";
                        strSelect += " and p.id = PLoc.package_id and p.id = POI.package_id";
                        strSelect += " order by PLabel.name, p.version";
                    }
                    else
                    {
                        // The union adds packages without a PackageLocations row, using an empty
                        // url for them; both halves require a German label.
                        strSelect  = "select distinct p.id, p.version, PLabel.name, PLoc.location_name || '\\' || PLoc.location_URL as url, p.size";
                        strSelect += " from Packages p LEFT OUTER JOIN PackageLabels PLabel, PackageLocations PLoc";
                        strSelect += " where p.type = " + nType.ToString();
                        strSelect += " and p.id = PLabel.package_id and PLabel.language = 'de' and p.id = PLoc.package_id";
                        strSelect += " union";
                        strSelect += " select distinct p.id, p.version, PLabel.name, '' as url, p.size";
                        strSelect += " from Packages p LEFT OUTER JOIN PackageLabels PLabel";
                        strSelect += " where p.type = " + nType.ToString();
                        strSelect += " and p.id = PLabel.package_id and PLabel.language = 'de' and p.id not in (select package_id from PackageLocations)";
                        strSelect += " order by PLabel.name, p.version";
                    }
                    SQLiteCommand sqLiteCommand = new SQLiteCommand(strSelect);
                    m_sqLiteConnection.Open();
                    sqLiteCommand.Connection = m_sqLiteConnection;
                    SQLiteDataReader sqlite_datareader = sqLiteCommand.ExecuteReader();
                    
                    while (sqlite_datareader.Read())
                    {
                            strID = sqlite_datareader[0].ToString();
                            strLog = nReturned.ToString() + ". " + strID;
                            arry[nReturned, 0, 0, 0, 0, 0] = strID;
                            
                            strVersion = sqlite_datareader[1].ToString();
                            // Non-empty versions without "Q" get a "v": "6.1" becomes "v6.1"; one
                            // containing "Q" keeps its plain text.
                            if (strVersion.Trim().Length > 0 && strVersion.IndexOf("Q") < 0) // kein Verkehrsflussdaten-Paket
                            {
                               strVersion = "v" + strVersion;
                            }
                            arry[nReturned, 0, 0, 0, 0, 4] = strVersion;
                            
                            // Display text is "label, version", e.g. "Map Europe, v6.1".
                            strSelect = sqlite_datareader[2].ToString() + ", " + strVersion;
                            strLog += ", " + strSelect;
                            arry[nReturned, 0, 0, 0, 0, 1] = strSelect;
                            
                            // Location
                            strSelect = sqlite_datareader[3].ToString();
                            if (strSelect.Trim().Length > 0)
                            {
                                // One trailing slash or backslash is removed from the location.
                                if (strSelect.EndsWith("\\") || strSelect.EndsWith("/"))
                                {
                                    strSelect = strSelect.Substring(0, strSelect.Length - 1);
                                }
                            }
                            strLog += ", " + strSelect;
                            arry[nReturned, 0, 0, 0, 0, 2] = strSelect;

                            // Size
                            Double d = (Double.Parse(sqlite_datareader[4].ToString()) / 1024);
                            // Bytes divided by 1024, formatted in the current culture: 1536000
                            // bytes give 1500, shown as "1,500.00" in English and "1.500,00" in
                            // German settings; GetSize parses it back with the same culture.
                            strSelect = d.ToString("#,##0.00");
                            strLog += ", " + strSelect;
                            arry[nReturned, 0, 0, 0, 0, 3] = strSelect;
                            
                            // Datei-Anzahl
                            arry[nReturned, 0, 0, 0, 0, 5] = GetAnzahlDateien(arry[nReturned, 0, 0, 0, 0, 0]).ToString();
                            
                            // nReturned counts the rows actually read and is the row index of the
                            // next one.
                            nReturned++;
                    }
                    m_sqLiteConnection.Close();
                    // Packages without a German label are not read, so only the rows read are kept.
                    string[,,,,,] arryGelesen = new string[nReturned, 1, 1, 1, 1, 6];
                    // Copying the first Length elements works because a multi-dimensional array is
                    // stored row after row: 5 counted but 3 read copies 3 × 6 = 18 values, exactly
                    // rows 0 to 2.
                    Array.Copy(arry, arryGelesen, arryGelesen.Length);
                    return arryGelesen;
                }
                catch (Exception e)
                {
                    // The connection is closed on failure too, so the next reader can open it.
                    m_sqLiteConnection.Close();
                    Logging("Error in SelectData(): " + e.Message.ToString() + ": " + strLog, "Error", true);
                    m_bError = true;
                    return null;
                }
            }            
            /// <summary>
            /// Loads every DateiInfo row that has a folder into m_arrAnzahlDateien as [folder name,
            /// file count], sorted by folder.
            /// </summary>
            private void SelectAnzahlDateien()
            {
                object oCount = SetSQLStatement("select count(*) as Anzahl from DateiInfo where Pfad_FS is not null");
                Int32 nCount = Convert.ToInt32(oCount);
                m_arrAnzahlDateien  = new string[nCount, 2];
                
                string strSQL = "select Pfad_FS, AnzahlDateien from DateiInfo where Pfad_FS is not null order by 1";
                SQLiteCommand sqlite_cmd = new SQLiteCommand(strSQL);
                m_sqLiteConnection.Open();
                sqlite_cmd.Connection = m_sqLiteConnection;
                SQLiteDataReader sqlite_datareader = sqlite_cmd.ExecuteReader();
                Int32 nReturned = 0;
                while (sqlite_datareader.Read())
                {
                    // Stored folder names end in '/', so dropping the last character leaves the
                    // bare name that package ids are compared with.
                    m_arrAnzahlDateien[nReturned, 0] = sqlite_datareader[0].ToString().Substring(0, sqlite_datareader[0].ToString().Length - 1); // ohne "/"
                    m_arrAnzahlDateien[nReturned, 1] = sqlite_datareader[1].ToString();
                    nReturned++;
                }
                m_sqLiteConnection.Close();
            }
            /// <summary>
            /// Linear search of m_arrAnzahlDateien for the folder named strID; returns its file
            /// count, or 0 when the id is empty, not found or its count isn't a number.
            /// </summary>
            private Int32 GetAnzahlDateien(string strID)
            {
                Int32 nCount = 0;
                Int32 a = 0;
                try
                {
                    if (strID.Length < 1)
                    {
                        return 0;
                    }
                    // The array has two columns, so Length / 2 is the number of rows: 10 rows give
                    // Length 20.
                    for (a = 0; a < m_arrAnzahlDateien.Length / 2; a++) 
                    {
                        if (m_arrAnzahlDateien[a, 0].ToString() != null && m_arrAnzahlDateien[a, 0].ToString() == strID)
                        {
                            // TryParse leaves nCount at 0 for a count that isn't a number.
                            Int32.TryParse(m_arrAnzahlDateien[a, 1], out nCount);
                            break;
                        }
                    }
                    return nCount;
                }
                catch (Exception e)
                {
                    Logging("Error in GetAnzahlDateien(): " + e.Message.ToString() + " bei " + strID + " " + m_arrAnzahlDateien[a, 0], "Error", true);
                    m_bError = true;
                    return 0;
                }
            }
        #endregion


        #region void FillTriStateTreeView(string[,,,,,] arrayList, string strType)
            /// <summary>
            /// Adds one category node with a child per array row, in row order, and tags each child
            /// with its package id. Children without a library folder are drawn red and counted in
            /// g_nInvalidItems; the category shows how many valid children it holds. Any failure is
            /// logged and sets m_bError.
            /// </summary>
            private void FillTriStateTreeView(string[,,,,,] arrayList, string strType)
            {
                try
                {
                    labelTreeView_Size.Text = "";
                    // Touches the first row's six fields so an empty array or a null field throws
                    // here, before any node is added.
                    arrayList[0, 0, 0, 0, 0, 0].ToString(); // id
                    arrayList[0, 0, 0, 0, 0, 1].ToString(); // view
                    arrayList[0, 0, 0, 0, 0, 2].ToString(); // path
                    arrayList[0, 0, 0, 0, 0, 3].ToString(); // size
                    arrayList[0, 0, 0, 0, 0, 4].ToString(); // version
                    arrayList[0, 0, 0, 0, 0, 5].ToString(); // Anzahl Dateien
                    TriStateTreeView.BeginUpdate();
                    // The node count before Add is the index the new category node will get.
                    Int32 nCount = TriStateTreeView.GetNodeCount(false);
                    TriStateTreeView.Nodes.Add(strType);
                    TreeNode treeNode = null;
                    Int32 nOkCount    = 0;
                    Boolean bOneOk    = false;
                    for (int i = 0; i < arrayList.GetLength(0); i++)
                    {
                        // Child text is "<position>. <label, version>, <size> KB", e.g. "1. Map
                        // Europe, v6.1, 1,500.00 KB".
                        string strText = (i + 1).ToString() + ". " + arrayList[i, 0, 0, 0, 0, 1] + ", " + arrayList[i, 0, 0, 0, 0, 3] + " KB";
                        treeNode = TriStateTreeView.Nodes[nCount].Nodes.Add(strText);
                        treeNode.Tag = arrayList[i, 0, 0, 0, 0, 0].ToString();
                        // A package whose id starts no library folder name is drawn red and
                        // counted.
                        if (!CheckValidPath(treeNode.Tag.ToString()))
                        {
                            g_nInvalidItems++;
                            treeNode.ForeColor= System.Drawing.Color.Red;
                        }
                        else
                        {
                            nOkCount++;
                            bOneOk = true;
                        }
                    }
                    // The category turns red when none of its packages has a folder.
                    if (!bOneOk)
                    {
                        TriStateTreeView.Nodes[nCount].ForeColor = System.Drawing.Color.Red;
                    }
                    // Only valid packages are counted, e.g. "Kartendaten (3)"; other methods cut
                    // this suffix at the last "(" to get the plain category name.
                    TriStateTreeView.Nodes[nCount].Text = strType + " (" + nOkCount + ")";

                    if (m_bPaketSicherung)
                    {
                        GetPaketInfo();
                    }
                    TriStateTreeView.EndUpdate();
                    TriStateTreeView.Refresh();
                    this.Refresh();
                }
                catch (Exception e)
                {
                    Logging("Error in FillTriStateTreeView(): " + e.Message.ToString(), "Error", true);
                    m_bError = true;
                }
            }
            private void GetPaketInfo()
            {
                if (!Directory.Exists(m_strTransferDir))
                {
                    return;
                }
                try
                {
                  DirectoryInfo di = new DirectoryInfo(m_strTransferDir);
                  DirectoryInfo[] directoryList = di.GetDirectories();
                  string strPath = "";
                  foreach (DirectoryInfo directory in directoryList)
                  {
                      if (directory.Name == "0" && directory.Name == "1")
                      {
                          strPath = "";
                          SetCheckPackage(strPath);
                      }
                  }
                }
                catch
                {
                }
            }
            private void SetCheckPackage(string strPath)
            {
                if (strPath.Length < 1)
                {
                    return;
                }
                try
                {
                    for (TreeNode tn = TriStateTreeView.Nodes[0]; tn != null; tn = tn.NextNode)
                    {
                    }
                }
                catch
                {
                }
            }
        #endregion
            
        #region void buttonInfo_Click(object sender, EventArgs e)
             /// <summary>
             /// Builds the info text from the current settings and shows it in the one reused
             /// InfoForm; the license state goes in before the dialog and is taken back from it
             /// afterwards.
             /// </summary>
             private void buttonInfo_Click(object sender, EventArgs e)
            {
                string strModus = "";
                if (!m_bLogging)
                {
                    strModus = " nicht";
                }
                string display  = "";
                if (!m_bLicensed)
                {
                    display = " nicht";
                }
                
                string strText  = "Als Setup-Sprache für das \"schlanke Setup\" ist in der Settings.xml '" + m_strSetupLanguageShort + "'";
                strText += " (" + m_strSetupLanguageLong + ") eingestellt.";
                strText += "\n\nName der GoPal-Datenbank: " + m_strLibrary + m_strDB3_Name;
                strText += "\n\nPfad für *.log-Dateien: " + GetLog_Path(); 
                strText += "\n\nDer Aufruf-Parameter '-Logging' protokolliert (fast) alle Schritte mit und ist aktuell" + strModus + " aktiviert.";
                strText += " Auch der Speicherort der Datenbank kann mittels Parameter -db=\"...\" übergeben werden:";
                strText += "\n Beispiel: -db=\"" + m_strLibrary + m_strDB3_Name + "\"";
                strText += "\n\nErweiterte (lizenzpflichtige) Funktionen sind" + display + " aktiviert.\n\n\nHinweis: Dieses Tool ist in seiner Basisfunktion, dem Zusammenstellen der Setup-Pakete, Freeware und somit kostenlos!\nFür das Freischalten der Datenbank-Aktionen (Löschen bestimmter Datensätze und ein mögliches Bereinigen der Datenbank nach der Konsistenz-Prüfung) wird eine Freischaltung (Lizenz-Key) benötigt, die zum Preis von 3,50 € von mir per eMail/PN über dieses Forum erworben werden kann.\n\nDas Copyright dieser Software liegt beim Autor und das Programm darf nur mit einer schriftlicher Genehmigung auf anderen Servern (Mirror) zum Download angeboten werden!\n\n\nJegliche Veränderung des Quellcodes über bspw. Reverse-Engineering (= 'Dekompilieren' der Software) ist untersagt!";
                string strInfo = "GoPal-Manager (GoMan) V" + this.ProductVersion.ToString() + ", Copyright © Lanbero (2012)";
                if (m_InfoForm == null)
                {
                    m_InfoForm = new InfoForm(this);
                }
                m_InfoForm.Text          = strInfo;
                m_InfoForm.g_strInfoText = strText; 
                m_InfoForm.m_bLicensed   = m_bLicensed;
                m_InfoForm.SetInfo();
                m_InfoForm.ShowDialog();
                // Whatever license state the dialog holds when closed becomes the form's state.
                m_bLicensed = m_InfoForm.m_bLicensed;
           }
        #endregion

        #region void SetDbError(string strMessage, string strHeadline = "")
             /// <summary>
             /// Closes the connection, beeps, writes the message to Error.log even with logging
             /// off, and shows a read error when a database name is known or a "no database found"
             /// warning otherwise.
             /// </summary>
             private void SetDbError(string strMessage, string strHeadline = "")
             {
                 if (m_sqLiteConnection != null)
                    m_sqLiteConnection.Close();
                 SystemSounds.Beep.Play();
                 Logging(strMessage, "Error", true);
                 if (m_strDB3_Name.Length > 0)
                 {
                     MessageBox.Show("Beim Lesen der Datenbank trat ein Fehler auf!", strHeadline, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                 }
                 else
                 {
                     MessageBox.Show("Es konnte keine Datenbank gefunden werden!", "Datenbank-Fehler", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                 }
            }
         #endregion

        #region Datenstruktur lesen
        
            #region public void GetUser()
                /// <summary>
                /// Reloads the users: counts them to size m_arrUser, reads the e-mails in sorted
                /// order, refills the list and selects the first entry. Failures are logged and set
                /// m_bError.
                /// </summary>
                public void GetUser()
                {
                    try
                    {
                        object objCount = SetSQLStatement("select count(*) as Anzahl from UserInfos");
                        Int32 nCount    = Convert.ToInt32(objCount);
                        m_arrUser       = new string[nCount];
                        string strSQL   = "select email from UserInfos order by 1";
                        SQLiteCommand sqlite_cmd = new SQLiteCommand(strSQL);
                        m_sqLiteConnection.Open();
                        sqlite_cmd.Connection    = m_sqLiteConnection;
                        Int32 nReturned          = 0;
                        SQLiteDataReader sqlite_datareader = sqlite_cmd.ExecuteReader();
                        while (sqlite_datareader.Read())
                        {
                            m_arrUser[nReturned] = (sqlite_datareader[0].ToString());
                            nReturned++;
                        }
                        m_sqLiteConnection.Close();
                        // Cleared so the delete item stays hidden when the list ends up empty.
                        m_strSelUser       = ""; // Reset for the moment
                        listBoxUser.Items.Clear();
                        listBoxUser.Items.AddRange(m_arrUser);
                        if (listBoxUser.Items.Count > 0)
                        {
                            // Selecting the first user and calling the handler keeps m_nSelUser
                            // and m_strSelUser in step with the list.
                            listBoxUser.SetSelected(0, true);
                            listBoxUser_SelectedIndexChanged(null, null);
                        }
                    }
                    catch (Exception e)
                    {
                        Logging("Error in GetUser(): " + e.Message.ToString(), "Error", true);
                        m_bError = true;
                    }
                }
            #endregion
            
            #region public void GetDevices()
                /// <summary>
                /// Reloads the devices, sorted by type and name: m_arrDevice gets name and id, the
                /// list gets "name  (type)", and the first device is selected. Failures are logged
                /// and set m_bError.
                /// </summary>
                public void GetDevices()
                {
                    try
                    {
                        object objCount = SetSQLStatement("select count(*) as Anzahl from Devices");
                        Int32 nCount = Convert.ToInt32(objCount);
                        m_arrDevice = new string[nCount, 2];
                        string strSQL = "select name, id, device_type from Devices order by device_type, name";
                        SQLiteCommand sqlite_cmd = new SQLiteCommand(strSQL);
                        m_sqLiteConnection.Open();
                        sqlite_cmd.Connection = m_sqLiteConnection;
                        
                        Int32 nReturned = 0;
                        listBoxDevice.Items.Clear();
                        SQLiteDataReader sqlite_datareader = sqlite_cmd.ExecuteReader();
                        while (sqlite_datareader.Read())
                        {
                            m_arrDevice[nReturned, 0] = (sqlite_datareader[0].ToString());
                            // Two spaces separate the name from the type in brackets;
                            // listBoxDevice_Click cuts at the last "(" to get the name back.
                            listBoxDevice.Items.Add(sqlite_datareader[0].ToString() + "  (" + sqlite_datareader[2].ToString() + ")");
                            m_arrDevice[nReturned, 1] = (sqlite_datareader[1].ToString());
                            nReturned++;
                        }
                        DeviceID.Text = ""; // Reset for the moment
                        m_strSelDevice = "";
                        if (listBoxDevice.Items.Count > 0)
                        {
                            // Selecting the first device and calling the handler fills
                            // m_strSelDevice and the ID label.
                            listBoxDevice.SetSelected(0, true);
                            listBoxDevice_SelectedIndexChanged(null, null);
                        }

                        m_sqLiteConnection.Close();
                    }
                    catch (Exception e)
                    {
                        Logging("Error in GetDevices(): " + e.Message.ToString(), "Error", true);
                        m_bError = true;
                    }
                }
                #endregion

        #endregion

            #region void TriStateTreeView_AfterSelect(object sender, TreeViewEventArgs e)
                /// <summary>
                /// For a package node, shows its library folder in black when it exists and in red
                /// when not; for a category node or no selection, the database location is shown.
                /// </summary>
                private void TriStateTreeView_AfterSelect(object sender, TreeViewEventArgs e)
                {
                    TreeNode tn = TriStateTreeView.SelectedNode;
                    if (tn != null && tn.IsSelected && tn.Level != 0) // zur Hauptebene nicht weitergehen
                    {
                        textBoxTreeView_Path.Text = "";
                        // The category text loses its " (n)" suffix so GetPath can match the plain
                        // name.
                        string strText = tn.Parent.Text.ToString();
                        Int32 nIndex = strText.LastIndexOf("(");
                        if (nIndex > -1)
                        {
                            strText = strText.Substring(0, nIndex);
                            strText = strText.TrimEnd();
                        }
                        // The child's index is the row index in the category's array.
                        Int32 nNodeIndex = tn.Index;
                        try
                        {
                            string strPath = GetPath(strText, nNodeIndex);                        
                            textBoxTreeView_Path.Text = strPath;
                            if (Directory.Exists(strPath))
                            {
                                textBoxTreeView_Path.ForeColor = System.Drawing.Color.Black ;
                                toolTip.SetToolTip(textBoxTreeView_Path,"per Doppelklick in die Zwischenablage kopieren");
                            }
                            else
                            {
                                textBoxTreeView_Path.ForeColor = System.Drawing.Color.Red ;
                                toolTip.SetToolTip(textBoxTreeView_Path,"Dieser Pfad existiert nicht!");
                            }
                        }
                        catch (Exception ex)
                        {
                            Logging("Error in GetDevices(): " + ex.Message.ToString(), "Error", true);
                            m_bError = true;
                        }
                    }
                    else
                    {
                        textBoxTreeView_Path.Text = m_strLibrary + m_strDB3_Name;
                        toolTip.SetToolTip(textBoxTreeView_Path, "Speicherort der Datenbank");
                    }
                }
                #region private string GetPath(string strNodeText, Int32 nIndex)
                    /// <summary>
                    /// Builds a package's folder from the library folder and the array row of the
                    /// named category: with m_strLibrary "C:\Lib\" and id "abc", "Kartendaten"
                    /// gives "C:\Lib\abc". Returns "" for unknown names.
                    /// </summary>
                    private string GetPath(string strNodeText, Int32 nIndex)
                    {
                        string strPath = "";
                        if (strNodeText == "Kartendaten")
                        {
                            // The substring removes the library's trailing backslash before one is
                            // added back.
                            strPath = m_strLibrary.Substring(0, m_strLibrary.LastIndexOf("\\")) + "\\" + m_arrMap[nIndex, 0, 0, 0, 0, 0];
                        }
                        else if (strNodeText == "GPS-Spuren")
                        {
                            strPath = "";
                        }
                        else if (strNodeText == "Sonderziele")
                        {
                            strPath = m_strLibrary.Substring(0, m_strLibrary.LastIndexOf("\\")) + "\\" + m_arrSonderziele[nIndex, 0, 0, 0, 0, 0];
                        }
                        else if (strNodeText == "Spracherkennung")
                        {
                            strPath = m_strLibrary.Substring(0, m_strLibrary.LastIndexOf("\\")) + "\\" + m_arrSpracherkennung[nIndex, 0, 0, 0, 0, 0];
                        }
                        else if (strNodeText == "Software")
                        {
                            strPath = m_strLibrary.Substring(0, m_strLibrary.LastIndexOf("\\")) + "\\" + m_arrSoftware[nIndex, 0, 0, 0, 0, 0];
                        }
                        else if (strNodeText == "Sonstiges")
                        {
                            strPath = m_strLibrary.Substring(0, m_strLibrary.LastIndexOf("\\")) + "\\" + m_arrSonstiges[nIndex, 0, 0, 0, 0, 0];
                        }
                        else if (strNodeText == "Sonderziele #1")
                        {
                            // This category uses column 2, the location from PackageLocations,
                            // instead of the id.
                            strPath = m_strLibrary.Substring(0, m_strLibrary.LastIndexOf("\\")) + "\\" + m_arrSonderziele_1[nIndex, 0, 0, 0, 0, 2];
                        }
                        return strPath;
                    }    
                #endregion
                #region private double GetVersion(string strNodeText, Int32 nIndex)
                    /// <summary>
                    /// Returns 0 when there is no "v" or parsing fails. For example, "v6.1-123"
                    /// -&gt; "6.1" -&gt; 6.1, whatever the current culture.
                    /// </summary>
                    private double GetVersion(string strNodeText, Int32 nIndex)
                    {
                        double dVersion = 0;
                        string strVersion = "";
                        // Column 4 holds the version as SelectData formatted it, with its "v"
                        // prefix.
                        if (strNodeText == "Kartendaten")
                        {
                            strVersion = m_arrMap[nIndex, 0, 0, 0, 0, 4];
                        }
                        else if (strNodeText == "GPS-Spuren")
                        {
                            strVersion = "";
                        }
                        else if (strNodeText == "Sonderziele")
                        {
                            strVersion = m_arrSonderziele[nIndex, 0, 0, 0, 0, 4];
                        }
                        else if (strNodeText == "Spracherkennung")
                        {
                            strVersion = m_arrSpracherkennung[nIndex, 0, 0, 0, 0, 4];
                        }
                        else if (strNodeText == "Software")
                        {
                            strVersion = m_arrSoftware[nIndex, 0, 0, 0, 0, 4];
                        }
                        else if (strNodeText == "Sonstiges")
                        {
                            strVersion = m_arrSonstiges[nIndex, 0, 0, 0, 0, 4];
                        }
                        else if (strNodeText == "Sonderziele #1")
                        {
                            strVersion = m_arrSonderziele_1[nIndex, 0, 0, 0, 0, 4];
                        }
                        if (strVersion.Trim().Length > 0 && strVersion.IndexOf("v") >= 0)
                        {
                            strVersion = strVersion.Substring(1, strVersion.Length - 1);
                            Int32 nTest = strVersion.LastIndexOf("-");
                            if (nTest > 0)
                            {
                                strVersion = strVersion.Substring(0, nTest);
                                strVersion = strVersion.TrimEnd();
                            }
                            // The version always has a dot as its decimal separator.
                            Double.TryParse(strVersion, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dVersion);
                        }
                        return dVersion;
                    }
                #endregion
                #region private string GetNodeText(string strParentNode, Int32 nIndex)
                    private string GetNodeText(string strParentNode, Int32 nIndex)
                    {
                        string strText = "";
                        if (strParentNode == "Kartendaten")
                        {
                            strText = m_arrMap[nIndex, 0, 0, 0, 0, 1];
                        }
                        else if (strParentNode == "GPS-Spuren")
                        {
                            strText = "";
                        }
                        else if (strParentNode == "Sonderziele")
                        {
                            strText = m_arrSonderziele[nIndex, 0, 0, 0, 0, 1];
                        }
                        else if (strParentNode == "Spracherkennung")
                        {
                            strText = m_arrSpracherkennung[nIndex, 0, 0, 0, 0, 1];
                        }
                        else if (strParentNode == "Software")
                        {
                            strText = m_arrSoftware[nIndex, 0, 0, 0, 0, 1];
                        }
                        else if (strParentNode == "Sonstiges")
                        {
                            strText = m_arrSonstiges[nIndex, 0, 0, 0, 0, 1];
                        }
                        else if (strParentNode == "Sonderziele #1")
                        {
                            strText = m_arrSonderziele_1[nIndex, 0, 0, 0, 0, 1];
                        }
                        return strText;
                    }
                #endregion
                #region private bool CheckVersion(double dMinVersion)
                    /// <summary>
                    /// Returns false when a checked Software package whose text contains the
                    /// navigator label has a known version below dMinVersion, e.g. "v5.3" against
                    /// 6.0. A version that can't be parsed counts as 0 and passes, and any
                    /// exception also yields true.
                    /// </summary>
                    private bool CheckVersion(double dMinVersion)
                    {
                        bool bRet = true;
                        try
                        {
                            double      dMinGPV  = dMinVersion;                      
                            for (TreeNode tnParent = TriStateTreeView.Nodes[0]; tnParent != null && bRet != false; tnParent = tnParent.NextNode)
                            {
                                string strNodeText = tnParent.Text.ToString();
                                Int32 nIndex = strNodeText.LastIndexOf("(");
                                // Cuts the " (n)" suffix so only the "Software" category is
                                // examined.
                                if (nIndex > 0)
                                {
                                    strNodeText = strNodeText.Substring(0, nIndex);
                                }
                                strNodeText = strNodeText.TrimEnd();
                                if (strNodeText == "Software")
                                {
                                    foreach (TreeNode tnChild in tnParent.Nodes)
                                    {
                                        if (tnChild.Checked)
                                        {
                                            // The label sits after the "<position>. " prefix, so a
                                            // match is always at an index above 0.
                                            if (tnChild.Text.IndexOf("GoPal Navigator") > 0)
                                            {
                                                dMinGPV = GetVersion(strNodeText, tnChild.Index);
                                                if (dMinGPV > 0 && dMinGPV < dMinVersion)
                                                {
                                                    bRet = false;
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch
                        {
                            // A failed walk doesn't block the setup.
                            bRet = true;
                        }
                        return bRet;
                    }
                #endregion

                #region private double GetSize(string strParentNode, Int32 nIndex)
                    /// <summary>
                    /// Returns the package's size in KB, parsed with the current culture as
                    /// SelectData formatted it, or 0 when it can't be parsed. As a side effect it
                    /// puts the package's file count into g_nDateiAnzahl, which CheckSize and
                    /// SetCheckClean read right after the call.
                    /// </summary>
                    private double GetSize(string strParentNode, Int32 nIndex)
                    {
                        string strSize  = "";
                        string strCount = "";
                        if (strParentNode == "Kartendaten")
                        {
                            strSize  = m_arrMap[nIndex, 0, 0, 0, 0, 3];
                            strCount = m_arrMap[nIndex, 0, 0, 0, 0, 5];
                        }
                        else if (strParentNode == "GPS-Spuren")
                        {
                            strSize  = "";
                            strCount = "";
                        }
                        else if (strParentNode == "Sonderziele")
                        {
                            strSize = m_arrSonderziele[nIndex, 0, 0, 0, 0, 3];
                            strCount = m_arrSonderziele[nIndex, 0, 0, 0, 0, 5];
                        }
                        else if (strParentNode == "Spracherkennung")
                        {
                            strSize = m_arrSpracherkennung[nIndex, 0, 0, 0, 0, 3];
                            strCount = m_arrSpracherkennung[nIndex, 0, 0, 0, 0, 5];
                        }
                        else if (strParentNode == "Software")
                        {
                            strSize = m_arrSoftware[nIndex, 0, 0, 0, 0, 3];
                            strCount = m_arrSoftware[nIndex, 0, 0, 0, 0, 5];
                        }
                        else if (strParentNode == "Sonstiges")
                        {
                            strSize = m_arrSonstiges[nIndex, 0, 0, 0, 0, 3];
                            strCount = m_arrSonstiges[nIndex, 0, 0, 0, 0, 5];
                        }
                        else if (strParentNode == "Sonderziele #1")
                        {
                            strSize = m_arrSonderziele_1[nIndex, 0, 0, 0, 0, 3];
                            strCount = m_arrSonderziele_1[nIndex, 0, 0, 0, 0, 5];
                        }
                        double dSize = 0;
                        Double.TryParse(strSize, out dSize);                      
                        // An unparsable count leaves g_nDateiAnzahl at 0.
                        Int32.TryParse(strCount, out g_nDateiAnzahl); 
                        return dSize;
                    }    
                #endregion
                
                /// <summary>
                /// Totals are recalculated on every click into the tree.
                /// </summary>
                private void TriStateTreeView_Click(object sender, EventArgs e)
                {
                    CheckSize();
                }
            #endregion
            #region private void CheckSize()
                /// <summary>
                /// Sums size and file count over all checked packages and shows them as "Gesamt:
                /// &lt;size&gt; KB (&lt;files&gt;)"; it also remembers the last checked navigator
                /// package in m_tnSelectedSubNode.
                /// </summary>
                private void CheckSize()
                {
                    double dTreeViewSize = 0;
                    Int32 nFileCount     = 0;
                    TreeNode tnParent = TriStateTreeView.Nodes[0];
                    g_nDateiAnzahl = 0;
                    for (; tnParent != null; tnParent = tnParent.NextNode)
                    {
                        string strNodeText = tnParent.Text.ToString();
                        // Category texts carry no comma, so the cut normally happens at the " (n)"
                        // suffix.
                        Int32 nIndex = strNodeText.LastIndexOf(",");
                        if (nIndex < 0)
                        {
                            nIndex = strNodeText.LastIndexOf("(");
                        }
                        strNodeText = strNodeText.Substring(0, nIndex);
                        strNodeText = strNodeText.TrimEnd();
                        Int32 nParentIndex = tnParent.Index;
                        foreach (TreeNode tnChild in tnParent.Nodes)
                        {
                            if (tnChild.Checked)
                            {
                                dTreeViewSize += GetSize(strNodeText, tnChild.Index);     
                                // GetSize has just left this package's file count in
                                // g_nDateiAnzahl.
                                nFileCount    += g_nDateiAnzahl; 
                                if (tnChild.Text.IndexOf("GoPal Navigator") > -1)
                                {
                                    m_tnSelectedSubNode = tnChild;        
                                }
                            }
                        }
                    }
                    // The total replaces the per-package value GetSize left behind.
                    g_nDateiAnzahl = nFileCount;
                    labelTreeView_Size.Text = "";
                    if (dTreeViewSize > 0)
                    {
                        // The format string carries the literal " KB (", e.g. "Gesamt: 1,500.00 KB
                        // (42)".
                        labelTreeView_Size.Text = "Gesamt: " + dTreeViewSize.ToString("#,##0.00 KB (") + g_nDateiAnzahl.ToString() + ")";
                    }
                }

            #endregion
               
            /// <summary>
            /// Copies the shown path to the clipboard.
            /// </summary>
            private void textBoxTreeView_Path_DoubleClick(object sender, EventArgs e)
            {
                textBoxTreeView_Path.SelectAll();
                Clipboard.SetText(textBoxTreeView_Path.Text.ToString());
            }

            #region private Int32 SetCheckClean()
                /// <summary>
                /// Reduces the checked packages to a lean setup: map and POI categories stay as
                /// chosen, speech recognition is dropped, only two kinds of "Sonstiges" are kept,
                /// and under Software only one language-matching package plus the packages named in
                /// the lean list survive. Returns 1 after a complete walk and 0 when it fails, in
                /// which case m_bError is set and a message shown.
                /// </summary>
                private Int32 SetCheckClean()
                {
                    Int32 nRet = 0;
                    // Cleared so only a package found in this walk becomes the kept software
                    // package.
                    m_tnSelectedSubNode = null;
                    TreeNode tnGVSpecialTreeNode = null;
                    m_bError      = false;
                    TriStateTreeView.Focus();
                    TreeNode tnParent = TriStateTreeView.Nodes[0]; 
                    double dTreeViewSize;
                    string strPath;
                    Int32  nReturn;
                    try
                    {
                        for (; tnParent != null; tnParent = tnParent.NextNode)
                        {
                            foreach (TreeNode tnChild in tnParent.Nodes)
                            {
                                // Map and POI categories ("Sonderziele #1" included, via
                                // StartsWith) are left exactly as the user checked them.
                                if (tnParent.Text.StartsWith("Kartendaten") || tnParent.Text.StartsWith("Sonderziele"))
                                {
                                    break;
                                }
                                // Unchecks the category and its first child, then leaves the
                                // category.
                                if (tnParent.Text.StartsWith("Spracherkennung"))
                                {
                                    tnParent.Checked = false;
                                    tnChild.Checked = false;
                                    break;
                                }
                                // Red packages have no folder and are skipped without changing
                                // their check.
                                if  (tnChild.ForeColor.Name == "Red")
                                {
                                    continue;
                                }
                                // Only children mentioning "Kreuzungsansicht" or
                                // "Verkehrsflussdaten" keep their check; every other child is
                                // unchecked.
                                if (tnParent.Text.StartsWith("Sonstiges"))
                                {
                                    if (tnChild.Text.IndexOf("Kreuzungsansicht") > - 1 || tnChild.Text.IndexOf("Verkehrsflussdaten") > - 1)
                                    {
                                        continue;
                                    }
                                    tnChild.Checked = false;
                                    continue;
                                }
                                if (tnParent.Text.StartsWith("Software"))
                                {
                                    // Every child marked "(Alle Sprachen)" or carrying the
                                    // configured language name becomes the candidate and unchecks
                                    // the previous one, so the last such child in list order is
                                    // kept.
                                    if (tnChild.Text.IndexOf("(Alle Sprachen)") > -1 || tnChild.Text.IndexOf(m_strSetupLanguageLong) > -1)
                                    {
                                        // A checked all-languages package is remembered and
                                        // unchecked at the end unless it is the kept candidate,
                                        // which is checked again right after.
                                        if (tnChild.Checked && tnChild.Text.IndexOf("(Alle Sprachen)") > -1)
                                        {
                                            tnGVSpecialTreeNode = tnChild;
                                        }
                                        if (m_tnSelectedSubNode != null)
                                        {
                                            m_tnSelectedSubNode.Checked = false;
                                        }
                                        m_tnSelectedSubNode = tnChild;
                                    }
                                    else if  (CheckVorgaben(tnChild.Text.ToString().ToLower()) == false && tnChild.Checked)
                                    {
                                        Logging("Wurde nicht kopiert, da nicht in den Vorgaben der Settings erwähnt: " + tnChild.Text.ToString(), "Action", true);
                                        tnChild.Checked = false;
                                    }
                                    continue;
                                }
                            }
                        }
                        // nRet is still 0 here, so a completed walk always returns 1.
                        if (nRet == 0)
                        {
                            nRet = 1;
                        }
                        if (nRet == 1 && m_tnSelectedSubNode != null)
                        {
                            if (tnGVSpecialTreeNode != null && tnGVSpecialTreeNode.Text.IndexOf("(Alle Sprachen)") > -1)
                            {
                                tnGVSpecialTreeNode.Checked = false;
                            }
                            // A red candidate is not checked, since it has no folder to copy.
                            if (m_tnSelectedSubNode.ForeColor.Name != "Red")
                            {
                                m_tnSelectedSubNode.Checked = true;
                            }
                            TriStateTreeView.EndUpdate();
                            TriStateTreeView.Invalidate();
                            TriStateTreeView.Refresh();
                            g_nDateiAnzahl = 0;
                            // The size shown covers the kept software package only; GetSize sets
                            // its file count in g_nDateiAnzahl for the label.
                            dTreeViewSize = GetSize("Software", m_tnSelectedSubNode.Index);
                            if (dTreeViewSize > 0)
                            {
                                labelTreeView_Size.Text = "Gesamt: " + dTreeViewSize.ToString("#,##0.00 KB (") + g_nDateiAnzahl.ToString() + ")";
                            }
                            // The path box shows the kept package's folder, in red when it doesn't
                            // exist.
                            strPath = GetPath("Software", m_tnSelectedSubNode.Index);
                            textBoxTreeView_Path.Text = strPath;
                            if (Directory.Exists(strPath))
                            {
                                textBoxTreeView_Path.ForeColor = System.Drawing.Color.Black ;
                                toolTip.SetToolTip(textBoxTreeView_Path,"per Doppelklick in die Zwischenablage kopieren");
                            }
                            else
                            {
                                textBoxTreeView_Path.ForeColor = System.Drawing.Color.Red;
                                toolTip.SetToolTip(textBoxTreeView_Path,"Dieser Pfad existiert nicht!");
                            }
                            Logging("Wurde als Software kopiert: " + m_tnSelectedSubNode.Text.ToString(), "Action", true);
                        }
                        nReturn = nRet;
                    }
                    catch (Exception e)
                    {
                        // Reached when the walk throws: nRet is still 0, m_bError is set, and
                        // ExecuteSetup stops on the flag.
                        Cursor.Current = Cursors.Default;
                        string strLog = "";
                        if (m_tnSelectedSubNode != null)
                        {
                            strLog = m_tnSelectedSubNode.Text.ToString();
                        }
                        if (tnParent != null)
                        {
                            strLog = tnParent.Text + "\\" + strLog;
                        }
                        Logging("Error in SetCheckClean(): " + e.Message.ToString() + " " + strLog, "Error", true);
                        m_bError = true;
                        MessageBox.Show("Beim Auslesen der Informationen aus dem 'TreeView' kam es zu folgendem Fehler!" + "\n\n" + "\"" + e.Message.ToString(), "GoPal-Setup", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        nReturn = nRet;
                    }
                    return nReturn;
                }
                
                #region private bool CheckVorgaben(string strNodeText)
                    /// <summary>
                    /// True when the lower-cased node text contains any lean-list name, compared
                    /// lower-cased: "3. dialer, v1.0, 12.00 kb" contains "dialer". Without a parsed
                    /// list every package passes; on an exception it logs, sets m_bError and
                    /// returns false.
                    /// </summary>
                    private bool CheckVorgaben(string strNodeText)
                    {
                        bool bRet = false;
                        try
                        {
                            if (m_arrLeanSetupPackages == null)
                            {
                                return true;
                            }
                            Int32 x = m_arrLeanSetupPackages.Length;
                            Int32 i = 0;
                            for (; i < x; i++)
                            {
                                // An empty slot ends the list, since the parser stores "" in its
                                // last slot when it holds no name.
                                if (m_arrLeanSetupPackages[i].Length < 1)
                                {
                                    break;
                                }
                                string strTest = m_arrLeanSetupPackages[i].ToLower();
                                if (strNodeText.IndexOf(strTest) > -1)
                                {
                                    bRet = true;
                                    break;
                                }
                            }
                            return bRet;
                        
                        }
                        catch (Exception e)
                        {
                            Cursor.Current = Cursors.Default;
                            Logging("Error in CheckVorgaben(): " + e.Message.ToString() + " " + strNodeText, "Error", true);
                            m_bError = true;
                            return false;
                        }
                    }
                #endregion

            #endregion

            #region private Int32 GetTotalFileCount()
                /// <summary>
                /// Sums the stored file counts of all checked packages by their ids; g_nDateiAnzahl
                /// follows the running total so ExecuteSetup can size the progress bar from it.
                /// </summary>
                private Int32 GetTotalFileCount()
                {
                    g_nDateiAnzahl = 0;
                    Int32 nCount = 0;
                    for (TreeNode tnParent = TriStateTreeView.Nodes[0]; tnParent != null; tnParent = tnParent.NextNode)
                    {
                        foreach (TreeNode tnChild in tnParent.Nodes)
                        {
                            if (tnChild.Checked)
                            {
                                nCount += GetAnzahlDateien(tnChild.Tag.ToString());
                                g_nDateiAnzahl = nCount;
                            }
                        }
                    }
                    return nCount;
                }
            #endregion

            #region void buttonSetup_Click(object sender, EventArgs e)
                /// <summary>
                /// Copies exactly the packages the user checked.
                /// </summary>
                private void buttonSetup_Click(object sender, EventArgs e)
                {
                    Logging("Individuelles Setup", "", false);
                    Logging("-------------------", "", false);
                    ExecuteSetup();
                }
            #endregion
            #region void buttonSchlankesSetup_Click(object sender, EventArgs e)
                /// <summary>
                /// Lets SetCheckClean trim the selection before copying.
                /// </summary>
                private void buttonSchlankesSetup_Click(object sender, EventArgs e)
                {
                    Logging("Schlankes Setup", "", false);
                    Logging("---------------", "", false);
                    ExecuteSetup(true);
                }
            #endregion
            #region private void ExecuteSetup(bool bSchlank = false)
            /// <summary>
            /// Builds the setup: checks the minimum version, trims the selection for a lean setup,
            /// optionally renames an existing transfer folder, saves the selection and copies every
            /// checked package's folder into the transfer folder. One message at the end reports
            /// success or that errors were logged; an exception shows its message and stops the
            /// run.
            /// </summary>
            private void ExecuteSetup(bool bSchlank = false)
            {
                string strPathOld = "";
                string strPath    = "";
                Boolean bFehler   = false;
                Boolean bStep     = false;
                string  strPackageType = "";
                string  strItem   = "";
                // Reset so the copy steps report only this run's errors.
                m_bError          = false;
                
                // Kept for the error message, which names this path when access is denied.
                string str = Path.Combine(m_strTransferDir, "MapRegions");  
                try
                {
                    // Any checked navigator package below version 6.0 stops the setup before
                    // anything is touched.
                    if (!CheckVersion(6.0))
                    {
                        MessageBox.Show("Das Zusammenstellen des Setup-Pakets gilt nur für solche Komponenten, die zu einer GoPal-Version ab v6.0 kompatibel sind!", "GoPal-Setup", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        return;
                    }
                    Cursor.Current = Cursors.WaitCursor;
                    if (bSchlank)
                    {
                        Int32 nCount = 1;
                        Logging("Schlank: Aufruf SetCheckClean (vorher) in ExecuteSetup()", "", false);
                        // May uncheck nodes and show the kept software package's folder and size.
                        nCount = SetCheckClean();
                        Logging("Schlank: Aufruf von SetCheckClean (nachher) in ExecuteSetup()" + nCount.ToString() + " / " + m_bError.ToString(), "", false);
                        if (m_bError)
                        {
                            return;
                        }
                        // Only a return other than 1 leads to counting the navigator versions;
                        // with more than one the user must pick one under Software.
                        if (nCount != 1)
                        {
                           string strSelectNaviVersions = "SELECT count(*) FROM PackageLabels PL, packages p where pl.language = 'de' and pl.name like 'GoPal Navigator%' and pl.package_id = p.id order by p.version desc";
                           object oCountNaviVersions = SetSQLStatement(strSelectNaviVersions);
                           Int32 nCountNaviVersions = Convert.ToInt32(oCountNaviVersions);
                           if (nCountNaviVersions > 1)
                           {
                              Cursor.Current = Cursors.Default;
                              MessageBox.Show("Es wurde mehr als eine GoPal-Version gefunden!" + "\n\n" + "Wähle bitte unter 'Software' die Version aus, die installiert werden soll.", "GoPal-Setup", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                              return;
                           }
                        }
                    }
                    Logging("TransferDir: " + m_strTransferDir.ToString(), "", false);
                    
                    if  (Directory.Exists(m_strTransferDir))
                    {
                        // aktuelle Inhalte sichern
                        Int32 nCount = GetFileCount(m_strTransferDir);
                        // A transfer folder with files is only backed up when backup is on;
                        // GetFileCount also leaves its file count in g_nDateiAnzahl.
                        if (m_bPaketSicherung && nCount > 0)
                        {
                            try
                            {
                                // Only a folder whose path ends in "_PNA-Setup" is renamed; any
                                // other transfer folder is copied into as it is.
                                if  (m_strTransferDir.EndsWith("_PNA-Setup"))
                                {
                                    DateTime dtNow = DateTime.Now;
                                    // Backup suffix: year, month and day without separators, "_",
                                    // then hour, minute and milliseconds, appended as
                                    // "_PNA-Setup_<suffix>".
                                    string strNow  = dtNow.Date.Year + dtNow.Date.Month.ToString("00") + dtNow.Date.Day.ToString("00") + "_" + dtNow.Hour.ToString("00") + dtNow.Minute.ToString("00") + dtNow.Millisecond.ToString("000");
                                    strPathOld     = m_strTransferDir + "_" + strNow;
                                    Logging("-> Backup-Pfad: " + strPathOld.ToString(), "", false);
                                    // Fails while files in the folder are open; the message asks
                                    // to close them and the setup stops with nothing copied.
                                    Directory.Move(m_strTransferDir, strPathOld);
                                }
                            }
                            catch (Exception e)
                            {
                                Cursor.Current = Cursors.Default;
                                MessageBox.Show(e.Message.ToString() + "\n\n" + "Bitte beende alle Prozesse, die auf den Pfad zugreifen, und wiederhole die Aktion." , "Sicherung des Setup-Pfades" , MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return;
                            }
                        }
                    }
                    Cursor.Current = Cursors.WaitCursor;
                    // Cleared because GetFileCount above left the transfer folder's count in it.
                    g_nDateiAnzahl = 0;
                    GetTotalFileCount();
                    try
                    {
                        progressBarCopy.Visible = true;
                        progressBarCopy.Minimum = 1;
                        // The bar starts at 1 and is advanced once after saving the selection and
                        // once per copied file, so files + 1 is its end.
                        progressBarCopy.Maximum = g_nDateiAnzahl + 1;
                        progressBarCopy.Value   = 1;
                        progressBarCopy.Step    = 1;
                        // Lets the form draw the bar before the copying blocks the message loop.
                        Application.DoEvents();
                    }
                    catch
                    {
                    }
                    // The selection is saved at every setup, so the next start restores what was
                    // last copied.
                    LastTransfer("Save");
                    progressBarCopy.Increment(1);
                    // Starts a fresh list of target subfolders for DirectoryCopy.
                    m_arrZielPfade.Clear();
                    
                    for (TreeNode tnParent = TriStateTreeView.Nodes[0]; tnParent != null; tnParent = tnParent.NextNode)
                    {
                        string strNodeText = tnParent.Text.ToString();
                        // Cuts the " (n)" suffix so GetPath can match the category name.
                        Int32 nIndex = strNodeText.LastIndexOf("(");
                        if (nIndex > -1)
                        {
                            strNodeText = strNodeText.Substring(0, nIndex);
                            strNodeText = strNodeText.TrimEnd();
                        }
                        strPackageType = strNodeText;
                        // Without backup, the MapRegions folder is emptied once per map category
                        // before its packages are copied.
                        if (!m_bPaketSicherung && strNodeText.StartsWith("Kartendaten")) // alle Karten verzeichnisse löschen
                        {
                            str = Path.Combine(m_strTransferDir, "MapRegions");                          
                            if (Directory.Exists(str))
                            {
                                Directory.Delete(str, true);
                                Logging("Gelöscht wird: " + str, "", false);
                            }
                        }
                        foreach (TreeNode tnChild in tnParent.Nodes)
                        {
                            if (tnChild.Checked)
                            {
                                strItem = tnChild.Text.ToString();
                                // Returns "" for categories GetPath doesn't know.
                                strPath = GetPath(strNodeText, tnChild.Index);
                                if (strPath.Trim().Length > 0)
                                {
                                    Logging("Kopiert wird: " + strPackageType.ToString() + "/" + strItem.ToString(), "", false);
                                    // Copies the package folder's content, subfolders included,
                                    // straight into the transfer folder, so packages merge there;
                                    // true means an error was logged.
                                    bStep = DirectoryCopy(strPath, m_strTransferDir, true);
                                    Logging("Kopiervorgang fehlerhaft: " + bStep, "", false);
                                }
                                else
                                {
                                    // A package without a folder path counts as a failed step.
                                    bStep = true;
                                    Logging("Das Verzeichnis des Paketes '" + strPackageType + " \\ " + tnChild.Text + "' konnte nicht ermittelt werden!", "Error", true);
                                }
                                // bFehler becomes true when any step reported an error. DirectoryCopy
                                // returns true on error, and a package without a path also counts
                                // as an error.
                                if (bStep && !bFehler)
                                {
                                    bFehler = true;
                                }
                            }
                        }
                    }

                    Cursor.Current = Cursors.Default;
                    progressBarCopy.Visible = false;
                    
                    // Details of any failure are only in the log; a successful run mentions the
                    // backup folder when one was made.
                    if (bFehler)
                    {
                        MessageBox.Show("Beim Zusammenstellen des Setup-Pakets kam es leider zu Fehlern." + "\n" + "Im Log-File '.\\Log\\GoMan.log' stehen dazu weitere Infos!", "GoPal-Setup", MessageBoxButtons.OK, MessageBoxIcon.Warning);                           
                    }
                    else
                    {
                        string strInfo = "";
                        if (strPathOld.Length > 0)
                        {
                            strInfo = "\n\n" + "Der dort bereits vorhandene Ordner wurde in " + strPathOld + " umbenannt.";
                        }
                        MessageBox.Show("Das Setup-Paket wurde erfolgreich erstellt in: " + m_strTransferDir + strInfo, "GoPal-Setup", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
                catch (Exception e)
                {
                    // Any exception hides the progress bar, logs the category and package being
                    // handled and shows the message with a hint about locked paths.
                    Cursor.Current = Cursors.Default;
                    progressBarCopy.Visible = false;
                    Logging("Error in ExecuteSetup(): " + e.Message.ToString() + " " + strPackageType + "\\" + strItem, "Error", true);
                    string strText = "Bei der Sicherung der bisherigen Ordner oder beim Kopieren der Pakete kam es zu folgendem Fehler:" + "\n\n";
                    strText += "\"" + e.Message.ToString() + "\"" + "\n\n";
                    strText += "Wenn die Meldung z.B. lautet, der Zugriff auf den Pfad '" + str + "' wurde verweigert, dann verlasse bitte den Pfad und wiederhole die Aktion." + "\n\n";
                    MessageBox.Show(strText, "GoPal-Setup", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        #endregion

            #region private Int32 GetFileCount(string strPfad)
                /// <summary>
                /// Counts all files below strPfad: the top-level files first, then walkFolders adds
                /// each subfolder tree. The result is returned and also left in g_nDateiAnzahl; a
                /// missing folder gives 0.
                /// </summary>
                private Int32 GetFileCount(string strPfad)
                {
                    if (!Directory.Exists(strPfad))
                    {
                        return 0;
                    }
                    DirectoryInfo di = new DirectoryInfo(strPfad);
                    DirectoryInfo[] directoryList  = di.GetDirectories();
                    g_nDateiAnzahl = di.GetFiles().Length;
                    foreach (DirectoryInfo directory in directoryList)
                    {
                        walkFolders(directory.FullName);
                    }
                    return g_nDateiAnzahl;
                }
                private static void walkFolders(string Directory)
                {
                    walkFolders(new DirectoryInfo(Directory));
                }
                /// <summary>
                /// Adds the files of di and, first, of all its subfolders to g_nDateiAnzahl. A
                /// folder that can't be read is written to the console and skipped, and its
                /// parent's walk goes on.
                /// </summary>
                private static void walkFolders(DirectoryInfo di)
                {
                    try
                    {
                        foreach (DirectoryInfo fi in di.GetDirectories())
                        {
                            walkFolders(fi);
                        }
                        g_nDateiAnzahl +=  di.GetFiles().Length;
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }
                }
            #endregion
            #region private bool  DirectoryCopy(string strSourceDir, string strDestDir, bool bCopySubDirs)
                /// <summary>
                /// Returns true when the source folder is missing or unreadable, or when a file of this
                /// setup failed to copy; such failures are logged and set m_bError. Files not matching
                /// the chosen resolution or belonging to listed languages are then removed from the
                /// target.
                /// </summary>
                private bool DirectoryCopy(string strSourceDir, string strDestDir, bool bCopySubDirs)
                {
                    Logging("Quelle: " + strSourceDir + "\t-> Ziel: " + strDestDir, "", false);
                    string strLog = "";
                    DirectoryInfo dirInfo = new DirectoryInfo(strSourceDir);
                    DirectoryInfo[] dirInfoChildren = null;
                    try
                    {
                        // GetDirectories throws for a missing folder, so the catch below handles
                        // the usual "not found" case and the Exists test handles the rest.
                        dirInfoChildren = dirInfo.GetDirectories();
                        if (!dirInfo.Exists)
                        {
                            Logging("Quell-Pfad nicht vorhanden: " + dirInfo.ToString(), "", true);
                            return true;
                        }
                    }
                    catch (Exception e)
                    {
                        Logging("Quell-Pfad nicht vorhanden: " + dirInfo.ToString() + " " + e.Message.ToString(), "", true);
                        return true;
                    }
                    // The target is created on demand, including missing parent folders.
                    if (!Directory.Exists(strDestDir))
                    {
                        Directory.CreateDirectory(strDestDir);
                    }
                    FileInfo[] files = dirInfo.GetFiles();
                    
                    foreach (FileInfo file in files)
                    {
                        strLog = Path.Combine(strDestDir, file.Name);
                        try
                        {
                            Logging("Quelle: " + strSourceDir + "\t-> Ziel: " + strLog, "", false);                        
                            FileInfo fi = new FileInfo(strLog);
                            // A read-only target file would make the overwrite fail, so its flag
                            // is cleared first.
                            if (fi.Exists)
                            {
                                fi.IsReadOnly = false;
                            }
                            // Overwrites a file an earlier package already copied to the same
                            // place.
                            file.CopyTo(strLog, true);
                            file.IsReadOnly = false;
                            // One step per file; ProgressBar.Increment stops at Maximum, so extra
                            // files can't overflow the bar.
                            progressBarCopy.Increment(1);
                            Application.DoEvents();
                        }
                        catch (Exception e)
                        {
                            // A failing file is logged and the loop continues with the next one.
                            Logging("Error in DirectoryCopy(): " + strLog.ToString() + " " + e.Message.ToString(), "Error", true);
                            m_bError = true;
                        }
                    }
                    if (bCopySubDirs)
                    {
                        // Each source subfolder maps to a subfolder of the same name below the
                        // target.
                        foreach (DirectoryInfo subdir in dirInfoChildren)
                        {
                            strLog = Path.Combine(strDestDir, subdir.Name);
                            // Without backup, existing target subfolders are removed before
                            // copying, except "MapRegions", which ExecuteSetup already cleared,
                            // and those an earlier package of this setup has already filled.
                            if (!m_bPaketSicherung)
                            {
                                if (!strLog.EndsWith("MapRegions") && !m_arrZielPfade.Contains(strLog)) // extra weil selektiert
                                {
                                    try
                                    {
                                        if (Directory.Exists(strLog))
                                        {
                                            Directory.Delete(strLog, true);
                                            Logging("Gelöscht wird: " + strLog, "", false);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Logging("Error in DirectoryCopy(): " + e.Message.ToString(), "Error", true);
                                        m_bError = true;
                                    }
                                }
                            }
                            // Recorded before the recursion, so a later package writing the same
                            // subfolder leaves its content in place.
                            m_arrZielPfade.Add(strLog);
                            // The recursive result is ignored, but its errors reach this call's
                            // result through the shared m_bError.
                            DirectoryCopy(subdir.FullName, strLog, bCopySubDirs);
                        }
                    }

                    // The filters run on each target level after copying, so they also catch files
                    // earlier packages placed there.
                    DirectoryInfo di = new DirectoryInfo(strDestDir);
                    FileInfo[] filesInfo  = di.GetFiles();
                    foreach (FileInfo fi in filesInfo)
                    {
                        
                        // With 480x272 chosen, any name containing "0320" goes, which covers both
                        // "0320x0240" and "0240x0320": "icon_0320x0240.png" is deleted.
                        if (radioButton480.Checked)
                        {
                            if (fi.Name.Contains("0320"))
                            {
                                Logging("Gelöscht wird: " + strDestDir + "\\" + fi.Name, "", false);
                                File.Delete(strDestDir + "\\" +  fi.Name);
                            }
                        }
                        else if (radioButton320.Checked)
                        {
                            // With 320x240 chosen, files for the other two resolutions are
                            // removed.
                            if (fi.Name.Contains("0480x0272") || fi.Name.Contains("0240x0320"))
                            {
                                Logging("Gelöscht wird: " + strDestDir + "\\" + fi.Name, "", false);
                                File.Delete(strDestDir + "\\" + fi.Name);
                            }
                        }
                        else if (radioButton240.Checked)
                        {
                            // With 240x320 chosen, files for the other two resolutions are
                            // removed.
                            if (fi.Name.Contains("0480x0272") || fi.Name.Contains("0320x0240"))
                            {
                                Logging("Gelöscht wird: " + strDestDir + "\\" + fi.Name, "", false);
                                File.Delete(strDestDir + "\\" + fi.Name);
                            }
                        }
                        // Different Lanugages
                        string strLang = "";
                        // Every comma-separated code is used. For example, "cz,dk" removes the
                        // "cz" and the "dk" files.
                        foreach (string strCode in m_strLanguagesToDelete.Split(','))
                        {
                            // Spaces around a code are trimmed, so "cz, dk" works: the code "fr"
                            // gives the pattern "_xxxxxxxxx_fr_x.".
                            strLang = "_xxxxxxxxx_" + strCode.Trim() + "_x.";
                            if (fi.Name.Contains(strLang))
                            {
                                Logging("Gelöscht wird: " + strDestDir + "\\" + fi.Name, "", false);
                                // File.Delete doesn't throw for a missing file, so a file the
                                // resolution filter already removed passes through here without
                                // harm.
                                File.Delete(strDestDir + "\\" + fi.Name);
                            }
                        }
                    }
                    // m_bError isn't reset between packages, so after the first failure every
                    // later package in the same run reports true as well.
                    return m_bError;
                }
            #endregion

            /// <summary>
            /// Every radio change raises this for both buttons; only the newly checked one's text
            /// is stored.
            /// </summary>
            private void radioButtonDisplay_CheckedChanged(object sender, EventArgs e)
            {
                RadioButton rb = ((RadioButton)(sender));
                if  (rb != null && rb.Checked)
                {
                    m_strAuflösung = rb.Text;
                }
            }
        #region Check-Buttons

            #region private void CreateOrUpdateTableDateiInfo(string strCreate)
                /// <summary>
                /// Rebuilds DateiInfo, which relates database locations (Pfad_DB) to library
                /// folders (Pfad_FS) and their file counts. A non-empty strCreate, or a missing
                /// table, drops and recreates it, so every count is recomputed; otherwise the
                /// existing table and its counts are kept. Failures are logged, set m_bError and
                /// show a warning.
                /// </summary>
                private void CreateOrUpdateTableDateiInfo(string strCreate)
                {
                    string strSql = "";
                    try
                    { 
                        Logging( "Tabelle 'DateiInfo' aufbauen für die Info zur jew. Datei-Anzahl:", "", false);                        
                        // The sqlite_master count tells whether DateiInfo exists yet.
                        strSql = "SELECT count(*) as Anzahl FROM sqlite_master WHERE type = 'table' and name = 'DateiInfo'";
                        object objCount = SetSQLStatement(strSql);
                        Int32 nCount = Convert.ToInt32(objCount);
                        if (strCreate.Length > 0 || nCount == 0)
                        {
                            if (nCount > 0)
                            {
                                strSql = "drop table DateiInfo";
                                SetSQLStatement(strSql);
                            }
                            // Pfad_DB is the primary key, so each database location appears in at
                            // most one row.
                            strSql = "create table DateiInfo (Pfad_DB varchar PRIMARY KEY, Pfad_FS varchar, AnzahlDateien int)";
                            SetSQLStatement(strSql);
                        }
                        // One row per distinct location URL, still without a folder and with count
                        // 0.
                        strSql = "insert into DateiInfo select distinct location_URL, '', 0 from PackageLocations order by 1";
                        SetSQLStatement(strSql);
                        
                        DirectoryInfo directory = new DirectoryInfo(m_strLibrary);
                        DirectoryInfo[] directoryList  = directory.GetDirectories();
                        // Temporary table of the library's package folder names.
                        strSql = "create table Pfad_FS (Pfad_FS varchar PRIMARY KEY)";
                        SetSQLStatement(strSql);
                        foreach (DirectoryInfo directoryChild in directoryList)
                        {
                            // && binds before ||, so a name qualifies either with at least 25
                            // characters and dashes at positions 8, 13 and 18 (like
                            // "aaaaaaaa-bbbb-cccc-dddd-eeee"), or simply by starting with "001-".
                            if (directoryChild.Name.Length >= 25 && directoryChild.Name.IndexOf("-", 0) == 8 && directoryChild.Name.IndexOf("-", 9) == 13 && directoryChild.Name.IndexOf("-", 14) == 18 || directoryChild.Name.StartsWith("001-"))
                            {
                                // A '/' is appended so the name compares equal to a location URL
                                // stored in that form; apostrophes are doubled for the SQL
                                // literal.
                                strSql = "insert or ignore into Pfad_FS values ('" + directoryChild.Name.ToString().Replace("'", "''") + "/')";
                                SetSQLStatement(strSql);
                            }
                        }
                        // Each row gets the matching folder name, or null when no folder equals
                        // its location.
                        strSql = "update DateiInfo set Pfad_FS = (select P.Pfad_FS from Pfad_FS P where P.Pfad_FS = Pfad_DB)";
                        SetSQLStatement(strSql);
                        // Folders no database location refers to are added as rows with an empty
                        // Pfad_DB.
                        strSql = "insert into DateiInfo select '', Pfad_FS, 0 from Pfad_FS where Pfad_FS not in (select Pfad_DB from DateiInfo)";
                        SetSQLStatement(strSql);
                        // Drops rows that have neither a location nor a folder.
                        strSql = "delete from DateiInfo where Pfad_DB = '' and Pfad_FS is null";
                        SetSQLStatement(strSql);
                        strSql = "drop table Pfad_FS";
                        SetSQLStatement(strSql);
                    }
                    catch (Exception e)
                    {
                        Logging("Error in CreateOrUpdateTableDateiInfo(): " + e.Message.ToString(), "Error", true);
                        m_bError = true;
                        MessageBox.Show(e.Message.ToString() + "\n\n" + "Das Programm wird beendet ...", "Schwerer Fehler!" , MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            #endregion
            
            #region private void FillTableDateiInfo(string strCreate)
                /// <summary>
                /// Rebuilds DateiInfo and then counts the files of every folder that still has no
                /// count, writing counts above 0 back; strCreate is passed on to
                /// CreateOrUpdateTableDateiInfo.
                /// </summary>
                private void FillTableDateiInfo(string strCreate)
                {
                    CreateOrUpdateTableDateiInfo(strCreate);
                    // Both a number below 1 and an empty text count as missing.
                    string strSql = "SELECT Pfad_FS FROM DateiInfo WHERE Pfad_FS is not null and (AnzahlDateien < 1 or  AnzahlDateien = '')";
                    SQLiteCommand sqlite_cmd = new SQLiteCommand(strSql);
                    m_sqLiteConnection.Open();
                    sqlite_cmd.Connection = m_sqLiteConnection;
                    SQLiteDataReader sqlite_datareader = sqlite_cmd.ExecuteReader();
                    
                    ArrayList arrPfad_FS = new ArrayList();
                    while (sqlite_datareader.Read())
                    {
                        arrPfad_FS.Add(sqlite_datareader[0].ToString());
                    }
                    
                    // The reader and connection are closed before the loop because SetSQLStatement
                    // opens the connection itself.
                    sqlite_datareader.Close();
                    m_sqLiteConnection.Close();
                    string strPath = "";
                    for (Int32 i = 0; i < arrPfad_FS.Count; i++)
                    {
                        // Path.Combine joins library and "name/"; Windows accepts the trailing
                        // forward slash.
                        strPath = Path.Combine(m_strLibrary, arrPfad_FS[i].ToString());
                        g_nDateiAnzahl = GetFileCount(strPath);
                        // Empty folders keep count 0 and are counted again on the next rebuild.
                        if (g_nDateiAnzahl > 0)
                        {
                            strSql = "update DateiInfo set AnzahlDateien = " + g_nDateiAnzahl.ToString() + " where Pfad_FS = '" + arrPfad_FS[i].ToString().Replace("'", "''") + "'";
                            SetSQLStatement(strSql);
                        }
                    }
                }

            #endregion
            
            #region private void buttonCheck_Click(object sender, EventArgs e)
                /// <summary>
                /// Consistency check: rebuilds DateiInfo from scratch and lists folders without a
                /// database entry and database entries without a folder in Check.log. When licensed
                /// and confirmed, it backs up the database file, deletes those folders and their
                /// rows and rebuilds the tree. Errors are logged and set m_bError.
                /// </summary>
                private void buttonCheck_Click(object sender, EventArgs e)
                {
                    Cursor.Current = Cursors.WaitCursor;
                    string strSql = "";
                    try
                    { 
                        // Each check starts with an empty Check.log.
                        m_strCheckLogFile = GetLog_Path() + "\\Check.log";
                        if(File.Exists(m_strCheckLogFile))
                        {
                            File.Delete(m_strCheckLogFile);
                        }

                        // "x" recreates the table so every file count is current.
                        FillTableDateiInfo("x");
                        m_sqLiteConnection.Open();
                        // length(Pfad_DB) < 4 covers the empty Pfad_DB of folder-only rows.
                        strSql = "SELECT Pfad_FS from DateiInfo where length(Pfad_DB) < 4 order by 1";
                        SQLiteCommand sqlite_cmd = new SQLiteCommand(strSql);
                        sqlite_cmd.Connection = m_sqLiteConnection;
                        SQLiteDataReader sqlite_datareader = sqlite_cmd.ExecuteReader();
                        
                        int a = 0;
                        while (sqlite_datareader.Read())
                        {
                            // The header is written only before the first row.
                            if (a == 0)
                            {
                                Logging("----------------------------------------------------------------------------------------------------------", "Check", true);
                                Logging("Folgende Pfade unterhalb von \"" + m_strLibrary + "\" sind nicht mehr in der", "Check", true);
                                Logging(" '" + m_strDB3_Name + "' als gültig eingetragen:", "Check", true);
                                Logging("----------------------------------------------------------------------------------------------------------", "Check", true);
                            }
                            Logging((a+1).ToString() + ": " + m_strLibrary + sqlite_datareader[0].ToString(), "Check", true);
                            a++;
                        }
                        sqlite_datareader.Close();
                    
                        // Database locations whose folder is missing, either empty or null.
                        sqlite_cmd.CommandText = "SELECT Pfad_DB from DateiInfo where (Pfad_FS = '' or Pfad_FS is null) order by 1";
                        sqlite_datareader = sqlite_cmd.ExecuteReader();
                        int x = 0;
                        while (sqlite_datareader.Read())
                        {
                            if (x == 0)
                            {
                                // A blank line separates the two lists when both have entries.
                                if (a > 0)
                                {
                                    Logging("", "Check", true);
                                }
                                Logging("----------------------------------------------------------------------------------------------------------", "Check", true);
                                Logging("Folgende Pfade sind in der '" + m_strDB3_Name + "' eingetragen, die es nicht mehr unterhalb von", "Check", true);
                                Logging(" \""+ m_strLibrary + " gibt:", "Check", true);
                                Logging("----------------------------------------------------------------------------------------------------------", "Check", true);
                            }
                            Logging((x+1).ToString() + ": " + m_strLibrary + sqlite_datareader[0].ToString(), "Check", true);
                            x++;
                        }
                    
                        m_sqLiteConnection.Close();
                        SetSQLStatement("VACUUM", false); 
                    
                        // With nothing found, the invalid-entry counter is reset and the empty
                        // Check.log removed.
                        if (a + x == 0)
                        {
                           g_nInvalidItems = 0; // damit der Menü-Eintrag wieder gesperrt wird
                           MessageBox.Show("Es konnten keine Probleme festgestellt werden!", "Konsistenz-Check", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                           if (File.Exists(m_strCheckLogFile))
                           {
                              File.Delete(m_strCheckLogFile);
                           }
                           return;
                        }
                        try
                        {
                            // The log is opened with the desktop's viewer. Where none can be
                            // started, the check still goes on to its message.
                            Process.Start(m_strCheckLogFile);
                        }
                        catch (Exception exOpen)
                        {
                            Logging("Error in buttonCheck_Click(): " + exOpen.Message.ToString(), "Error", true);
                        }
                        string strInfo;
                        // Without a license the check ends after showing the log; nothing is
                        // changed.
                        if (!m_bLicensed)
                        {
                            strInfo  = "Infos zur notwendigen Bereinigung der Datenbank stehen in der " + m_strCheckLogFile + "\n";
                            strInfo += "Bei der Bereinigung würde im Vorfeld automatisch die aktuelle '" + m_strDB3_Name + "' gesichert werden.\n\nMit dem Erwerb des Lizenz-Keys würde diese Funktion freigeschaltet werden.";
                            MessageBox.Show(strInfo, "Konsistenz-Check", MessageBoxButtons.OK, MessageBoxIcon.Question);
                            return;
                        }
                        strInfo  = "Infos zur notwendigen Bereinigung der Datenbank stehen in der " + m_strCheckLogFile + "\n";
                        strInfo += "Die aktuelle '" + m_strDB3_Name + "' wird automatisch gesichert.\n\nDu kannst diesen Vorgang jetzt aber auch abbrechen, ohne dass irgendwas verändert wird.";
                        DialogResult dlgResult = MessageBox.Show(strInfo, "Konsistenz-Check", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                        // Anything but OK leaves the database untouched.
                        if (dlgResult != DialogResult.OK || !m_bLicensed)
                        {
                            return;
                        }
                        Cursor.Current = Cursors.WaitCursor;
                        DateTime dtNow = DateTime.Now;
                        // Backup suffix: year, month and day joined by dots, "_", then hour,
                        // minute and milliseconds.
                        string strNow  = dtNow.Date.Year + "." + dtNow.Date.Month.ToString("00") + "." + dtNow.Date.Day.ToString("00") + "_" + dtNow.Hour.ToString("00") + dtNow.Minute.ToString("00") + dtNow.Millisecond.ToString("000");
                        string strFilePathNameOld = Path.Combine(m_strLibrary, m_strDB3_Name);
                        string strFileExtName     = Path.GetExtension(strFilePathNameOld);
                        // "C:\Lib\Content.db" becomes "C:\Lib\Content_<suffix>.db".
                        string strFilePathNameNew = (strFilePathNameOld.Replace(strFileExtName, "")).ToString() + "_" + strNow + ".db";
                        // Copies without overwrite, so an existing backup of the same name makes
                        // this throw and the catch ends the check.
                        File.Copy(strFilePathNameOld, strFilePathNameNew);
                        Sleep(2); // Dateioperationen brauchen leider Zeit ...
            
                        // Removing the '/' makes Pfad_FS a plain folder name, matching both the
                        // folder path below and DeleteEntry's comparison with the id.
                        strSql = "update DateiInfo set Pfad_FS = Replace(Pfad_FS, '/', '') where (Pfad_DB = '' or Pfad_DB is null)";
                        SetSQLStatement(strSql);
                        strSql = "SELECT Pfad_FS from DateiInfo where (Pfad_DB = '' or Pfad_DB is null) order by 1";
                        sqlite_cmd = new SQLiteCommand(strSql);
                        m_sqLiteConnection.Open();
                        sqlite_cmd.Connection = m_sqLiteConnection;
                        sqlite_datareader = sqlite_cmd.ExecuteReader();
                        while (sqlite_datareader.Read())
                        {
                            // The folder is deleted before DeleteEntry; DeleteEntry's own delete
                            // of the same folder then fails quietly.
                            string strPath = Path.Combine(m_strLibrary, sqlite_datareader[0].ToString());
                            Directory.Delete(strPath, true);
                            // The reader still holds the connection open, so it is handed over;
                            // DeleteEntry then neither opens nor closes it and logs to Check.log.
                            DeleteEntry(null, sqlite_datareader[0].ToString(), m_sqLiteConnection); // aus DB
                        }
                        // and re-select
                        sqlite_datareader.Close();
                        m_sqLiteConnection.Close();
                        // The same cleanup for database entries whose folder is missing; only rows
                        // are deleted here.
                        strSql = "update DateiInfo set Pfad_DB = Replace(Pfad_DB, '/', '') where (Pfad_FS = '' or Pfad_FS is null)";
                        SetSQLStatement(strSql);
                        strSql = "SELECT Pfad_DB from DateiInfo where (Pfad_FS = '' or Pfad_FS is null) order by 1";
                        sqlite_cmd = new SQLiteCommand(strSql);
                        m_sqLiteConnection.Open();
                        sqlite_cmd.Connection = m_sqLiteConnection;
                        sqlite_datareader = sqlite_cmd.ExecuteReader();
                        while (sqlite_datareader.Read())
                        {
                            DeleteEntry(null, sqlite_datareader[0].ToString(), m_sqLiteConnection); // aus DB
                        }
                        sqlite_datareader.Close();
                        m_sqLiteConnection.Close();

                        // New Select starts here
                        g_nInvalidItems = 0; // damit der Menü-Eintrag wieder gesperrt wird
                        // Rebuild the table with fresh counts, then the tree.
                        FillTableDateiInfo("x");
                        GetData();
                        Cursor.Current = Cursors.Default;
                        MessageBox.Show("Die Daten- und Verzeichnisstruktur wurde erfolgreich bereinigt!", "Konsistenz-Check", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    catch (Exception ex)
                    {
                        Cursor.Current = Cursors.Default;
                        // The connection is closed so later methods can open it again.
                        m_sqLiteConnection.Close();
                        Logging("Error in buttonCheck_Click(): " + ex.Message.ToString() + " -> " + strSql, "Error", true);
                        m_bError = true;
                    }
                }
            #endregion

        #endregion

        #region FolderDialog
            /// <summary>
            /// Lets the user choose the transfer folder; on a fixed drive "_PNA-Setup" is appended,
            /// on any other drive the chosen folder is used as it is. The new folder is shown in
            /// the button's tooltip and saved immediately.
            /// </summary>
            private void buttonSetupPath_Click(object sender, EventArgs e)
            {
                // An empty folder is preset to the library's "_PNA-Setup" so the dialog opens
                // there.
                if (m_strTransferDir.Length < 1)
                {
                    m_strTransferDir = Path.Combine(m_strLibrary, "_PNA-Setup");
                }
                folderBrowserDialog.ShowNewFolderButton = false;
                folderBrowserDialog.SelectedPath = m_strTransferDir;
                folderBrowserDialog.Description  = "Liegt das Zielverzeichnis auf einem fixen Laufwerk (PC), wird daran noch '\\_PNA-Setup' angehängt, auf einem Wechsel-Laufwerk nicht.";
                if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                {
                    m_strTransferDir = folderBrowserDialog.SelectedPath.ToString();
                    DriveInfo[] arrDrives = DriveInfo.GetDrives();
                    foreach (DriveInfo d in arrDrives)
                    {
                        // "D:\Setup" on a fixed drive becomes "D:\Setup\_PNA-Setup"; on a
                        // removable drive it stays "D:\Setup".
                        if (folderBrowserDialog.SelectedPath.ToString().StartsWith(d.RootDirectory.ToString()) && d.DriveType == DriveType.Fixed)
                        {
                            m_strTransferDir = Path.Combine(folderBrowserDialog.SelectedPath.ToString(), "_PNA-Setup");
                        }
                    }
                    string strHint = "Hier kann der Ordner angegeben werden, in dem das Setup-Paket zusammengestellt wird. Aktuell wird alles nach \"";
                    strHint += m_strTransferDir + "\" kopiert";
                    toolTip.SetToolTip(buttonSetupPath, strHint);
                    Settings("Set");
                }
            }
        #endregion

        #region Checkbox-Events
            /// <summary>
            /// Stores the backup option; after start-up each change is saved to Settings.xml at
            /// once.
            /// </summary>
            private void checkBoxSicherung_CheckedChanged(object sender, EventArgs e)
            {
                m_bPaketSicherung = checkBoxSicherung.Checked;
                if (!g_bInit)
                {
                    Settings("Set");
                }
            }
            /// <summary>
            /// Stores the logging option; after start-up each change is saved to Settings.xml at
            /// once.
            /// </summary>
            private void checkBoxLogging_CheckedChanged(object sender, EventArgs e)
            {
                m_bLogging = checkBoxLogging.Checked;
                if (!g_bInit)
                {
                    Settings("Set");
                }
            }
            private void Sleep(int nSekunde)
            {
                for (int i = 0; i < 90000000; i++) // mehrere Sekunden sind notwendig
                {
                }
            }
        #endregion
    }
}
