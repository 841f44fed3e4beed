// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>An item of a mailbox: bound, created, updated, moved and deleted by one request each.</summary>
    public class Item : ServiceObject
    {
        private List<string> _boundAttachmentIds = new List<string>();

        internal Item(ExchangeService service)
            : base(service)
        {
        }

        internal override string XmlElementName
        {
            get { return "Item"; }
        }

        internal override Type Schema
        {
            get { return typeof(ItemSchema); }
        }

        public ItemId Id
        {
            get { return Get<ItemId>(ItemSchema.Id); }
        }

        public string Subject
        {
            get { return Get<string>(ItemSchema.Subject); }
            set { Set(ItemSchema.Subject, value); }
        }

        public MessageBody Body
        {
            get { return Get<MessageBody>(ItemSchema.Body); }
            set { Set(ItemSchema.Body, value); }
        }

        public AttachmentCollection Attachments
        {
            get { return Get<AttachmentCollection>(ItemSchema.Attachments); }
        }

        public StringList Categories
        {
            get { return Get<StringList>(ItemSchema.Categories); }
            set { Set(ItemSchema.Categories, value); }
        }

        public Importance Importance
        {
            get { return Get<Importance?>(ItemSchema.Importance) ?? Importance.Normal; }
            set { Set(ItemSchema.Importance, value); }
        }

        public Sensitivity Sensitivity
        {
            get { return Get<Sensitivity?>(ItemSchema.Sensitivity) ?? Sensitivity.Normal; }
            set { Set(ItemSchema.Sensitivity, value); }
        }

        public bool IsReminderSet
        {
            get { return Get<bool?>(ItemSchema.IsReminderSet) ?? false; }
            set { Set(ItemSchema.IsReminderSet, value); }
        }

        public DateTime ReminderDueBy
        {
            get { return Get<DateTime?>(ItemSchema.ReminderDueBy) ?? DateTime.MinValue; }
            set { Set(ItemSchema.ReminderDueBy, value); }
        }

        public int ReminderMinutesBeforeStart
        {
            get { return Get<int?>(ItemSchema.ReminderMinutesBeforeStart) ?? 0; }
            set { Set(ItemSchema.ReminderMinutesBeforeStart, value); }
        }

        public MimeContent MimeContent
        {
            get { return Get<MimeContent>(ItemSchema.MimeContent); }
            set { Set(ItemSchema.MimeContent, value); }
        }

        public bool IsDraft
        {
            get { return Get<bool?>(ItemSchema.IsDraft) ?? false; }
        }

        public ResponseActions AllowedResponseActions
        {
            get { return Get<ResponseActions?>(ItemSchema.ResponseObjects) ?? ResponseActions.None; }
        }

        public static Item Bind(ExchangeService service, ItemId id)
        {
            return Bind<Item>(service, id, null);
        }

        public static Item Bind(ExchangeService service, ItemId id, PropertySet propertySet)
        {
            return Bind<Item>(service, id, propertySet);
        }

        internal static TItem Bind<TItem>(ExchangeService service, ItemId id, PropertySet propertySet) where TItem : Item
        {
            var response = service.Execute(writer =>
            {
                writer.WriteStartElement("GetItem", M);
                WriteShape(writer, "ItemShape", propertySet);
                writer.WriteStartElement("ItemIds", M);
                id.WriteTo(writer);
                writer.WriteEndElement();
                writer.WriteEndElement();
            });
            var element = ItemElements(response).FirstOrDefault();
            if (element == null)
                throw new ServiceResponseException(ServiceError.ErrorItemNotFound, "The specified object was not found in the store.");
            var item = Create(service, element) as TItem;
            if (item == null)
                throw new ServiceLocalException("The item type returned by the service (" + element.Name.LocalName + ") isn't compatible with the requested item type (" + typeof(TItem).Name + ").");
            return item;
        }

        /// <summary>The item elements of a response (under Items).</summary>
        internal static IEnumerable<XElement> ItemElements(XElement response)
        {
            return response.Descendants().Where(e => e.Name.LocalName == "Items").SelectMany(e => e.Elements());
        }

        internal static Item Create(ExchangeService service, XElement element)
        {
            Item item;
            switch (element.Name.LocalName)
            {
                case "Message":
                    item = new EmailMessage(service);
                    break;
                case "CalendarItem":
                    item = new Appointment(service);
                    break;
                case "Task":
                    item = new Task(service);
                    break;
                // The EWS Managed API also makes Contact, PostItem and the meeting message types,
                // which derive from EmailMessage. Here they all become a plain Item, so binding
                // one of those elements as an EmailMessage throws ServiceLocalException.
                default:
                    item = new Item(service);
                    break;
            }
            item.Read(element);
            foreach (var attachment in item.Attachments)
                attachment.Service = service;
            item._boundAttachmentIds = item.Attachments.Select(a => a.Id).Where(a => a != null).ToList();
            return item;
        }

        public void Load()
        {
            Load(PropertySet.FirstClassProperties);
        }

        public void Load(PropertySet propertySet)
        {
            var loaded = Bind<Item>(Service, Id, propertySet);
            Read(ToElement(loaded));
            _boundAttachmentIds = loaded._boundAttachmentIds;
        }

        private static XElement ToElement(Item item)
        {
            var document = new XDocument();
            using (var writer = document.CreateWriter())
            {
                writer.WriteStartElement(item.XmlElementName, T);
                foreach (var definition in Definitions(item.Schema))
                {
                    object value;
                    if (item.TryGetProperty(definition, out value) && value != null)
                        WriteValue(writer, definition.XmlName, value);
                }
                writer.WriteEndElement();
            }
            return document.Root;
        }

        public void Save()
        {
            Create(null, "SaveOnly", null);
        }

        public void Save(FolderId parentFolderId)
        {
            Create(parentFolderId, "SaveOnly", null);
        }

        internal void Create(FolderId parentFolderId, string messageDisposition, string sendInvitations)
        {
            if (Id != null)
                throw new InvalidOperationException("This operation can't be performed because this service object already has an ID.");
            var response = Service.Execute(writer =>
            {
                writer.WriteStartElement("CreateItem", M);
                if (messageDisposition != null && this is EmailMessage)
                    writer.WriteAttributeString("MessageDisposition", messageDisposition);
                if (sendInvitations != null)
                    writer.WriteAttributeString("SendMeetingInvitations", sendInvitations);
                if (parentFolderId != null)
                {
                    writer.WriteStartElement("SavedItemFolderId", M);
                    parentFolderId.WriteTo(writer);
                    writer.WriteEndElement();
                }
                writer.WriteStartElement("Items", M);
                Write(writer, false);
                writer.WriteEndElement();
                writer.WriteEndElement();
            });
            TakeId(response);
        }

        internal void TakeId(XElement response)
        {
            var id = response.Descendants(XName.Get("ItemId", T)).FirstOrDefault();
            if (id != null)
                Set(ItemSchema.Id, ItemId.Read(id));
            ClearChanges();
            _boundAttachmentIds = Attachments.Select(a => a.Id).Where(a => a != null).ToList();
        }

        public void Update(ConflictResolutionMode conflictResolutionMode)
        {
            Update(conflictResolutionMode, null);
        }

        internal void Update(ConflictResolutionMode conflictResolutionMode, string sendInvitationsOrCancellations)
        {
            // The EWS Managed API throws InvalidOperationException when Update or Delete is called
            // on an item that has no ID yet; this stub makes no such check.
            var added = Attachments.Where(a => a.Id == null).ToList();
            foreach (var attachment in added)
                attachment.Service = Service;
            var removed = _boundAttachmentIds.Where(id => Attachments.All(a => a.Id != id)).ToList();
            Attachments.Clear();
            foreach (var attachment in ((IEnumerable<Attachment>)added))
                Attachments.Add(attachment);
            if (IsDirty)
            {
                var response = Service.Execute(writer =>
                {
                    writer.WriteStartElement("UpdateItem", M);
                    writer.WriteAttributeString("ConflictResolution", conflictResolutionMode.ToString());
                    if (this is EmailMessage)
                        writer.WriteAttributeString("MessageDisposition", "SaveOnly");
                    if (sendInvitationsOrCancellations != null)
                        writer.WriteAttributeString("SendMeetingInvitationsOrCancellations", sendInvitationsOrCancellations);
                    writer.WriteStartElement("ItemChanges", M);
                    writer.WriteStartElement("ItemChange", T);
                    Id.WriteTo(writer);
                    writer.WriteStartElement("Updates", T);
                    WriteUpdates(writer, "SetItemField");
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                });
                var id = response.Descendants(XName.Get("ItemId", T)).FirstOrDefault();
                if (id != null)
                    Set(ItemSchema.Id, ItemId.Read(id));
            }
            if (added.Count > 0)
            {
                XElement response;
                try
                {
                    response = Service.Execute(writer =>
                {
                    writer.WriteStartElement("CreateAttachment", M);
                    writer.WriteStartElement("ParentItemId", M);
                    Id.WriteAttributes(writer);
                    writer.WriteEndElement();
                    writer.WriteStartElement("Attachments", M);
                    foreach (var attachment in added)
                        attachment.WriteTo(writer);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                });
                }
                catch (ServiceResponseException ex)
                {
                    // In the EWS Managed API this exception holds one response per attachment;
                    // this stub gives a single response for the whole request.
                    throw new CreateAttachmentException(new[] { new CreateAttachmentResponse(ex.ErrorCode, ex.Message) }, "At least one attachment couldn't be created.");
                }
                var ids = response.Descendants(XName.Get("AttachmentId", T)).ToList();
                for (int i = 0; i < ids.Count && i < added.Count; i++)
                    added[i].Id = (string)ids[i].Attribute("Id");
            }
            // The EWS Managed API deletes removed attachments before creating new ones and throws
            // DeleteAttachmentException if deletion fails; this stub creates first and lets the
            // service error pass unchanged.
            if (removed.Count > 0)
            {
                Service.Execute(writer =>
                {
                    writer.WriteStartElement("DeleteAttachment", M);
                    writer.WriteStartElement("AttachmentIds", M);
                    foreach (var attachmentId in removed)
                    {
                        writer.WriteStartElement("AttachmentId", T);
                        writer.WriteAttributeString("Id", attachmentId);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                });
            }
            ClearChanges();
            _boundAttachmentIds = Attachments.Select(a => a.Id).Where(a => a != null).ToList();
        }

        public void Delete(DeleteMode deleteMode)
        {
            Delete(deleteMode, null);
        }

        internal void Delete(DeleteMode deleteMode, Action<XmlWriter> writeAttributes)
        {
            Service.Execute(writer =>
            {
                writer.WriteStartElement("DeleteItem", M);
                writer.WriteAttributeString("DeleteType", deleteMode.ToString());
                if (writeAttributes != null)
                    writeAttributes(writer);
                writer.WriteStartElement("ItemIds", M);
                Id.WriteTo(writer);
                writer.WriteEndElement();
                writer.WriteEndElement();
            });
        }

        public Item Move(FolderId destinationFolderId)
        {
            var response = Service.Execute(writer =>
            {
                writer.WriteStartElement("MoveItem", M);
                writer.WriteStartElement("ToFolderId", M);
                destinationFolderId.WriteTo(writer);
                writer.WriteEndElement();
                writer.WriteStartElement("ItemIds", M);
                Id.WriteTo(writer);
                writer.WriteEndElement();
                writer.WriteEndElement();
            });
            var element = ItemElements(response).FirstOrDefault();
            return element == null ? null : Create(Service, element);
        }
    }
}
