// Stand-in for Aspose.Email (needs a paid licence key, not to be used): what the four MAPI item
// stand-ins share. Each holds its attachments and turns itself into Outlook .msg bytes through
// MsgKit, so FolderInfo.AddMapiMessageItem can take any of them and store the same bytes that
// Save writes.
using System.Collections.Generic;
using System.IO;

namespace Aspose.Email.Mapi
{
    public abstract class MapiMessageItemBase
    {
        private readonly MapiAttachmentCollection attachments = new MapiAttachmentCollection();

        internal MapiMessageItemBase()
        {
        }

        public MapiAttachmentCollection Attachments
        {
            get { return attachments; }
        }

        // The Outlook message class, also used as the item kind in the store file.
        internal abstract string MessageClass { get; }

        internal abstract byte[] ToMsgBytes();

        // Hands the attachments to a MsgKit message; names that repeat get a counter so MsgKit
        // does not refuse them.
        internal void CopyAttachmentsTo(MsgKit.Email email)
        {
            HashSet<string> used = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
            foreach (MapiAttachment attachment in attachments.Items)
            {
                string name = attachment.FileName;
                int counter = 2;
                while (used.Contains(name))
                {
                    name = Path.GetFileNameWithoutExtension(attachment.FileName) + " (" + counter + ")" + Path.GetExtension(attachment.FileName);
                    counter++;
                }
                used.Add(name);
                email.Attachments.Add(new MemoryStream(attachment.Data), name, -1, false, null);
            }
        }

        // MsgKit's Save methods hide each other rather than override, so each item passes the
        // Save of its own MsgKit type (a task saved through an Email reference would be a note).
        internal static byte[] SaveToBytes(System.Action<Stream> save)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                save(stream);
                return stream.ToArray();
            }
        }
    }

    public class MapiAttachmentCollection
    {
        private readonly List<MapiAttachment> items = new List<MapiAttachment>();

        internal MapiAttachmentCollection()
        {
        }

        internal List<MapiAttachment> Items
        {
            get { return items; }
        }

        // The name may be a whole path (the exporters pass the extracted file's path); the
        // attachment keeps only its last part as its file name.
        public void Add(string name, byte[] data)
        {
            if (name == null)
            {
                throw new System.ArgumentNullException("name");
            }
            if (data == null)
            {
                throw new System.ArgumentNullException("data");
            }
            string fileName = name.Substring(name.LastIndexOfAny(new char[] { '/', '\\' }) + 1);
            items.Add(new MapiAttachment(fileName, (byte[])data.Clone()));
        }
    }

    internal class MapiAttachment
    {
        internal MapiAttachment(string fileName, byte[] data)
        {
            FileName = fileName;
            Data = data;
        }

        internal string FileName { get; private set; }

        internal byte[] Data { get; private set; }
    }
}
