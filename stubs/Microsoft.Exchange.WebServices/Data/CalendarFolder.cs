// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
namespace Microsoft.Exchange.WebServices.Data
{
    public class CalendarFolder : Folder
    {
        public CalendarFolder(ExchangeService service)
            : base(service)
        {
        }

        internal override string XmlElementName
        {
            get { return "CalendarFolder"; }
        }

        public static new CalendarFolder Bind(ExchangeService service, FolderId id, PropertySet propertySet)
        {
            var folder = Folder.Bind(service, id, propertySet);
            var calendar = folder as CalendarFolder;
            // A folder that is not a calendar becomes a CalendarFolder here that carries only its
            // id. The public CalendarFolder.Bind throws a ServiceLocalException when the bound
            // folder is of an incompatible type.
            if (calendar == null)
            {
                calendar = new CalendarFolder(service);
                calendar.Read(ToElement(folder));
            }
            return calendar;
        }

        private static System.Xml.Linq.XElement ToElement(Folder folder)
        {
            var id = folder.Id;
            return new System.Xml.Linq.XElement(System.Xml.Linq.XName.Get("CalendarFolder", T),
                new System.Xml.Linq.XElement(System.Xml.Linq.XName.Get("FolderId", T), new System.Xml.Linq.XAttribute("Id", id == null ? string.Empty : id.UniqueId)));
        }

        public FindItemsResults<Appointment> FindAppointments(CalendarView view)
        {
            return Service.FindAppointments(Id, view);
        }
    }
}
