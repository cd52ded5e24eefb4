// Stand-in for Aspose.Email (needs a paid licence key, not to be used): an Outlook task.
// It holds what the program sets and saves it as an Outlook task .msg through MsgKit.
using System;
using System.IO;

namespace Aspose.Email.Mapi
{
    public class MapiTask : MapiMessageItemBase
    {
        public MapiTask()
        {
        }

        public string Subject { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime DueDate { get; set; }

        internal override string MessageClass
        {
            get { return "IPM.Task"; }
        }

        public void Save(string path, TaskSaveFormat format)
        {
            File.WriteAllBytes(path, ToMsgBytes());
        }

        internal override byte[] ToMsgBytes()
        {
            using (MsgKit.Task task = new MsgKit.Task(null, Subject ?? "", false))
            {
                if (StartDate != default(DateTime))
                {
                    task.StartDate = StartDate;
                }
                if (DueDate != default(DateTime))
                {
                    task.DueDate = DueDate;
                }
                CopyAttachmentsTo(task);
                return SaveToBytes(task.Save);
            }
        }
    }
}
