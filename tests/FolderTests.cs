/*
 * Drives the main window through the Ui reflection helpers to open a temporary folder, select its
 * Archive folder and check the message rows built from the .mime files there. The constructor lays
 * out one subfolder, two .txt files, two .mime files and one .eml, then shows the window; Dispose
 * closes it and deletes the folder. Each test calls OpenFolder with a flag that picks which kind
 * of tree is built, waits for the load thread and then the background worker, and selects a node.
 * One test then opens a Notes database in the same window to check that a larger view is listed
 * whole.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace PelteTor.Tests
{
    /// <summary>
    /// The main window's two folder commands: the folder tree they show, and the .mime messages
    /// listed when one of its folders is selected.
    /// </summary>
    public class FolderTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID name per instance; xUnit builds a new instance per test, so tests never
        /// share a folder.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "pt-" + Guid.NewGuid().ToString("N"));
        private readonly PelteTor main = new PelteTor();

        public FolderTests()
        {
            Directory.CreateDirectory(Path.Combine(root, "Archive", "Old"));
            // Both are .txt files, yet only box.txt is expected as a tree node, so their asterisk
            // lines, not the extension, decide which text files show.
            File.WriteAllText(Path.Combine(root, "Archive", "box.txt"), "header\n*****store\n");
            File.WriteAllText(Path.Combine(root, "Archive", "other.txt"), "****\nplain\n");
            // A named sender, a multipart body and a base64 attachment part, against two.mime's
            // bare address with no parts; three.eml is never listed.
            File.WriteAllText(Path.Combine(root, "Archive", "one.mime"),
                "From: Ann Lee <ann@example.org>\nTo: bob@example.org\nSubject: First\nDate: Mon, 02 Mar 2020 10:00:00 +0000\n" +
                "MIME-Version: 1.0\nContent-Type: multipart/mixed; boundary=b\n\n--b\nContent-Type: text/plain\n\nhello\n" +
                "--b\nContent-Type: application/octet-stream\nContent-Disposition: attachment; filename=a.bin\n" +
                "Content-Transfer-Encoding: base64\n\nAAEC\n--b--\n");
            File.WriteAllText(Path.Combine(root, "Archive", "two.mime"),
                "From: carl@example.org\nSubject: Second\nDate: Tue, 03 Mar 2020 10:00:00 +0000\n\nno parts\n");
            File.WriteAllText(Path.Combine(root, "Archive", "three.eml"), "From: x@example.org\nSubject: Skipped\n\nx\n");
            // Showing the window creates the handles the tree, the list and the load thread's
            // Invoke calls need.
            main.Show();
        }

        public void Dispose()
        {
            main.Dispose();
            Directory.Delete(root, true);
        }

        private TreeView Tree
        {
            get { return Ui.Get<TreeView>(main, "folderTree"); }
        }

        private void Open(bool notesFolders)
        {
            // Loading runs on loadThread and then on backgroundWorker, so both are waited on, in
            // that order, before the tree is read.
            Ui.Call(main, "OpenFolder", root, notesFolders);
            Ui.WaitForThread(main, "loadThread");
            Ui.PumpUntil(() => !Ui.Get<BackgroundWorker>(main, "backgroundWorker").IsBusy);
        }

        /// <summary>Selects the node as a click would and waits for its messages.</summary>
        private List<clsMessageHeader> Select(TreeNode node)
        {
            // Setting SelectedNode raises the same selection events as a click; the wait also
            // needs the tree enabled again, not only the worker idle.
            Tree.SelectedNode = node;
            Ui.PumpUntil(() => !Ui.Get<BackgroundWorker>(main, "backgroundWorker").IsBusy && Tree.Enabled);
            Paravit.FastObjectListView list = Ui.Get<Paravit.FastObjectListView>(main, "messageListView");
            // Two rows: one.mime and two.mime; the .eml and .txt files are not listed.
            Assert.Equal(2, list.GetItemCount());
            return Ui.Get<List<clsMessageHeader>>(main, "messageHeaders");
        }

        private static void AssertRows(List<clsMessageHeader> rows)
        {
            clsMessageHeader first = rows.Single(r => r.szSubject == "First");
            // A named sender comes back quoted with the address in angle brackets, and each
            // address list ends with ';'.
            Assert.Equal("\"Ann Lee\" <ann@example.org>;", first.szFrom);
            // The Date header is shown as local time in the current culture's default format, so
            // the expected text is built the same way.
            Assert.Equal(new DateTime(2020, 3, 2, 10, 0, 0, DateTimeKind.Utc).ToLocalTime().ToString(), first.szDate);
            // The status column differs between the message with an attachment part and the one
            // without.
            Assert.Equal(NotesFile.Named("SGFzIEF0dGFjaG1lbnRzIGZyb20gQVNQTkU="), first.szATTSTAT);
            clsMessageHeader second = rows.Single(r => r.szSubject == "Second");
            Assert.Equal("carl@example.org;", second.szFrom);
            Assert.Equal(NotesFile.Named("VW5yZWFkIEFTUE5FIEl0ZW1zIGZyb20gQVNQTkU="), second.szATTSTAT);
        }

        [Fact]
        public void OpenFolderShowsSubfoldersAndStoreFilesAndListsMimeMessages()
        {
            Open(false);
            // With the flag false the path goes to singleDirectory; with true it goes to
            // alternateDirectory instead.
            Assert.Equal(root, Ui.Get<string>(main, "singleDirectory"));
            TreeNode top = Tree.Nodes.Cast<TreeNode>().Single();
            Assert.Equal(root, top.Text);
            TreeNode archive = top.Nodes.Cast<TreeNode>().Single();
            // Sorted because the node order is not what is tested.
            Assert.Equal(new[] { "box.txt", "Old" }, archive.Nodes.Cast<TreeNode>().Select(n => n.Text).OrderBy(t => t).ToArray());
            // FullPath joins node texts with the tree's separator, so with root as the top node's
            // text it equals the folder's real path.
            Assert.Equal(Path.Combine(root, "Archive"), archive.FullPath);

            AssertRows(Select(archive));
            // Selecting a folder records its node in rootFolders.
            Assert.Same(archive, Ui.Get<clsFolderList>(main, "rootFolders").TreeNode);
        }

        [Fact]
        public void ViewWithMoreEntriesThanTheFolderBeforeHadFilesIsListedWhole()
        {
            Open(true);
            // The folder selection leaves two rows; the view opened next has seven, and all seven
            // must show.
            Select(Tree.Nodes[0].Nodes.Cast<TreeNode>().Single());
            NotesFile notes = new NotesFile();
            XElement view = notes.View("1506");
            for (int n = 0; n < 7; n++)
            {
                NotesFile.Document(view);
            }
            try
            {
                // MessageBoxes records the boxes shown, so Assert.Empty proves the larger view
                // raised none.
                using (MessageBoxes boxes = new MessageBoxes())
                {
                    // notes.Save writes the database and gives its path, which opens in the same
                    // window beside the folder tree.
                    Ui.Call(main, "OpenDatabase", notes.Save());
                    Ui.WaitForThread(main, "loadThread");
                    Tree.SelectedNode = Tree.Nodes.Cast<TreeNode>().Single(n => n.Text == "mail.nsf").Nodes.Cast<TreeNode>().Single(n => n.Text == "1506");
                    Ui.PumpUntil(() => !Ui.Get<BackgroundWorker>(main, "backgroundWorker").IsBusy);
                    Assert.Equal(7, Ui.Get<Paravit.FastObjectListView>(main, "messageListView").GetItemCount());
                    Assert.Empty(boxes.Seen);
                }
            }
            finally
            {
                // Runs even when an assert fails, so the database folder never outlives the test.
                Directory.Delete(notes.Folder, true);
            }
        }

        [Fact]
        public void OpenFolderOfMessagesShowsSubfoldersAndListsMimeMessages()
        {
            Open(true);
            Assert.Equal(root, Ui.Get<string>(main, "alternateDirectory"));
            TreeNode archive = Tree.Nodes[0].Nodes.Cast<TreeNode>().Single();
            // With the flag true only subfolders appear; box.txt is not shown.
            Assert.Equal(new[] { "Old" }, archive.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray());

            AssertRows(Select(archive));
        }
    }
}
