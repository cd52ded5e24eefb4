// Stand-in for Aspose.Email (needs a paid licence key, not to be used): the save options that
// MapiMessage.Save takes. They only name the output format: Outlook .msg, EMLX or HTML.
namespace Aspose.Email
{
    public enum MailMessageSaveType
    {
        EmlxFormat,
        HtmlFormat
    }

    public class SaveOptions
    {
        internal enum Format
        {
            MsgUnicode,
            Emlx,
            Html
        }

        private SaveOptions(Format format)
        {
            OutputFormat = format;
        }

        internal Format OutputFormat { get; private set; }

        public static SaveOptions DefaultMsgUnicode
        {
            get { return new SaveOptions(Format.MsgUnicode); }
        }

        public static SaveOptions CreateSaveOptions(MailMessageSaveType saveType)
        {
            switch (saveType)
            {
                case MailMessageSaveType.EmlxFormat:
                    return new SaveOptions(Format.Emlx);
                case MailMessageSaveType.HtmlFormat:
                    return new SaveOptions(Format.Html);
                default:
                    throw new System.ArgumentOutOfRangeException("saveType");
            }
        }
    }
}
