// Stand-in for Aspose.Email (needs a paid licence key, not to be used): a calendar entry.
// It holds what the program sets and saves it as an Outlook appointment .msg through MsgKit.
using System;
using System.IO;
using Aspose.Email.Calendar;

namespace Aspose.Email.Mapi
{
    public class MapiCalendar : MapiMessageItemBase
    {
        public MapiCalendar()
        {
        }

        public string Subject { get; set; }

        public string Location { get; set; }

        public string Body { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        internal override string MessageClass
        {
            get { return "IPM.Appointment"; }
        }

        public void Save(string path, AppointmentSaveFormat format)
        {
            File.WriteAllBytes(path, ToMsgBytes());
        }

        internal override byte[] ToMsgBytes()
        {
            using (MsgKit.Appointment appointment = new MsgKit.Appointment(null, Subject ?? "", false))
            {
                appointment.Location = Location;
                appointment.BodyText = Body;
                // An appointment needs both times: an unset one takes the other, and with
                // neither set both take the time of saving.
                DateTime start = StartDate != default(DateTime) ? StartDate : EndDate;
                DateTime end = EndDate != default(DateTime) ? EndDate : start;
                if (start == default(DateTime))
                {
                    start = DateTime.Now;
                    end = start;
                }
                appointment.MeetingStart = start;
                appointment.MeetingEnd = end;
                CopyAttachmentsTo(appointment);
                return SaveToBytes(appointment.Save);
            }
        }
    }
}
