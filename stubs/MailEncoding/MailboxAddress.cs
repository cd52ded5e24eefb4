// Stand-in for the MailEncoding MIME library, which is not served: one mailbox (display name
// and address). Its header form is produced by MimeKit.
namespace MailEncoding
{
    public class MailboxAddress
    {
        private readonly string displayName;
        private readonly string emailAddress;

        public MailboxAddress(string address)
            : this("", address)
        {
        }

        public MailboxAddress(string displayName, string address)
        {
            this.displayName = displayName ?? "";
            this.emailAddress = address ?? "";
        }

        /// <summary>The display name, or "" when the mailbox has none.</summary>
        public string DisplayName
        {
            get { return displayName; }
        }

        /// <summary>The address part (local-part@domain as given or read).</summary>
        public string EmailAddress
        {
            get { return emailAddress; }
        }

        /// <summary>The mailbox as written in a header: the address alone when there is no
        /// display name, else the name (quoted where needed) followed by the address in angle
        /// brackets.</summary>
        public string MailboxString
        {
            get
            {
                try
                {
                    return ToMimeKit().ToString();
                }
                catch (MimeKit.ParseException)
                {
                    // MimeKit refused the address text even quoted; the same shape by hand.
                    if (displayName.Length == 0)
                    {
                        return emailAddress;
                    }
                    return "\"" + displayName.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\" <" + emailAddress + ">";
                }
            }
        }

        /// <summary>The mailbox for MimeKit. Address text that is no valid addr-spec (a Notes
        /// name with spaces, say) is written as one quoted string, which FromMimeKit unquotes.</summary>
        internal MimeKit.MailboxAddress ToMimeKit()
        {
            try
            {
                return new MimeKit.MailboxAddress(displayName, emailAddress);
            }
            catch (MimeKit.ParseException)
            {
                return new MimeKit.MailboxAddress(displayName, MimeKit.Utils.MimeUtils.Quote(emailAddress));
            }
        }

        internal static MailboxAddress FromMimeKit(MimeKit.MailboxAddress mailbox)
        {
            string address = mailbox.Address ?? "";
            if (address.Length > 1 && address[0] == '"' && address[address.Length - 1] == '"')
            {
                address = MimeKit.Utils.MimeUtils.Unquote(address);
            }
            return new MailboxAddress(mailbox.Name, address);
        }
    }
}
