/*
 * Loads mail into the form from two sources and lists each message in messageListView while the
 * progress bar and status label follow along. LoadViewMessages walks every entry of a named view
 * in notesDatabase, takes HTML and plain text from the body item, reads the header items, writes
 * attachments to disk, and appends one MailLinkList per entry to mailLinks. OnFolderSelected maps
 * the selected tree node to a folder name and runs LoadViewWork on a new background worker,
 * resetting cancelRequested first so the loop's cancel check starts clear. LoadFoldersWork
 * disables the tree around ParseFolderMessages, which parses the matching files of one directory
 * into the shared mimeMessages and messageHeaders lists. Code that may run off the UI thread
 * changes controls through Invoke whenever InvokeRequired is true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Paravit;
using Domino;
using MailEncoding;


namespace PelteTor
{
    public partial class PelteTor : Form
    {
        /// <summary>
        /// Each entry is read in two passes over the same view index: a body pass and a header
        /// pass, each in its own try block, so a failure in one still leaves the other's values in
        /// the record. Per-entry failures are swallowed and still add a record with whatever fields
        /// were filled; only failures outside that loop reach the message box.
        /// </summary>
        private void LoadViewMessages(string viewName)
        {
            try
            {
                // The list is replaced only when it holds items, so the loop always appends to an
                // empty list. Code holding the old list keeps the old items.
                if (mailLinks.Count > 0) {
                    mailLinks = new System.Collections.Generic.List<MailLinkList>();
                }

                // With no database open nothing is loaded and no message is shown.
                if (notesDatabase != null)
                {
                    Domino.NotesView view;
                    view = notesDatabase.GetView(viewName);
                    
                    System.Collections.Generic.List<AttachmentList> attlist = new System.Collections.Generic.List<AttachmentList>();
                    
                    Domino.NotesViewEntryCollection viewEntries;
                    // The entry count is read from this collection on every loop test and again in
                    // the progress code.
                    viewEntries = view.AllEntries;
                    
                    if (folderTree.InvokeRequired)
                    {
                        // Invoke runs the delegate on the thread that owns the tree, which also
                        // owns the progress bar, so the bar is only ever changed from that thread.
                        folderTree.Invoke((System.Windows.Forms.MethodInvoker)(() => 
                        {
                            // The bar's Maximum is raised only for views with more entries than
                            // it (100 at start, less after a folder of few files); smaller views
                            // keep whatever Maximum the bar already had.
                            if (viewEntries.Count > progressBar.Maximum)
                            {
                                progressBar.Maximum = viewEntries.Count;
                            }
                        }
                        )
                        );
                    } else
                    {
                        if (viewEntries.Count > progressBar.Maximum)
                        {
                            progressBar.Maximum = viewEntries.Count;
                        }

                    }
                    
                    // Indexes run from 1 to Count inclusive and are passed to GetNthEntry. The
                    // same number becomes szNo and the attachment folder suffix.
                    int rowCount = 1;
                    while (rowCount <= viewEntries.Count) {
                        // The flag is checked once per entry, before any work on it. A break keeps
                        // the records already added to mailLinks and the list view.
                        if (cancelRequested) {
                            break;
                        }

                        // All text fields are reset for each entry, so a failed body read leaves
                        // empty strings rather than the previous message's text.
                        string subject = "";
                        string body = "";
                        string plaintext = "";
                        string plainbody = "";
                        string partText = "";

                        try
                        {
                            Domino.NotesViewEntry bodyEntry;
                            bodyEntry = viewEntries.GetNthEntry(rowCount);
                            
                            if (bodyEntry != null)
                            {
                                Domino.NotesDocument document;
                                document = bodyEntry.Document;
                                
                                Domino.NotesItem item;
                                // The body item is looked up by a decoded name. If the item is
                                // missing, body and plainbody stay empty for this entry.
                                item = document.GetFirstItem(System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("Qm9keQ==")));
                                
                                string htmlBody = "";
                                if (item != null)
                                {
                                    Domino.NotesMIMEEntity entity;
                                    entity = item.GetMIMEEntity();

                                    if (entity != null)
                                    {
                                        // The content type is lowercased before the comparison, so
                                        // the stored value may use any letter case. Only this type
                                        // goes through the child walk; every other type takes the
                                        // single-part branch.
                                        if (entity.ContentType.ToLower() == System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("bXVsdGlwYXJ0L2FsdGVybmF0aXZl")))
                                        {
                                            Domino.NotesMIMEEntity child;
                                            child = entity.GetFirstChildEntity();
                                            while (child != null) {
                                                // Parts in this transfer encoding go through
                                                // DecodeBase64Text before being kept. Parts in other
                                                // encodings skip that call and are taken as they
                                                // are.
                                                if (child.Encoding.ToString() == System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("cXVvdGVkLXByaW50YWJsZQ==")))
                                                {
                                                    if (child.ContentSubType.ToLower() == System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("aHRtbA==")))
                                                    {
                                                        partText = child.ContentAsText;
                                                        partText = ExportNSFOptions.DecodeBase64Text(partText);
                                                        // First every equals sign followed by a newline
                                                        // becomes the marker string. Then every marker
                                                        // followed directly by a newline is removed. Example
                                                        // with NL as the newline: "a=NLNLb" becomes "a",
                                                        // marker, "NLb", then "ab".
                                                        partText = partText.Replace("=" + System.Environment.NewLine, System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("fg==")));
                                                        partText = partText.Replace(System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("fg==")) + System.Environment.NewLine, "");
                                                        // HTML parts are appended, not assigned, so several
                                                        // HTML parts in one message are joined in walk
                                                        // order.
                                                        htmlBody += partText;
                                                    } else if (child.ContentSubType.ToLower() == System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("cGxhaW4=")))
                                                    {
                                                        partText = child.ContentAsText;
                                                        // Plain parts are also appended, so two plain parts
                                                        // end up as one string in the order they are
                                                        // visited.
                                                        plaintext += ExportNSFOptions.DecodeBase64Text(partText);
                                                    }

                                                } else if (child.ContentSubType.ToLower() == System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("aHRtbA==")))
                                                {
                                                    partText = child.ContentAsText;
                                                    partText = partText.Replace("=" + System.Environment.NewLine, System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("fg==")));
                                                    partText = partText.Replace(System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("fg==")) + System.Environment.NewLine, "");
                                                    htmlBody += partText;

                                                } else if (child.ContentSubType.ToLower() == System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("cGxhaW4=")))
                                                {
                                                    plaintext += child.ContentAsText;
                                                }

                                                // Steps the walk depth-first: first child, else next
                                                // sibling, else the parent's next sibling. Example:
                                                // children A and B, where B holds B1 and B2, are
                                                // visited as A, B, B1, B2. After B2 the parent B has
                                                // no next sibling, so child becomes null and the
                                                // loop ends.
                                                Domino.NotesMIMEEntity nextChild;
                                                nextChild = child.GetFirstChildEntity();

                                                if (nextChild == null) {
                                                    nextChild = child.GetNextSibling();

                                                    if (nextChild == null) {
                                                        // Climbs only one level, so the walk ends as soon as
                                                        // neither the part nor its parent has a next
                                                        // sibling.
                                                        nextChild = child.GetParentEntity();

                                                        if (nextChild != null) {
                                                            nextChild = nextChild.GetNextSibling();
                                                        }

                                                    }

                                                }

                                                child = nextChild;
                                            }

                                        } else
                                        {
                                            // Single-part bodies: the same encoding test decides
                                            // whether DecodeBase64Text is applied.
                                            if (entity.Encoding.ToString() == System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("cXVvdGVkLXByaW50YWJsZQ==")))
                                            {
                                                // A failure while reading the part is swallowed,
                                                // leaving htmlBody and plaintext as they were before
                                                // it.
                                                try
                                                {
                                                    if (entity.ContentSubType.ToLower() == System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("aHRtbA==")))
                                                    {
                                                        partText = entity.ContentAsText;
                                                        partText = ExportNSFOptions.DecodeBase64Text(partText);
                                                        partText = partText.Replace("=" + System.Environment.NewLine, System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("fg==")));
                                                        // In the single-part branch the second replacement
                                                        // removes every occurrence of a different decoded
                                                        // constant, unlike the marker-plus-newline removal
                                                        // used for child parts.
                                                        partText = partText.Replace(System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("IA==")), "");
                                                        htmlBody += partText;

                                                    } else if (entity.ContentSubType.ToLower() == System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("cGxhaW4=")))
                                                    {
                                                        partText = entity.ContentAsText;
                                                        plaintext += ExportNSFOptions.DecodeBase64Text(partText);
                                                    }

                                                } catch (System.Exception ex)
                                                {
                                                }

                                            } else
                                            {
                                                try
                                                {
                                                    if (entity.ContentSubType.ToLower() == System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("aHRtbA==")))
                                                    {
                                                        // Here the single HTML part is assigned rather than
                                                        // appended, since this branch reads only one entity.
                                                        htmlBody = entity.ContentAsText;
                                                    } else if (entity.ContentSubType.ToLower() == System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("cGxhaW4=")))
                                                    {
                                                        plaintext += entity.ContentAsText;
                                                    }
                                                } catch (System.Exception ex)
                                                {
                                                }
                                            }

                                            if (htmlBody == null) {
                                                htmlBody = item.Text;
                                            }
                                        }

                                    } else
                                    {
                                        // With no MIME entity the item's text is the plain body.
                                        // Any failure leaves the plain text empty.
                                        try
                                        {
                                            plaintext = item.Text;
                                        } catch
                                        {
                                        }
                                    }

                                    // Both fields are set only when the body item exists.
                                    // Otherwise they keep the empty values from the top of the
                                    // loop.
                                    body = htmlBody;
                                    plainbody = plaintext;
                                }

                            }

                            bodyEntry = null;
                        } catch (System.Exception ex)
                        {
                        }
                        
                        
                        Domino.NotesViewEntry headerEntry;
                        // The entry is fetched again by the same index so the header pass does not
                        // depend on the body pass having succeeded.
                        headerEntry = viewEntries.GetNthEntry(rowCount);
                        
                        subject = "";
                        string from = "";
                        string to = "";
                        string cc = "";
                        string bcc = "";
                        string date = "";
                        string attachmentNames = "";
                        // Reset for every entry before the header pass, so attachments never carry
                        // over from the previous message, even when this entry's lookups fail.
                        attlist = new System.Collections.Generic.List<AttachmentList>();

                        if (headerEntry != null)
                        {
                            try
                            {
                                Domino.NotesDocument document;
                                document = headerEntry.Document;
                                // Every header value goes through FirstElementToString, so each field is a
                                // string no matter what GetItemValue returns.
                                subject = ExportNSFOptions.FirstElementToString(document.GetItemValue(System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("U3ViamVjdA=="))));
                                // Each header is read from its own decoded item name. A failure on
                                // any of these lines skips the remaining headers and the
                                // attachments for this entry.
                                to = ExportNSFOptions.FirstElementToString(document.GetItemValue(System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("U2VuZFRv"))));
                                cc = ExportNSFOptions.FirstElementToString(document.GetItemValue(System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("Q29weVRv"))));
                                bcc = ExportNSFOptions.FirstElementToString(document.GetItemValue(System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("Qmxp"))));
                                from = ExportNSFOptions.FirstElementToString(document.GetItemValue(System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("UHJpbmNpcGFs"))));
                                date = ExportNSFOptions.FirstElementToString(document.GetItemValue(System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("UG9zdGVkRGF0ZQ=="))));

                                try
                                {
                                    if (from.Contains("<"))
                                    {
                                        System.Text.RegularExpressions.Regex addressPattern;
                                        addressPattern = new System.Text.RegularExpressions.Regex("<(.+)>");
                                        System.Text.RegularExpressions.Match addressMatch = addressPattern.Match(from);

                                        from = addressMatch.Groups[1].ToString();
                                        if (from.Contains(" "))
                                        {
                                            string[] tokens;
                                            tokens = System.Text.RegularExpressions.Regex.Split(from, " ");
                                            from = tokens[0];
                                        }

                                    }

                                } catch
                                {
                                }

                                // When the first date item yields nothing, a second decoded item
                                // name is tried.
                                if (date == "" || date == null) {
                                    date = ExportNSFOptions.FirstElementToString(document.GetItemValue(System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("RGF0ZQ=="))));
                                }

                                attachmentNames = "";

                                // Attachments are looked for only when the document reports
                                // embedded objects. The scan then checks every item by name with
                                // an exact, case-sensitive match.
                                if (document.HasEmbedded)
                                {
                                    object[] items;
                                    items = (object[])document.Items;

                                    for (int i = 0; i < items.Length; i++) {
                                        Domino.NotesItem attachmentItem;
                                        attachmentItem = (Domino.NotesItem)items[i];
                                        if (attachmentItem.Name.Equals(System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("RmlsZQ==")))) {
                                            object[] itemValues;
                                            itemValues = (object[])attachmentItem.Values;

                                            // The first value of the item is taken as the
                                            // attachment's file name and appended with a trailing
                                            // ";".
                                            attachmentNames = attachmentNames + itemValues[0].ToString() + ";";

                                            string attName;
                                            attName = itemValues[0].ToString();
                                            string attachmentFolder;
                                            // The row number is added straight onto
                                            // outputDirectory with no separator. Example:
                                            // "C:\out\" and row 3 give "C:\out\3", so
                                            // outputDirectory needs its own trailing separator to
                                            // get a subfolder.
                                            attachmentFolder = outputDirectory + rowCount.ToString();

                                            // CreateDirectory also succeeds when the folder
                                            // already exists, so an entry with several attachments
                                            // reuses one folder.
                                            System.IO.Directory.CreateDirectory(attachmentFolder);
                                            string attachmentPath;
                                            // GetFileName strips any directory part of the stored
                                            // name, so the file always lands directly in this
                                            // entry's folder.
                                            attachmentPath = attachmentFolder + "\\" + System.IO.Path.GetFileName(attName);

                                            AttachmentList attachment;
                                            attachment = new AttachmentList();
                                            attachment.fileName = attName;
                                            attachment.filepath = attachmentPath;
                                            // The attachment is recorded before extraction. If
                                            // ExtractFile throws, the catch below ends the scan of
                                            // the remaining items, and this attachment stays in
                                            // attlist.
                                            attlist.Add(attachment);

                                            Domino.NotesEmbeddedObject embeddedObject;
                                            embeddedObject = document.GetAttachment(itemValues[0].ToString());

                                            embeddedObject.ExtractFile(attachmentPath);
                                        }
                                    }

                                }

                            } catch (System.Exception ex)
                            {
                            }
                        }
                        
                        headerEntry = null;
                        MailLinkList mailLink;
                        mailLink = new MailLinkList();
                        // szNo matches the suffix of the attachment folder, so record 3's files
                        // sit in the folder ending in 3.
                        mailLink.szNo = rowCount;
                        mailLink.szFrom = from;
                        mailLink.szTo = to;
                        mailLink.szCc = cc;
                        mailLink.szBcc = bcc;
                        mailLink.szSubject = subject;
                        mailLink.body = body;
                        mailLink.plainbody = plainbody;
                        mailLink.szDate = date;
                        // Every record from this loop gets the same decoded type constant.
                        mailLink.szTYPE = System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("UGVyc29u"));

                        // The status field is one of two decoded constants, chosen only by whether
                        // any attachment was recorded for this entry.
                        if (attlist.Count > 0) {
                            mailLink.szATTSTAT = System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("SGFzIEF0dGFjaG1lbnRzIGZyb20gQVNQTkU="));
                            mailLink.List_Attachment = attlist;
                        } else
                        {
                            mailLink.szATTSTAT = System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("VW5yZWFkIEFTUE5FIEl0ZW1zIGZyb20gQVNQTkU="));
                        }

                        mailLinks.Add(mailLink);
                        // Invoke waits until the delegate has run, so the lambda reads rowCount
                        // before the increment at the end of the loop. With the current maximum
                        // rule, the value never exceeds the bar's Maximum.
                        if (folderTree.InvokeRequired)
                        {
                            folderTree.Invoke((System.Windows.Forms.MethodInvoker)(() => 
                            {
                                messageListView.AddObject(mailLink);
                                progressBar.Value = rowCount;
                                statusLabel.Text = System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("Q29ycnVwdGlvbiBjaGVja3NjaGVtYSBFJiBFWC4gUGxlYXNlIGNoZWNrIHRoZSBzZWN1cml0eSBhbmQgdGhlIGFib3ZlIG5lY2Vzc2FyeSBmbGFncyBvZiB5b3VyIGluc3RhbGxhdGlvbi4=")) + subject + System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("ewk="));
                                statusLabel.Text = subject;
                            }
                            )
                            );
                        } else
                        {
                            messageListView.AddObject(mailLink);
                            progressBar.Value = rowCount;
                            statusLabel.Text = System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("Q29ycnVwdGlvbiBjaGVja3NjaGVtYSBFJiBFWC4gUGxlYXNlIGNoZWNrIHRoZSBzZWN1cml0eSBhbmQgdGhlIGFib3ZlIG5lY2Vzc2FyeSBmbGFncyBvZiB5b3VyIGluc3RhbGxhdGlvbi4=")) + subject + System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("ewk="));
                            statusLabel.Text = subject;
                        }

                        // The counter moves on even when the entry was null or its reads failed,
                        // so every index gets exactly one record unless the loop is cancelled.
                        rowCount++;
                    }

                }

            } catch (System.Exception ex)
            {
                // Exceptions from opening the view or reading its entries end the whole load and
                // show only their message.
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }

        }
        
        /// <summary>
        /// Finds the FolderList entry whose node is the selected node, clears the current view and
        /// collections, and starts a background worker that runs LoadViewWork. While the previous
        /// worker is still busy, the selection starts nothing. All exceptions are swallowed.
        /// </summary>
        private void OnFolderSelected(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            // Any exception here, for example from a null SelectedNode, is swallowed and nothing
            // starts.
            try
            {
                if (this.backgroundWorker.IsBusy)
                {
                    return;
                }
                // Cleared before a new load so a cancel requested earlier cannot stop the new loop
                // at its first entry.
                cancelRequested = false;
                System.Windows.Forms.TreeNode selectedNode = this.folderTree.SelectedNode;
                String nodePath = "";
                currentFolderName = "";
                nodePath = selectedNode.FullPath;

                if ((nodePath != ""))
                {
                    // Nodes are compared by reference. If several entries share the node, the last
                    // match sets the folder name.
                    foreach (FolderList folderEntry in folderEntries)
                    {
                        if ((selectedNode == folderEntry.currentNode))
                        {
                            currentFolderName = folderEntry.foldername;
                        }
                    }

                }

                // When no entry matches, the list view and collections are left untouched.
                if ((currentFolderName != ""))
                {
                    this.messageListView.ClearObjects();
                    this.tempMessageHeaderList = new System.Collections.Generic.List<ExMailHeaderClass>();
                    this.mapiMessages = new System.Collections.Generic.List<Aspose.Email.Mapi.MapiMessage>();
                    // A new worker replaces the old one on each load, so the busy check above
                    // always looks at the worker from the last load.
                    this.backgroundWorker = new System.ComponentModel.BackgroundWorker();
                    this.backgroundWorker.WorkerReportsProgress = true;
                    this.backgroundWorker.WorkerSupportsCancellation = true;

                    this.backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(LoadViewWork);

                    // A newly created worker is not busy, so this branch starts it.
                    if (!this.backgroundWorker.IsBusy)
                    {
                        this.backgroundWorker.RunWorkerAsync();
                    }

                }

            } catch
            {
            }
        }
        
        private void LoadFoldersWork(object sender, DoWorkEventArgs e)
        {
            // The tree is disabled for the whole parse so no folder can be selected while the
            // shared lists are being filled.
            if (this.folderTree.InvokeRequired)
            {
                folderTree.Invoke((System.Windows.Forms.MethodInvoker)(() => 
                {
                    this.folderTree.Enabled = false;
                }
                )
                );
            } else
            {
                this.folderTree.Enabled = false;
            }

            // ParseFolderMessages catches its own exceptions, so control returns here and the tree
            // is enabled again after a failed parse.
            ParseFolderMessages(this.rootFolders);
            if (this.folderTree.InvokeRequired)
            {
                folderTree.Invoke((System.Windows.Forms.MethodInvoker)(() => 
                {
                    this.folderTree.Enabled = true;
                }
                )
                );
            } else
            {
                this.folderTree.Enabled = true;
            }

        }
        
        private void ParseFolderMessages(clsFolderList cFolderInfo)
        {
            try
            {
                System.IO.DirectoryInfo objFolderInfo;
                // The tree node's FullPath, the node texts joined by the tree's separator, is used
                // directly as a directory path. Only files at the top level of that directory are
                // listed.
                objFolderInfo = new System.IO.DirectoryInfo(cFolderInfo.TreeNode.FullPath);
                System.IO.FileInfo[] files;
                files = objFolderInfo.GetFiles();

                int countfile;
                // The count includes files of every extension. The bar's Maximum is set one above
                // it, and the value only counts parsed files, so it stays below Maximum. Example:
                // 5 files, 3 of them parsed, give Maximum 6 and values 0, 1, 2.
                countfile = files.Count();
                if (countfile > 0)
                {
                    if (this.progressLabel.InvokeRequired)
                    {
                        progressLabel.Invoke((System.Windows.Forms.MethodInvoker)(() => 
                        {
                            this.progressBar.Maximum = countfile + 1;
                            this.statusLabel.Text = (System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("RXhwb3J0aW5nIG1haWxzIGZyb20gLyAtIA==")) + cFolderInfo.TreeNode.FullPath + System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("ewk=")));
                        })
                        );
                    } else
                    {
                        if (countfile > 0)
                        {
                            this.progressBar.Maximum = countfile + 1;
                            this.statusLabel.Text = System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("RXhwb3J0aW5nIG1haWxzIGZyb20gLyAtIA==")) + cFolderInfo.TreeNode.FullPath + System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("ewk="));
                        }

                    }

                    if (countfile > 0)
                    {
                        int i;
                        i = 0;
                        foreach (System.IO.FileInfo file in objFolderInfo.GetFiles()) {

                            string strFileExtnsn;
                            strFileExtnsn = file.Extension;
                            // FileInfo.Extension includes the leading dot, and == compares with
                            // exact letter case, so only names that match the decoded constant
                            // exactly are parsed.
                            if (strFileExtnsn == System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("Lm1pbWU=")))
                            {
                                try
                                {
                                    Mime mime;

                                    // Parse reads the file and returns a new object.
                                    mime = Mime.Parse(file.FullName);
                                    // The parsed message is added before its header is built. A
                                    // later failure in this try leaves it in mimeMessages without
                                    // a matching header, so the two lists can differ in length.
                                    this.mimeMessages.Add(mime);
                                    clsMessageHeader header;
                                    header = new clsMessageHeader();

                                    string strfrom = "";
                                    string strcc = "";
                                    string strbcc = "";
                                    string subject = "";
                                    string strTo = "";
                                    string strDate = "";
                                    MimeEntity[] entitys;
                                    entitys = mime.MimeEntities;

                                    if (entitys != null) {
                                        for (int j = 0; j < entitys.Length; j++) {
                                            if (!((entitys[j].From == null))) {
                                                try
                                                {
                                                    AddressList listaddress;
                                                    listaddress = entitys[j].From;
                                                    for (int l = 0; l < listaddress.Count; l++) {
                                                        if (!((listaddress[l] == null))) {
                                                            try
                                                            {
                                                                MailboxAddress address;
                                                                // An address that is not a MailboxAddress makes the
                                                                // cast throw, and the inner catch skips just that
                                                                // one address.
                                                                address = ((MailboxAddress)(listaddress[l]));
                                                                if (!((address == null)))
                                                                {
                                                                    strfrom = strfrom + address.MailboxString + ";";
                                                                }

                                                            } catch (System.Exception ex)
                                                            {
                                                            }

                                                        }

                                                    }

                                                } catch (System.Exception ex)
                                                {
                                                }

                                            }

                                            if (!((entitys[j].Cc == null))) {
                                                try
                                                {
                                                    AddressList listaddress;
                                                    listaddress = entitys[j].Cc;
                                                    for (int l = 0; l < listaddress.Count; l++) {
                                                        if (!((listaddress[l] == null))) {
                                                            try
                                                            {
                                                                MailboxAddress address;
                                                                address = ((MailboxAddress)(listaddress[l]));
                                                                if (!((address == null)))
                                                                {
                                                                    strcc = strcc + address.MailboxString + ";";
                                                                }

                                                            } catch (System.Exception ex)
                                                            {
                                                            }

                                                        }

                                                    }

                                                } catch (System.Exception ex)
                                                {
                                                }

                                            }

                                            if (!((entitys[j].Bcc == null))) {
                                                try
                                                {
                                                    AddressList listaddress;
                                                    listaddress = entitys[j].Bcc;
                                                    for (int l = 0; l < listaddress.Count; l++) {
                                                        if (!((listaddress[l] == null))) {
                                                            try
                                                            {
                                                                MailboxAddress address;
                                                                address = ((MailboxAddress)(listaddress[l]));
                                                                if (!((address == null)))
                                                                {
                                                                    strbcc = strbcc + address.MailboxString + ";";
                                                                }

                                                            } catch (System.Exception ex)
                                                            {
                                                            }

                                                        }

                                                    }

                                                } catch (System.Exception ex)
                                                {
                                                }

                                            }

                                            if (!((entitys[j].To == null))) {
                                                try
                                                {
                                                    AddressList listaddress;
                                                    listaddress = entitys[j].To;
                                                    for (int l = 0; l < listaddress.Count; l++) {
                                                        if (!((listaddress[l] == null))) {
                                                            try
                                                            {
                                                                MailboxAddress address;
                                                                address = ((MailboxAddress)(listaddress[l]));
                                                                if (!((address == null)))
                                                                {
                                                                    strTo = strTo + address.MailboxString + ";";
                                                                }

                                                            } catch (System.Exception ex)
                                                            {
                                                            }

                                                        }

                                                    }

                                                } catch (System.Exception ex)
                                                {
                                                }

                                            }

                                            // Each entity with a subject overwrites the earlier
                                            // one, so the last entity that has a subject wins.
                                            if (!((entitys[j].Subject == null)))
                                            {
                                                subject = entitys[j].Subject;
                                            }

                                        }

                                        // The date comes only from the main entity and is read
                                        // only when the entity array exists. Otherwise strDate
                                        // stays "".
                                        strDate = mime.MainEntity.Date.ToString();
                                    }

                                    // Starts from the no-attachment constant and switches to the
                                    // other constant once any attachment has a disposition file
                                    // name.
                                    header.szATTSTAT = System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("VW5yZWFkIEFTUE5FIEl0ZW1zIGZyb20gQVNQTkU="));
                                    for (int j = 0; j < mime.Attachments.Length; j++) {
                                        if (!((mime.Attachments[j].ContentDisposition_FileName == null))) {
                                            header.szATTSTAT = System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("SGFzIEF0dGFjaG1lbnRzIGZyb20gQVNQTkU="));
                                        }

                                    }

                                    // The number is zero-based and counts only parsed files,
                                    // unlike the 1-based szNo of view entries.
                                    header.no = i;
                                    header.szDate = strDate;
                                    header.szFrom = strfrom;
                                    header.szSubject = subject;
                                    if (this.messageListView.InvokeRequired)
                                    {
                                        // Invoke waits for the delegate, so it reads i before the
                                        // increment below.
                                        this.messageListView.Invoke((System.Windows.Forms.MethodInvoker)(() => 
                                        {
                                            this.progressBar.Value = i;
                                            this.messageListView.AddObject(header);
                                        }
                                        )
                                        );
                                    } else
                                    {
                                        this.progressBar.Value = i;
                                        this.messageListView.AddObject(header);
                                    }

                                    this.messageHeaders.Add(header);
                                    // The label is written after the increment, so the first
                                    // parsed message reports 1 against countfile.
                                    i++;
                                    if (this.progressLabel.InvokeRequired)
                                    {
                                        this.progressLabel.Invoke((System.Windows.Forms.MethodInvoker)(() => 
                                        {
                                            if (subject != null)
                                            {
                                                statusLabel.Text = (System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("TWFpbHMgb24gcHJvY2Vzc2luZyAtICM=")) + i + System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("IC8g")) + countfile + System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("IC0g")) + subject + System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("ewk=")));
                                            }

                                        })
                                        );
                                    } else
                                    {
                                        if (subject != null)
                                        {
                                            statusLabel.Text = System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("TWFpbHMgb24gcHJvY2Vzc2luZyAtICM=")) + i + System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("IC8g")) + countfile + System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("IC0g")) + subject + System.Text.Encoding.Default.GetString(System.Convert.FromBase64String("ewk="));
                                        }

                                    }

                                } catch
                                {
                                }

                            }

                        }

                    }

                    // The folder gets the form's shared lists themselves, so messages from every
                    // folder parsed before are included, and later additions show through it too.
                    // This happens only when the directory had files.
                    cFolderInfo.MBOXMessageList = this.mimeMessages;
                    cFolderInfo.MBOXMessageHeaderList = this.messageHeaders;
                }

            } catch (System.Exception ex)
            {
                // Failures outside the per-file handling, such as a missing directory, show only
                // the exception message.
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }

        }
    }
}
