/*
 * Exports databases built with NotesFile through the Convert dialog and reads the output back.
 * ExportRun switches the culture to de-DE for each test's lifetime. Export opens the database in a
 * main window, sets format, split size and output folder on the dialog, clicks export, waits for
 * exportThread, and returns the files written beside the output folder. A store file is text: a
 * header line, then tab-separated FOLDER records (id, parent id, name) and ITEM records whose
 * fourth field holds a Base64 message, which StoreItems reads back through MsgReader. Dispose
 * restores both cultures and deletes both temp folders.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using MsgReader.Outlook;
using Xunit;
using static PelteTor.Tests.NotesFile;

namespace PelteTor.Tests
{
    /// <summary>
    /// Runs the Convert dialog as the main window opens it, on a database the main window opened,
    /// and reads back what the export wrote. Under de-DE, whose short date has no '/', so the store
    /// file named from the clock is a plain file name.
    /// </summary>
    public abstract class ExportRun : IDisposable
    {
        /// <summary>
        /// The exact strings Export selects in formatComboBox. Tests also compare their format
        /// argument against them to decide how to read the output.
        /// </summary>
        public const string Pst = "344", Msg = "446", Emlx = "520", VCard = "560", Csv = "600";
        /// <summary>
        /// The default for new threads is saved as well as the current thread's culture, because
        /// the export runs on its own thread, and only the default reaches threads started later.
        /// </summary>
        private readonly CultureInfo culture = CultureInfo.DefaultThreadCurrentCulture, threadCulture = Thread.CurrentThread.CurrentCulture;
        private protected readonly NotesFile Db = new NotesFile();
        /// <summary>
        /// Answer sets the result given back for the export's message boxes, so prompts do not stop
        /// the run.
        /// </summary>
        private protected readonly MessageBoxes Boxes = new MessageBoxes { Answer = DialogResult.OK };
        // Where the output folder lies. The code strips string-table pieces ("974") from the whole
        // export path, so this path holds letters only.
        private readonly string outRoot = NewTempPath();

        protected ExportRun()
        {
            CultureInfo.DefaultThreadCurrentCulture = Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        }

        /// <summary>
        /// xUnit makes a new instance for each test and disposes it afterwards, so the cultures are
        /// restored and the folders removed even when an assertion fails.
        /// </summary>
        public void Dispose()
        {
            Boxes.Dispose();
            CultureInfo.DefaultThreadCurrentCulture = culture;
            Thread.CurrentThread.CurrentCulture = threadCulture;
            Directory.Delete(Db.Folder, true);
            Directory.Delete(outRoot, true);
        }

        /// <summary>Exports every view of the database in the format chosen by its caption, to an
        /// output folder in the given subfolder; gives the files written beside the output folder.</summary>
        protected string[] Export(string format, string splitMegabytes = null, string subfolder = "")
        {
            // The database is saved when Export is called, so every view and document added before
            // the call is included.
            string path = Db.Save();
            using (PelteTor main = new PelteTor())
            {
                main.Show();
                // Extracted attachments and temp messages go to the test's folder, not the shared one.
                Ui.Set(main, "outputDirectory", Db.Folder + Path.DirectorySeparatorChar);
                Ui.Call(main, "OpenDatabase", path);
                Ui.WaitForThread(main, "loadThread");
                // ConvertDialog gives the dialog as the main window opens it for the loaded
                // database.
                using (ExportNSFOptions options = Ui.ConvertDialog(main))
                {
                    Ui.Get<ComboBox>(options, "formatComboBox").SelectedItem = format;
                    if (splitMegabytes != null)
                    {
                        Ui.Get<CheckBox>(options, "splitBySizeCheckBox").Checked = true;
                        Ui.Get<TextBox>(options, "sizeLimitTextBox").Text = splitMegabytes;
                    }
                    // Only outRoot is created here. The subfolder and "out" are not, which the
                    // "gone" case relies on to make the store fail.
                    string output = Path.Combine(Directory.CreateDirectory(outRoot).FullName, subfolder, "out");
                    Ui.Set(options, "outputFolder", output);
                    Ui.Get<TextBox>(options, "folderPathTextBox").Text = output;
                    Ui.Get<Button>(options, "exportButton").PerformClick();
                    Ui.WaitForThread(options, "exportThread");
                }
            }
            // Output is listed from the folder that contains "out", not from inside it. The list
            // is sorted ordinally so split stores can be indexed in order, and it is empty when
            // the export never created that folder.
            string parent = Path.Combine(outRoot, subfolder);
            return Directory.Exists(parent) ? Directory.GetFiles(parent).OrderBy(f => f, StringComparer.Ordinal).ToArray() : new string[0];
        }

        /// <summary>
        /// Adds a document with the subject under both "1622" and "6072". When attachment is given,
        /// it also adds a "1764" item naming the file and an attachment holding "data of " plus the
        /// name, so content can be matched to its file.
        /// </summary>
        protected static XElement Entry(XElement view, string subject, string attachment, params XElement[] items)
        {
            XElement document = Document(view, items);
            document.Add(Item("1622", subject), Item("6072", subject));
            if (attachment != null)
            {
                document.Add(Item("1764", attachment), Attachment(attachment, Encoding.ASCII.GetBytes("data of " + attachment)));
            }
            return document;
        }

        protected static Storage.Message ReadMsg(byte[] bytes)
        {
            return new Storage.Message(new MemoryStream(bytes));
        }

        /// <summary>The items of a store file, each with the path of its folder, read from its records.</summary>
        protected static List<Tuple<string, Storage.Message>> StoreItems(string store)
        {
            // Folder id "0" is the root with an empty path. Each FOLDER record extends its
            // parent's path, so a parent must come before its children. Example: FOLDER 5 0 Inbox
            // gives "/Inbox".
            Dictionary<string, string> paths = new Dictionary<string, string> { { "0", "" } };
            List<Tuple<string, Storage.Message>> items = new List<Tuple<string, Storage.Message>>();
            // Skip(1) passes over the header line "PELTETOR-STORE\t1".
            foreach (string[] record in File.ReadAllLines(store).Skip(1).Select(l => l.Split('\t')))
            {
                if (record[0] == "FOLDER")
                {
                    paths[record[1]] = paths[record[2]] + "/" + record[3];
                }
                else if (record[0] == "ITEM")
                {
                    // An ITEM record names its folder's id in the second field and carries its
                    // message as Base64 in the fourth.
                    items.Add(Tuple.Create(paths[record[1]], ReadMsg(Convert.FromBase64String(record[3]))));
                }
            }
            return items;
        }
    }

    public class StoreExportTests : ExportRun
    {
        [Fact]
        public void MailViewGoesIntoTheStoreWithItsAttachments()
        {
            XElement inbox = Db.View("Inbox");
            // Both entries are expected in the one store under /Inbox, in the order written, and
            // only the first carries an attachment.
            Entry(inbox, "Quarterly report", "report.txt", Item("6148", "Ann Smith"), Item("6090", "bob@example.com"));
            Entry(inbox, "Lunch", null);

            string[] files = Export(Pst);

            string store = Assert.Single(files);
            Assert.Equal("PELTETOR-STORE\t1", File.ReadLines(store).First());
            var items = StoreItems(store);
            Assert.Equal(new[] { "/Inbox", "/Inbox" }, items.Select(i => i.Item1));
            Assert.Equal(new[] { "Quarterly report", "Lunch" }, items.Select(i => i.Item2.Subject));
            Assert.Contains(items[0].Item2.Attachments.Cast<Storage.Attachment>(), a => Encoding.ASCII.GetString(a.Data) == "data of report.txt");
        }

        [Theory]
        [InlineData(Msg)]
        [InlineData(Emlx)]
        public void MailViewGivesAFileAMessage(string format)
        {
            XElement inbox = Db.View("Inbox");
            Entry(inbox, "Quarterly report", "report.txt", Item("6148", "Ann Smith"), Item("6090", "bob@example.com"));
            Entry(inbox, "Lunch", null);

            string[] files = Export(format);

            Assert.Equal(2, files.Length);
            // Each message gets its own file, and the report's file name holds its subject between
            // fixed pieces.
            string report = Assert.Single(files, f => f.Contains("822Quarterly report17841"));
            if (format == Msg)
            {
                Storage.Message msg = ReadMsg(File.ReadAllBytes(report));
                Assert.Equal("Quarterly report", msg.Subject);
                Assert.Equal("data of report.txt", Encoding.ASCII.GetString(msg.Attachments.Cast<Storage.Attachment>().Single().Data));
            }
            else
            {
                // EMLX: the message's length in bytes on the first line, then the message.
                byte[] bytes = File.ReadAllBytes(report);
                // The first line gives the message length in ASCII digits. The message is read
                // from the byte after the newline for exactly that many bytes. Example: "1234\n"
                // gives length 1234, starting at offset 5.
                int newline = Array.IndexOf(bytes, (byte)'\n');
                int length = int.Parse(Encoding.ASCII.GetString(bytes, 0, newline).Trim());
                MimeKit.MimeMessage mail = MimeKit.MimeMessage.Load(new MemoryStream(bytes, newline + 1, length));
                Assert.Equal("Quarterly report", mail.Subject);
                MemoryStream data = new MemoryStream();
                ((MimeKit.MimePart)mail.Attachments.Single()).Content.DecodeTo(data);
                Assert.Equal("data of report.txt", Encoding.ASCII.GetString(data.ToArray()));
            }
        }

        [Theory]
        [InlineData("Calendar840", Pst)]
        [InlineData("Calendar840", Msg)]
        [InlineData("Tasks1556", Pst)]
        [InlineData("Tasks1556", Msg)]
        public void CalendarAndTaskViewsGiveItemsWithTheirAttachments(string viewName, string format)
        {
            XElement view = Db.View(viewName);
            // Review has start, end, due, location and body items plus an attachment; Follow-up
            // has only a start, yet both must export.
            Entry(view, "Review", "agenda.txt", Item("1640", "2024-03-15 10:00"), Item("1802", "2024-03-15 11:30"), Item("1670", "2024-03-20 17:00"), Item("1602", "Room 4"), Item("1752", "Bring the slides"));
            Entry(view, "Follow-up", null, Item("1640", "2024-03-18 09:00"));

            string[] files = Export(format);

            List<Storage.Message> items;
            if (format == Pst)
            {
                var stored = StoreItems(Assert.Single(files));
                Assert.All(stored, i => Assert.Equal("/" + viewName, i.Item1));
                items = stored.Select(i => i.Item2).ToList();
            }
            else
            {
                items = files.Select(f => ReadMsg(File.ReadAllBytes(f))).ToList();
            }
            // Subjects are sorted so store order and file-name order compare alike.
            Assert.Equal(new[] { "Follow-up", "Review" }, items.Select(m => m.Subject).OrderBy(s => s));
            Storage.Message review = items.Single(m => m.Subject == "Review");
            Assert.Equal("data of agenda.txt", Encoding.ASCII.GetString(review.Attachments.Cast<Storage.Attachment>().Single().Data));
            if (viewName.StartsWith("Calendar"))
            {
                // The asserts map "1640" to the start, "1802" to the end, "1602" to the location
                // and "1752" to the body.
                Assert.Equal(new DateTime(2024, 3, 15, 10, 0, 0), review.Appointment.Start);
                Assert.Equal(new DateTime(2024, 3, 15, 11, 30, 0), review.Appointment.End);
                Assert.Equal("Room 4", review.Appointment.Location);
                Assert.Equal("Bring the slides", review.BodyText.Trim());
            }
            else
            {
                // For tasks, "1640" gives the start date and "1670" the due date.
                Assert.Equal(new DateTime(2024, 3, 15, 10, 0, 0), review.Task.StartDate);
                Assert.Equal(new DateTime(2024, 3, 20, 17, 0, 0), review.Task.DueDate);
            }
        }

        // Past 250 characters a file name is rebuilt with its subject cut to 50 characters; a
        // shorter subject is kept whole.
        [Theory]
        [InlineData("Inbox")]
        [InlineData("Calendar840")]
        [InlineData("Tasks1556")]
        public void LongOutputPathKeepsAShortSubjectWhole(string viewName)
        {
            XElement view = Db.View(viewName);
            Entry(view, "Review", null);
            Entry(view, "Plan", null);

            // Two 120-character folder levels take the output path past 250 characters. "Review"
            // is far below 50 characters and is kept whole.
            string[] files = Export(Msg, null, new string('l', 120) + Path.DirectorySeparatorChar + new string('m', 120));

            Assert.Equal(2, files.Length);
            Assert.Single(files, f => f.EndsWith("822Review178411790"));
            // Only the boxes "674" and "1082" may appear; "674" is also the box the thirty-entry
            // case expects.
            Assert.Empty(Boxes.Seen.Where(b => b != "674" && b != "1082"));
        }

        [Fact]
        public void StoreThatCannotBeMadeIsReportedAndEndsTheExport()
        {
            Entry(Db.View("Inbox"), "Lunch", null);

            // The "gone" subfolder is never created, so the store cannot be written. The box must
            // name that path, and "1082" must not be shown.
            string[] files = Export(Pst, null, "gone");

            Assert.Empty(files);
            Assert.Contains(Boxes.Seen, b => b.Contains("gone"));
            Assert.DoesNotContain("1082", Boxes.Seen);
        }

        [Fact]
        public void StoreSplitsIntoANewFileOnceTheSizeIsReached()
        {
            // A 1200 KiB attachment is larger than the limit of 1 passed to Export, so the Notes
            // view goes into a second store file.
            Document(Db.View("Scans"), Item("6072", "Scan"), Item("1764", "scan.bin"), Attachment("scan.bin", new byte[1200 * 1024]));
            Entry(Db.View("Notes"), "Minutes", null);

            string[] files = Export(Pst, "1");

            Assert.Equal(2, files.Length);
            // The ordinal sort of Export puts the first store first.
            Assert.Equal(new[] { "/Scans" }, StoreItems(files[0]).Select(i => i.Item1));
            Assert.Equal(new[] { "/Notes" }, StoreItems(files[1]).Select(i => i.Item1));
        }

        [Fact]
        public void StoreFoldersAreReusedNotDoubled()
        {
            // A view name containing a directory separator becomes nested folders, and Projects
            // must be created once and hold both Alpha and Beta.
            string projects = "Projects" + Path.DirectorySeparatorChar;
            Entry(Db.View("898"), "In the inbox", null);
            Entry(Db.View(projects + "Alpha"), "Alpha plan", null);
            Entry(Db.View(projects + "Beta"), "Beta plan", null);

            string store = Assert.Single(Export(Pst));

            string[][] folders = File.ReadAllLines(store).Select(l => l.Split('\t')).Where(r => r[0] == "FOLDER").ToArray();
            // The top level holds fixed folders plus Projects; "898" is one of them, so the 898
            // view reuses it instead of adding a second.
            Assert.Equal(new[] { "840", "860", "880", "898", "912", "928", "952", "Projects" }, folders.Where(r => r[2] == "0").Select(r => r[3]));
            string projectsId = folders.Single(r => r[3] == "Projects")[1];
            Assert.Equal(new[] { "Alpha", "Beta" }, folders.Where(r => r[2] == projectsId).Select(r => r[3]));
            Assert.Equal(new[] { "/898", "/Projects/Alpha", "/Projects/Beta" }, StoreItems(store).Select(i => i.Item1));
        }

        [Theory]
        [InlineData("Inbox", Pst)]
        [InlineData("Contacts1410", Csv)]
        [InlineData("Calendar840", Msg)]
        [InlineData("Tasks1556", Pst)]
        public void UnlicensedEditionExportsThirtyEntriesAView(string viewName, string format)
        {
            XElement view = Db.View(viewName);
            // Thirty-one entries, each with a "3860" item; whatever the format, thirty are
            // exported and the "674" box is shown.
            for (int i = 1; i <= 31; i++)
            {
                Entry(view, "Entry " + i, null, Item("3860", "Person " + i));
            }

            string[] files = Export(format);

            // Counts store items for the store format, CSV lines minus the header for CSV, and one
            // file for each entry otherwise.
            int exported = format == Pst ? StoreItems(Assert.Single(files)).Count
                : format == Csv ? File.ReadAllLines(Assert.Single(files)).Length - 1
                : files.Length;
            Assert.Equal(30, exported);
            Assert.Contains("674", Boxes.Seen);
        }
    }
}
