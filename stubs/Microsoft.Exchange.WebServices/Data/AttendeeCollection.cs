// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
namespace Microsoft.Exchange.WebServices.Data
{
    public class AttendeeCollection : ComplexPropertyCollection<Attendee>
    {
        public Attendee Add(string smtpAddress)
        {
            var attendee = new Attendee(smtpAddress);
            Add(attendee);
            return attendee;
        }
    }
}
