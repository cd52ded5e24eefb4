/*
 * Builds the form's folder trees. PopulateFolderTreeView walks local directories recursively,
 * adding a node for each folder and for each file that HasMailStoreHeader accepts (a line starting
 * with four asterisks), and records every node in fileSystemEntries. BuildFolderNodes clears a
 * tree and rebuilds it from folderEntries for one requested category, splitting each entry's
 * folderpath on backslashes into nested nodes keyed by the accumulated path, and appends matching
 * entries to that category's list. BuildNodePath adds one path under the first root node, using
 * GetFolderImageIndex for icons and GetFolderType to set the entry's type. PopulateFolderTreeView
 * and BuildNodePath route tree changes through Invoke; BuildFolderNodes changes treeView directly.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Aspose.Email;



namespace PelteTor
{
    public partial class PelteTor : System.Windows.Forms.Form
    {
        #region [Converter Listing]
        /// <summary>
        /// Get all folders from directory and store them into a treeview.
        /// </summary>
        /// <param name="directoryValue"></param>
        /// <param name="parentNode"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PopulateFolderTreeView(string directoryValue, TreeNode parentNode)
        {
            // Walks the directory tree depth first. Each folder is added as a node, followed by
            // the files that pass HasMailStoreHeader, and then its subfolders through recursion.
            // Entries are appended to fileSystemEntries in visiting order.
            try
            {
                // Only the immediate children are listed here; deeper levels come from the
                // recursive call. If directoryValue itself cannot be read, the outer catch adds a
                // marker node under parentNode.
                string[] subDirs = Directory.GetDirectories(directoryValue); //Directories on the local system.
                // With no subfolders nothing is added. Files directly inside the directoryValue of
                // the first call are never listed; files only appear under the folder nodes this
                // loop creates.
                if (subDirs.Length != 0)
                {
                    foreach (string subDir in subDirs)
                    {
                        // This inner try keeps an access failure inside one subfolder, so its
                        // siblings are still scanned.
                        try
                        {
                            // Takes the last part of the path as the node label, for example
                            // "C:\Mail\Archive" gives "Archive".
                            string directoryName = Path.GetFileName(subDir);
                            TreeNode folderNode = new TreeNode(directoryName);
                            // The same index is used for all three image slots, so the folder icon
                            // stays the same when the node is selected.
                            folderNode.ImageIndex = 0; folderNode.StateImageIndex = 0; folderNode.SelectedImageIndex = 0;

                            // The entry holds a reference to the node itself, so later changes to
                            // the node are visible through fileSystemEntries.
                            clsFolderList folderEntry = new clsFolderList();
                            folderEntry.TreeNode = folderNode;
                            folderEntry.type = "Folder";
                            fileSystemEntries.Add(folderEntry);
                            // Tree nodes may only be changed on the thread that owns the control.
                            // Invoke is synchronous, so folderNode is attached before its files and
                            // subfolders are added beneath it.
                            MethodInvoker addFolder = delegate { parentNode.Nodes.Add(folderNode); };
                            if (this.folderTree.InvokeRequired) { this.folderTree.Invoke(addFolder); }
                            else { addFolder(); }

                            //Showing Files under Directory
                            DirectoryInfo dir = new DirectoryInfo(subDir);
                            // If listing the files throws UnauthorizedAccessException, the inner
                            // catch adds the marker under parentNode, beside the folder node
                            // already attached, and this folder's subfolders are not scanned.
                            foreach (FileInfo theFile in dir.GetFiles())
                            {
                                // Each file is opened and read line by line until a match, so a
                                // large file without the marker is read to its end.
                                if (HasMailStoreHeader(theFile.FullName))
                                {
                                    // Each matching file becomes a child of its folder node with
                                    // image 14. Its entry is recorded with type "File", next to
                                    // the "Folder" entries in fileSystemEntries.
                                    MethodInvoker addFile = delegate
                                    {
                                        // The file name is used as both key and text, so a later
                                        // Nodes.Find by that name can locate the node.
                                        TreeNode fileNode = folderNode.Nodes.Add(theFile.Name, theFile.Name, 14, 14);

                                        clsFolderList fileEntry = new clsFolderList();
                                        fileEntry.TreeNode = fileNode;
                                        fileEntry.type = "File";
                                        fileSystemEntries.Add(fileEntry);
                                    };
                                    // Invoke waits for the delegate to finish, so the captured
                                    // folderNode and theFile are used before the loop moves to the
                                    // next file.
                                    if (this.folderTree.InvokeRequired) { this.folderTree.Invoke(addFile); }
                                    else { addFile(); }
                                }
                            }

                            //Load Subfolders under Folders
                            try { PopulateFolderTreeView(subDir, folderNode); }
                            catch (Exception ex) { MessageBox.Show(ex.Message); }

                        }
                        catch (UnauthorizedAccessException)
                        {
                            // A folder that cannot be read still appears in the tree as a marker
                            // node, added on the tree's thread, and the scan goes on with its
                            // siblings.
                            MethodInvoker addDenied = delegate { parentNode.Nodes.Add(StringTable.StringDecoder.Decode(25158)); };
                            if (this.folderTree.InvokeRequired) { this.folderTree.Invoke(addDenied); }
                            else { addDenied(); }
                        }
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                // This is reached when GetDirectories fails on directoryValue itself. Other
                // exceptions pass to the caller; in the recursive case the caller's try shows them
                // in a MessageBox and continues with the next sibling.
                MethodInvoker addDenied = delegate { parentNode.Nodes.Add(StringTable.StringDecoder.Decode(25158)); };
                if (this.folderTree.InvokeRequired) { this.folderTree.Invoke(addDenied); }
                else { addDenied(); }
            }
        }

        /// <summary>
        /// Check if the file chosen is a Notes File (NSF) or not.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool HasMailStoreHeader(string path)
        {
            // A failure to open or read the file (missing, locked, no permission) is caught below
            // and counts as no match.
            try
            {
                // The using block disposes the reader on every return path, including the early
                // return on a match.
                using (StreamReader sr = File.OpenText(path))
                if (sr != null)
                {
                    // Every line is checked, so the marker counts anywhere in the file, not only
                    // on the first line.
                    while (!sr.EndOfStream)
                    {
                        string line = sr.ReadLine();
                        // Length > 4 needs at least five characters: a line that is exactly "****"
                        // (length 4) does not match, while "*****" or "**** x" does.
                        if (line.Length > 4)
                            if (line.Substring(0, 4) == "****")
                            {
                                sr.Close();
                                return true;
                            }
                    }
                    sr.Close();
                    // The end of the file was reached without a match; an empty file also ends
                    // here.
                    return false;
                }
                else { return false; }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Applies the Aspose.Email license.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyAsposeLicense()
        {
            // Every exception, including one from SetLicense, is swallowed, so a failure here
            // leaves no message for the user.
            try {
                string strfile = "";
                FileInfo exeFileProperty = new FileInfo(Application.StartupPath + "/stream.dll");
                string filelastdate = exeFileProperty.LastWriteTimeUtc.Year.ToString() + exeFileProperty.LastWriteTimeUtc.Month.ToString() + exeFileProperty.LastWriteTimeUtc.Day.ToString() + exeFileProperty.LastWriteTimeUtc.Hour.ToString() + exeFileProperty.LastWriteTimeUtc.Minute.ToString() + exeFileProperty.LastWriteTimeUtc.Second.ToString();
                filelastdate = filelastdate.Replace("11", "");
                filelastdate = filelastdate.Replace("22", "");
                filelastdate = filelastdate.Replace("33", "");

                License objProductKey = new License();
                strfile = ExportNSFOptions.DecryptLicenseText(strfile);
                string Operational = ExportNSFOptions.DecompressBase64Text(strfile);
                // The license text is encoded as UTF-8 into a memory stream because SetLicense
                // reads the license from a Stream.
                Stream MyStreamLics = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(Operational));
                // The read position is set to the start so SetLicense reads the whole text.
                MyStreamLics.Seek(0, SeekOrigin.Begin);
                objProductKey.SetLicense(MyStreamLics); MyStreamLics.Close();
            } catch { }
        }

        /// <summary>
        /// Adds the nodes of a folder path to a TreeView.
        /// </summary>
        /// <param name="treeView"></param>
        /// <param name="path"></param>
        /// <param name="separator"></param>
        /// <param name="folder"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BuildNodePath(TreeView treeView, string path, char separator, FolderList folder)
        {
            TreeNode lastNode = null;
            string subPathAgg;
            subPathAgg = string.Empty;
            int imageIndex = 0;
            // treeView must already have at least one root node; Nodes[0] throws
            // ArgumentOutOfRangeException on an empty tree. New segments are attached below this
            // first root.
            lastNode = treeView.Nodes[0];

            // Split keeps empty segments. For example, "\A" with '\' gives "" and "A", so the keys
            // are "\" and then "\A\", and the first level becomes a node with empty text.
            string[] subPaths = path.Split(new char[] { separator });
            foreach (string subPath in subPaths)
            {
                // The key is the accumulated path with a trailing separator. For example,
                // "Mail\Inbox" gives the keys "Mail\" and then "Mail\Inbox\", so nodes with the
                // same name in different branches still get distinct keys.
                subPathAgg = subPathAgg + subPath + separator;
                // Find with searchAllChildren set to true searches the whole tree by key. A node
                // with the same accumulated key anywhere is reused, not only one below lastNode.
                TreeNode[] foundNodes = treeView.Nodes.Find(subPathAgg, true);
                if (foundNodes.Length == 0)
                {
                    // The icon depends only on the segment name; folder.type is passed but
                    // GetFolderImageIndex does not read it.
                    imageIndex = GetFolderImageIndex(subPath, folder.type);

                    // The delegate runs synchronously, either through Invoke or directly. Its
                    // assignment to lastNode is therefore in place before the next segment is
                    // handled.
                    MethodInvoker addNode = delegate
                    {
                        if (lastNode == null)
                        {
                            lastNode = treeView.Nodes.Add(subPathAgg, subPath, imageIndex, imageIndex);
                            lastNode.Checked = true;
                            // currentNode and type are overwritten for each new segment. After the
                            // loop they describe the deepest node this call created; if the final
                            // segments already existed, they keep the values from an earlier
                            // segment or from before the call.
                            folder.currentNode = lastNode;
                            folder.type = GetFolderType(subPath);
                        }
                        else
                        {
                            lastNode = lastNode.Nodes.Add(subPathAgg, subPath, imageIndex, imageIndex);
                            lastNode.Checked = true;
                            folder.currentNode = lastNode;
                            folder.type = GetFolderType(subPath);
                        }
                    };
                    // Whether to marshal is decided by folderTree, not by the treeView argument,
                    // and the delegate also runs on folderTree's thread.
                    if (this.folderTree.InvokeRequired) { this.folderTree.Invoke(addNode); }
                    else { addNode(); }
                }
                else
                {
                    // An existing node becomes the parent for the next segment, so paths that
                    // share a prefix share nodes.
                    lastNode = foundNodes[0];
                }
            }
            lastNode = null;
        }

        /// <summary>
        /// Gives the image index of a tree segment from its name; the folder type does not change it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int GetFolderImageIndex(string subPath, string type)
        {
            // Each comparison is an exact, case-sensitive string match except in the final branch,
            // which also accepts names containing either of two strings. The first matching branch
            // wins, and unknown names get index 0.
            int imageIndex = 0;
            //for image icon
            if (subPath == StringTable.StringDecoder.Decode(25226)) { imageIndex = 0; }
            else if (subPath == StringTable.StringDecoder.Decode(25258)) { imageIndex = 5; }
            else if (subPath == StringTable.StringDecoder.Decode(25272)) { imageIndex = 12; }
            else if (subPath == StringTable.StringDecoder.Decode(25284)) { imageIndex = 3; }
            else if (subPath == StringTable.StringDecoder.Decode(25328)) { imageIndex = 8; }
            else if (subPath == StringTable.StringDecoder.Decode(898)) { imageIndex = 2; }
            else if (subPath == StringTable.StringDecoder.Decode(25348)) { imageIndex = 10; }
            else if (subPath == StringTable.StringDecoder.Decode(952)) { imageIndex = 6; }
            else if (subPath == StringTable.StringDecoder.Decode(860)) { imageIndex = 4; }
            else if (subPath == StringTable.StringDecoder.Decode(840)) { imageIndex = 3; }
            else if (subPath == StringTable.StringDecoder.Decode(25370)) { imageIndex = 0; }
            else if (subPath == StringTable.StringDecoder.Decode(1556)) { imageIndex = 3; }
            else if (subPath == StringTable.StringDecoder.Decode(1572)) { imageIndex = 3; }
            else if (subPath == StringTable.StringDecoder.Decode(25380)) { imageIndex = 0; }
            else if (subPath == StringTable.StringDecoder.Decode(25400)) { imageIndex = 0; }
            else if (subPath == StringTable.StringDecoder.Decode(13160)) { imageIndex = 0; }
            else if (subPath == StringTable.StringDecoder.Decode(880) || subPath.Contains(StringTable.StringDecoder.Decode(25424)) || subPath.Contains(StringTable.StringDecoder.Decode(25450)))
            { imageIndex = 7; }
            else { imageIndex = 0; }
            return imageIndex;
        }

        /// <summary>
        /// Show the folders of the given type on the treeview.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="treeView"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BuildFolderNodes(string type, TreeView treeView)
        {
            // With no entries the method returns before clearing, so the tree keeps whatever it
            // showed before.
            if (folderEntries.Count == 0)
            {
                return;
            }
            if (treeView.Nodes != null)
            {
                // Clearing detaches every old node. Entries whose currentNode pointed into the old
                // tree still hold those detached nodes until they are replaced below.
                treeView.Nodes.Clear();
            }
            // The root is added with text only and an empty key, so the path keys searched with
            // Find below never match it. Every category path is built beneath it.
            treeView.Nodes.Add(databaseFileName);

            // Folder paths are split on backslashes, and the same character ends each accumulated
            // key.
            char separator = '\\';
            string generalPath = "";
            TreeNode generalNode = null;
            String inboxPath;
            TreeNode inboxNode;
            String inboxSource;
            FolderList inboxFolder;
            Int32 inboxImage;
            TreeNode[] inboxFound;
            String draftPath;
            TreeNode draftNode;
            String draftSource;
            FolderList draftFolder;
            Int32 draftImage;
            TreeNode[] draftFound;
            String deletedPath;
            TreeNode deletedNode;
            String deletedSource;
            FolderList deletedFolder;
            Int32 deletedImage;
            TreeNode[] deletedFound;
            String sentPath;
            TreeNode sentNode;
            String sentSource;
            FolderList sentFolder;
            Int32 sentImage;
            TreeNode[] sentFound;
            String outboxPath;
            TreeNode outboxNode;
            String outboxSource;
            FolderList outboxFolder;
            Int32 outboxImage;
            TreeNode[] outboxFound;

            // For each entry, only the branch whose requested type equals type runs, and an entry
            // joins the result only if its own type passes that branch's filter.
            foreach (FolderList flist in folderEntries)
            {
                // This branch takes entries whose lowercased type contains none of the five
                // strings that the other five branches test for.
                if (type == StringTable.StringDecoder.Decode(25370))
                {
                    // The path and parent are reset for each entry, so every path starts again
                    // directly under the root.
                    generalPath = ""; generalNode = null;
                    string generalSource = flist.folderpath;
                    // An entry with a null folderpath is skipped and is not added to
                    // generalFolders. The type filter that follows calls ToLower, so the entry's
                    // type must not be null.
                    if (generalSource != null)
                    {
                    if (!flist.type.ToLower().Contains(StringTable.StringDecoder.Decode(1428)) && !flist.type.ToLower().Contains(StringTable.StringDecoder.Decode(25476)) && !flist.type.ToLower().Contains(StringTable.StringDecoder.Decode(25502)) && !flist.type.ToLower().Contains(StringTable.StringDecoder.Decode(1320)) && !flist.type.ToLower().Contains(StringTable.StringDecoder.Decode(1262)))
                    {
                        // generalFolder refers to the same object as flist, so the FullPath set next
                        // changes the shared entry in folderEntries.
                        FolderList generalFolder = flist;
                        generalFolder.FullPath = generalSource;

                        // Every occurrence of databaseFileName is removed, not only a prefix. For
                        // example, with databaseFileName "mail.nsf", "mail.nsf\Inbox\2020" becomes
                        // "\Inbox\2020", which splits into "", "Inbox" and "2020", giving the keys
                        // "Inbox\" and "Inbox\2020\".
                        generalSource = generalSource.Replace(databaseFileName, "");
                        foreach (string generalPart in generalSource.Split(separator))
                        {
                            // Empty parts from leading, trailing or doubled separators are
                            // skipped, so they add no level and no node.
                            if (generalPart != "")
                            {
                                generalPath = generalPath + generalPart + separator;

                                Int32 generalImage = GetFolderImageIndex(generalPart, flist.type);

                                // Keys contain only the path without the database name, so entries
                                // with the same relative path share nodes. Because the tree was
                                // just cleared, only nodes built during this call can be found.
                                TreeNode[] generalFound = treeView.Nodes.Find(generalPath, true);

                                if (generalFound.Length == 0)
                                {
                                    // generalNode is null only while no part of this path has been
                                    // placed yet, so a new first part goes directly under the
                                    // root.
                                    if (generalNode == null)
                                    {
                                        generalNode = treeView.Nodes[0].Nodes.Add(generalPath, generalPart, generalImage, generalImage);
                                        // New nodes start checked.
                                        generalNode.Checked = true;
                                        // currentNode must already be set on every entry that
                                        // reaches this line, or this line throws. It is replaced
                                        // with the new node only when both keys (the paths they
                                        // were added under) match; the old node left the tree
                                        // when it was cleared, so it has no FullPath.
                                        if (generalFolder.currentNode.Name == generalNode.Name)
                                        {
                                            generalFolder.currentNode = generalNode;
                                        }
                                    }
                                    else
                                    {
                                        // Later new parts nest below the node of the previous
                                        // part.
                                        generalNode = generalNode.Nodes.Add(generalPath, generalPart, generalImage, generalImage);
                                        generalNode.Checked = true;
                                        if (generalFolder.currentNode.Name == generalNode.Name)
                                        {
                                            generalFolder.currentNode = generalNode;
                                        }
                                    }
                                }
                                else
                                {
                                    // An existing node is reused as the parent for the next part,
                                    // even if another entry created it.
                                    generalNode = generalFound[0];
                                }
                                // Each level is expanded as it is reached; the ExpandAll at the
                                // end covers anything left.
                                generalNode.Expand();
                            }
                        }
                        // This method only appends to generalFolders and never clears it, so an
                        // entry matched on two calls appears there twice.
                        generalFolders.Add(generalFolder);
                    }
                }
                }

                else if (type == StringTable.StringDecoder.Decode(1428))
                {
                    // The path, parent and source are reset for each entry, as in the general
                    // branch.
                    inboxPath = ""; inboxNode = null; inboxSource = flist.folderpath;
                    if (inboxSource != null)
                    {
                    if (flist.type.ToLower().Contains(StringTable.StringDecoder.Decode(1428)))
                    {
                        // As in the general branch, the shared entry is changed in place.
                        inboxFolder = flist; inboxFolder.FullPath = inboxSource;
                        inboxSource = inboxSource.Replace(databaseFileName, "");
                        // The parts are handled as in the general branch: empty parts are skipped
                        // and keys accumulate with a trailing backslash.
                        foreach (String inboxPart in inboxSource.Split(separator))
                        {
                            if (inboxPart != "")
                            {
                                inboxPath = inboxPath + inboxPart + separator;
                                inboxImage = GetFolderImageIndex(inboxPart, flist.type);
                                inboxFound = treeView.Nodes.Find(inboxPath, true);
                                if (inboxFound.Length == 0)
                                {
                                    if (inboxNode == null)
                                    {
                                        inboxNode = treeView.Nodes[0].Nodes.Add(inboxPath, inboxPart, inboxImage, inboxImage); inboxNode.Checked = true;
                                        // The entry's currentNode must already be set, or this
                                        // comparison throws.
                                        if (inboxFolder.currentNode.Name == inboxNode.Name)
                                        {
                                            inboxFolder.currentNode = inboxNode;
                                        }
                                    }
                                    else
                                    {
                                        inboxNode = inboxNode.Nodes.Add(inboxPath, inboxPart, inboxImage, inboxImage); inboxNode.Checked = true;
                                        if (inboxFolder.currentNode.Name == inboxNode.Name)
                                        {
                                            inboxFolder.currentNode = inboxNode;
                                        }
                                    }
                                }
                                else
                                {
                                    inboxNode = inboxFound[0];
                                }
                                inboxNode.Expand();
                            }
                        }
                        // Each matching entry is appended without clearing the list, as in the
                        // general branch.
                        inboxFolders.Add(inboxFolder);
                    }
                }
                }

                else if (type == StringTable.StringDecoder.Decode(1188))
                {
                    draftPath = ""; draftNode = null; draftSource = flist.folderpath;
                    if (draftSource != null)
                    {
                    // Only entries whose lowercased type contains this string are placed in the
                    // tree and added to draftFolders.
                    if (flist.type.ToLower().Contains(StringTable.StringDecoder.Decode(25476)))
                    {
                        draftFolder = flist; draftFolder.FullPath = draftSource;
                        draftSource = draftSource.Replace(databaseFileName, "");
                        foreach (String draftPart in draftSource.Split(separator))
                        {
                            if (draftPart != "")
                            {
                                draftPath = draftPath + draftPart + separator;
                                draftImage = GetFolderImageIndex(draftPart, flist.type);
                                draftFound = treeView.Nodes.Find(draftPath, true);
                                if (draftFound.Length == 0)
                                {
                                    if (draftNode == null)
                                    {
                                        draftNode = treeView.Nodes[0].Nodes.Add(draftPath, draftPart, draftImage, draftImage); draftNode.Checked = true;
                                        // As in the other branches, currentNode is replaced only
                                        // when its key equals the new node's key.
                                        if (draftFolder.currentNode.Name == draftNode.Name)
                                        {
                                            draftFolder.currentNode = draftNode;
                                        }
                                    }
                                    else
                                    {
                                        draftNode = draftNode.Nodes.Add(draftPath, draftPart, draftImage, draftImage); draftNode.Checked = true;
                                        if (draftFolder.currentNode.Name == draftNode.Name)
                                        {
                                            draftFolder.currentNode = draftNode;
                                        }
                                    }
                                }
                                else
                                {
                                    draftNode = draftFound[0];
                                }
                                draftNode.Expand();
                            }
                        }
                        // The list is appended to and never cleared here.
                        draftFolders.Add(draftFolder);
                    }
                }
                }

                else if (type == StringTable.StringDecoder.Decode(25526))
                {
                    deletedPath = ""; deletedNode = null; deletedSource = flist.folderpath;
                    if (deletedSource != null)
                    {
                    // Only entries whose lowercased type contains this string are placed in the
                    // tree and added to deletedFolders.
                    if (flist.type.ToLower().Contains(StringTable.StringDecoder.Decode(25502)))
                    {
                        deletedFolder = flist; deletedFolder.FullPath = deletedSource;
                        deletedSource = deletedSource.Replace(databaseFileName, "");
                        foreach (String deletedPart in deletedSource.Split(separator))
                        {
                            if (deletedPart != "")
                            {
                                deletedPath = deletedPath + deletedPart + separator;
                                deletedImage = GetFolderImageIndex(deletedPart, flist.type);
                                deletedFound = treeView.Nodes.Find(deletedPath, true);
                                if (deletedFound.Length == 0)
                                {
                                    if (deletedNode == null)
                                    {
                                        deletedNode = treeView.Nodes[0].Nodes.Add(deletedPath, deletedPart, deletedImage, deletedImage); deletedNode.Checked = true;
                                        if (deletedFolder.currentNode.Name == deletedNode.Name)
                                        {
                                            deletedFolder.currentNode = deletedNode;
                                        }
                                    }
                                    else
                                    {
                                        deletedNode = deletedNode.Nodes.Add(deletedPath, deletedPart, deletedImage, deletedImage); deletedNode.Checked = true;
                                        if (deletedFolder.currentNode.Name == deletedNode.Name)
                                        {
                                            deletedFolder.currentNode = deletedNode;
                                        }
                                    }
                                }
                                else
                                {
                                    deletedNode = deletedFound[0];
                                }
                                deletedNode.Expand();
                            }
                        }
                        // The list is appended to and never cleared here.
                        deletedFolders.Add(deletedFolder);
                    }
                }
                }

                else if (type == StringTable.StringDecoder.Decode(1320))
                {
                    sentPath = ""; sentNode = null; sentSource = flist.folderpath;
                    if (sentSource != null)
                    {
                    // Only entries whose lowercased type contains this string are placed in the
                    // tree and added to sentFolders.
                    if (flist.type.ToLower().Contains(StringTable.StringDecoder.Decode(1320)))
                    {
                        sentFolder = flist; sentFolder.FullPath = sentSource;
                        sentSource = sentSource.Replace(databaseFileName, "");
                        foreach (String sentPart in sentSource.Split(separator))
                        {
                            if (sentPart != "")
                            {
                                sentPath = sentPath + sentPart + separator;
                                sentImage = GetFolderImageIndex(sentPart, flist.type);
                                sentFound = treeView.Nodes.Find(sentPath, true);
                                if (sentFound.Length == 0)
                                {
                                    if (sentNode == null)
                                    {
                                        sentNode = treeView.Nodes[0].Nodes.Add(sentPath, sentPart, sentImage, sentImage); sentNode.Checked = true;
                                        if (sentFolder.currentNode.Name == sentNode.Name)
                                        {
                                            sentFolder.currentNode = sentNode;
                                        }
                                    }
                                    else
                                    {
                                        sentNode = sentNode.Nodes.Add(sentPath, sentPart, sentImage, sentImage); sentNode.Checked = true;
                                        if (sentFolder.currentNode.Name == sentNode.Name)
                                        {
                                            sentFolder.currentNode = sentNode;
                                        }
                                    }
                                }
                                else
                                {
                                    sentNode = sentFound[0];
                                }
                                sentNode.Expand();
                            }
                        }
                        // The list is appended to and never cleared here.
                        sentFolders.Add(sentFolder);
                    }
                }
                }

                else if (type == StringTable.StringDecoder.Decode(1262))
                {
                    outboxPath = ""; outboxNode = null; outboxSource = flist.folderpath;
                    if (outboxSource != null)
                    {
                    // Only entries whose lowercased type contains this string are placed in the
                    // tree and added to outboxFolders.
                    if (flist.type.ToLower().Contains(StringTable.StringDecoder.Decode(1262)))
                    {
                        outboxFolder = flist; outboxFolder.FullPath = outboxSource;
                        outboxSource = outboxSource.Replace(databaseFileName, "");
                        foreach (String outboxPart in outboxSource.Split(separator))
                        {
                            if (outboxPart != "")
                            {
                                outboxPath = outboxPath + outboxPart + separator;
                                outboxImage = GetFolderImageIndex(outboxPart, flist.type);
                                outboxFound = treeView.Nodes.Find(outboxPath, true);
                                if (outboxFound.Length == 0)
                                {
                                    if (outboxNode == null)
                                    {
                                        outboxNode = treeView.Nodes[0].Nodes.Add(outboxPath, outboxPart, outboxImage, outboxImage); outboxNode.Checked = true;
                                        if (outboxFolder.currentNode.Name == outboxNode.Name)
                                        {
                                            outboxFolder.currentNode = outboxNode;
                                        }
                                    }
                                    else
                                    {
                                        outboxNode = outboxNode.Nodes.Add(outboxPath, outboxPart, outboxImage, outboxImage); outboxNode.Checked = true;
                                        if (outboxFolder.currentNode.Name == outboxNode.Name)
                                        {
                                            outboxFolder.currentNode = outboxNode;
                                        }
                                    }
                                }
                                else
                                {
                                    outboxNode = outboxFound[0];
                                }
                                outboxNode.Expand();
                            }
                        }
                        // The list is appended to and never cleared here.
                        outboxFolders.Add(outboxFolder);
                    }
                }
                }
            }
            // Every node is expanded, including the root and any levels that were reached through
            // Find rather than created.
            treeView.ExpandAll();
        }

        /// <summary>
        /// Gets the folder type for a folder name.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetFolderType(string source)
        {
            // This default is also the result of most branches below. Only five branches give a
            // different value, so any name maps to one of six type strings.
            string folderType = StringTable.StringDecoder.Decode(1472);

            // The tests run in order and the first match wins. Several later branches also accept
            // names that merely contain a string, so a name containing both the 1446 and the 1208
            // strings gets the 1446 result. BuildNodePath stores the result in the entry's type,
            // which BuildFolderNodes then filters with lowercase Contains tests.
            if (source == StringTable.StringDecoder.Decode(25258) || source == StringTable.StringDecoder.Decode(25540))
            { folderType = StringTable.StringDecoder.Decode(1472); }
            else if (source == StringTable.StringDecoder.Decode(25272) || source == StringTable.StringDecoder.Decode(928))
            { folderType = StringTable.StringDecoder.Decode(1472); }
            else if (source == StringTable.StringDecoder.Decode(25284))
            { folderType = StringTable.StringDecoder.Decode(1472); }
            else if (source == StringTable.StringDecoder.Decode(25328))
            { folderType = StringTable.StringDecoder.Decode(1472); }
            else if (source == StringTable.StringDecoder.Decode(898))
            { folderType = StringTable.StringDecoder.Decode(1472); }
            else if (source == StringTable.StringDecoder.Decode(1492))
            { folderType = StringTable.StringDecoder.Decode(1332); }
            else if (source == StringTable.StringDecoder.Decode(952))
            { folderType = StringTable.StringDecoder.Decode(1472); }
            else if (source == StringTable.StringDecoder.Decode(860) || source == StringTable.StringDecoder.Decode(25570) || source.Contains(StringTable.StringDecoder.Decode(1446)) || source.Contains(StringTable.StringDecoder.Decode(20460)))
            { folderType = StringTable.StringDecoder.Decode(1446); }
            else if (source == StringTable.StringDecoder.Decode(840) || source.Contains(StringTable.StringDecoder.Decode(1208)) || source.Contains(StringTable.StringDecoder.Decode(20486)))
            { folderType = StringTable.StringDecoder.Decode(1208); }
            else if (source == StringTable.StringDecoder.Decode(1352) || source.Contains(StringTable.StringDecoder.Decode(1378)) || source.Contains(StringTable.StringDecoder.Decode(20596)))
            { folderType = StringTable.StringDecoder.Decode(1378); }
            else if (source == StringTable.StringDecoder.Decode(880) || source.Contains(StringTable.StringDecoder.Decode(25424)) || source.Contains(StringTable.StringDecoder.Decode(25450)))
            { folderType = StringTable.StringDecoder.Decode(25424); }
            else
            { folderType = StringTable.StringDecoder.Decode(1472); }

            return folderType;
        }
        #endregion
    }

}
