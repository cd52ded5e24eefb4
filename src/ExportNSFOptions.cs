/*
 * Exports the checked folders of a Notes database from a Windows form, doing the work on a
 * background thread. The export click maps the format chosen in the combo box to an internal code
 * in exportFormat and starts CallToChildThread on a new thread. That worker disables the controls
 * through Invoke and opens a PST storage with CreatePST when the code selects it. It then walks
 * NSFFolderList, passes each checked folder to Export_Data, and rolls to a new PST file once the
 * size limit is reached. The storage, its path, the file counter, the size limit and the stop flag
 * live in fields shared by the UI thread and the worker.
 */
using Aspose.Email.Storage.Pst;
using Domino;
using System;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Collections.Generic;
using System.Reflection;
using MailEncoding;

namespace PelteTor
{
    /// <summary>
    /// Export NSF Option class
    /// <para>This class provides export NSF options functionality</para>
    /// </summary>
    public partial class ExportNSFOptions : Form
    {
        #region Fields

        /// <summary>
        /// Internal format code, set from the combo box on each export click; only the code the
        /// first combo label maps to makes CreatePST open a storage and lets the worker roll files
        /// by size.
        /// </summary>
        private string exportFormat;
        private string outputFolder;
        private Mime mimeMessage;
        private System.Threading.Thread exportThread;
        private ThreadStart exportThreadStart;
        /// <summary>
        /// Folder last reached by CreateSubFolderPath; it keeps its value between calls, so it also
        /// backs the returned path when a later walk fails early.
        /// </summary>
        private FolderInfo lastFolder;
        /// <summary>
        /// Number put into split PST file names; CreatePST increments it after each use, so with
        /// split on the first file gets 0, the next 1, and so on.
        /// </summary>
        private int fileCounter;
        private string pstFileName;
        private string pstFilePath;
        /// <summary>
        /// Stop flag read by the worker before each folder: 1 ends the folder loop and takes the
        /// stopped ending, 0 lets it go on.
        /// </summary>
        private int cancelRequested;
        /// <summary>
        /// Split threshold in bytes; the worker sets it to 0 at the start of a PST run and
        /// ComputeSizeLimitBytes fills it on the UI thread, and the size check is skipped while it
        /// is 0 or less.
        /// </summary>
        private long maxSizeBytes;
        /// <summary>
        /// Output path for the folder being exported, rebuilt by the worker just before each
        /// Export_Data call.
        /// </summary>
        private string exportFolderPath;
        private StreamWriter logWriter;
        /// <summary>
        /// Open PST storage for the current output file; CreatePST disposes the previous one before
        /// replacing it, so one storage is held at a time.
        /// </summary>
        private PersonalStorage pstStorage;
        public string demoContenetText;
        public string demoContenetHtml;
        private List<savingLogProgress> progressLog;
        private savingLogProgress currentProgress;
        private System.ComponentModel.IContainer components;
        private TextBox folderPathTextBox;
        private TextBox sizeLimitTextBox;
        private CheckBox splitBySizeCheckBox;
        private GroupBox optionsGroupBox;
        private LinkLabel helpLinkLabel;
        private Button browseButton;
        private Button exportButton;
        private Button cancelButton;
        private ProgressBar exportProgressBar;
        private Label statusLabel;
        private FolderBrowserDialog folderBrowserDialog;
        private LinkLabel linkLabel;
        private ComboBox formatComboBox;
        private Label headerLabel;
        private Label folderLabel;
        private Paravit.FastObjectListView messageList;
        private Paravit.OLVColumn nameColumn;
        private Paravit.OLVColumn fromColumn;
        private Paravit.OLVColumn dateColumn;
        private Label pathLabel;
        private Product product;
        private TreeView folderTree;
        private string softwareName;
        private NotesDatabase notesDatabase;
        private string tempFolder;
        private List<FolderList> folderList;
        private string destinationStore;
        private StreamWriter OutputFile;
        private readonly OptMode fOptMode = new OptMode();

        private class OptMode
        {
            public int fEntriesCount;
        }

        #endregion

        #region Properties

        public Product SelectedProduct
        {
            get { return product; }
            set { product = value; }
        }

        public TreeView treeView
        {
            get { return folderTree; }
            set { folderTree = value; }
        }

        public string SoftwareAs
        {
            get { return softwareName; }
            set { softwareName = value; }
        }

        public NotesDatabase database
        {
            get { return notesDatabase; }
            set { notesDatabase = value; }
        }

        public string tempPath
        {
            get { return tempFolder; }
            set { tempFolder = value; }
        }

        /// <summary>
        /// Folders the worker walks in order; when null nothing is exported, but the worker still
        /// closes the storage and runs its finishing steps.
        /// </summary>
        public List<FolderList> NSFFolderList
        {
            get { return folderList; }
            set { folderList = value; }
        }

        public string DestinationStoreName
        {
            get { return destinationStore; }
            set { destinationStore = value; }
        }

        #endregion

        #region Constructor Functions

        /// <summary>
        /// This function add some necessary values while creating object of class.
        /// </summary>
        public ExportNSFOptions()
        {
            // Starts exportFormat at the same code the third combo label maps to, so the form has
            // a format before any click.
            InitializeComponent();
            exportFormat = StringTable.StringDecoder.Decode(0);
            demoContenetText = StringTable.StringDecoder.Decode(10);
            demoContenetHtml = StringTable.StringDecoder.Decode(196);
        }

        #endregion

        #region Form Events

        /// <summary>
        /// Puts exportFormat back to the constructor's default code.
        /// </summary>
        private void ResetExportType(object sender, EventArgs e)
        {
            exportFormat = StringTable.StringDecoder.Decode(0);
        }

        private void OnExportButtonClick(object sender, EventArgs e)
        {
            try
            {
                // The combo text is matched against fixed labels in turn; text that matches none
                // of them, including an empty selection, gets the same code as the first label.
                String selectedFormat = formatComboBox.Text;
                if (selectedFormat == StringTable.StringDecoder.Decode(344))
                {
                    exportFormat = StringTable.StringDecoder.Decode(370);
                }
                else if (selectedFormat == StringTable.StringDecoder.Decode(380))
                {
                    exportFormat = StringTable.StringDecoder.Decode(408);
                }
                else if (selectedFormat == StringTable.StringDecoder.Decode(420))
                {
                    exportFormat = StringTable.StringDecoder.Decode(0);
                }
                else if (selectedFormat == StringTable.StringDecoder.Decode(446))
                {
                    exportFormat = StringTable.StringDecoder.Decode(472);
                }
                else if (selectedFormat == StringTable.StringDecoder.Decode(482))
                {
                    exportFormat = StringTable.StringDecoder.Decode(510);
                }
                else if (selectedFormat == StringTable.StringDecoder.Decode(520))
                {
                    exportFormat = StringTable.StringDecoder.Decode(548);
                }
                else if (selectedFormat == StringTable.StringDecoder.Decode(560))
                {
                    exportFormat = StringTable.StringDecoder.Decode(590);
                }
                else if (selectedFormat == StringTable.StringDecoder.Decode(600))
                {
                    exportFormat = StringTable.StringDecoder.Decode(626);
                }
                else
                {
                    exportFormat = StringTable.StringDecoder.Decode(370);
                }
                // Cleared before the new worker starts, so a stop left over from an earlier run
                // does not end this one at its first folder.
                cancelRequested = 0;
                // Only the start label on the button launches a worker; any other button text
                // takes the else branch and closes the form.
                if (exportFormat != "" && exportButton.Text == StringTable.StringDecoder.Decode(636))
                {
                    // For any other SoftwareAs value a message is shown first, and since
                    // MessageBox.Show is modal the export starts once it is dismissed.
                    if (SoftwareAs != StringTable.StringDecoder.Decode(662))
                    {
                        System.Windows.Forms.MessageBox.Show(StringTable.StringDecoder.Decode(674));
                    }
                    try
                    {
                        // A previous worker that is still alive is suspended rather than ended, so
                        // at most one worker runs its loop and the old one keeps its state; one
                        // that has ended is left as it is.
                        if (exportThread != null && exportThread.IsAlive)
                        {
                            exportThread.Suspend();
                            exportThreadStart = null;
                        }

                        // Each start gets a fresh ThreadStart and thread, overwriting the fields
                        // that referenced the old ones.
                        exportThreadStart = new ThreadStart(CallToChildThread);
                        exportThread = new System.Threading.Thread(exportThreadStart);
                        exportThread.Start();
                    }
                    catch (Exception ex)
                    { }
                }
                else
                {
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        #endregion

        #region Export PST Function

        /// <summary>
        /// This function closes the .pst file.
        /// </summary>
        private void ClosePstStorage()
        {
            try
            {
                // Disposal errors are ignored; the field keeps pointing at the disposed storage
                // until CreatePST assigns a new one.
                pstStorage.Dispose();
            }
            catch { }
        }

        /// <summary>
        /// This function create the .pst file for user.
        /// </summary>
        public void CreatePST()
        {
            try
            {
                // Does nothing for other format codes, leaving pstStorage as it was.
                if (exportFormat == StringTable.StringDecoder.Decode(370))
                {
                    // The name is a fixed prefix plus the current date text, so two calls that
                    // produce the same date text get the same name and, through the File.Exists
                    // check below, open the same file.
                    pstFileName = StringTable.StringDecoder.Decode(782) + System.DateTime.Now.ToString();
                    if (splitBySizeCheckBox.Checked)
                    {
                        // With split on, the counter goes between two fixed markers; for example,
                        // with fileCounter at 2 the name gets 2 and the counter becomes 3 for the
                        // next file.
                        pstFileName += StringTable.StringDecoder.Decode(798) + fileCounter + StringTable.StringDecoder.Decode(804);
                        fileCounter++;
                    }
                    // Two fixed substrings are removed from the whole name, including any the date
                    // text carries, before it is used as a file and display name.
                    pstFileName = pstFileName.Replace(StringTable.StringDecoder.Decode(810), "");
                    pstFileName = pstFileName.Replace(StringTable.StringDecoder.Decode(816), "");
                    // The full path is the output folder, a separator, the name and a fixed
                    // extension; outputFolder must already hold the chosen folder when this runs.
                    pstFilePath = outputFolder + StringTable.StringDecoder.Decode(822) + pstFileName + StringTable.StringDecoder.Decode(828);
                    // The previous storage is closed first so a rollover does not leave two files
                    // open.
                    if (pstStorage != null)
                    {
                        ClosePstStorage();
                    }

                    if (!System.IO.File.Exists(pstFilePath))
                    {
                        //Create Personal storage
                        pstStorage = PersonalStorage.Create(pstFilePath, FileFormatVersion.Unicode);
                    }
                    else
                    {
                        // An existing file with this name is opened with FromFile rather than
                        // created again.
                        pstStorage = PersonalStorage.FromFile(pstFilePath, true);
                    }

                    // The store takes the file name as its display name, then the default folders
                    // are added to it.
                    if (pstFileName != "")
                    {
                        pstStorage.Store.ChangeDisplayName(pstFileName);
                        // A failure in any of these calls skips the ones after it but keeps the
                        // storage.
                        try
                        {
                            pstStorage.CreatePredefinedFolder(StringTable.StringDecoder.Decode(840), StandardIpmFolder.Appointments);
                            pstStorage.CreatePredefinedFolder(StringTable.StringDecoder.Decode(860), StandardIpmFolder.Contacts);
                            pstStorage.CreatePredefinedFolder(StringTable.StringDecoder.Decode(880), StandardIpmFolder.DeletedItems);
                            pstStorage.CreatePredefinedFolder(StringTable.StringDecoder.Decode(898), StandardIpmFolder.Inbox);
                            pstStorage.CreatePredefinedFolder(StringTable.StringDecoder.Decode(912), StandardIpmFolder.Drafts);
                            pstStorage.CreatePredefinedFolder(StringTable.StringDecoder.Decode(928), StandardIpmFolder.Journal);
                            pstStorage.CreatePredefinedFolder(StringTable.StringDecoder.Decode(952), StandardIpmFolder.Notes);
                        }
                        catch { }
                    }
                }
            }
            catch (Exception)
            {
                // A storage that could not be made is not kept, and the failure goes to the
                // caller, which ends the export.
                pstStorage = null;
                throw;
            }
        }

        #endregion

        #region Calling Child Thread

        /// <summary>
        /// This function call to the Child Thread function.
        /// updete value while exporting.
        /// </summary>
        public void CallToChildThread()
        {
            // The worker runs off the UI thread, so every control change goes through Invoke on
            // that control; the inputs are disabled before the export begins so the options are
            // not edited mid-run.
            this.exportButton.Invoke(new MethodInvoker(DisableStartButton));
            this.splitBySizeCheckBox.Invoke(new MethodInvoker(DisableSplitBySizeCheck));
            this.sizeLimitTextBox.Invoke(new MethodInvoker(DisableSizeLimitBox));
            this.folderPathTextBox.Invoke(new MethodInvoker(DisableOutputFolderBox));
            this.browseButton.Invoke(new MethodInvoker(DisableBrowseButton));
            this.exportButton.Invoke(new MethodInvoker(SetStartButtonToStop));

            // A new progress log is started for each run.
            progressLog = new List<savingLogProgress>();

            pstFileName = "";
            TreeNode folderNode;
            try
            {
                if (exportFormat == StringTable.StringDecoder.Decode(370))
                {
                    // Cleared so no size limit applies until ComputeSizeLimitBytes sets one inside
                    // the loop.
                    maxSizeBytes = 0;
                    if (!splitBySizeCheckBox.Checked)
                    {
                        // Without split, a failure here reaches the outer catch, which shows it
                        // and ends the worker; with split, the inner catch does the same, so in
                        // both cases a failed first file ends the run.
                        CreatePST();
                    }
                    else
                    {
                        try
                        {
                            CreatePST();
                        }
                        catch (Exception ex)
                        {
                            System.Windows.Forms.MessageBox.Show(ex.Message);
                            return;
                        }
                    }
                }
                if (NSFFolderList != null)
                {
                    // Folders go in list order; the stop flag is checked only between folders, so
                    // a stop asked for during Export_Data takes effect after that folder ends.
                    foreach (FolderList folderEntry in NSFFolderList)
                    {
                        if (cancelRequested == 1)
                        {
                            break;
                        }
                        // Three fixed substrings are removed from the stored path before it is
                        // joined to the output folder; two of them are the markers CreatePST puts
                        // around the file counter.
                        string folderPath = folderEntry.folderpath;
                        folderPath = folderPath.Replace(StringTable.StringDecoder.Decode(798), "");
                        folderPath = folderPath.Replace(StringTable.StringDecoder.Decode(804), "");
                        folderPath = folderPath.Replace(StringTable.StringDecoder.Decode(968), "");
                        folderNode = folderEntry.currentNode;
                        // Entries with no tree node, or whose node is unchecked, are skipped.
                        if (folderNode != null)
                        {
                            if (folderNode.Checked)
                            {
                                if (exportFormat == StringTable.StringDecoder.Decode(370))
                                {
                                    try
                                    {
                                        // The limit text is read here on the worker thread, while
                                        // its conversion runs on the UI thread through Invoke. The
                                        // size is checked before each folder, so a file can pass
                                        // the limit by one folder: with a 100 MB limit and a 99 MB
                                        // file, a 30 MB folder still goes into it, and the next
                                        // folder starts a new file.
                                        if (splitBySizeCheckBox.Checked && sizeLimitTextBox.Text != "")
                                        {
                                            this.sizeLimitTextBox.Invoke(new MethodInvoker(ComputeSizeLimitBytes));

                                            if (maxSizeBytes > 0)
                                            {
                                                System.IO.FileInfo info = new System.IO.FileInfo(pstFilePath);
                                                long length = info.Length;
                                                if (length >= maxSizeBytes)
                                                {
                                                    CreatePST();
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    { }

                                    // After a failed size check or rollover, which is ignored
                                    // above, the folder still goes to whatever pstStorage now
                                    // holds; the path is built the same way in both branches, and
                                    // one more fixed substring is removed from it.
                                    exportFolderPath = outputFolder + StringTable.StringDecoder.Decode(822) + folderPath;
                                    exportFolderPath = exportFolderPath.Replace(StringTable.StringDecoder.Decode(974), "");

                                    // exportFolderPath is set just before this call, so the field
                                    // holds this folder's path for the whole call.
                                    Export_Data(folderEntry.foldername);
                                }
                                else
                                {
                                    exportFolderPath = outputFolder + StringTable.StringDecoder.Decode(822) + folderPath;
                                    exportFolderPath = exportFolderPath.Replace(StringTable.StringDecoder.Decode(974), "");

                                    Export_Data(folderEntry.foldername);
                                }
                            }
                        }
                    }
                }
                // The storage is closed only when the loop ends without throwing; an exception
                // skips this and goes to the catches below.
                if (exportFormat == StringTable.StringDecoder.Decode(370))
                {
                    ClosePstStorage();
                }

            }
            catch (ThreadAbortException) { }
            // A failure outside the per-view handlers, such as an output file that cannot be
            // made, is shown and ends the worker, as a failed first file does above.
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
                return;
            }
            // The stop flag picks the ending: a stopped run resets the button and progress bar and
            // then invokes CloseIfStopRequested, while a finished one also shows the status and
            // re-enables each input disabled at the start.
            if (cancelRequested == 1)
            {
                this.exportButton.Invoke(new MethodInvoker(ResetStartButtonText));
                this.exportProgressBar.Invoke(new MethodInvoker(ResetProgressBar));
                System.Windows.Forms.MessageBox.Show(StringTable.StringDecoder.Decode(1028), StringTable.StringDecoder.Decode(1068));

                // The form is closed on the UI thread through Invoke.
                this.Invoke(new MethodInvoker(CloseIfStopRequested));
            }
            else
            {
                this.exportButton.Invoke(new MethodInvoker(ResetStartButtonText));
                this.exportProgressBar.Invoke(new MethodInvoker(ResetProgressBar));
                this.statusLabel.Invoke(new MethodInvoker(ShowStatusMessage));

                // MessageBox.Show is modal, so the controls are re-enabled only after the message
                // is dismissed.
                System.Windows.Forms.MessageBox.Show(StringTable.StringDecoder.Decode(1082), StringTable.StringDecoder.Decode(1144));

                exportButton.Invoke(new MethodInvoker(EnableStartButton));
                splitBySizeCheckBox.Invoke(new MethodInvoker(EnableSplitBySizeCheck));
                sizeLimitTextBox.Invoke(new MethodInvoker(EnableSizeLimitBox));
                folderPathTextBox.Invoke(new MethodInvoker(EnableOutputFolderBox));
                browseButton.Invoke(new MethodInvoker(EnableBrowseButton));
                exportProgressBar.Invoke(new MethodInvoker(ResetProgressBar));
                // A stop confirmed after the check above, or a close asked for while the worker
                // finished, closes the form now.
                this.Invoke(new MethodInvoker(CloseIfStopRequested));
            }
        }

        #endregion

        /// <summary>
        /// Finds or builds a chain of PST folders for a path and gives each added folder a
        /// container class. A folder value matching either name of one of five pairs is replaced by
        /// that pair's class; any other non-empty value is used as passed.
        /// </summary>
        private string AddPstFolder(string path, string folder)
        {
            path = path.Replace(StringTable.StringDecoder.Decode(968), "");
            path = path.Replace(StringTable.StringDecoder.Decode(798), "");
            path = path.Replace(StringTable.StringDecoder.Decode(804), "");
            // Split uses the platform directory separator, so on Windows a path like A\B\C gives
            // the segments A, B and C, walked from the root down.
            string[] segments = path.Split(Path.DirectorySeparatorChar);

            if (folder == StringTable.StringDecoder.Decode(1162) || folder == StringTable.StringDecoder.Decode(1188))
            {
                folder = StringTable.StringDecoder.Decode(1208);
            }
            else if (folder == StringTable.StringDecoder.Decode(1242) || folder == StringTable.StringDecoder.Decode(1262))
            {
                folder = StringTable.StringDecoder.Decode(1280);
            }
            else if (folder == StringTable.StringDecoder.Decode(1308) || folder == StringTable.StringDecoder.Decode(1320))
            {
                folder = StringTable.StringDecoder.Decode(1332);
            }
            else if (folder == StringTable.StringDecoder.Decode(1352) || folder == StringTable.StringDecoder.Decode(1366))
            {
                folder = StringTable.StringDecoder.Decode(1378);
            }
            else if (folder == StringTable.StringDecoder.Decode(1410) || folder == StringTable.StringDecoder.Decode(1428))
            {
                folder = StringTable.StringDecoder.Decode(1446);
            }

            // The root is read before the null check inside the loop, so pstStorage must be open
            // when this is called.
            FolderInfo currentFolder = pstStorage.RootFolder;
            foreach (string segment in segments)
            {
                // folderName is computed but the lookup and the add below use segment; since the
                // same substrings were removed from the whole path before splitting, both hold the
                // same text.
                string folderName = segment.Replace(StringTable.StringDecoder.Decode(968), "");
                folderName = folderName.Replace(StringTable.StringDecoder.Decode(798), "");
                folderName = folderName.Replace(StringTable.StringDecoder.Decode(804), "");
                if (pstStorage != null)
                {
                    try
                    {
                        IEnumerable<FolderInfo> subfolders = currentFolder.EnumerateFolders();
                        bool found = false;
                        // There is no break, so when several children share the name, the last one
                        // found becomes the current folder.
                        foreach (FolderInfo subfolder in subfolders)
                        {
                            if (subfolder.DisplayName == segment)
                            {
                                found = true;
                                currentFolder = subfolder;
                            }
                        }
                        if (found == false)
                        {
                            // When no class was given, the first missing segment picks one by
                            // comparing against the names CreatePST gives its default folders,
                            // with a fallback for all others. Once set, folder is no longer empty,
                            // so with segments P and Q both missing, Q is added with the class
                            // chosen for P.
                            if (folder == "")
                            {
                                if (segment == StringTable.StringDecoder.Decode(898))
                                {
                                    folder = StringTable.StringDecoder.Decode(1472);
                                }
                                else if (segment == StringTable.StringDecoder.Decode(860))
                                {
                                    folder = StringTable.StringDecoder.Decode(1446);
                                }
                                else if (segment == StringTable.StringDecoder.Decode(840))
                                {
                                    folder = StringTable.StringDecoder.Decode(1208);
                                }
                                else if (segment == StringTable.StringDecoder.Decode(880))
                                {
                                    folder = StringTable.StringDecoder.Decode(1280);
                                }
                                else if (segment == StringTable.StringDecoder.Decode(1352))
                                {
                                    folder = StringTable.StringDecoder.Decode(1378);
                                }
                                else if (segment == StringTable.StringDecoder.Decode(1492))
                                {
                                    folder = StringTable.StringDecoder.Decode(1332);
                                }
                                else
                                {
                                    folder = StringTable.StringDecoder.Decode(1472);
                                }
                            }

                            // The added folder becomes the parent of the next segment; if the add
                            // throws, the catch keeps the current folder and the next segment goes
                            // under it.
                            currentFolder = currentFolder.AddSubFolder(segment, folder);
                        }
                    }
                    catch { }
                }
            }
            // The full path returned is the root's, not that of the last folder reached.
            return pstStorage.RootFolder.RetrieveFullPath();
        }

        /// <summary>
        /// Walks the path's segments from the PST root the way AddPstFolder does, but matches each
        /// child's display name against the segment with three fixed substrings removed, adds
        /// missing folders with no container class, and returns the full path of the last folder
        /// reached.
        /// </summary>
        private string CreateSubFolderPath(string path)
        {
            try
            {
                string[] segments = path.Split(Path.DirectorySeparatorChar);

                //For the first root folder
                FolderInfo currentFolder = pstStorage.RootFolder;

                foreach (string segment in segments)
                {
                    string folderName = segment.Replace(StringTable.StringDecoder.Decode(968), "");
                    folderName = folderName.Replace(StringTable.StringDecoder.Decode(798), "");
                    folderName = folderName.Replace(StringTable.StringDecoder.Decode(804), "");
                    if (pstStorage != null)
                    {
                        try
                        {
                            IEnumerable<FolderInfo> subfolders = currentFolder.EnumerateFolders();
                            bool found = false;
                            foreach (FolderInfo subfolder in subfolders)
                            {
                                // Without a break, the last child with a matching name wins, as in
                                // AddPstFolder.
                                if (subfolder.DisplayName == folderName)
                                {
                                    found = true;
                                    currentFolder = subfolder;
                                }
                            }
                            if (found == false)
                            {
                                // On a failed add, the current folder is kept and later segments
                                // are added under it.
                                currentFolder = currentFolder.AddSubFolder(folderName);
                            }
                        }
                        catch
                        {
                        }
                    }
                }

                // Kept in a field, so a walk that throws before reaching this point returns the
                // path stored by an earlier call; if none was ever stored, the read in the return
                // throws to the caller.
                lastFolder = currentFolder;
            }
            catch { }
            return lastFolder.RetrieveFullPath();
        }
    }
}
