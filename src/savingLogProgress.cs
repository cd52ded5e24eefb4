/*
 * Plain mutable record holding two text fields and two 64-bit message counts.
 */
namespace PelteTor
{
    public class savingLogProgress
    {
		public string mailbox_name { get; set; }
		public string folder_path { get; set; }
		public long loaded_message_count { get; set; }
		public long saved_message_count { get; set; }
	}
}
