using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Paravit;

namespace PelteTor
{
    public partial class PelteTor : Form
    {
        private IContainer components;
        private MenuStrip mainMenu;
        private ToolStripMenuItem fileMenu;
        private ToolStripMenuItem openDatabaseMenuItem;
        private ToolStripMenuItem openFolderMenuItem;
        private ToolStripMenuItem openNotesFolderMenuItem;
        private ToolStripMenuItem convertMenuItem;
        private ToolStripComboBox categoryComboBox;
        private TreeView folderTree;
        private FastObjectListView messageListView;
        private OLVColumn fromColumn;
        private OLVColumn toColumn;
        private OLVColumn subjectColumn;
        private OLVColumn dateColumn;
        private OLVColumn attachmentColumn;
        private Panel statusPanel;
        private Label statusLabel;
        private Label progressLabel;
        private ProgressBar progressBar;
        private BackgroundWorker backgroundWorker;

        private Domino.NotesSession notesSession;
        private Domino.NotesDatabase notesDatabase;
        private FolderList currentFolder;
        private string databaseFileName;
        private string currentFolderName;
        private List<FolderList> folderEntries = new List<FolderList>();
        private List<clsFolderList> fileSystemEntries = new List<clsFolderList>();
        private List<FolderList> generalFolders = new List<FolderList>();
        private List<FolderList> inboxFolders = new List<FolderList>();
        private List<FolderList> draftFolders = new List<FolderList>();
        private List<FolderList> deletedFolders = new List<FolderList>();
        private List<FolderList> sentFolders = new List<FolderList>();
        private List<FolderList> outboxFolders = new List<FolderList>();
        private List<MailLinkList> mailLinks = new List<MailLinkList>();
        private bool cancelRequested;
        private string singleDirectory;
        private string selectedSource;
        private string primaryDirectory;
        private string alternateDirectory;
        private string outputDirectory;
        private Product productInfo;
        private clsFolderList rootFolders;
        private List<MailEncoding.Mime> mimeMessages = new List<MailEncoding.Mime>();
        private List<clsMessageHeader> messageHeaders = new List<clsMessageHeader>();
        private List<ExMailHeaderClass> tempMessageHeaderList;
        private List<Aspose.Email.Mapi.MapiMessage> mapiMessages;
        private DoWorkEventHandler folderWork;
        private System.Threading.Thread loadThread;

        public PelteTor()
        {
            InitializeComponent();
            productInfo = new Product();
            productInfo.pd_title = Text;
            outputDirectory = Path.Combine(Path.GetTempPath(), "PelteTor") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(outputDirectory);
        }

        private void InitializeComponent()
        {
            components = new Container();
            mainMenu = new MenuStrip();
            fileMenu = new ToolStripMenuItem();
            openDatabaseMenuItem = new ToolStripMenuItem();
            openFolderMenuItem = new ToolStripMenuItem();
            openNotesFolderMenuItem = new ToolStripMenuItem();
            convertMenuItem = new ToolStripMenuItem();
            categoryComboBox = new ToolStripComboBox();
            folderTree = new TreeView();
            messageListView = new FastObjectListView();
            fromColumn = new OLVColumn();
            toColumn = new OLVColumn();
            subjectColumn = new OLVColumn();
            dateColumn = new OLVColumn();
            attachmentColumn = new OLVColumn();
            statusPanel = new Panel();
            statusLabel = new Label();
            progressLabel = new Label();
            progressBar = new ProgressBar();
            backgroundWorker = new BackgroundWorker();
            mainMenu.SuspendLayout();
            statusPanel.SuspendLayout();
            SuspendLayout();
            mainMenu.Items.AddRange(new ToolStripItem[] { fileMenu, convertMenuItem, categoryComboBox });
            mainMenu.Name = "mainMenu";
            fileMenu.DropDownItems.AddRange(new ToolStripItem[] { openDatabaseMenuItem, openFolderMenuItem, openNotesFolderMenuItem });
            fileMenu.Text = "&File";
            openDatabaseMenuItem.Text = "Open mail &database...";
            openDatabaseMenuItem.Click += OnOpenDatabaseClicked;
            openFolderMenuItem.Text = "Open &folder...";
            openFolderMenuItem.Click += OnOpenFolderClicked;
            openNotesFolderMenuItem.Text = "Open folder of &messages...";
            openNotesFolderMenuItem.Click += OnOpenNotesFolderClicked;
            convertMenuItem.Text = "&Convert...";
            convertMenuItem.Click += OnConvertClicked;
            categoryComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            categoryComboBox.Items.AddRange(new object[]
            {
                StringTable.StringDecoder.Decode(25370), StringTable.StringDecoder.Decode(1428),
                StringTable.StringDecoder.Decode(1188), StringTable.StringDecoder.Decode(25526),
                StringTable.StringDecoder.Decode(1320), StringTable.StringDecoder.Decode(1262)
            });
            categoryComboBox.SelectedIndexChanged += OnCategorySelected;
            folderTree.CheckBoxes = true;
            folderTree.Dock = DockStyle.Left;
            folderTree.HideSelection = false;
            folderTree.Name = "folderTree";
            folderTree.PathSeparator = Path.DirectorySeparatorChar.ToString();
            folderTree.Width = 260;
            folderTree.AfterSelect += OnFolderSelected;
            folderTree.AfterSelect += OnFileFolderSelected;
            fromColumn.AspectName = "szFrom";
            fromColumn.Text = "From";
            fromColumn.Width = 160;
            toColumn.AspectName = "szTo";
            toColumn.Text = "To";
            toColumn.Width = 160;
            subjectColumn.AspectName = "szSubject";
            subjectColumn.Text = "Subject";
            subjectColumn.Width = 220;
            dateColumn.AspectName = "szDate";
            dateColumn.Text = "Date";
            dateColumn.Width = 140;
            attachmentColumn.AspectName = "szATTSTAT";
            attachmentColumn.Text = "Attachments";
            attachmentColumn.Width = 160;
            messageListView.AllColumns.AddRange(new OLVColumn[] { fromColumn, toColumn, subjectColumn, dateColumn, attachmentColumn });
            messageListView.Columns.AddRange(new ColumnHeader[] { fromColumn, toColumn, subjectColumn, dateColumn, attachmentColumn });
            messageListView.Dock = DockStyle.Fill;
            messageListView.FullRowSelect = true;
            messageListView.Name = "messageListView";
            messageListView.View = View.Details;
            messageListView.VirtualMode = true;
            statusPanel.Controls.Add(statusLabel);
            statusPanel.Controls.Add(progressLabel);
            statusPanel.Controls.Add(progressBar);
            statusPanel.Dock = DockStyle.Bottom;
            statusPanel.Height = 26;
            statusLabel.AutoEllipsis = true;
            statusLabel.Dock = DockStyle.Fill;
            statusLabel.Name = "statusLabel";
            statusLabel.TextAlign = ContentAlignment.MiddleLeft;
            progressLabel.Dock = DockStyle.Right;
            progressLabel.Name = "progressLabel";
            progressLabel.Width = 8;
            progressBar.Dock = DockStyle.Right;
            progressBar.Maximum = 100;
            progressBar.Name = "progressBar";
            progressBar.Width = 200;
            ClientSize = new Size(1000, 600);
            Controls.Add(messageListView);
            Controls.Add(folderTree);
            Controls.Add(statusPanel);
            Controls.Add(mainMenu);
            MainMenuStrip = mainMenu;
            Name = "PelteTor";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "PelteTor";
            mainMenu.ResumeLayout(false);
            mainMenu.PerformLayout();
            statusPanel.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void OnOpenDatabaseClicked(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    OpenDatabase(dialog.FileName);
                }
            }
        }

        /// <summary>
        /// Starts a new tree whose root is the database's file name and loads the views into it
        /// off the UI thread.
        /// </summary>
        private void OpenDatabase(string filepath)
        {
            folderWork = null;
            folderEntries.Clear();
            folderTree.Nodes.Clear();
            messageListView.ClearObjects();
            databaseFileName = Path.GetFileName(filepath);
            TreeNode root = folderTree.Nodes.Add(databaseFileName);
            RunInBackground(delegate { LoadNotesViews(filepath, root); });
        }

        private void OnOpenFolderClicked(object sender, EventArgs e)
        {
            string path = ChooseFolder();
            if (path != null)
            {
                OpenFolder(path, false);
            }
        }

        private void OnOpenNotesFolderClicked(object sender, EventArgs e)
        {
            string path = ChooseFolder();
            if (path != null)
            {
                OpenFolder(path, true);
            }
        }

        private string ChooseFolder()
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                return dialog.ShowDialog(this) == DialogResult.OK ? dialog.SelectedPath : null;
            }
        }

        /// <summary>
        /// Shows the folder's tree; selecting one of its folders then lists the messages in it.
        /// </summary>
        private void OpenFolder(string path, bool notesFolders)
        {
            notesDatabase = null;
            folderEntries.Clear();
            fileSystemEntries.Clear();
            messageListView.ClearObjects();
            folderWork = LoadFoldersWork;
            if (notesFolders)
            {
                alternateDirectory = path;
                RunInBackground(delegate { RefreshNotesTree(path); });
            }
            else
            {
                singleDirectory = path;
                RunInBackground(delegate { RefreshFileSystemTree(path); });
            }
        }

        private void RunInBackground(System.Threading.ThreadStart work)
        {
            loadThread = new System.Threading.Thread(work);
            loadThread.IsBackground = true;
            loadThread.Start();
        }

        private void LoadViewWork(object sender, DoWorkEventArgs e)
        {
            LoadViewMessages(currentFolderName);
        }

        private void OnFileFolderSelected(object sender, TreeViewEventArgs e)
        {
            if (folderWork == null || backgroundWorker.IsBusy)
            {
                return;
            }
            rootFolders = fileSystemEntries.Find(entry => entry.TreeNode == e.Node);
            if (rootFolders != null)
            {
                messageListView.ClearObjects();
                mimeMessages = new List<MailEncoding.Mime>();
                messageHeaders = new List<clsMessageHeader>();
                backgroundWorker = new BackgroundWorker();
                backgroundWorker.DoWork += folderWork;
                backgroundWorker.RunWorkerAsync();
            }
        }

        private void OnCategorySelected(object sender, EventArgs e)
        {
            BuildFolderNodes((string)categoryComboBox.SelectedItem, folderTree);
        }

        private void OnConvertClicked(object sender, EventArgs e)
        {
            using (ExportNSFOptions options = CreateConvertDialog())
            {
                options.ShowDialog(this);
            }
        }

        /// <summary>
        /// The convert dialog, handed the views found, the open database and the unlicensed edition.
        /// </summary>
        private ExportNSFOptions CreateConvertDialog()
        {
            ExportNSFOptions options = new ExportNSFOptions();
            options.NSFFolderList = folderEntries;
            options.database = notesDatabase;
            options.treeView = folderTree;
            options.tempPath = outputDirectory;
            options.DestinationStoreName = databaseFileName;
            options.SelectedProduct = productInfo;
            options.SoftwareAs = StringTable.StringDecoder.Decode(3294);
            return options;
        }
    }
}
