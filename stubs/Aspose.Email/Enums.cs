// Stand-in for Aspose.Email (needs a paid licence key, not to be used): the enums the program
// names in Aspose.Email.Mapi and Aspose.Email.Calendar, with the values it uses.
using System;

namespace Aspose.Email.Mapi
{
    public enum MapiRecipientType
    {
        MAPI_TO = 1,
        MAPI_CC = 2,
        MAPI_BCC = 3
    }

    [Flags]
    public enum MapiMessageFlags
    {
        MSGFLAG_READ = 0x0001
    }

    public enum BodyContentType
    {
        PlainText,
        Html,
        Rtf
    }

    public enum TaskSaveFormat
    {
        Msg
    }

    public enum ContactSaveFormat
    {
        Msg,
        VCard
    }
}

namespace Aspose.Email.Calendar
{
    public enum AppointmentSaveFormat
    {
        Msg
    }
}
