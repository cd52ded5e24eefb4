namespace PelteTor
{
    /// <summary>
    /// One Notes view found in the open database, with its tree path, type and node.
    /// </summary>
    public class FolderList
    {
		public string foldername { get; set; }
		public int record { get; set; }
		public string folderpath { get; set; }
		public string type { get; set; }
		public string FullPath { get; set; }
		public System.Windows.Forms.TreeNode currentNode { get; set; }
	}
}
