// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// Unlike the library, this stub offers no implicit conversion from a string.
    /// </summary>
    public class AttendeeInfo
    {
        public AttendeeInfo(string smtpAddress, MeetingAttendeeType attendeeType, bool excludeConflicts)
        {
            SmtpAddress = smtpAddress;
            AttendeeType = attendeeType;
            ExcludeConflicts = excludeConflicts;
        }

        public string SmtpAddress { get; set; }
        public MeetingAttendeeType AttendeeType { get; set; }
        public bool ExcludeConflicts { get; set; }
    }
}
