using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace PelteTor.Tests
{
    /// <summary>
    /// Writes a mail database in the Notes stand-in's XML form, in a folder of its own.
    /// </summary>
    internal sealed class NotesFile
    {
        private readonly XElement database = new XElement("database");
        public readonly string Folder = NewTempPath();

        /// <summary>A new path in the temp folder, of letters only: the export strips string-table
        /// pieces such as "974" from its whole path.</summary>
        public static string NewTempPath()
        {
            return Path.Combine(Path.GetTempPath(), "pt-" + new string(Guid.NewGuid().ToString("N").Select(c => (char)('g' + c % 16)).ToArray()));
        }

        public NotesFile()
        {
            Directory.CreateDirectory(Folder);
        }

        /// <summary>The name the program reads an item under, from the same literal it uses.</summary>
        public static string Named(string base64)
        {
            return System.Text.Encoding.Default.GetString(Convert.FromBase64String(base64));
        }

        public XElement View(string name)
        {
            XElement view = new XElement("view", new XAttribute("name", name));
            database.Add(view);
            return view;
        }

        public static XElement Document(XElement view, params XElement[] content)
        {
            XElement document = new XElement("document", content);
            view.Add(document);
            return document;
        }

        public static XElement Item(string name, params string[] values)
        {
            XElement item = new XElement("item", new XAttribute("name", name));
            foreach (string value in values)
            {
                item.Add(new XElement("value", value));
            }
            return item;
        }

        public static XElement MimeItem(string name, string mime)
        {
            return new XElement("item", new XAttribute("name", name), new XAttribute("mime", "true"), mime);
        }

        public static XElement Attachment(string name, byte[] data)
        {
            return new XElement("attachment", new XAttribute("name", name), Convert.ToBase64String(data));
        }

        public string Save()
        {
            string path = Path.Combine(Folder, "mail.nsf");
            database.Save(path);
            return path;
        }
    }
}
