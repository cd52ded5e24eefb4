/*
 * Builds a Notes view whose name holds the key 1410, fills it with two contact documents and
 * exports it as CSV, PST, MSG and vCard, checking that each contact becomes its own row, message
 * or card with its fields and its attachment. Db, Export, StoreItems, ReadMsg and Boxes come from
 * the ExportRun base or the statically imported NotesFile. Each test calls Contacts first, so the
 * database exists before Export runs it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using MsgReader.Outlook;
using Xunit;
using static PelteTor.Tests.NotesFile;

namespace PelteTor.Tests
{
    /// <summary>A view reaches the contact exporter when its name holds the key it is tested for (1410).</summary>
    public class ContactExportTests : ExportRun
    {
        /// <summary>
        /// Ann carries every item the tests look for, a title holding the quote piece 4616, and an
        /// attachment item naming card.txt beside its bytes; Bob carries only names and company.
        /// annBirthday lets one test pass a date that does not parse.
        /// </summary>
        private void Contacts(string annBirthday = "1980-05-17")
        {
            XElement view = Db.View("Contacts1410");
            Document(view, Item("3860", "Ann Smith"), Item("4352", "Ann"), Item("4164", "Smith"), Item("3328", "Acme"), Item("3354", "Lead 4616Ops4616"),
                Item("3834", "ann@example.com"), Item("3802", annBirthday), Item("1764", "card.txt"), Attachment("card.txt", Encoding.ASCII.GetBytes("data of card.txt")));
            Document(view, Item("3860", "Bob Jones"), Item("4352", "Bob"), Item("4164", "Jones"), Item("3328", "Initech"));
        }

        [Fact]
        public void ContactViewToCsvWritesTheHeaderThenARowAContact()
        {
            Contacts();

            // Assert.Single requires one CSV file for the whole view, not one per contact.
            string[] lines = File.ReadAllLines(Assert.Single(Export(Csv)));

            // One header line plus one line per contact: 1 + 2 = 3.
            Assert.Equal(3, lines.Length);
            Assert.Equal("1856", lines[0]);
            // Splitting on the separator piece 4622 gives 53 fields; the chosen indexes pin where
            // company, birthday, e-mail, full name, surname and given name sit, and ann[0] and
            // ann[52] are the pieces before the first and after the last separator.
            string[] ann = lines[1].Split(new[] { "4622" }, StringSplitOptions.None);
            Assert.Equal(53, ann.Length);
            Assert.Equal(new[] { "4616", "Acme", "1980-05-17", "ann@example.com", "Ann Smith", "Smith", "Ann", "4616" },
                new[] { ann[0], ann[1], ann[21], ann[23], ann[24], ann[36], ann[44], ann[52] });
            // The quote piece inside a value is doubled, so the value stays one quoted field.
            Assert.Equal("Lead 46164616Ops46164616", ann[2]);
            // Bob's row keeps the same layout, so his company is in the same second field even
            // though most of his items are absent.
            Assert.Equal("Initech", lines[2].Split(new[] { "4622" }, StringSplitOptions.None)[1]);
        }

        [Theory]
        [InlineData(Pst)]
        [InlineData(Msg)]
        public void ContactViewGivesOutlookContactsWithTheirAttachments(string format)
        {
            Contacts();

            string[] files = Export(format);

            // PST gives one store whose items must all sit in a folder named after the view; MSG
            // gives one file per contact, each parsed on its own.
            Storage.Message[] contacts = format == Pst
                ? StoreItems(Assert.Single(files)).Select(i => { Assert.Equal("/Contacts1410", i.Item1); return i.Item2; }).ToArray()
                : files.Select(f => ReadMsg(File.ReadAllBytes(f))).ToArray();
            Assert.Equal(2, contacts.Length);
            // Contacts are picked by surname, so the test does not depend on the order they are
            // written in.
            Storage.Contact ann = contacts.Single(c => c.Contact.SurName == "Smith").Contact;
            Assert.Equal(new[] { "Ann", "Acme", "ann@example.com" }, new[] { ann.GivenName, ann.Company, ann.Email1EmailAddress });
            // .Date drops any time of day stored with the birthday.
            Assert.Equal(new DateTime(1980, 5, 17), ann.Birthday.Value.Date);
            Assert.Equal("data of card.txt", Encoding.ASCII.GetString(contacts.Single(c => c.Contact.SurName == "Smith").Attachments.Cast<Storage.Attachment>().Single().Data));
            Assert.Equal("Initech", contacts.Single(c => c.Contact.SurName == "Jones").Contact.Company);
        }

        [Fact]
        public void ContactViewToVCardWritesACardAContact()
        {
            Contacts();

            string[] files = Export(VCard);

            Assert.Equal(2, files.Length);
            // Card files are named from the full name wrapped in the pieces 822 and 17841, which
            // lets Assert.Single find Ann's card among the two.
            string ann = File.ReadAllText(Assert.Single(files, f => f.Contains("822Ann Smith17841")));
            Assert.StartsWith("BEGIN:VCARD", ann);
            // The vCard N value is surname;given;additional;prefix;suffix, so the empty trailing
            // parts stay as semicolons.
            Assert.Contains("N:Smith;Ann;;;", ann);
            Assert.Contains("BDAY:1980-05-17", ann);
            Assert.Contains("ann@example.com", ann);
        }

        [Fact]
        public void ContactWhoseDateDoesNotParseIsExportedWithoutIt()
        {
            Contacts("sometime in May");

            string[] files = Export(VCard);

            Assert.Equal(2, files.Length);
            string ann = File.ReadAllText(Assert.Single(files, f => f.Contains("822Ann Smith17841")));
            Assert.Contains("N:Smith;Ann;;;", ann);
            // The unparsed date is left out rather than failing the contact, and only the same two
            // boxes as the MBOX export shows appear, so it raises no box of its own.
            Assert.DoesNotContain("BDAY", ann);
            Assert.Equal(new[] { "674", "1082" }, Boxes.Seen);
        }
    }
}
