namespace PelteTor
{
    /// <summary>
    /// One message of a Notes view as shown in the message list.
    /// </summary>
    public class MailLinkList
    {
		public int szNo { get; set; }
		public string szFrom { get; set; }
		public string szTo { get; set; }
		public string szCc { get; set; }
		public string szBcc { get; set; }
		public string szSubject { get; set; }
		public string body { get; set; }
		public string plainbody { get; set; }
		public string szDate { get; set; }
		public string szTYPE { get; set; }
		public string szATTSTAT { get; set; }
		public System.Collections.Generic.List<AttachmentList> List_Attachment { get; set; }
	}
}
