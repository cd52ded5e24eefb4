namespace PelteTor
{
    /// <summary>
    /// One folder or mail store file of the file-system tree, with the messages read from it.
    /// </summary>
    public class clsFolderList
    {
		public System.Windows.Forms.TreeNode TreeNode { get; set; }
		public string type { get; set; }
		public System.Collections.Generic.List<MailEncoding.Mime> MBOXMessageList { get; set; }
		public System.Collections.Generic.List<clsMessageHeader> MBOXMessageHeaderList { get; set; }
	}
}
