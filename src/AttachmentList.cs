namespace PelteTor
{
    /// <summary>
    /// An attachment of a listed message and the path it was extracted to.
    /// </summary>
    public class AttachmentList
    {
		public string fileName { get; set; }
		public string filepath { get; set; }
	}
}
