// Stand-in for the MailEncoding MIME library, which is not served: a MIME message, read from a
// file or built through MainEntity. Parsing and writing are handed to MimeKit.
using System;
using System.Collections.Generic;

namespace MailEncoding
{
    public class Mime
    {
        private readonly MimeEntity mainEntity;

        /// <summary>An empty message, to be built through MainEntity.</summary>
        public Mime()
        {
            mainEntity = new MimeEntity();
        }

        private Mime(MimeEntity mainEntity)
        {
            this.mainEntity = mainEntity;
        }

        /// <summary>Reads a MIME message from a file.</summary>
        public static Mime Parse(string file)
        {
            MimeKit.MimeMessage message = MimeKit.MimeMessage.Load(file);
            return new Mime(MimeEntity.FromMessage(message));
        }

        /// <summary>The top-level entity: the message's header fields and its content.</summary>
        public MimeEntity MainEntity
        {
            get { return mainEntity; }
        }

        /// <summary>Every entity: the main entity and all below it, in tree order.</summary>
        public MimeEntity[] MimeEntities
        {
            get
            {
                List<MimeEntity> list = new List<MimeEntity>();
                mainEntity.AddTreeTo(list);
                return list.ToArray();
            }
        }

        /// <summary>The entities that carry a file name (Content-Disposition filename or
        /// Content-Type name), in tree order.</summary>
        public MimeEntity[] Attachments
        {
            get
            {
                List<MimeEntity> list = new List<MimeEntity>();
                foreach (MimeEntity entity in MimeEntities)
                {
                    if (entity.AttachmentName != null)
                    {
                        list.Add(entity);
                    }
                }
                return list.ToArray();
            }
        }

        /// <summary>Decoded text of the first text/html part that is not an attachment, or null.</summary>
        public string BodyHtml
        {
            get { return FindBody("text/html"); }
        }

        /// <summary>Decoded text of the first text/plain part that is not an attachment, or null.</summary>
        public string BodyText
        {
            get { return FindBody("text/plain"); }
        }

        /// <summary>Writes the message built through MainEntity as a MIME file.</summary>
        public void ToFile(string path)
        {
            mainEntity.ToMessage().WriteTo(path);
        }

        private string FindBody(string mediaType)
        {
            foreach (MimeEntity entity in MimeEntities)
            {
                if (entity.MediaType == mediaType && !entity.IsAttachment)
                {
                    return entity.Text ?? "";
                }
            }
            return null;
        }
    }
}
