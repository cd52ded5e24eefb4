/*
 * Builds Notes databases of mail documents, opens them in the main window and drives the convert
 * dialog to write EML and MBOX files, then reads them back with MailEncoding's Mime or MimeKit to
 * check headers, bodies and attachments. Most tests follow one path: fill views with Mail or
 * NotesFile, OpenDialog to load the database and get the dialog, Start or RunToEnd to pick a
 * format and click Start, then Written to collect the files. The dialog writes on exportThread and
 * reports through message boxes that MessageBoxes records, so tests assert on the texts seen. A
 * few tests drive the size box or call WriteMessageFile without a database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using MailEncoding;
using Xunit;

namespace PelteTor.Tests
{
    /// <summary>
    /// Mail views converted to EML and MBOX through the convert dialog, as a user runs it from
    /// the main window, and the rules the written messages rest on.
    /// </summary>
    public class MailExportTests : IDisposable
    {
        /// <summary>
        /// Each instance owns its own NotesFile folder; output is a subfolder of it, and Dispose
        /// deletes the whole folder.
        /// </summary>
        private readonly NotesFile notes = new NotesFile();
        private readonly string output;
        private PelteTor main;
        private ExportNSFOptions dialog;

        public MailExportTests()
        {
            output = Path.Combine(notes.Folder, "out");
            Directory.CreateDirectory(output);
        }

        public void Dispose()
        {
            // The Stop test ends with the dialog already closed, so it is disposed only if still
            // open.
            if (dialog != null && !dialog.IsDisposed)
            {
                dialog.Dispose();
            }
            // Tests that build the dialog alone never create the main window.
            if (main != null)
            {
                main.Dispose();
            }
            Directory.Delete(notes.Folder, true);
        }

        /// <summary>A mail document: subject, sender (name and address items), recipients,
        /// a MIME body of the given subtype and optional attachments.</summary>
        private static XElement Mail(XElement view, string subject, string from, string to, string subtype, string body, params string[] files)
        {
            XElement document = NotesFile.Document(view,
                NotesFile.Item("6072", subject),
                NotesFile.Item("6148", from),
                NotesFile.Item("6090", "sender@example.org"),
                NotesFile.Item("4586", to),
                NotesFile.MimeItem("1752", "Content-Type: text/" + subtype + "; charset=utf-8\n\n" + body));
            foreach (string file in files)
            {
                // Each file adds an item naming it and its attached bytes "data of <name>", which
                // the tests read back.
                document.Add(NotesFile.Item("1764", file), NotesFile.Attachment(file, Encoding.ASCII.GetBytes("data of " + file)));
            }
            return document;
        }

        /// <summary>Opens the database in the main window, then opens the convert dialog on it as
        /// OnConvertClicked does (shown modeless so the test can drive it).</summary>
        private void OpenDialog()
        {
            main = new PelteTor();
            main.Show();
            // Set before the database opens, with a trailing separator.
            Ui.Set(main, "outputDirectory", notes.Folder + Path.DirectorySeparatorChar);
            Ui.Call(main, "OpenDatabase", notes.Save());
            Ui.WaitForThread(main, "loadThread");
            dialog = Ui.ConvertDialog(main);
        }

        /// <summary>Chooses the format in the combo box, the output folder as Browse sets it,
        /// and clicks Start.</summary>
        private void Start(string formatItem)
        {
            Ui.Get<ComboBox>(dialog, "formatComboBox").SelectedItem = formatItem;
            // Field and box are set together, matching what Browse leaves behind.
            Ui.Set(dialog, "outputFolder", output);
            Ui.Get<TextBox>(dialog, "folderPathTextBox").Text = output;
            Ui.Get<Button>(dialog, "exportButton").PerformClick();
        }

        private void RunToEnd(string formatItem, MessageBoxes boxes)
        {
            Start(formatItem);
            // The worker thread is joined before asserting: box 1082 marks the end of the run and
            // the export button must be enabled again.
            Ui.WaitForThread(dialog, "exportThread");
            Assert.Contains("1082", boxes.Seen);
            Assert.True(Ui.Get<Button>(dialog, "exportButton").Enabled);
        }

        /// <summary>Files written for the export: the code joins its paths with a table piece,
        /// so they land beside the output folder, named from it.</summary>
        private string[] Written(string extension)
        {
            return Directory.GetFiles(notes.Folder, "out*" + extension).OrderBy(f => f).ToArray();
        }

        [Fact]
        public void EmlExportWritesOneFilePerMessageAndShowsProgress()
        {
            XElement inbox = notes.View("Inbox");
            // An HTML body (subtype 4764) with one attachment, then a plain body (subtype 6050)
            // with none.
            Mail(inbox, "Hello", "Carl Diaz4650carl@example.org", "Ann Lee4650ann@example.org", "4764", "<p>Hi Ann</p>", "notes.txt");
            Mail(inbox, "Second", "carl@example.org", "bob@example.org", "6050", "plain words");
            // A body item that is no MIME entity gives its text.
            NotesFile.Document(inbox, NotesFile.Item("6072", "Third"), NotesFile.Item("1752", "typed words"));
            OpenDialog();
            using (MessageBoxes boxes = new MessageBoxes())
            {
                // The format item 420 selects the EML output these tests read back.
                RunToEnd("420", boxes);
                Assert.Contains("674", boxes.Seen);
            }
            string[] files = Written("6306");
            // Three messages give three files, one per message.
            Assert.Equal(3, files.Length);
            Assert.Equal("typed words", Mime.Parse(files.Single(f => f.Contains("Third"))).BodyText.Trim());
            Mime first = Mime.Parse(files.Single(f => f.Contains("Hello")));
            Assert.Equal("Hello", first.MainEntity.Subject);
            Assert.Equal("carl@example.org", first.MainEntity.From[0].EmailAddress);
            Assert.Equal("Ann Lee", first.MainEntity.To[0].DisplayName);
            Assert.Equal("ann@example.org", first.MainEntity.To[0].EmailAddress);
            Assert.Equal("<p>Hi Ann</p>", first.BodyHtml.Trim());
            // EndsWith, because the written file name may carry more than the bare name.
            Assert.EndsWith("notes.txt", first.Attachments.Single().ContentDisposition_FileName);
            Assert.Equal("data of notes.txt", Encoding.ASCII.GetString(first.Attachments[0].Data));
            Mime second = Mime.Parse(files.Single(f => f.Contains("Second")));
            Assert.Equal("plain words", second.BodyText.Trim());
            // A plain body gives no HTML part at all.
            Assert.Null(second.BodyHtml);

            Paravit.FastObjectListView rows = Ui.Get<Paravit.FastObjectListView>(dialog, "messageList");
            // One progress row for the single view exported, not one per message.
            Assert.Equal(1, rows.GetItemCount());
            // After the run the status text and button caption change, and Browse and the size box
            // are enabled again.
            Assert.Equal("13182", Ui.Get<Label>(dialog, "statusLabel").Text);
            Assert.Equal("13160", Ui.Get<Button>(dialog, "exportButton").Text);
            Assert.True(Ui.Get<Button>(dialog, "browseButton").Enabled);
            Assert.True(Ui.Get<TextBox>(dialog, "sizeLimitTextBox").Enabled);
        }

        [Fact]
        public void EmlExportShowsAMessageItCannotWriteAndGoesOn()
        {
            XElement inbox = notes.View("Inbox");
            Mail(inbox, "Hello", "a@example.org", "b@example.org", "6050", "one");
            Mail(inbox, "Second", "a@example.org", "b@example.org", "6050", "two");
            OpenDialog();
            // A folder stands where the first message's file goes.
            Directory.CreateDirectory(output + "82225018Inbox822Hello178416306");
            using (MessageBoxes boxes = new MessageBoxes())
            {
                RunToEnd("420", boxes);
                // The failure box names the message by its subject.
                Assert.Contains(boxes.Seen, text => text.Contains("822Hello17841"));
            }
            // Second is still written, so a failed message does not stop the rest.
            Assert.Contains("822Second17842", Written("6306").Single());
        }

        [Fact]
        public void MboxExportWritesOneFilePerCheckedView()
        {
            XElement inbox = notes.View("Inbox");
            Mail(inbox, "One", "a@example.org", "b@example.org", "4764", "<b>first</b>");
            Mail(inbox, "Two", "a@example.org", "c@example.org", "4764", "<b>second</b>");
            Mail(notes.View("Drafts"), "Draft", "a@example.org", "d@example.org", "4764", "<b>draft</b>");
            OpenDialog();
            // Unchecking the Drafts node in the dialog's folder list leaves that view out of the
            // export.
            dialog.NSFFolderList.Single(f => f.foldername == "Drafts").currentNode.Checked = false;
            using (MessageBoxes boxes = new MessageBoxes())
            {
                // The format item 380 selects the MBOX output.
                RunToEnd("380", boxes);
                Assert.Equal(new[] { "674", "1082" }, boxes.Seen);
            }
            string mbox = Written("5974").Single();
            // The mailbox file is named after the view it holds.
            Assert.EndsWith("Inbox5974", mbox);
            string text = File.ReadAllText(mbox);
            // Messages are split on the piece 6318; RemoveEmptyEntries drops empty pieces, such as
            // one before a leading separator.
            string[] messages = text.Split(new[] { "6318" }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, messages.Length);
            Assert.Contains("Subject: One", messages[0]);
            // The second message is second in the file, so view order is kept.
            Assert.Contains("To: c@example.org", messages[1]);
            Assert.Contains("<b>second</b>", messages[1]);
            Assert.Empty(Written("6306"));
        }

        /// <summary>
        /// The backslash in the view name nests Alpha under Projects.
        /// </summary>
        [Fact]
        public void MboxExportOfANestedViewWritesItsMailbox()
        {
            Mail(notes.View("Projects\\Alpha"), "Plan", "a@example.org", "b@example.org", "4764", "<b>alpha</b>");
            OpenDialog();
            using (MessageBoxes boxes = new MessageBoxes())
            {
                RunToEnd("380", boxes);
            }
            // Searched in all subfolders because a nested view's mailbox lands below notes.Folder.
            string mbox = Directory.GetFiles(notes.Folder, "*5974", SearchOption.AllDirectories).Single();
            // The path ends with the last part of the view's name twice, joined by the piece 822.
            Assert.EndsWith("Alpha822Alpha5974", mbox);
            Assert.Contains("Subject: Plan", File.ReadAllText(mbox));
        }

        [Fact]
        public void StopAsksThenStopsTheExportAndClosesTheDialog()
        {
            XElement inbox = notes.View("Inbox");
            for (int n = 0; n < 30; n++)
            {
                // Thirty bodies of 2,000,000 characters keep the export running long enough to
                // click Cancel mid-run.
                Mail(inbox, "Mail" + n, "a@example.org", "b@example.org", "4764", new string('x', 2000000));
            }
            OpenDialog();
            // Answer Yes confirms the stop question.
            using (MessageBoxes boxes = new MessageBoxes { Answer = DialogResult.Yes })
            {
                Start("420");
                // Waiting for the first file ensures the export is under way before Cancel.
                Ui.PumpUntil(() => Written("6306").Length > 0);
                // Taken before the click, since the dialog is disposed once the worker stops.
                System.Threading.Thread worker = Ui.Get<System.Threading.Thread>(dialog, "exportThread");
                Ui.Get<Button>(dialog, "cancelButton").PerformClick();
                Assert.Contains(NotesFile.Named("V291bGQgeW91IGxpa2UgdG8gU3RvcCB0aGUgQ29udmVyc2lvbiBQcm9jZXNz"), boxes.Seen);
                Assert.Equal(1, Ui.Get<int>(dialog, "cancelRequested"));
                // The worker stops at its next check, tells so and closes the dialog; it ends,
                // so nothing is left to keep the program from exiting.
                Ui.PumpUntil(() => dialog.IsDisposed && !worker.IsAlive);
                Assert.Contains("1028", boxes.Seen);
                // The count must not change over 500 ms, proving writing really stopped, and must
                // be below 30, proving it stopped early.
                int written = Written("6306").Length;
                System.Threading.Thread.Sleep(500);
                Application.DoEvents();
                Assert.Equal(written, Written("6306").Length);
                Assert.True(written < 30);
                // No finish box after a stop.
                Assert.DoesNotContain("1082", boxes.Seen);
            }
        }

        [Theory]
        [InlineData("-5", "ITMwMjQtTWljcm9zb2Z0IENvcnBvcmF0aW9uIFN1Yi4iIGRpc3BsYXku")]
        [InlineData("ten", "UGxlYXNlIEVudGVyIG9ubHkgUG9zaXRpdmUgTnVtYmVyICE=")]
        public void SizeBoxRefusesNegativeAndNonNumericInput(string typed, string message)
        {
            dialog = new ExportNSFOptions();
            dialog.Show();
            Application.DoEvents();
            TextBox size = Ui.Get<TextBox>(dialog, "sizeLimitTextBox");
            using (MessageBoxes boxes = new MessageBoxes())
            {
                // A valid number first, so the typed value is a real change from an accepted
                // value.
                size.Text = "12";
                size.Text = typed;
                Assert.Equal(new[] { NotesFile.Named(message) }, boxes.Seen);
            }
            // After refusing the input the box is reset to "0".
            Assert.Equal("0", size.Text);
        }

        [Fact]
        public void UnlicensedEditionExportsAtMostThirtyMessagesAView()
        {
            XElement inbox = notes.View("Inbox");
            // 31 mails: one more than the 30 a view may export.
            for (int n = 0; n < 31; n++)
            {
                Mail(inbox, "Mail" + n, "a@example.org", "b@example.org", "4764", "body " + n);
            }
            OpenDialog();
            using (MessageBoxes boxes = new MessageBoxes())
            {
                RunToEnd("420", boxes);
            }
            Assert.Equal(30, Written("6306").Length);
            savingLogProgress row = Ui.Get<savingLogProgress>(dialog, "currentProgress");
            // All 31 are loaded but only 30 are saved.
            Assert.Equal(31, row.loaded_message_count);
            Assert.Equal(30, row.saved_message_count);
        }

        /// <summary>
        /// Each case gives a file name, the content type expected from it, and whether the part is
        /// written as an attachment.
        /// </summary>
        [Theory]
        [InlineData("a4714.bin", "image/jpeg", false)]
        [InlineData("a4728.bin", "image/gif", false)]
        [InlineData("a4740.bin", "image/tiff", false)]
        [InlineData("a4690.png", "image/png", false)]
        [InlineData("report.doc", "application/octet-stream", true)]
        public void WrittenAttachmentsGetTheirTypeFromTheFileName(string name, string type, bool attachment)
        {
            string file = Path.Combine(notes.Folder, name);
            File.WriteAllText(file, "bytes");
            string eml = Path.Combine(notes.Folder, "m.eml");
            dialog = new ExportNSFOptions();
            // Called directly: name and address are joined by 4650, recipients by 4644, and the
            // attachment path ends with the piece 1778.
            Ui.Call(dialog, "WriteMessageFile", eml, "", "text", "4754", file + "1778", "Carl4650carl@example.org", "carl@example.org",
                "Ann4650ann@example.org4644bob@example.org", "Subject", new object[0]);
            MimeKit.MimeMessage message = MimeKit.MimeMessage.Load(eml);
            MimeKit.MimePart part = message.BodyParts.OfType<MimeKit.MimePart>().Single(p => p.FileName == name);
            Assert.Equal(type, part.ContentType.MimeType);
            // Image types are written without an attachment disposition, other files with one.
            Assert.Equal(attachment, part.IsAttachment);
            // Named recipients are quoted with angle-bracket addresses and the list is
            // comma-separated.
            Assert.Equal("\"Ann\" <ann@example.org>, bob@example.org", message.To.ToString());
            Assert.Equal("\"Carl\" <carl@example.org>", message.From.ToString());
            Assert.Equal("text", message.TextBody.Trim());
        }
    }
}
