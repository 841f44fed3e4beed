// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public class Folder : ServiceObject
    {
        public Folder(ExchangeService service)
            : base(service)
        {
        }

        internal override string XmlElementName
        {
            get { return "Folder"; }
        }

        internal override Type Schema
        {
            get { return typeof(FolderSchema); }
        }

        public FolderId Id
        {
            get { return Get<FolderId>(FolderSchema.Id); }
        }

        public FolderId ParentFolderId
        {
            get { return Get<FolderId>(FolderSchema.ParentFolderId); }
        }

        public string DisplayName
        {
            get { return Get<string>(FolderSchema.DisplayName); }
            set { Set(FolderSchema.DisplayName, value); }
        }

        public string FolderClass
        {
            get { return Get<string>(FolderSchema.FolderClass); }
            set { Set(FolderSchema.FolderClass, value); }
        }

        public int ChildFolderCount
        {
            get { return Get<int?>(FolderSchema.ChildFolderCount) ?? 0; }
        }

        public int TotalCount
        {
            get { return Get<int?>(FolderSchema.TotalCount) ?? 0; }
        }

        public int UnreadCount
        {
            get { return Get<int?>(FolderSchema.UnreadCount) ?? 0; }
        }

        public static Folder Bind(ExchangeService service, FolderId id)
        {
            return Bind(service, id, PropertySet.FirstClassProperties);
        }

        public static Folder Bind(ExchangeService service, FolderId id, PropertySet propertySet)
        {
            var response = service.Execute(writer =>
            {
                writer.WriteStartElement("GetFolder", M);
                WriteShape(writer, "FolderShape", propertySet);
                writer.WriteStartElement("FolderIds", M);
                id.WriteTo(writer);
                writer.WriteEndElement();
                writer.WriteEndElement();
            });
            var element = FolderElements(response).FirstOrDefault();
            if (element == null)
                throw new ServiceResponseException(ServiceError.ErrorItemNotFound, "The specified folder could not be found in the store.");
            return Create(service, element);
        }

        internal static System.Collections.Generic.IEnumerable<XElement> FolderElements(XElement response)
        {
            return response.Descendants().Where(e => e.Name.LocalName == "Folders").SelectMany(e => e.Elements());
        }

        internal static Folder Create(ExchangeService service, XElement element)
        {
            // The EWS Managed API also returns ContactsFolder, TasksFolder and SearchFolder for
            // those elements; this stub makes every element except CalendarFolder a plain Folder.
            var folder = element.Name.LocalName == "CalendarFolder" ? new CalendarFolder(service) : new Folder(service);
            folder.Read(element);
            return folder;
        }

        public void Save(FolderId parentFolderId)
        {
            // The EWS Managed API throws InvalidOperationException when the folder already has an
            // ID; this stub sends CreateFolder regardless.
            var response = Service.Execute(writer =>
            {
                writer.WriteStartElement("CreateFolder", M);
                writer.WriteStartElement("ParentFolderId", M);
                parentFolderId.WriteTo(writer);
                writer.WriteEndElement();
                writer.WriteStartElement("Folders", M);
                Write(writer, false);
                writer.WriteEndElement();
                writer.WriteEndElement();
            });
            TakeId(response);
        }

        public void Update()
        {
            var response = Service.Execute(writer =>
            {
                writer.WriteStartElement("UpdateFolder", M);
                writer.WriteStartElement("FolderChanges", M);
                writer.WriteStartElement("FolderChange", T);
                Id.WriteTo(writer);
                writer.WriteStartElement("Updates", T);
                WriteUpdates(writer, "SetFolderField");
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
            });
            TakeId(response);
        }

        public void Delete(DeleteMode deleteMode)
        {
            Service.Execute(writer =>
            {
                writer.WriteStartElement("DeleteFolder", M);
                writer.WriteAttributeString("DeleteType", deleteMode.ToString());
                writer.WriteStartElement("FolderIds", M);
                Id.WriteTo(writer);
                writer.WriteEndElement();
                writer.WriteEndElement();
            });
        }

        private void TakeId(XElement response)
        {
            var id = response.Descendants(XName.Get("FolderId", T)).FirstOrDefault();
            if (id != null)
                Set(FolderSchema.Id, FolderId.Read(id));
            ClearChanges();
        }
    }
}
