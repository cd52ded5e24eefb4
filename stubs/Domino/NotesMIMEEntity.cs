// Stand-in for the Lotus Notes (Domino) COM interop, which is not to be had here: one entity of a
// MIME item's tree. The item's raw text is parsed by MimeKit; each entity keeps its media type,
// its Content-Transfer-Encoding header as written (lower case, "" when absent) and its content as
// stored, not decoded.
using System.Collections.Generic;
using System.IO;
using MimeKit;

namespace Domino
{
    public class NotesMIMEEntity
    {
        private readonly List<NotesMIMEEntity> children = new List<NotesMIMEEntity>();
        private NotesMIMEEntity parent;
        private NotesMIMEEntity nextSibling;

        private NotesMIMEEntity(MimeEntity entity)
        {
            ContentType = entity.ContentType.MediaType;
            ContentSubType = entity.ContentType.MediaSubtype;
            string encoding = entity.Headers[HeaderId.ContentTransferEncoding];
            Encoding = encoding == null ? "" : encoding.Trim().ToLowerInvariant();
            ContentAsText = StoredContent(entity);
            Multipart multipart = entity as Multipart;
            if (multipart != null)
            {
                foreach (MimeEntity part in multipart)
                {
                    NotesMIMEEntity child = new NotesMIMEEntity(part);
                    child.parent = this;
                    if (children.Count > 0)
                    {
                        children[children.Count - 1].nextSibling = child;
                    }
                    children.Add(child);
                }
            }
        }

        // Builds the tree from an item's raw MIME text (leading white space is ignored).
        internal static NotesMIMEEntity Parse(string text)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text.TrimStart());
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                return new NotesMIMEEntity(MimeEntity.Load(stream));
            }
        }

        public string ContentType { get; private set; }

        public string ContentSubType { get; private set; }

        public string Encoding { get; private set; }

        public string ContentAsText { get; private set; }

        public NotesMIMEEntity GetFirstChildEntity()
        {
            return children.Count > 0 ? children[0] : null;
        }

        public NotesMIMEEntity GetNextSibling()
        {
            return nextSibling;
        }

        public NotesMIMEEntity GetParentEntity()
        {
            return parent;
        }

        // A leaf part's body bytes exactly as they stand in the item (still transfer-encoded); a
        // multipart's preamble; an attached message's whole text.
        private static string StoredContent(MimeEntity entity)
        {
            MimePart part = entity as MimePart;
            if (part != null)
            {
                if (part.Content == null)
                {
                    return "";
                }
                using (MemoryStream stream = new MemoryStream())
                {
                    part.Content.WriteTo(stream);
                    return System.Text.Encoding.UTF8.GetString(stream.ToArray());
                }
            }
            Multipart multipart = entity as Multipart;
            if (multipart != null)
            {
                return multipart.Preamble ?? "";
            }
            MessagePart message = entity as MessagePart;
            if (message != null && message.Message != null)
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    message.Message.WriteTo(stream);
                    return System.Text.Encoding.UTF8.GetString(stream.ToArray());
                }
            }
            return "";
        }
    }
}
