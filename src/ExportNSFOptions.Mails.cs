/*
 * Exports the documents of one Notes view as mail messages, one view row at a time, in the format
 * held in exportFormat. For each row it reads the body from the document's MIME entity or item
 * text. It also reads sender, recipients, subject and received time, and extracts embedded files
 * into a temp folder for that row. WriteMessageFile turns these values into a message file.
 * Depending on the format, that file is kept in the export folder, appended to one shared file,
 * handed to AddMail, or parsed again with Mime.Parse and saved through Aspose.Email as EMLX, HTML
 * or MSG. Progress reaches the UI through currentProgress, messageList, exportProgressBar and
 * statusLabel, and the cancelRequested field is polled before each row.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Runtime.CompilerServices;
using Domino;

using Paravit;
using MailEncoding;

namespace PelteTor
{
    public partial class ExportNSFOptions : Form
    {
        /// <summary>
        /// The view named viewName is read from database, and each of its first exportCount entries
        /// becomes one exported message. Errors while reading one row's body or details are
        /// swallowed, so the loop goes on. An exception outside those inner blocks ends the export:
        /// it is shown in a message box and mboxWriter is closed. Controls are reached through
        /// InvokeRequired and Invoke, so the method can be called from a worker thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExportViewAsMails(string viewName)
        {
            // The writer is opened only for the combined-file format, so it stays null for every
            // other format. The cancel path, the end of the loop and the error path close it.
            StreamWriter mboxWriter = null;
            try
            {

                // With no open database nothing is read and no file is created.
                if (database != null)
                {
                    // bodyFormat is chosen again for every row from whether bodyText ended up
                    // empty. messageDate is never assigned here and goes to WriteMessageFile as an
                    // empty string.
                    string bodyFormat = "";
                    string messageDate = "";

                    int exportCount = 0;

                    exportCount = 0;
                    // GetView looks the view up by name. The entries of AllEntries are then read
                    // by position with GetNthEntry, not by iterating the collection.
                    NotesView notesView = database.GetView(viewName);

                    List<AttachmentList> attachmentList = new List<AttachmentList>();

                    NotesViewEntryCollection notesViewCollection = notesView.AllEntries;

                    if (notesViewCollection.Count > 100)
                    {
                        exportProgressBar.Invoke(new MethodInvoker(() =>
                        {
                        }));
                    }
                    // Unless SoftwareAs equals decoded string 662, at most 30 entries are
                    // exported: a view with 120 entries gives exportCount 30, and one with 12
                    // gives 12. When it matches, every entry is exported.
                    if (SoftwareAs != StringTable.StringDecoder.Decode(662))
                    {
                        if (notesViewCollection.Count > 30) { exportCount = 30; }
                        else { exportCount = notesViewCollection.Count; }
                    }
                    else
                    {
                        exportCount = notesViewCollection.Count;
                    }
                    // loaded_message_count always gets the full entry count, even when exportCount
                    // is capped. For a 120-entry view with the cap, the list shows 120 loaded
                    // while saved_message_count stops at 30.
                    currentProgress.loaded_message_count = notesViewCollection.Count;

                    // currentProgress is added to messageList once, before any row is written, so
                    // later rows only need RefreshObject. Off the UI thread this is left to
                    // AddPendingItemToList; on it, the object is added, refreshed and the last
                    // list row scrolled into view.
                    if (exportProgressBar.InvokeRequired)
                    {
                        exportProgressBar.Invoke(new MethodInvoker(AddPendingItemToList));
                    }
                    else
                    {
                        if (currentProgress != null)
                        {
                            messageList.AddObject(currentProgress);
                            messageList.RefreshObject(currentProgress);
                            messageList.EnsureVisible(messageList.GetItemCount() - 1);
                        }
                    }

                    // Only in this format is one output file opened for the whole view. Its name
                    // joins exportFolderPath, decoded string 822, the last segment of viewName and
                    // decoded string 5974. Path.GetFileName drops any folder part of the view
                    // name, so a view named like a path still gives one file directly in the
                    // export folder.
                    if (exportFormat == StringTable.StringDecoder.Decode(408))
                    {
                        string mboxPath = (exportFolderPath + StringTable.StringDecoder.Decode(822) + Path.GetFileName(viewName) + StringTable.StringDecoder.Decode(5974));
                        mboxWriter = new StreamWriter(mboxPath);
                    }

                    // GetNthEntry counts from 1, so the loop runs from 1 to exportCount inclusive. The
                    // row number also serves as a unique suffix for file names and temp folders.
                    for (int rowCount = 1; rowCount <= exportCount; rowCount++)
                    {
                        // Cancellation is checked only at the start of a row, so the row in
                        // progress always finishes. Files already written stay, and the shared
                        // file is closed before returning. The progress bar keeps its last value.
                        if (cancelRequested == 1)
                        {
                            if (mboxWriter != null)
                            {
                                mboxWriter.Close();
                            }
                            return;
                        }
                        // These start empty for every row, so no text carries over from the
                        // previous message. partText holds one MIME part at a time. bodyText and
                        // fallbackBody receive the final HTML and plain text, and stay empty when
                        // the entry or the body item is missing.
                        string bodyText = "", partText = "", plainText = "", fallbackBody = "";

                        try
                        {
                            // The body is read in its own try block, apart from the detail read
                            // below. A failure here only leaves bodyText and fallbackBody empty,
                            // and the row is still exported with its subject, sender and
                            // attachments.
                            var viewEntry = notesViewCollection.GetNthEntry(rowCount);

                            if (viewEntry != null)
                            {
                                var document = viewEntry.Document;
                                
                                // The item named by decoded string 1752 is the body source. If the
                                // document has no such item, both texts stay empty.
                                var bodyItem = document.GetFirstItem(StringTable.StringDecoder.Decode(1752));
                                string htmlText = "";

                                if (bodyItem != null)
                                {

                                    // A body stored as MIME is read part by part. An item without
                                    // a MIME entity falls to the Text branch further down.
                                    var entity = bodyItem.GetMIMEEntity();
                                    if (entity != null)
                                    {
                                        // When the top entity's content type, in lower case,
                                        // matches decoded string 5988, the body is a tree of parts
                                        // and every matching descendant is collected. Otherwise
                                        // the single entity is read directly.
                                        if (entity.ContentType.ToLower() == StringTable.StringDecoder.Decode(5988))
                                        {
                                            NotesMIMEEntity nextEntity;

                                            // The walk is depth first and keeps no stack: after
                                            // each part it steps to the first child, else the next
                                            // sibling, else the parent's next sibling. For a root
                                            // R with children A and B, where A has one child A1,
                                            // it visits A, then A1. A1 has no child or sibling, so
                                            // it goes to A's next sibling B. B has neither, so R's
                                            // next sibling is taken, and the walk ends when that
                                            // is null.
                                            for (var childEntity = entity.GetFirstChildEntity(); childEntity != null;
                                             childEntity = nextEntity)
                                            {
                                                // Parts whose encoding matches decoded string 6010
                                                // go through DecodeBase64Text before use. Other
                                                // parts are taken from ContentAsText as they are.
                                                if (childEntity.Encoding.ToString() == StringTable.StringDecoder.Decode(6010))
                                                {
                                                    // Parts with subtype 4764 are appended to htmlText
                                                    // and parts with subtype 6050 to plainText, so
                                                    // several parts of one subtype are joined in walk
                                                    // order. Parts of any other subtype add no text, but
                                                    // their children are still visited.
                                                    if (childEntity.ContentSubType.ToLower() == StringTable.StringDecoder.Decode(4764))
                                                    {
                                                        partText = childEntity.ContentAsText;

                                                        partText = DecodeBase64Text(partText);

                                                        // The two replacements run in this order: first
                                                        // every 6034 becomes 6044, then each 6044 directly
                                                        // followed by Environment.NewLine is dropped. So a
                                                        // 6034 or 6044 that ends a line is removed together
                                                        // with the line break, while one inside a line is
                                                        // left as 6044.
                                                        partText = partText.Replace(StringTable.StringDecoder.Decode(6034), StringTable.StringDecoder.Decode(6044));
                                                        partText = partText.Replace(StringTable.StringDecoder.Decode(6044) + System.Environment.NewLine, "");

                                                        htmlText += partText;
                                                    }
                                                    else if (childEntity.ContentSubType.ToLower() == StringTable.StringDecoder.Decode(6050))
                                                    {
                                                        partText = childEntity.ContentAsText;
                                                        plainText += DecodeBase64Text(partText);
                                                    }
                                                }
                                                else
                                                {
                                                    // Same subtype dispatch without decoding. The HTML
                                                    // part gets the same two replacements as in the
                                                    // decoded branch above.
                                                    if (childEntity.ContentSubType.ToLower() == StringTable.StringDecoder.Decode(4764))
                                                    {
                                                        partText = childEntity.ContentAsText;
                                                        partText = partText.Replace(StringTable.StringDecoder.Decode(6034), StringTable.StringDecoder.Decode(6044));
                                                        partText = partText.Replace(StringTable.StringDecoder.Decode(6044) + System.Environment.NewLine, "");
                                                        htmlText += partText;
                                                    }
                                                    else if (childEntity.ContentSubType.ToLower() == StringTable.StringDecoder.Decode(6050))
                                                    {
                                                        plainText += childEntity.ContentAsText;
                                                    }
                                                }
                                                nextEntity = childEntity.GetFirstChildEntity();

                                                if (nextEntity == null)
                                                {
                                                    nextEntity = childEntity.GetNextSibling();
                                                    if (nextEntity == null)
                                                    {
                                                        nextEntity = childEntity.GetParentEntity();
                                                        if (nextEntity != null)
                                                        {
                                                            nextEntity = nextEntity.GetNextSibling();
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A single entity outside a tree: the same encoding
                                            // and subtype tests decide whether it is decoded and
                                            // whether it goes to htmlText or plainText. Each
                                            // branch has its own catch, so a failed read leaves
                                            // both texts as they were.
                                            if (entity.Encoding.ToString() == StringTable.StringDecoder.Decode(6010))
                                            {
                                                try
                                                {
                                                    if (entity.ContentSubType.ToLower() == StringTable.StringDecoder.Decode(4764))
                                                    {
                                                        partText = entity.ContentAsText;

                                                        partText = DecodeBase64Text(partText);

                                                        partText = partText.Replace(StringTable.StringDecoder.Decode(6034), StringTable.StringDecoder.Decode(6044));
                                                        // Unlike the tree walk, the second replacement here
                                                        // removes decoded string 6064 rather than 6044
                                                        // followed by Environment.NewLine.
                                                        partText = partText.Replace(StringTable.StringDecoder.Decode(6064), "");
                                                        htmlText += partText;

                                                    }
                                                    else if (entity.ContentSubType.ToLower() == StringTable.StringDecoder.Decode(6050))
                                                    {
                                                        partText = entity.ContentAsText;
                                                        plainText += DecodeBase64Text(partText);
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                }
                                            }
                                            else
                                            {
                                                try
                                                {
                                                    if (entity.ContentSubType.ToLower() == StringTable.StringDecoder.Decode(4764))
                                                    {
                                                        // Here htmlText is assigned, not appended. It is
                                                        // still empty at this point, because each row starts
                                                        // it empty and this branch reads only one entity.
                                                        htmlText = entity.ContentAsText;
                                                    }
                                                    else if (entity.ContentSubType.ToLower() == StringTable.StringDecoder.Decode(6050))
                                                    {
                                                        plainText += entity.ContentAsText;
                                                    }

                                                }
                                                catch (Exception ex)
                                                {
                                                }
                                            }

                                            if (htmlText == null)
                                            {
                                                htmlText = bodyItem.Text;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        try
                                        {
                                            // For a body item with no MIME entity, the item's
                                            // text goes to plainText, which becomes the fallback
                                            // body.
                                            plainText = bodyItem.Text;
                                        }
                                        catch
                                        {
                                        }
                                    }

                                    // Both texts are copied only when a body item exists. Which
                                    // one becomes the body is decided after the detail read.
                                    bodyText = htmlText;

                                    fallbackBody = plainText;

                                }
                            }
                            viewEntry = null;

                        }
                        catch (Exception ex)
                        {

                        }




                        // The same entry is fetched a second time for subject, sender, recipients,
                        // received time and attachments, in its own try block. If a read fails
                        // partway, the fields not yet read keep their empty values and the row is
                        // still written.
                        var detailEntry = notesViewCollection.GetNthEntry(rowCount);
                        string subject = "",
                            senderDisplayName = "",
                            senderEmailAddress = "",
                            recipientsNames = "",
                            emlAttachments = "";

                        // receivedTime stays null when the entry is missing or the read fails, and
                        // reaches WriteMessageFile that way.
                        object receivedTime = null;

                        if (detailEntry != null)
                        {
                            try
                            {
                                var document = detailEntry.Document;
                                // Each of subject, sender address, display name and recipients
                                // comes from the item whose name is a decoded string, passed
                                // through FirstElementToString.
                                subject = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(6072)));
                                senderEmailAddress = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(6090)));
                                FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(6106)));
                                FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(6122)));

                                senderDisplayName = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(6148)));
                                recipientsNames = FirstElementToString(document.GetItemValue(StringTable.StringDecoder.Decode(4586)));

                                // The result of GetReceivedItemText is kept as a plain object and
                                // handed to WriteMessageFile unchanged.
                                receivedTime = document.GetReceivedItemText();
                                emlAttachments = "";

                                attachmentList = new List<AttachmentList>();
                                // Attachments are looked for only when HasEmbedded is true. Every
                                // item whose Name equals decoded string 1764, compared
                                // case-sensitively by Equals, names one file through its first
                                // value.
                                if (document.HasEmbedded)
                                {
                                    object[] items = (object[])document.Items;
                                    foreach (NotesItem item in items)
                                    {
                                        if (item.Name.Equals(StringTable.StringDecoder.Decode(1764)))
                                        {
                                            object[] itemVals = (object[])item.Values;

                                            string attachFilename = itemVals[0].ToString();

                                            // Each row extracts into its own folder, tempPath plus
                                            // the row number, so two messages carrying files of
                                            // the same name do not collide. Row 3 uses tempPath
                                            // plus "3" and row 13 uses tempPath plus "13".
                                            // CreateDirectory does nothing if the folder already
                                            // exists.
                                            string dirPath = tempPath + rowCount.ToString();

                                            Directory.CreateDirectory(dirPath);

                                            // Path.GetFileName strips any folder part from the
                                            // stored name, so the file lands directly in the row
                                            // folder. attachment.fileName keeps the name as
                                            // stored.
                                            string extractPath = dirPath + StringTable.StringDecoder.Decode(822) + Path.GetFileName(attachFilename);

                                            
                                            AttachmentList attachment = new AttachmentList();
                                            attachment.fileName = attachFilename;
                                            attachment.filepath = extractPath;
                                            attachmentList.Add(attachment);

                                            // ExtractFile writes the file to extractPath. If it
                                            // throws, the catch below ends this row's detail read,
                                            // and the paths already gathered in emlAttachments are
                                            // kept.
                                            document.GetAttachment(itemVals[0].ToString()).ExtractFile(extractPath);

                                            // emlAttachments gathers every extracted path, each
                                            // followed by decoded string 1778, into one string for
                                            // WriteMessageFile. With two files it holds the first
                                            // path, the separator, the second path and the
                                            // separator again.
                                            emlAttachments = emlAttachments + extractPath + StringTable.StringDecoder.Decode(1778);
                                        }
                                    }


                                }

                            }
                            catch (Exception ex)
                            {

                            }
                        }
                        detailEntry = null;

                        // When no body text was found, the content type marker switches and the
                        // text gathered into fallbackBody (plainText) is used as the body instead.
                        if (!string.IsNullOrEmpty(bodyText))
                        {
                            // bodyFormat records which text became the body, decoded string 4764
                            // for the collected HTML and 4754 for the plain fallback, and goes to
                            // WriteMessageFile with it.
                            bodyFormat = StringTable.StringDecoder.Decode(4764);
                            // Each Replace acts on the result of the one before: fourteen decoded
                            // strings are removed and one, 6200, is replaced by 6210. Moving a
                            // step can change the outcome when one of these strings contains
                            // another.
                            bodyText = bodyText.Replace(StringTable.StringDecoder.Decode(6160), "");
                            bodyText = bodyText.Replace(StringTable.StringDecoder.Decode(6170), "");
                            bodyText = bodyText.Replace(StringTable.StringDecoder.Decode(6034), "");
                            bodyText = bodyText.Replace(StringTable.StringDecoder.Decode(6180), "");
                            bodyText = bodyText.Replace(StringTable.StringDecoder.Decode(6190), "");
                            bodyText = bodyText.Replace(StringTable.StringDecoder.Decode(6200), StringTable.StringDecoder.Decode(6210));
                            bodyText = bodyText.Replace(StringTable.StringDecoder.Decode(6216), "");
                            bodyText = bodyText.Replace(StringTable.StringDecoder.Decode(6226), "");
                            bodyText = bodyText.Replace(StringTable.StringDecoder.Decode(6236), "");
                            bodyText = bodyText.Replace(StringTable.StringDecoder.Decode(6246), "");
                            bodyText = bodyText.Replace(StringTable.StringDecoder.Decode(6256), "");
                            bodyText = bodyText.Replace(StringTable.StringDecoder.Decode(6266), "");
                            bodyText = bodyText.Replace(StringTable.StringDecoder.Decode(6276), "");
                            bodyText = bodyText.Replace(StringTable.StringDecoder.Decode(6286), "");
                            bodyText = bodyText.Replace(StringTable.StringDecoder.Decode(6296), "");
                        }
                        else
                        {
                            // The fallback may itself be empty, in which case the message is
                            // written with an empty body.
                            bodyFormat = StringTable.StringDecoder.Decode(4754);
                            bodyText = fallbackBody;
                        }

                        // saved_message_count is set before the file is written. A row counted as
                        // saved may still fail in conversion below.
                        currentProgress.saved_message_count = rowCount;

                        string emlpath;
                        // Each export format is one branch. A format that matches none of them
                        // writes nothing for the row, but progress still advances.
                        if (exportFormat == StringTable.StringDecoder.Decode(0))
                        {
                            // RemoveSpecialCharacters cleans the subject before it becomes a file
                            // name. The row number after decoded string 1784 keeps names distinct
                            // when two messages share a subject.
                            string cleanSubject = RemoveSpecialCharacters(subject);

                            emlpath = exportFolderPath + StringTable.StringDecoder.Decode(822) + cleanSubject + StringTable.StringDecoder.Decode(1784) + rowCount.ToString() + StringTable.StringDecoder.Decode(6306);

                            // A full path over 250 characters is rebuilt with the cleaned subject
                            // cut to its first 50 characters. Math.Min keeps Substring in range,
                            // so a 300-character subject keeps 50 characters and a 20-character
                            // one keeps all 20.
                            if (emlpath.Length > 250)
                            {
                                emlpath = exportFolderPath + StringTable.StringDecoder.Decode(822) + cleanSubject.Substring(0, Math.Min(50, cleanSubject.Length)) + StringTable.StringDecoder.Decode(1784) + rowCount.ToString() + StringTable.StringDecoder.Decode(6306);
                            }

                            // In this format WriteMessageFile writes straight to the final path in
                            // the export folder, with no second pass.
                            WriteMessageFile(emlpath, messageDate, bodyText, bodyFormat, emlAttachments, senderDisplayName, senderEmailAddress, recipientsNames, subject, receivedTime);

                            // statusLabel is updated through Invoke after every row, which needs
                            // the label's handle to exist. The text is the same in every format.
                            statusLabel.Invoke(new MethodInvoker(() =>

                            {
                                statusLabel.Text = "Mailbox Exporting..";
                            }));
                        }
                        else if (exportFormat == StringTable.StringDecoder.Decode(408))
                        {
                            string cleanSubject = RemoveSpecialCharacters(subject);

                            // The message is first written to a temp file, read back whole,
                            // appended to the shared writer, and then the temp file is removed.
                            emlpath = tempPath + StringTable.StringDecoder.Decode(822) + cleanSubject + StringTable.StringDecoder.Decode(1784) + rowCount.ToString() + StringTable.StringDecoder.Decode(6306);

                            if (emlpath.Length > 250)
                            {
                                emlpath = exportFolderPath + StringTable.StringDecoder.Decode(822) + cleanSubject.Substring(0, Math.Min(50, cleanSubject.Length)) + StringTable.StringDecoder.Decode(1784) + rowCount.ToString() + StringTable.StringDecoder.Decode(6306);
                            };

                            WriteMessageFile(emlpath, messageDate, bodyText, bodyFormat, emlAttachments, senderDisplayName, senderEmailAddress, recipientsNames, subject, receivedTime);
                            // Each message in the shared file is preceded by a line made of
                            // decoded string 6318 and the current local time from DateTime.Now,
                            // and followed by a line break.
                            string separatorLine = StringTable.StringDecoder.Decode(6318) + System.DateTime.Now.ToString();
                            StreamReader emlReader = new StreamReader(emlpath);
                            string mailMessage = emlReader.ReadToEnd();
                            emlReader.Close();

                            mboxWriter.Write(separatorLine);
                            mboxWriter.WriteLine();
                            mboxWriter.Write(mailMessage);
                            mboxWriter.WriteLine();

                            if (File.Exists(emlpath))
                            {
                                File.Delete(emlpath);//Delete the eml type file from the directory after converting
                            }


                            statusLabel.Invoke(new MethodInvoker(() =>

                            {
                                statusLabel.Text = "Mailbox Exporting..";
                            }));
                        }
                        else if (exportFormat == StringTable.StringDecoder.Decode(370))
                        {


                            string tempMessagePath = "";
                            // Every temp-based format writes to the same fixed path, tempPath plus
                            // decoded string 6336, on every row. Each row's temp file is used
                            // within the same iteration, before the next row writes there.
                            tempMessagePath = tempPath + StringTable.StringDecoder.Decode(6336);

                            WriteMessageFile(tempMessagePath, messageDate, bodyText, bodyFormat, emlAttachments, senderDisplayName, senderEmailAddress, recipientsNames, subject, receivedTime);

                            // AddMail is handed the temp file written just above. This branch
                            // builds no path in the export folder.
                            AddMail(tempMessagePath);

                            statusLabel.Invoke(new MethodInvoker(() =>

                            {
                                statusLabel.Text = "Mailbox Exporting..";
                            }));
                        }

                        else if (exportFormat == StringTable.StringDecoder.Decode(548))
                        {
                            // This branch and the two after it share one pipeline. Each writes the
                            // temp message and parses it again with Mime.Parse. It then copies
                            // headers, attachments and body into a new MapiMessage and saves it.
                            // Only the extension string and the save type differ.
                            string tempMessagePath = "", msgPath = "";
                            tempMessagePath = tempPath + StringTable.StringDecoder.Decode(6336);

                            WriteMessageFile(tempMessagePath, messageDate, bodyText, bodyFormat, emlAttachments, senderDisplayName, senderEmailAddress, recipientsNames, subject, receivedTime);

                            string cleanSubject = RemoveSpecialCharacters(subject);

                            // The output name follows the same subject plus row number rule and
                            // 250-character cut as the per-file format, ending in decoded string
                            // 6358.
                            msgPath = exportFolderPath + StringTable.StringDecoder.Decode(822) + cleanSubject + StringTable.StringDecoder.Decode(1784) + rowCount.ToString() + StringTable.StringDecoder.Decode(6358);

                            if (msgPath.Length > 250)
                            {
                                msgPath = exportFolderPath + StringTable.StringDecoder.Decode(822) + cleanSubject.Substring(0, Math.Min(50, cleanSubject.Length)) + StringTable.StringDecoder.Decode(1784) + rowCount.ToString() + StringTable.StringDecoder.Decode(6358);
                            }

                            try
                            {
                                // Mime.Parse reads the temp file back. Any exception from parsing,
                                // building or saving is caught below and shown in a message box;
                                // the row then has no output file and the loop goes on.
                                Mime mime = Mime.Parse(tempMessagePath);
                                MimeEntity[] allEntities = mime.MimeEntities;
                                Aspose.Email.Mapi.MapiMessage msg = new Aspose.Email.Mapi.MapiMessage();

                                // When MimeEntities is null, the message is saved without headers,
                                // attachments or body.
                                if (allEntities != null)
                                {
                                    try
                                    {
                                        // GetMessageHeader copies header fields from the parsed
                                        // message into msg. subject is then overwritten with the
                                        // parsed subject and the message is marked as read. A
                                        // failure in any of these skips only the rest of this
                                        // block.
                                        GetMessageHeader(mime, msg);

                                        subject = mime.MainEntity.Subject;

                                        msg.SetMessageFlags(Aspose.Email.Mapi.MapiMessageFlags.MSGFLAG_READ);
                                    }
                                    catch
                                    {

                                    }

                                    // Only attachments with a ContentDisposition_FileName are
                                    // copied. The others are skipped.
                                    for (int i = 0, j = mime.Attachments.Length; i < j; i++)
                                    {

                                        if (mime.Attachments[i].ContentDisposition_FileName != null)
                                        {
                                            try
                                            {
                                                //attach file
                                                msg.Attachments.Add(mime.Attachments[i].ContentDisposition_FileName, mime.Attachments[i].Data);
                                            }
                                            catch
                                            {

                                                // If adding Data throws, the same attachment is
                                                // tried again with DataEncoded. If that throws too,
                                                // the attachment is dropped and the next one is
                                                // tried.
                                                try
                                                {
                                                    msg.Attachments.Add(mime.Attachments[i].ContentDisposition_FileName, mime.Attachments[i].DataEncoded);
                                                }
                                                catch
                                                {

                                                }

                                            }
                                        }
                                    }
                                    try
                                    {
                                        // The body is chosen in order. BodyHtml comes first. Next
                                        // is BodyText, typed as RTF when it contains decoded
                                        // string 6372 and as plain text otherwise. Last is the raw
                                        // data of the MIME entities.
                                        if (mime.BodyHtml != null)
                                        {
                                            msg.SetBodyContent(mime.BodyHtml, Aspose.Email.Mapi.BodyContentType.Html);

                                        }
                                        else
                                        {
                                            if (mime.BodyText != null)
                                            {
                                                if (mime.BodyText.Contains(StringTable.StringDecoder.Decode(6372)))
                                                {

                                                    msg.SetBodyContent(mime.BodyText, Aspose.Email.Mapi.BodyContentType.Rtf);
                                                }
                                                else
                                                {
                                                    msg.SetBodyContent(mime.BodyText, Aspose.Email.Mapi.BodyContentType.PlainText);
                                                }
                                            }
                                            else
                                            {

                                                int countEntities = mime.MimeEntities.Length;

                                                if (countEntities > 0)
                                                {

                                                    // SetBodyContent is called for each entity that has
                                                    // Data, in order, with ReadBytesAsText turning the
                                                    // bytes into text. With three entities where the
                                                    // second has no Data, the first and third are set in
                                                    // turn.
                                                    for (int j = 0; j < countEntities; j++)
                                                    {

                                                        MimeEntity entity = mime.MimeEntities[j];

                                                        if (entity.Data != null)
                                                        {

                                                            byte[] entityData = entity.Data;
                                                            msg.SetBodyContent(ReadBytesAsText(entityData), Aspose.Email.Mapi.BodyContentType.PlainText);

                                                        }
                                                    }
                                                }

                                            }
                                        }
                                    }
                                    catch
                                    {

                                    }
                                }

                                // Saved in EMLX form. A failure while parsing or saving is shown,
                                // this message produces no file and the loop goes on.
                                msg.Save(msgPath, Aspose.Email.SaveOptions.CreateSaveOptions(Aspose.Email.MailMessageSaveType.EmlxFormat));

                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message);
                            }

                            statusLabel.Invoke(new MethodInvoker(() =>

                            {
                                statusLabel.Text = "Mailbox Exporting..";
                            }));
                        }
                        else if (exportFormat == StringTable.StringDecoder.Decode(4764))
                        {
                            string tempMessagePath = "", msgPath = "";
                            tempMessagePath = tempPath + StringTable.StringDecoder.Decode(6336);

                            WriteMessageFile(tempMessagePath, messageDate, bodyText, bodyFormat, emlAttachments, senderDisplayName, senderEmailAddress, recipientsNames, subject, receivedTime);

                            string cleanSubject = RemoveSpecialCharacters(subject);

                            // The name follows the same rule as the EMLX branch, ending in decoded
                            // string 6388 instead.
                            msgPath = exportFolderPath + StringTable.StringDecoder.Decode(822) + cleanSubject + StringTable.StringDecoder.Decode(1784) + rowCount.ToString() + StringTable.StringDecoder.Decode(6388);

                            if (msgPath.Length > 250)
                            {
                                msgPath = exportFolderPath + StringTable.StringDecoder.Decode(822) + cleanSubject.Substring(0, Math.Min(50, cleanSubject.Length)) + StringTable.StringDecoder.Decode(1784) + rowCount.ToString() + StringTable.StringDecoder.Decode(6388);
                            }

                            try
                            {
                                Mime mime = Mime.Parse(tempMessagePath);
                                MimeEntity[] allEntities = mime.MimeEntities;
                                Aspose.Email.Mapi.MapiMessage msg = new Aspose.Email.Mapi.MapiMessage();

                                if (allEntities != null)
                                {
                                    try
                                    {
                                        GetMessageHeader(mime, msg);

                                        subject = mime.MainEntity.Subject;

                                        msg.SetMessageFlags(Aspose.Email.Mapi.MapiMessageFlags.MSGFLAG_READ);
                                    }
                                    catch
                                    {

                                    }

                                    for (int i = 0, j = mime.Attachments.Length; i < j; i++)
                                    {

                                        if (mime.Attachments[i].ContentDisposition_FileName != null)
                                        {
                                            try
                                            {
                                                //attach file
                                                msg.Attachments.Add(mime.Attachments[i].ContentDisposition_FileName, mime.Attachments[i].Data);
                                            }
                                            catch
                                            {

                                                try
                                                {
                                                    msg.Attachments.Add(mime.Attachments[i].ContentDisposition_FileName, mime.Attachments[i].DataEncoded);
                                                }
                                                catch
                                                {

                                                }

                                            }
                                        }
                                    }
                                    try
                                    {
                                        if (mime.BodyHtml != null)
                                        {
                                            msg.SetBodyContent(mime.BodyHtml, Aspose.Email.Mapi.BodyContentType.Html);

                                        }
                                        else
                                        {
                                            if (mime.BodyText != null)
                                            {
                                                if (mime.BodyText.Contains(StringTable.StringDecoder.Decode(6372)))
                                                {

                                                    msg.SetBodyContent(mime.BodyText, Aspose.Email.Mapi.BodyContentType.Rtf);
                                                }
                                                else
                                                {
                                                    msg.SetBodyContent(mime.BodyText, Aspose.Email.Mapi.BodyContentType.PlainText);
                                                }
                                            }
                                            else
                                            {

                                                int countEntities = mime.MimeEntities.Length;

                                                if (countEntities > 0)
                                                {

                                                    for (int j = 0; j < countEntities; j++)
                                                    {

                                                        MimeEntity entity = mime.MimeEntities[j];

                                                        if (entity.Data != null)
                                                        {

                                                            byte[] entityData = entity.Data;
                                                            msg.SetBodyContent(ReadBytesAsText(entityData), Aspose.Email.Mapi.BodyContentType.PlainText);

                                                        }
                                                    }
                                                }

                                            }
                                        }
                                    }
                                    catch
                                    {

                                    }
                                }

                                // Same pipeline as the EMLX branch. Only the save type,
                                // HtmlFormat, differs.
                                msg.Save(msgPath, Aspose.Email.SaveOptions.CreateSaveOptions(Aspose.Email.MailMessageSaveType.HtmlFormat));

                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message);
                            }

                            statusLabel.Invoke(new MethodInvoker(() =>

                            {
                                statusLabel.Text = "Mailbox Exporting..";
                            }));
                        }
                        else if (exportFormat == StringTable.StringDecoder.Decode(472))
                        {
                            string cleanSubject = RemoveSpecialCharacters(subject);

                            string tempMessagePath = "", msgPath = "";
                            tempMessagePath = tempPath + StringTable.StringDecoder.Decode(6336);

                            WriteMessageFile(tempMessagePath, messageDate, bodyText, bodyFormat, emlAttachments, senderDisplayName, senderEmailAddress, recipientsNames, subject, receivedTime);

                            // The name follows the same subject plus row number rule and
                            // 250-character cut, ending in decoded string 1790.
                            msgPath = exportFolderPath + StringTable.StringDecoder.Decode(822) + cleanSubject + StringTable.StringDecoder.Decode(1784) + rowCount.ToString() + StringTable.StringDecoder.Decode(1790);

                            if (msgPath.Length > 250)
                            {
                                msgPath = exportFolderPath + StringTable.StringDecoder.Decode(822) + cleanSubject.Substring(0, Math.Min(50, cleanSubject.Length)) + StringTable.StringDecoder.Decode(1784) + rowCount.ToString() + StringTable.StringDecoder.Decode(1790);
                            }
                            try
                            {
                                Mime mime = Mime.Parse(tempMessagePath);
                                MimeEntity[] allEntities = mime.MimeEntities;
                                Aspose.Email.Mapi.MapiMessage msg = new Aspose.Email.Mapi.MapiMessage();

                                if (allEntities != null)
                                {
                                    try
                                    {
                                        GetMessageHeader(mime, msg);

                                        subject = mime.MainEntity.Subject;

                                        msg.SetMessageFlags(Aspose.Email.Mapi.MapiMessageFlags.MSGFLAG_READ);
                                    }
                                    catch
                                    {

                                    }

                                    for (int i = 0, j = mime.Attachments.Length; i < j; i++)
                                    {

                                        if (mime.Attachments[i].ContentDisposition_FileName != null)
                                        {
                                            try
                                            {
                                                //attach file
                                                msg.Attachments.Add(mime.Attachments[i].ContentDisposition_FileName, mime.Attachments[i].Data);
                                            }
                                            catch
                                            {

                                                try
                                                {
                                                    msg.Attachments.Add(mime.Attachments[i].ContentDisposition_FileName, mime.Attachments[i].DataEncoded);
                                                }
                                                catch
                                                {

                                                }

                                            }
                                        }
                                    }
                                    try
                                    {
                                        if (mime.BodyHtml != null)
                                        {
                                            msg.SetBodyContent(mime.BodyHtml, Aspose.Email.Mapi.BodyContentType.Html);

                                        }
                                        else
                                        {
                                            if (mime.BodyText != null)
                                            {
                                                if (mime.BodyText.Contains(StringTable.StringDecoder.Decode(6372)))
                                                {

                                                    msg.SetBodyContent(mime.BodyText, Aspose.Email.Mapi.BodyContentType.Rtf);
                                                }
                                                else
                                                {
                                                    msg.SetBodyContent(mime.BodyText, Aspose.Email.Mapi.BodyContentType.PlainText);
                                                }
                                            }
                                            else
                                            {

                                                int countEntities = mime.MimeEntities.Length;

                                                if (countEntities > 0)
                                                {

                                                    for (int j = 0; j < countEntities; j++)
                                                    {

                                                        MimeEntity entity = mime.MimeEntities[j];

                                                        if (entity.Data != null)
                                                        {

                                                            byte[] entityData = entity.Data;
                                                            msg.SetBodyContent(ReadBytesAsText(entityData), Aspose.Email.Mapi.BodyContentType.PlainText);

                                                        }
                                                    }
                                                }

                                            }
                                        }
                                    }
                                    catch
                                    {

                                    }
                                }

                                // Saved with SaveOptions.DefaultMsgUnicode, the library's Unicode
                                // MSG option, rather than options built by CreateSaveOptions.
                                msg.Save(msgPath, Aspose.Email.SaveOptions.DefaultMsgUnicode);

                            }
                            catch (Exception ex)
                            {
                                MessageBox.Show(ex.Message);
                            }

                            statusLabel.Invoke(new MethodInvoker(() =>

                            {
                                statusLabel.Text = "Mailbox Exporting..";
                            }));
                        }



                        // The bar's Value is set to the row number after each row, so with
                        // exportCount 30 it ends at 30. A Value above the bar's Maximum throws in
                        // WinForms, and such a throw would end the export through the outer catch.
                        if (exportProgressBar.InvokeRequired)
                        {
                            exportProgressBar.Invoke(new MethodInvoker(() =>
                            {
                                exportProgressBar.Value = rowCount;

                                if (currentProgress != null)
                                {
                                    messageList.RefreshObject(currentProgress);
                                }
                            }));
                        }
                        else
                        {
                            exportProgressBar.Value = rowCount;

                            if (currentProgress != null)
                            {
                                messageList.RefreshObject(currentProgress);
                            }
                        }


                    }


                    // The shared file is closed once after the last row. In the other formats
                    // mboxWriter is null and this step is skipped.
                    if (exportFormat == StringTable.StringDecoder.Decode(408))
                    {
                        mboxWriter.Close();
                    }

                    notesView = null;
                    notesViewCollection = null;
                }
            }
            catch (Exception ex)
            {
                // An exception that escapes the row-level handlers ends the whole export here. The
                // message is shown, and the shared file, if open, is closed so the rows already
                // written are flushed to disk.
                MessageBox.Show(ex.Message);
                if (mboxWriter != null)
                {
                    mboxWriter.Close();
                }
            }

        }
    }
}
