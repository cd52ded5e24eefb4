namespace PelteTor
{
    /// <summary>
    /// The header of one message file of a folder as shown in the message list.
    /// </summary>
    public class clsMessageHeader
    {
		public int no { get; set; }
		public string szATTSTAT { get; set; }
		public string szDate { get; set; }
		public string szFrom { get; set; }
		public string szSubject { get; set; }
	}
}
