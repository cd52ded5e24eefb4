// Stand-in for the MailEncoding MIME library, which is not served: the mailboxes of one
// address header (From, To, Cc or Bcc). Address headers are read and written through MimeKit.
using System.Collections.Generic;

namespace MailEncoding
{
    public class AddressList
    {
        private readonly List<MailboxAddress> mailboxes = new List<MailboxAddress>();

        public AddressList()
        {
        }

        /// <summary>Number of mailboxes in the list.</summary>
        public int Count
        {
            get { return mailboxes.Count; }
        }

        /// <summary>The mailbox at the given position (0-based).</summary>
        public MailboxAddress this[int index]
        {
            get { return mailboxes[index]; }
        }

        /// <summary>Appends a mailbox.</summary>
        public void Add(MailboxAddress address)
        {
            mailboxes.Add(address);
        }

        /// <summary>The list in header form (mailboxes joined by ", "), for MimeKit to encode.
        /// Mailboxes whose address MimeKit refuses are left out.</summary>
        internal string ToHeaderValue()
        {
            MimeKit.InternetAddressList list = new MimeKit.InternetAddressList();
            foreach (MailboxAddress mailbox in mailboxes)
            {
                if (mailbox == null)
                {
                    continue;
                }
                try
                {
                    list.Add(mailbox.ToMimeKit());
                }
                catch (System.Exception)
                {
                }
            }
            return list.ToString();
        }

        /// <summary>Reads every header of the given kind into one list; the members of address
        /// groups are taken as plain mailboxes. Null when no such header exists.</summary>
        internal static AddressList FromHeaders(MimeKit.HeaderList headers, MimeKit.HeaderId id)
        {
            AddressList result = null;
            foreach (MimeKit.Header header in headers)
            {
                if (header.Id != id)
                {
                    continue;
                }
                if (result == null)
                {
                    result = new AddressList();
                }
                MimeKit.InternetAddressList parsed;
                if (MimeKit.InternetAddressList.TryParse(MimeKit.ParserOptions.Default, header.RawValue, out parsed))
                {
                    foreach (MimeKit.MailboxAddress mailbox in parsed.Mailboxes)
                    {
                        result.Add(MailboxAddress.FromMimeKit(mailbox));
                    }
                }
            }
            return result;
        }
    }
}
