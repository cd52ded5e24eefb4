// Stand-in for the Lotus Notes (Domino) COM interop, which is not to be had here: a document of a
// view with its items and attached files, read from one <document> element of the XML file.
// Item names come only from the file; an attachment is listed by whatever item the file gives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace Domino
{
    public class NotesDocument
    {
        private readonly List<NotesItem> items = new List<NotesItem>();
        private readonly List<NotesEmbeddedObject> attachments = new List<NotesEmbeddedObject>();

        internal NotesDocument(XElement element)
        {
            foreach (XElement child in element.Elements())
            {
                if (child.Name == "item")
                {
                    items.Add(new NotesItem(child));
                }
                else if (child.Name == "attachment")
                {
                    attachments.Add(new NotesEmbeddedObject((string)child.Attribute("name") ?? "", child.Value));
                }
            }
        }

        // An object array of NotesItem, in file order.
        public object Items
        {
            get
            {
                return items.ConvertAll(i => (object)i).ToArray();
            }
        }

        public bool HasEmbedded
        {
            get
            {
                return attachments.Count > 0;
            }
        }

        // The first item of that name (ignoring case), or null.
        public NotesItem GetFirstItem(string name)
        {
            foreach (NotesItem item in items)
            {
                if (string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return item;
                }
            }
            return null;
        }

        // The values of the first item of that name; a missing item gives { "" }.
        public object GetItemValue(string name)
        {
            NotesItem item = GetFirstItem(name);
            if (item == null)
            {
                return new object[] { "" };
            }
            return item.Values;
        }

        // The attached file of that name (ignoring case), or null.
        public NotesEmbeddedObject GetAttachment(string name)
        {
            foreach (NotesEmbeddedObject attachment in attachments)
            {
                if (string.Equals(attachment.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return attachment;
                }
            }
            return null;
        }

        // The values of the document's Received item (one per relay), or an empty array.
        public object GetReceivedItemText()
        {
            NotesItem item = GetFirstItem("Received");
            if (item == null)
            {
                return new object[0];
            }
            return item.Values;
        }
    }

    public class NotesItem
    {
        private readonly string[] values;
        private readonly string mimeText;
        private readonly string richText;

        // <item name=".."> holds <value> children, or plain text as its one value, like a rich
        // text item; with mime="true" its text is a raw MIME entity.
        internal NotesItem(XElement element)
        {
            Name = (string)element.Attribute("name") ?? "";
            if ((bool?)element.Attribute("mime") == true)
            {
                mimeText = element.Value;
                values = new[] { mimeText };
                return;
            }
            List<string> list = new List<string>();
            foreach (XElement value in element.Elements("value"))
            {
                list.Add(value.Value);
            }
            if (list.Count == 0)
            {
                list.Add(element.Value);
                richText = element.Value;
            }
            values = list.ToArray();
        }

        public string Name { get; private set; }

        // The text of a rich text item; otherwise an object array of the item's values.
        public object Values
        {
            get
            {
                if (richText != null)
                {
                    return richText;
                }
                return Array.ConvertAll(values, v => (object)v);
            }
        }

        // The values joined by "; ".
        public string Text
        {
            get
            {
                return string.Join("; ", values);
            }
        }

        // The item's MIME entity tree, or null when the item holds no MIME.
        public NotesMIMEEntity GetMIMEEntity()
        {
            if (mimeText == null)
            {
                return null;
            }
            return NotesMIMEEntity.Parse(mimeText);
        }
    }

    public class NotesEmbeddedObject
    {
        private readonly string base64;

        internal NotesEmbeddedObject(string name, string base64)
        {
            Name = name;
            this.base64 = base64;
        }

        internal string Name { get; private set; }

        // Writes the attached file's bytes to path, replacing any file there.
        public void ExtractFile(string path)
        {
            File.WriteAllBytes(path, Convert.FromBase64String(base64));
        }
    }
}
