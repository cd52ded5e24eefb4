/*
 * Builds the folder tree shown in folderTree, either from the views of a Notes database or from a
 * directory tree on disk. LoadNotesViews opens the database, sorts each view into a FolderList
 * with a type and a path, and collects these in folderEntries. It then turns each path into nodes
 * through BuildNodePath. On the directory side, RefreshFileSystemTree or RefreshNotesTree clears
 * the tree, adds one root node for a configured directory, fills it through the Populate methods
 * and records nodes in fileSystemEntries. These methods may run off the UI thread, so each change
 * to the tree, progress bar or status label goes through Invoke when InvokeRequired is true and
 * runs directly otherwise.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;
using System.Net.Mail;
using Aspose.Email.Mapi;
using Domino;

namespace PelteTor
{
    public partial class PelteTor : Form
    {
        /// <summary>
        /// Returns true when the lowercased folder name contains any of the decoded strings as a
        /// substring, stopping at the first match, and false when none matches. Only the folder
        /// name is lowercased, so each decoded string is compared exactly as Decode returns it.
        /// </summary>
        bool IsExcludedFolder(string folderName)
        {
            int[] excludedKeys =
            {
                23028, 23082, 23116, 23138, 23216, 23256, 23298, 23346, 23392, 23418,
                23446, 23466, 23486, 23508, 23530, 23544, 23558, 23572, 23588, 23604,
                23624, 23644, 23668, 23704, 23724, 23754, 23770, 23780, 23804, 23832,
                23848, 23724, 23878, 23894, 23924, 23936, 23956, 23986, 24000, 24028,
                24044, 24066, 24100, 24134, 24160, 24184, 24200, 24224, 24278, 24298,
                24324, 24364, 24392, 24430, 24472, 24504, 24542, 24572, 24596
            };
            foreach (int key in excludedKeys)
            {
                // Decode runs again for every key on every call, and the name is lowercased again
                // on each pass through the loop.
                if (folderName.ToLower().Contains(StringTable.StringDecoder.Decode(key)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads each view of the Notes database at filepath, skips excluded ones and stores the
        /// rest in folderEntries with a type and a folderpath. That path decides where the view's
        /// node lands. It then builds the nodes from folderEntries and finally sorts and expands
        /// the whole tree.
        /// </summary>
        void LoadNotesViews(string filepath, TreeNode parentNode)
        {
            try
            {
                // The session and database are stored in the notesSession and notesDatabase
                // fields, so they stay available after this method returns.
                notesSession = new NotesSession();
                notesSession.Initialize("");
                notesSession.ConvertMime = false;
                notesDatabase = notesSession.GetDatabase("", filepath, false);
                // When the database comes back null, no views are read, but the node-building loop
                // below still runs over whatever folderEntries already holds.
                if (notesDatabase != null)
                {
                    int progressValue = 0;
                    object[] views = notesDatabase.Views as object[];
                    foreach (object view in views)
                    {
                        // progressValue cycles through 0 to 99 as views are read. Views 1 to 99
                        // show 1 to 99, the 100th wraps to 0, and the 101st shows 1 again, so the
                        // bar never goes past 99 on large databases.
                        progressValue = progressValue + 1;
                        if (progressValue > 99)
                        {
                            progressValue = 0;
                        }
                        if (this.folderTree.InvokeRequired)
                        {
                            this.folderTree.Invoke((MethodInvoker)delegate
                            {
                                this.progressBar.Value = progressValue;
                            });
                        }
                        else
                        {
                            this.progressBar.Value = progressValue;
                        }

                        // Each view has its own try, so one bad view shows its error and the loop
                        // moves on to the next view.
                        try
                        {
                            NotesView notesView = view as NotesView;
                            currentFolderName = notesView.Name.ToString();
                            // A new FolderList is made for every view. Each entry added to
                            // folderEntries is therefore a separate object, even though
                            // currentFolder is a shared field.
                            currentFolder = new FolderList();
                            var aliasName = notesView.Aliases;
                            currentFolder.foldername = notesView.Name.ToString();
                            currentFolder.record = notesView.EntryCount;
                            if (this.folderTree.InvokeRequired)
                            {
                                this.folderTree.Invoke((MethodInvoker)delegate
                                {
                                    this.progressBar.Value = progressValue;
                                    statusLabel.Text = "Scanning" + " " + currentFolder.foldername + " " + "Folder";
                                });
                            }
                            else
                            {
                                this.progressBar.Value = progressValue;
                                statusLabel.Text = "Scanning" + " " + currentFolder.foldername + " " + "Folder";
                            }
                            // Excluded names are dropped. Names containing the decoded marker are
                            // typed "Mail" when they are standard names, and otherwise "Mail
                            // including Subfolders" under an "Inbox\" prefix. Other standard names
                            // are "Mail". All remaining names get the type and path prefix decoded
                            // from keys 25002 and 25018.
                            if (!IsExcludedFolder(currentFolderName))
                            {
                                if (currentFolderName.Contains(StringTable.StringDecoder.Decode(798)))
                                {
                                    if (IsStandardFolderName(currentFolderName))
                                    {
                                        currentFolder.folderpath = currentFolderName;
                                        currentFolder.type = "Mail";
                                        folderEntries.Add(currentFolder);
                                    }
                                    else
                                    {
                                        currentFolder.type = "Mail including Subfolders";
                                        // The stored folderpath becomes "Inbox\" followed by the
                                        // view name, and currentFolderName is changed to match, so
                                        // the path now contains a backslash.
                                        currentFolderName = "Inbox\\" + currentFolderName;
                                        currentFolder.folderpath = currentFolderName;
                                        folderEntries.Add(currentFolder);
                                    }
                                }
                                else if (IsStandardFolderName(currentFolderName))
                                {
                                    currentFolder.folderpath = currentFolderName;
                                    currentFolder.type = "Mail";
                                    folderEntries.Add(currentFolder);
                                }
                                else
                                {
                                    // Both the type and the path prefix for views that are neither
                                    // excluded, marked nor standard come from the string table.
                                    currentFolder.type = StringTable.StringDecoder.Decode(25002);
                                    currentFolderName = StringTable.StringDecoder.Decode(25018) + currentFolderName;
                                    currentFolder.folderpath = currentFolderName;
                                    folderEntries.Add(currentFolder);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    }
                }
                else
                {
                    MessageBox.Show("Could not find mail file");
                }

                // folderEntries is not cleared here, so entries from any earlier load are built
                // into the tree again along with the new ones.
                foreach (FolderList folderEntry in folderEntries)
                {
                    string displayPath = folderEntry.folderpath;
                    // The marker, "Chat" and "UserPreferences" are removed wherever they occur in
                    // the stored path, not only as whole segments, before the tree is built. Only
                    // the display path changes; folderEntry keeps its original folderpath.
                    displayPath = displayPath.Replace(StringTable.StringDecoder.Decode(798), "");
                    displayPath = displayPath.Replace("Chat", "");
                    displayPath = displayPath.Replace("UserPreferences", "");
                    // Only paths that contain a backslash also have the decoded string for key
                    // 25126 removed. Both branches then hand the path to BuildNodePath with a
                    // backslash as the separator.
                    if (displayPath.IndexOf("\\") != -1)
                    {
                        displayPath = displayPath.Replace(StringTable.StringDecoder.Decode(25126), "");
                        BuildNodePath(folderTree, displayPath, '\\', folderEntry);
                    }
                    else
                    {
                        BuildNodePath(folderTree, displayPath, '\\', folderEntry);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure outside the per-view try, such as creating the session or opening
                // the database, ends the whole load with one message titled with
                // productInfo.pd_title.
                MessageBox.Show(ex.Message, productInfo.pd_title);
            }
            // Sorting and expanding sit outside the try, so they run even after a failed load and
            // show whatever nodes were added before it.
            if (this.folderTree.InvokeRequired)
            {
                this.folderTree.Invoke((MethodInvoker)delegate
                {
                    folderTree.Sort();
                    folderTree.ExpandAll();
                });
            }
            else
            {
                folderTree.Sort();
                folderTree.ExpandAll();
            }
        }

        /// <summary>
        /// Compares the whole name with each decoded string using exact, case-sensitive equality
        /// and returns true on the first equal one. Unlike IsExcludedFolder, a partial match does
        /// not count.
        /// </summary>
        bool IsStandardFolderName(string name)
        {
            int[] standardKeys = { 24682, 24704, 24730, 24756, 24782, 24802, 24822, 24850, 24866, 24890, 24908, 1506 };
            foreach (int key in standardKeys)
            {
                if (name == StringTable.StringDecoder.Decode(key))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Clears the tree and rebuilds it from singleDirectory through LoadFileSystemRoot. Only
        /// the Clear is marshaled here; LoadFileSystemRoot runs on the calling thread and marshals
        /// its own tree changes.
        /// </summary>
        void RefreshFileSystemTree(string filepath)
        {
            try
            {
                if (this.folderTree.InvokeRequired)
                {
                    this.folderTree.Invoke((MethodInvoker)delegate
                    {
                        folderTree.Nodes.Clear();
                    });
                }
                else
                {
                    folderTree.Nodes.Clear();
                    folderTree.Enabled = true;
                }
                LoadFileSystemRoot();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        void LoadFileSystemRoot()
        {
            TreeNode rootNode = null;
            // If the directory does not exist, no root node is added and rootNode stays null. The null
            // checks below then skip the expand.
            if (Directory.Exists(singleDirectory))
            {
                if (this.folderTree.InvokeRequired)
                {
                    this.folderTree.Invoke((MethodInvoker)delegate
                    {
                        // rootNode is assigned inside the delegate. Invoke is synchronous, so rootNode is
                        // set before PopulateFileSystemNode reads it.
                        rootNode = folderTree.Nodes.Add(singleDirectory);
                    });
                }
                else
                {
                    rootNode = folderTree.Nodes.Add(singleDirectory);
                }

                try
                {
                    // The license is applied before every population. An exception from either
                    // call is shown in a message box, and the progress reset and expand below
                    // still run afterwards.
                    ApplyAsposeLicense();
                    PopulateFileSystemNode(singleDirectory, rootNode);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }

            // The progress bar is reset to 0 whether or not the directory existed or the load
            // succeeded.
            if (this.folderTree.InvokeRequired)
            {
                this.folderTree.Invoke((MethodInvoker)delegate
                {
                    progressBar.Value = 0;
                    if (rootNode != null)
                    {
                        rootNode.Expand();
                    }
                });
            }
            else
            {
                progressBar.Value = 0;
                if (rootNode != null)
                {
                    rootNode.Expand();
                }
            }
        }
        /// <summary>
        /// Records the root node in fileSystemEntries, fills its children, and then selects and
        /// expands it. Any exception is shown in a message box.
        /// </summary>
        void PopulateFileSystemNode(string directoryValue, TreeNode parentNode)
        {
            clsFolderList rootEntry;
            try
            {
                rootEntry = new clsFolderList();
                rootEntry.TreeNode = parentNode;
                // The root's entry is added to fileSystemEntries before PopulateFolderTreeView
                // fills its children. Each call adds one more entry, since the list is not cleared
                // here.
                fileSystemEntries.Add(rootEntry);
                // Recursively populate the sub-directories.
                PopulateFolderTreeView(directoryValue, parentNode);

                // The marshaled branch also colours the selected root light blue, while the direct
                // branch only expands and selects it.
                if (this.folderTree.InvokeRequired)
                {
                    this.folderTree.Invoke((MethodInvoker)delegate
                    {
                        if (parentNode != null)
                        {
                            parentNode.Expand();
                            folderTree.SelectedNode = parentNode;
                            folderTree.SelectedNode.BackColor = Color.LightBlue;
                        }
                    });

                }
                else if (parentNode != null)
                {
                    parentNode.Expand();
                    folderTree.SelectedNode = parentNode;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Follows the same flow as RefreshFileSystemTree, but the root comes from
        /// LoadDirectoryRoots and is filled by EMLPopulateFolderTreeView.
        /// </summary>
        void RefreshNotesTree(string filepath)
        {
            try
            {
                if (this.folderTree.InvokeRequired)
                {
                    this.folderTree.Invoke((MethodInvoker)delegate
                    {
                        folderTree.Nodes.Clear();
                    });
                }
                else
                {
                    folderTree.Nodes.Clear();
                    folderTree.Enabled = true;
                }
                LoadDirectoryRoots();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Chooses primaryDirectory when selectedSource equals the string decoded from key 20420,
        /// and alternateDirectory otherwise. Apart from that choice, both branches add the root,
        /// apply the license, populate, reset progress and expand in the same way. If the chosen
        /// directory does not exist, rootNode stays null and only the progress reset happens.
        /// </summary>
        void LoadDirectoryRoots()
        {
            TreeNode rootNode = null;
            if (selectedSource == StringTable.StringDecoder.Decode(20420))
            {
                if (Directory.Exists(primaryDirectory))
                {
                    if (this.folderTree.InvokeRequired)
                    {
                        this.folderTree.Invoke((MethodInvoker)delegate
                        {
                            rootNode = folderTree.Nodes.Add(primaryDirectory);
                        });
                    }
                    else
                    {
                        rootNode = folderTree.Nodes.Add(primaryDirectory);
                    }

                    try
                    {
                        ApplyAsposeLicense();
                        PopulateDirectoryNode(primaryDirectory, rootNode);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }

                if (this.folderTree.InvokeRequired)
                {
                    this.folderTree.Invoke((MethodInvoker)delegate
                    {
                        progressBar.Value = 0;
                        if (rootNode != null)
                        {
                            rootNode.Expand();
                        }
                    });
                }
                else
                {
                    progressBar.Value = 0;
                    if (rootNode != null)
                    {
                        rootNode.Expand();
                    }
                }
            }
            else
            {
                if (Directory.Exists(alternateDirectory))
                {
                    if (this.folderTree.InvokeRequired)
                    {
                        this.folderTree.Invoke((MethodInvoker)delegate
                        {
                            rootNode = folderTree.Nodes.Add(alternateDirectory);
                        });
                    }
                    else
                    {
                        rootNode = folderTree.Nodes.Add(alternateDirectory);
                    }

                    try
                    {
                        ApplyAsposeLicense();
                        PopulateDirectoryNode(alternateDirectory, rootNode);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }

                if (this.folderTree.InvokeRequired)
                {
                    this.folderTree.Invoke((MethodInvoker)delegate
                    {
                        progressBar.Value = 0;
                        if (rootNode != null)
                        {
                            rootNode.Expand();
                        }
                    });
                }
                else
                {
                    progressBar.Value = 0;
                    if (rootNode != null)
                    {
                        rootNode.Expand();
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors PopulateFileSystemNode: it records the root in fileSystemEntries, fills its
        /// subtree with EMLPopulateFolderTreeView, then expands and selects the root. Exceptions
        /// that escape the top-level walk, other than UnauthorizedAccessException, end here in a
        /// message box.
        /// </summary>
        void PopulateDirectoryNode(string directoryValue, TreeNode parentNode)
        {
            clsFolderList rootEntry;
            try
            {
                rootEntry = new clsFolderList();
                rootEntry.TreeNode = parentNode;
                fileSystemEntries.Add(rootEntry);
                // Recursively populate the sub-directories.
                EMLPopulateFolderTreeView(directoryValue, parentNode);

                if (this.folderTree.InvokeRequired)
                {
                    this.folderTree.Invoke((MethodInvoker)delegate
                    {
                        if (parentNode != null)
                        {
                            parentNode.Expand();
                            folderTree.SelectedNode = parentNode;
                            folderTree.SelectedNode.BackColor = Color.LightBlue;
                        }
                    });

                }
                else if (parentNode != null)
                {
                    parentNode.Expand();
                    folderTree.SelectedNode = parentNode;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Adds one node per subdirectory, recursing depth-first. Every node is also recorded in
        /// fileSystemEntries, including nodes created for directories that later fail.
        /// </summary>
        public void EMLPopulateFolderTreeView(string directoryValue, TreeNode parentNode)
        {

            try
            {
                string[] subDirs;
                // GetDirectories lists only the direct children, and depth comes from the
                // recursive call below. An UnauthorizedAccessException here is caught at the end
                // of this method. Other exceptions go to the caller: PopulateDirectoryNode at the
                // top level, or the empty catch in a recursive call.
                subDirs = System.IO.Directory.GetDirectories(directoryValue);
                // With no subdirectories nothing is added, so the node stays a leaf.
                if (subDirs.Length != 0)
                {
                    foreach (string subDir in subDirs)
                    {
                        // Takes the last part of the path as the node label. For example,
                        // "C:\Mail\Inbox" gives "Inbox".
                        string directoryName = Path.GetFileName(subDir);

                        try
                        {
                            //Create the node
                            TreeNode folderNode = new TreeNode(directoryName);
                            // Every folder node uses image index 0 for its normal, state and
                            // selected images.
                            folderNode.ImageIndex = 0;
                            folderNode.StateImageIndex = 0;
                            folderNode.SelectedImageIndex = 0;
                            clsFolderList folderEntry = new clsFolderList();
                            folderEntry.TreeNode = folderNode;
                            fileSystemEntries.Add(folderEntry);

                            // The node is built and recorded off the UI thread, and only attaching
                            // it to parentNode is marshaled. It is attached before recursing, so
                            // its children are added to a node already in the tree.
                            if (this.folderTree.InvokeRequired)
                            {
                                this.folderTree.Invoke((MethodInvoker)delegate
                                {
                                    parentNode.Nodes.Add(folderNode);
                                });
                            }
                            else
                            {
                                parentNode.Nodes.Add(folderNode);
                            }
                            // Recursively populate the sub-directories.
                            try
                            {
                                // The empty catch swallows any exception from the subtree. A
                                // failing branch keeps its node and whatever children were added,
                                // and the loop goes on with the next sibling.
                                EMLPopulateFolderTreeView(subDir, folderNode);
                            }
                            catch
                            {

                            }
                        }
                        catch (UnauthorizedAccessException)
                        {
                            // GetDirectories only throws at the top of the call, so in practice an
                            // access failure shows up in the recursive call.
                            MethodInvoker addDenied = delegate { parentNode.Nodes.Add("Access Denied"); };
                            // The Access Denied child is added on the tree's thread when needed,
                            // the same way the folder nodes are attached.
                            if (this.folderTree.InvokeRequired) { this.folderTree.Invoke(addDenied); }
                            else { addDenied(); }
                        }
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                // An unreadable directory gets a single "Access Denied" child instead of its
                // subfolders, added on the tree's thread.
                MethodInvoker addDenied = delegate { parentNode.Nodes.Add("Access Denied"); };
                if (this.folderTree.InvokeRequired) { this.folderTree.Invoke(addDenied); }
                else { addDenied(); }
            }

        }
    }
}
