/*
 * Drives the main PelteTor window against XML mail databases built with NotesFile. Each test
 * writes views and documents, opens the file through the private OpenDatabase method and waits for
 * loadThread. It then reads the folder tree, message list and message rows through Ui's reflection
 * helpers. Paths flattens the tree into strings so whole tree shapes compare in one assertion, and
 * Select sets the tree selection and waits for backgroundWorker before reading mailLinks. Every
 * test deletes its NotesFile folder in a finally block, and MessageBoxes collects the message
 * boxes shown so a test can require none, or a given one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;

namespace PelteTor.Tests
{
    /// <summary>
    /// Opening a Notes mail database, listing its views and messages, showing a category, opening
    /// the convert dialog.
    /// </summary>
    public class NotesDatabaseTests
    {
        // The item names LoadViewMessages reads, from the literals it reads them under.
        private static readonly string Subject = NotesFile.Named("U3ViamVjdA==");
        private static readonly string SendTo = NotesFile.Named("U2VuZFRv");
        private static readonly string Principal = NotesFile.Named("UHJpbmNpcGFs");
        private static readonly string PostedDate = NotesFile.Named("UG9zdGVkRGF0ZQ==");
        private static readonly string Body = NotesFile.Named("Qm9keQ==");
        private static readonly string FileItem = NotesFile.Named("RmlsZQ==");

        /// <summary>
        /// outputDirectory is set before Show, so attachments extracted while listing go to an
        /// "out" folder inside this test's own NotesFile folder, which the finally block removes.
        /// DoEvents lets the shown form handle its pending messages before the test touches its
        /// controls.
        /// </summary>
        private static PelteTor OpenWindow(NotesFile file)
        {
            PelteTor form = new PelteTor();
            Ui.Set(form, "outputDirectory", Path.Combine(file.Folder, "out") + Path.DirectorySeparatorChar);
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// Opening runs on the form's loadThread, so the tree is only complete once that thread has
        /// finished; every caller relies on that before reading the tree.
        /// </summary>
        private static void Open(PelteTor form, string path)
        {
            Ui.Call(form, "OpenDatabase", path);
            Ui.WaitForThread(form, "loadThread");
        }

        /// <summary>
        /// Walks depth first, pre-order: each node's FullPath is followed by its children, and "
        /// (unchecked)" is added when its check box is off. Example: an unchecked root mail.nsf
        /// with one checked child 1506 gives ["mail.nsf (unchecked)", "mail.nsf/1506"].
        /// </summary>
        private static string[] Paths(TreeView tree)
        {
            List<string> paths = new List<string>();
            // Declared null first so the lambda can refer to itself and recurse into child nodes.
            Action<TreeNodeCollection> walk = null;
            walk = nodes =>
            {
                foreach (TreeNode node in nodes)
                {
                    paths.Add(node.FullPath + (node.Checked ? "" : " (unchecked)"));
                    walk(node.Nodes);
                }
            };
            walk(tree.Nodes);
            return paths.ToArray();
        }

        /// <summary>
        /// Setting SelectedNode starts the listing on backgroundWorker. PumpUntil keeps processing
        /// window messages until the worker is no longer busy, so its completion work on the UI
        /// thread has run before the rows are read from the form's mailLinks field.
        /// </summary>
        private static List<MailLinkList> Select(PelteTor form, TreeNode node)
        {
            Ui.Get<TreeView>(form, "folderTree").SelectedNode = node;
            Ui.PumpUntil(() => !Ui.Get<BackgroundWorker>(form, "backgroundWorker").IsBusy);
            return Ui.Get<List<MailLinkList>>(form, "mailLinks");
        }

        [Fact]
        public void OpenListSelectCategoryAndConvert()
        {
            NotesFile file = new NotesFile();
            try
            {
                // View 1506 gets two documents. The first has a sender, recipient, subject, date
                // and an attachment named in its FileItem item. The second has only a sender and a
                // subject.
                XElement mail = file.View("1506");
                NotesFile.Document(mail, NotesFile.Item(Principal, "Ann Lee <ann@example.com>"), NotesFile.Item(SendTo, "bob@example.com"),
                    NotesFile.Item(Subject, "Report"), NotesFile.Item(PostedDate, "2021-03-04 10:00"),
                    NotesFile.Item(FileItem, "report.txt"), NotesFile.Attachment("report.txt", new byte[] { 65, 66, 67 }));
                NotesFile.Document(mail, NotesFile.Item(Principal, "carl@example.com"), NotesFile.Item(Subject, "Lunch"));
                // Three empty views test tree placement, as the expected paths below show. "Work"
                // is shown with a "25018" prefix, "x798y" nests under Inbox as "xy", and "a23028b"
                // is left out.
                file.View("Work");
                file.View("x798y");
                file.View("a23028b");
                string path = file.Save();

                // boxes is created before the form so every message box during the run is
                // collected; the run ends by requiring that none appeared.
                using (MessageBoxes boxes = new MessageBoxes())
                using (PelteTor form = OpenWindow(file))
                {
                    TreeView tree = Ui.Get<TreeView>(form, "folderTree");
                    Open(form, path);
                    // The root node stays unchecked while each view node is checked, and an Inbox
                    // node exists even though no view of that name was written.
                    Assert.Equal(new[] { "mail.nsf (unchecked)", "mail.nsf/1506", "mail.nsf/25018Work", "mail.nsf/Inbox", "mail.nsf/Inbox/xy" }, Paths(tree));

                    // The first child is view 1506, which lists its two documents.
                    List<MailLinkList> rows = Select(form, tree.Nodes[0].Nodes[0]);
                    Assert.Equal(2, Ui.Get<Paravit.FastObjectListView>(form, "messageListView").GetItemCount());
                    Assert.Equal(new[] { "ann@example.com", "bob@example.com", "Report", "2021-03-04 10:00" },
                        new[] { rows[0].szFrom, rows[0].szTo, rows[0].szSubject, rows[0].szDate });
                    // A row with an attachment and a row without one carry different szATTSTAT
                    // values. Both are built with Named so they match the program's own literals.
                    Assert.Equal(NotesFile.Named("SGFzIEF0dGFjaG1lbnRzIGZyb20gQVNQTkU="), rows[0].szATTSTAT);
                    // The attachment was written to disk while listing; its bytes 65, 66 and 67
                    // read back as "ABC".
                    Assert.Equal("ABC", File.ReadAllText(rows[0].List_Attachment[0].filepath));
                    Assert.Equal(new[] { "carl@example.com", "Lunch" }, new[] { rows[1].szFrom, rows[1].szSubject });
                    Assert.Equal(NotesFile.Named("VW5yZWFkIEFTUE5FIEl0ZW1zIGZyb20gQVNQTkU="), rows[1].szATTSTAT);

                    // After the category changes, the Inbox child keeps its full name "x798y"
                    // instead of "xy", the other nodes are unchanged, and view 1506 still lists
                    // two rows.
                    ToolStripComboBox category = Ui.Get<ToolStripComboBox>(form, "categoryComboBox");
                    category.SelectedItem = "25370";
                    Assert.Equal(new[] { "mail.nsf (unchecked)", "mail.nsf/1506", "mail.nsf/25018Work", "mail.nsf/Inbox", "mail.nsf/Inbox/x798y" }, Paths(tree));
                    Assert.Equal(2, Select(form, tree.Nodes[0].Nodes[0]).Count);

                    // The watcher thread writes these locals and the test reads them after Join,
                    // which orders the writes before the reads.
                    ExportNSFOptions seen = null;
                    List<FolderList> views = null;
                    string edition = null;
                    // OnConvertClicked does not return while the dialog is open. A second thread
                    // therefore polls for the dialog, copies what it was given, and closes it
                    // through BeginInvoke on the dialog's own thread, which lets the call return.
                    Thread watcher = new Thread(() =>
                    {
                        // Gives up after 30 seconds, so a dialog that never opens fails
                        // Assert.NotNull instead of hanging the run.
                        DateTime end = DateTime.Now.AddSeconds(30);
                        while (seen == null && DateTime.Now < end)
                        {
                            Thread.Sleep(50);
                            ExportNSFOptions dialog;
                            // Enumerating Application.OpenForms from another thread can throw
                            // InvalidOperationException if the collection changes meanwhile; that
                            // poll is skipped and tried again.
                            try
                            {
                                dialog = Application.OpenForms.OfType<ExportNSFOptions>().FirstOrDefault();
                            }
                            catch (InvalidOperationException)
                            {
                                continue;
                            }
                            if (dialog != null && dialog.Visible)
                            {
                                views = dialog.NSFFolderList;
                                edition = dialog.SoftwareAs;
                                seen = dialog;
                                dialog.BeginInvoke((MethodInvoker)dialog.Close);
                            }
                        }
                    });
                    watcher.Start();
                    Ui.Call(form, "OnConvertClicked", null, EventArgs.Empty);
                    watcher.Join();
                    Assert.NotNull(seen);
                    // Only views written to the file are offered, in file order. "a23028b", which
                    // the tree left out, is left out here too, and the Inbox node the tree added
                    // is not among them.
                    Assert.Equal(new[] { "1506", "Work", "x798y" }, views.Select(v => v.foldername));
                    // Assert.Same requires the dialog to hold the very database object the window
                    // opened.
                    Assert.Same(Ui.Get<object>(form, "notesDatabase"), seen.database);
                    Assert.Equal("3294", edition);
                    Assert.Empty(boxes.Seen);
                }
            }
            finally
            {
                Directory.Delete(file.Folder, true);
            }
        }

        [Fact]
        public void SelectingAViewWhileAnotherLoadsListsOneViewOnly()
        {
            // View 1506 holds A1 and A2 and view Work holds B1 to B3, so the subjects show which
            // view a listing came from.
            NotesFile file = new NotesFile();
            XElement first = file.View("1506");
            NotesFile.Document(first, NotesFile.Item(Subject, "A1"));
            NotesFile.Document(first, NotesFile.Item(Subject, "A2"));
            XElement second = file.View("Work");
            for (int n = 1; n <= 3; n++)
            {
                NotesFile.Document(second, NotesFile.Item(Subject, "B" + n));
            }
            try
            {
                using (PelteTor form = OpenWindow(file))
                {
                    Open(form, file.Save());
                    TreeView tree = Ui.Get<TreeView>(form, "folderTree");
                    TreeNodeCollection views = tree.Nodes[0].Nodes;
                    // The second selection comes while the first view is still being listed.
                    tree.SelectedNode = views.Cast<TreeNode>().Single(n => n.Text == "1506");
                    // Select waits for the worker. The rows turn out to be the two of 1506 and the
                    // list view holds two items, not Work's three and not a mix of both views.
                    List<MailLinkList> rows = Select(form, views.Cast<TreeNode>().Single(n => n.Text == "25018Work"));
                    Assert.Equal(new[] { "A1", "A2" }, rows.Select(r => r.szSubject));
                    Assert.Equal(2, Ui.Get<Paravit.FastObjectListView>(form, "messageListView").GetItemCount());
                }
            }
            finally
            {
                Directory.Delete(file.Folder, true);
            }
        }

        // Excluded names (any view whose lower-cased name contains an excluded entry) are left
        // out; a standard name (exactly equal to one) stays at the top; a name holding the marker
        // nests under Inbox without it; any other name takes the prefix.
        [Theory]
        [InlineData("23028", null)]
        [InlineData("Old23082Mail", null)]
        [InlineData("24682", "mail.nsf/24682")]
        [InlineData("x24682", "mail.nsf/25018x24682")]
        [InlineData("a798b", "mail.nsf/Inbox/ab")]
        public void ViewNamesArePlacedAsTheCodeSorts(string view, string path)
        {
            NotesFile file = new NotesFile();
            file.View(view);
            try
            {
                using (MessageBoxes boxes = new MessageBoxes())
                using (PelteTor form = OpenWindow(file))
                {
                    Open(form, file.Save());
                    string[] paths = Paths(Ui.Get<TreeView>(form, "folderTree"));
                    // Skip(1) drops the root and the filter drops the Inbox node. What remains is
                    // the one written view's path, or an empty string when it is excluded.
                    // Example: "x24682" becomes "mail.nsf/25018x24682".
                    Assert.Equal(path == null ? "" : path, string.Join("|", paths.Skip(1).Where(p => !p.EndsWith("/Inbox"))));
                    Assert.Empty(boxes.Seen);
                }
            }
            finally
            {
                Directory.Delete(file.Folder, true);
            }
        }

        [Fact]
        public void MissingMailFileIsReported()
        {
            using (MessageBoxes boxes = new MessageBoxes())
            using (PelteTor form = new PelteTor())
            {
                form.Show();
                // The random folder under temp is never created, so the file cannot exist.
                Open(form, Path.Combine(Path.GetTempPath(), "pt-" + Guid.NewGuid().ToString("N"), "none.nsf"));
                // The failure is reported by one message box, and the tree still gets an unchecked
                // root node named after the file, with no children.
                Assert.Equal(new[] { "Could not find mail file" }, boxes.Seen);
                Assert.Equal(new[] { "none.nsf (unchecked)" }, Paths(Ui.Get<TreeView>(form, "folderTree")));
            }
        }

        // A MIME body (single part, not quoted-printable) gives the html or plain text as stored;
        // a rich text or text body has no MIME entity, leaves the html body empty and gives its text.
        [Theory]
        [InlineData("html", "<p>Hi there</p>", "")]
        [InlineData("plain", "", "Hi there")]
        [InlineData(null, "", "Hi there")]
        [InlineData("values", "", "Hi there")]
        public void BodyIsReadFromMimeOrFromItemValues(string subtype, string body, string plainbody)
        {
            NotesFile file = new NotesFile();
            // The html case stores markup and the others plain text, so each case's expected value
            // matches what was written.
            string text = subtype == "html" ? "<p>Hi there</p>" : "Hi there";
            // The null case puts the text directly inside the item with no value element, and
            // "values" writes it as a value element. The other subtypes write a MIME item: a
            // Content-Type header, a blank line, then the content.
            NotesFile.Document(file.View("1506"), NotesFile.Item(Subject, "S"), subtype == null ? new XElement("item", new XAttribute("name", Body), text)
                : subtype == "values" ? NotesFile.Item(Body, text)
                : NotesFile.MimeItem(Body, "Content-Type: text/" + subtype + "; charset=us-ascii\n\n" + text));
            try
            {
                using (PelteTor form = OpenWindow(file))
                {
                    Open(form, file.Save());
                    // Single also requires that the view lists exactly one row.
                    MailLinkList row = Select(form, Ui.Get<TreeView>(form, "folderTree").Nodes[0].Nodes[0]).Single();
                    Assert.Equal(body, row.body.Trim());
                    Assert.Equal(plainbody, row.plainbody.Trim());
                }
            }
            finally
            {
                Directory.Delete(file.Folder, true);
            }
        }
    }
}
