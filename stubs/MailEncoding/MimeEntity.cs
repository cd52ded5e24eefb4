// Stand-in for the MailEncoding MIME library, which is not served: one MIME entity (the message
// itself or one of its parts). Built entities keep what the code sets and are turned into
// MimeKit entities when written; parsed entities are filled from MimeKit's parse.
using System;
using System.IO;
using System.Text;

namespace MailEncoding
{
    public class MimeEntity
    {
        private AddressList from;
        private AddressList to;
        private AddressList cc;
        private AddressList bcc;
        private string subject;
        private DateTime date = DateTime.MinValue;
        private bool dateSet;
        private MimeKit.HeaderList header = new MimeKit.HeaderList();
        private readonly MimeEntityCollection childEntities = new MimeEntityCollection();

        // "type/subtype" in lower case; "image" alone for MediaType_enum.Image (see MediaType).
        private string mediaType;
        private ContentDisposition_enum? disposition;
        private bool parsedAttachment;
        private ContentTransferEncoding_enum? transferEncoding;
        private string fileName;
        private string contentTypeName;
        private string charset;
        private byte[] data;
        private byte[] dataEncoded;
        private string text;

        // Entities come from Mime (the main entity), ChildEntities.Add() or a parse.
        internal MimeEntity()
        {
        }

        /// <summary>From header; null when absent (a new entity has none until one is set).</summary>
        public AddressList From
        {
            get { return from; }
            set { from = value; }
        }

        /// <summary>To header; null when absent.</summary>
        public AddressList To
        {
            get { return to; }
            set { to = value; }
        }

        /// <summary>Cc header as read; null when absent.</summary>
        public AddressList Cc
        {
            get { return cc; }
        }

        /// <summary>Bcc header as read; null when absent.</summary>
        public AddressList Bcc
        {
            get { return bcc; }
        }

        /// <summary>Subject header (decoded); null when absent.</summary>
        public string Subject
        {
            get { return subject; }
            set { subject = value; }
        }

        /// <summary>Date header in local time; DateTime.MinValue when absent or unreadable.</summary>
        public DateTime Date
        {
            get { return date; }
            set
            {
                date = value;
                dateSet = true;
            }
        }

        /// <summary>Further header fields, written as given (Add(name, value)).</summary>
        public MimeKit.HeaderList Header
        {
            get { return header; }
        }

        /// <summary>The child entities; Add() appends a new empty one.</summary>
        public MimeEntityCollection ChildEntities
        {
            get { return childEntities; }
        }

        /// <summary>Media type of the entity.</summary>
        public MediaType_enum ContentType
        {
            set { mediaType = MapMediaType(value); }
        }

        /// <summary>Content-Disposition type.</summary>
        public ContentDisposition_enum ContentDisposition
        {
            set { disposition = value; }
        }

        /// <summary>Content-Transfer-Encoding used when the entity is written.</summary>
        public ContentTransferEncoding_enum ContentTransferEncoding
        {
            set { transferEncoding = value; }
        }

        /// <summary>The filename parameter of Content-Disposition; null when there is none.</summary>
        public string ContentDisposition_FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        /// <summary>Stores text as the content, encoded as UTF-8 (charset=utf-8).</summary>
        public string DataText
        {
            set
            {
                text = value ?? "";
                charset = "utf-8";
                data = Encoding.UTF8.GetBytes(text);
            }
        }

        /// <summary>The content, decoded; null for a multipart or an entity without content.</summary>
        public byte[] Data
        {
            get { return data; }
        }

        /// <summary>The content as it stands in the parsed file, in its transfer encoding (base64
        /// text, quoted-printable text, or the bytes themselves); null for a built entity.</summary>
        public byte[] DataEncoded
        {
            get { return dataEncoded; }
        }

        /// <summary>Loads a file's bytes as the content.</summary>
        public void DataFromFile(string path)
        {
            data = File.ReadAllBytes(path);
            text = null;
        }

        // ---- helpers for Mime ----

        /// <summary>Name for Mime.Attachments: the disposition filename, else the Content-Type
        /// name parameter.</summary>
        internal string AttachmentName
        {
            get { return fileName ?? contentTypeName; }
        }

        internal bool IsAttachment
        {
            get { return parsedAttachment || disposition == ContentDisposition_enum.Attachment; }
        }

        /// <summary>The content as text: the decoded text of a text part.</summary>
        internal string Text
        {
            get { return text; }
        }

        /// <summary>Full media type; a bare "image" takes MimeKit's type for the file name.</summary>
        internal string MediaType
        {
            get
            {
                if (mediaType != "image")
                {
                    return mediaType;
                }
                string guessed = MimeKit.MimeTypes.GetMimeType(AttachmentName ?? "");
                if (guessed.StartsWith("image/", StringComparison.OrdinalIgnoreCase))
                {
                    return guessed.ToLowerInvariant();
                }
                return "application/octet-stream";
            }
        }

        internal void AddTreeTo(System.Collections.Generic.List<MimeEntity> list)
        {
            list.Add(this);
            foreach (MimeEntity child in childEntities.Items)
            {
                child.AddTreeTo(list);
            }
        }

        private static string MapMediaType(MediaType_enum value)
        {
            switch (value)
            {
                case MediaType_enum.Multipart_mixed:
                    return "multipart/mixed";
                case MediaType_enum.Image:
                    return "image";
                case MediaType_enum.Image_jpeg:
                    return "image/jpeg";
                case MediaType_enum.Image_gif:
                    return "image/gif";
                case MediaType_enum.Image_tiff:
                    return "image/tiff";
                case MediaType_enum.Text_plain:
                    return "text/plain";
                case MediaType_enum.Text_html:
                    return "text/html";
                default:
                    return "application/octet-stream";
            }
        }

        // ---- parsing: MimeKit -> entity ----

        /// <summary>The main entity of a parsed message: the message's header fields with the
        /// content of its body.</summary>
        internal static MimeEntity FromMessage(MimeKit.MimeMessage message)
        {
            MimeEntity entity = new MimeEntity();
            if (message.Body != null)
            {
                entity.ReadContent(message.Body);
            }
            entity.ReadFields(message.Headers);
            return entity;
        }

        private static MimeEntity FromMimeKit(MimeKit.MimeEntity source)
        {
            MimeEntity entity = new MimeEntity();
            entity.ReadContent(source);
            entity.ReadFields(source.Headers);
            return entity;
        }

        private void ReadFields(MimeKit.HeaderList headers)
        {
            header = headers;
            from = AddressList.FromHeaders(headers, MimeKit.HeaderId.From);
            to = AddressList.FromHeaders(headers, MimeKit.HeaderId.To);
            cc = AddressList.FromHeaders(headers, MimeKit.HeaderId.Cc);
            bcc = AddressList.FromHeaders(headers, MimeKit.HeaderId.Bcc);
            subject = headers[MimeKit.HeaderId.Subject];
            string dateText = headers[MimeKit.HeaderId.Date];
            DateTimeOffset parsedDate;
            if (dateText != null && MimeKit.Utils.DateUtils.TryParse(dateText, out parsedDate))
            {
                date = parsedDate.LocalDateTime;
                dateSet = true;
            }
        }

        private void ReadContent(MimeKit.MimeEntity source)
        {
            mediaType = source.ContentType.MimeType.ToLowerInvariant();
            charset = source.ContentType.Charset;
            contentTypeName = source.ContentType.Name;
            if (source.ContentDisposition != null)
            {
                fileName = source.ContentDisposition.FileName;
            }
            parsedAttachment = source.IsAttachment;

            MimeKit.Multipart multipart = source as MimeKit.Multipart;
            if (multipart != null)
            {
                foreach (MimeKit.MimeEntity child in multipart)
                {
                    childEntities.Add(FromMimeKit(child));
                }
                return;
            }

            MimeKit.MessagePart messagePart = source as MimeKit.MessagePart;
            if (messagePart != null)
            {
                // An enclosed message is one entity; its bytes are the message as written.
                if (messagePart.Message != null)
                {
                    using (MemoryStream stream = new MemoryStream())
                    {
                        messagePart.Message.WriteTo(stream);
                        data = stream.ToArray();
                        dataEncoded = data;
                    }
                }
                return;
            }

            MimeKit.MimePart part = source as MimeKit.MimePart;
            if (part != null && part.Content != null)
            {
                using (MemoryStream decoded = new MemoryStream())
                {
                    part.Content.DecodeTo(decoded);
                    data = decoded.ToArray();
                }
                using (MemoryStream raw = new MemoryStream())
                {
                    part.Content.Stream.Position = 0;
                    part.Content.Stream.CopyTo(raw);
                    dataEncoded = raw.ToArray();
                }
                MimeKit.TextPart textPart = part as MimeKit.TextPart;
                if (textPart != null)
                {
                    text = textPart.Text;
                }
            }
        }

        // ---- writing: entity -> MimeKit ----

        /// <summary>The message this main entity describes, for MimeKit to write.</summary>
        internal MimeKit.MimeMessage ToMessage()
        {
            MimeKit.MimeMessage message = new MimeKit.MimeMessage();
            message.Body = ToMimeKitContent();
            WriteFields(message.Headers);
            return message;
        }

        private MimeKit.MimeEntity ToMimeKit()
        {
            MimeKit.MimeEntity result = ToMimeKitContent();
            WriteFields(result.Headers);
            return result;
        }

        private MimeKit.MimeEntity ToMimeKitContent()
        {
            string type = MediaType;
            if (childEntities.Count > 0 || (type != null && type.StartsWith("multipart/", StringComparison.Ordinal)))
            {
                string subtype = type != null && type.StartsWith("multipart/", StringComparison.Ordinal) ? type.Substring(10) : "mixed";
                MimeKit.Multipart multipart = new MimeKit.Multipart(subtype);
                foreach (MimeEntity child in childEntities.Items)
                {
                    multipart.Add(child.ToMimeKit());
                }
                return multipart;
            }

            // An entity given no type is text/plain, the MIME default.
            string[] pieces = (type ?? "text/plain").Split('/');
            MimeKit.MimePart part = new MimeKit.MimePart(pieces[0], pieces.Length > 1 ? pieces[1] : "octet-stream");
            if (charset != null)
            {
                part.ContentType.Charset = charset;
            }
            part.Content = new MimeKit.MimeContent(new MemoryStream(data ?? new byte[0], false));
            if (transferEncoding == ContentTransferEncoding_enum.Base64)
            {
                part.ContentTransferEncoding = MimeKit.ContentEncoding.Base64;
            }
            else if (transferEncoding == ContentTransferEncoding_enum.QuotedPrintable)
            {
                part.ContentTransferEncoding = MimeKit.ContentEncoding.QuotedPrintable;
            }
            else
            {
                part.ContentTransferEncoding = part.GetBestEncoding(MimeKit.EncodingConstraint.SevenBit);
            }
            if (disposition != null || fileName != null)
            {
                string dispositionType = disposition == ContentDisposition_enum.Inline ? MimeKit.ContentDisposition.Inline : MimeKit.ContentDisposition.Attachment;
                MimeKit.ContentDisposition contentDisposition = new MimeKit.ContentDisposition(dispositionType);
                if (fileName != null)
                {
                    contentDisposition.FileName = fileName;
                }
                part.ContentDisposition = contentDisposition;
            }
            return part;
        }

        /// <summary>Writes From, To, Cc, Bcc, Subject, Date and the further fields into the
        /// header list (MimeKit encodes each by its kind).</summary>
        private void WriteFields(MimeKit.HeaderList target)
        {
            WriteAddresses(target, MimeKit.HeaderId.From, from);
            WriteAddresses(target, MimeKit.HeaderId.To, to);
            WriteAddresses(target, MimeKit.HeaderId.Cc, cc);
            WriteAddresses(target, MimeKit.HeaderId.Bcc, bcc);
            if (subject != null)
            {
                target[MimeKit.HeaderId.Subject] = subject;
            }
            target.RemoveAll(MimeKit.HeaderId.Date);
            if (dateSet)
            {
                try
                {
                    target.Add(MimeKit.HeaderId.Date, MimeKit.Utils.DateUtils.FormatDate(new DateTimeOffset(date)));
                }
                catch (ArgumentException)
                {
                    // A date out of range after the time-zone shift is left out.
                }
            }
            if (!ReferenceEquals(target, header))
            {
                foreach (MimeKit.Header field in header)
                {
                    target.Add(field.Clone());
                }
            }
        }

        private static void WriteAddresses(MimeKit.HeaderList target, MimeKit.HeaderId id, AddressList list)
        {
            target.RemoveAll(id);
            if (list != null)
            {
                target.Add(id, list.ToHeaderValue());
            }
        }
    }
}
