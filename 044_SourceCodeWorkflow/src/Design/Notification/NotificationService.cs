/*
 * Builds a ServiceItem from a process by visiting each activity and each event within it in
 * collection order. Every client event yields one NotificationItem, whether or not it notifies;
 * other event types are skipped. Events using a custom notification also get their message parts
 * serialized into a Notification XML document, which is stored as the item's policy mapping.
 */
using System;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.Notification.Data;
using System.Xml.Serialization;
using System.Xml;

namespace SourceCode.Workflow.Design.Notification
{
	public class NotificationService : IDisposable
	{
		#region Variable Declarations
		private bool _isDisposed = false;
		#endregion

		#region Class Implementation
		#region Constructors
		public NotificationService()
		{
		}

		~NotificationService()
		{
			Dispose(false);
			_isDisposed = true;
		}
		#endregion

		#region Methods

		public ServiceItem BuildServiceItemObject(Process process)
		{
			ServiceItem myservice = new ServiceItem();

			foreach (Activity act in process.Activities)
			{
				foreach (Event evt in act.Events)
				{
					// Only client events produce items; any other event type contributes nothing
					// to the ServiceItem.
					if (evt.Type == EventTypes.Client)
					{
						// The three branches cover every case. Standard notification gives Notify
						// true with no mapping, custom notification gives Notify true with a
						// mapping, and no notification gives Notify false. The event name fills
						// both Name and EventName.
						if (evt.EventItem.Notification && !evt.EventItem.UseCustomNotification)
							myservice.Notifications.Add(new NotificationItem(evt.Name, process.ProcSetFolderName, process.Name, act.Name, evt.Name, true));
						else if (evt.EventItem.Notification && evt.EventItem.UseCustomNotification)
						{
							//Serialize Notification values

							XmlDocument doc = new XmlDocument();
							doc.LoadXml("<Notification></Notification>");

							XmlElement _notificationBody = doc.CreateElement("Body");
							// Assigning InnerXml parses the runtime data as an XML fragment, so a
							// value that is not well-formed throws here and aborts the whole
							// build.
							_notificationBody.InnerXml = evt.EventItem.NotificationMessage.Body.GetGetRuntimeData();
							doc.DocumentElement.AppendChild(_notificationBody);

							XmlElement _notificationSubject = doc.CreateElement("Subject");
							_notificationSubject.InnerXml = evt.EventItem.NotificationMessage.Subject.GetGetRuntimeData();
							doc.DocumentElement.AppendChild(_notificationSubject);

							XmlElement _notificationHTML = doc.CreateElement("HTML");
							// The HTML flag goes in as escaped text, not parsed markup, unlike the
							// other parts.
							_notificationHTML.InnerText = evt.EventItem.NotificationMessage.HTMLEmail.ToString();
							doc.DocumentElement.AppendChild(_notificationHTML);

							XmlElement _notificationAttachments = doc.CreateElement("Attachments");
							_notificationAttachments.InnerXml = evt.EventItem.NotificationMessage.Attachments.GetGetRuntimeData();
							doc.DocumentElement.AppendChild(_notificationAttachments);

							XmlElement _notificationFrom = doc.CreateElement("From");
							_notificationFrom.InnerXml = evt.EventItem.NotificationMessage.From.GetGetRuntimeData();
							doc.DocumentElement.AppendChild(_notificationFrom);

							XmlElement _notificationCc = doc.CreateElement("Cc");
							_notificationCc.InnerXml = evt.EventItem.NotificationMessage.Cc.GetGetRuntimeData();
							doc.DocumentElement.AppendChild(_notificationCc);

							XmlElement _notificationBcc = doc.CreateElement("Bcc");
							_notificationBcc.InnerXml = evt.EventItem.NotificationMessage.Bcc.GetGetRuntimeData();
							doc.DocumentElement.AppendChild(_notificationBcc);

							// doc.InnerXml becomes PolicyMapping, for example
							// "<Notification><Body>…</Body>…<Bcc>…</Bcc></Notification>", with the
							// children in the order they were appended.
							myservice.Notifications.Add(new NotificationItem(evt.Name, process.ProcSetFolderName, process.Name, act.Name, evt.Name, true, doc.InnerXml));
						}
						else if (!evt.EventItem.Notification)
							myservice.Notifications.Add(new NotificationItem(evt.Name, process.ProcSetFolderName, process.Name, act.Name, evt.Name, false));
					}
				}
			}

			return myservice;
		}
		#endregion

		#region IDisposable interface
		public void Dispose()
		{
			if (_isDisposed)
				return;

			Dispose(true);

			GC.SuppressFinalize(this);
			_isDisposed = true;
		}

		protected virtual void Dispose(bool disposing)
		{
		}
		#endregion

		#region Public Properties
		public bool IsDisposed
		{
			get
			{
				return _isDisposed;
			}
		}
		#endregion
		#endregion
	}
}
