/*
 * Holds per-event notification settings for a process and converts them to and from XML.
 * ServiceItem owns a NotificationCollection of NotificationItem entries. Each entry names a
 * process folder path, a process, an activity and an event, says whether the event notifies, and
 * may carry a custom policy mapping. ToXmlString serializes the whole ServiceItem with
 * XmlSerializer and returns only the root element's markup. LoadFromXmlString parses a string and
 * deserializes a new ServiceItem from it. Disposing a ServiceItem disposes every item in its
 * collection and then drops the collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.Xml;
using System.IO;

namespace SourceCode.Workflow.Design.Notification.Data
{
	/// <summary>
	/// Typed wrapper over CollectionBase whose Add, Remove and int indexer cast to and from
	/// NotificationItem, so XmlSerializer can write and rebuild the list as NotificationItem
	/// elements.
	/// </summary>
	public class NotificationCollection : System.Collections.CollectionBase
	{
		public NotificationCollection()
		{
		}

		public void Add(NotificationItem item)
		{
			List.Add(item);
		}

		public void Remove(NotificationItem item)
		{
			List.Remove(item);
		}

		public NotificationItem this[int i]
		{
			get { return (NotificationItem)List[i]; }
		}
	}

	public class NotificationItem : IDisposable
	{
		#region Variable Declarations
		private string _name;
		private string _processserverfolderpath;
		private string _processname;
		private string _activityname;
		private string _eventname;
		private bool _notify;
		private bool _useCustomNotification;
		private string _policyMapping;
		private bool _isDisposed = false;
		#endregion

		#region Class Implementation
		#region Constructors
		/// <summary>
		/// XmlSerializer needs this parameterless constructor; it yields empty strings, Notify
		/// false and no custom mapping until the properties are set.
		/// </summary>
		public NotificationItem()
			: this(String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, false)
		{

		}

		/// <summary>
		/// This constructor will only be used for events that will get notified. For all other
		/// cases "NotificationItem()" will be used
		/// </summary>
		/// <param name="name"></param>
		/// <param name="processserverfolderpath"></param>
		/// <param name="processname"></param>
		/// <param name="activityname"></param>
		/// <param name="eventname"></param>
		/// <param name="notify"></param>
		public NotificationItem(string name, string processserverfolderpath, string processname, string activityname, string eventname, bool notify)
		{
			Name = name;
			ProcessServerFolderPath = processserverfolderpath;
			ProcessName = processname;
			ActivityName = activityname;
			EventName = eventname;
			Notify = notify;
		}

		/// <summary>
		/// This constructor will only be used for events that will get notified. For all other
		/// cases "NotificationItem()" will be used
		/// </summary>
		/// <param name="name"></param>
		/// <param name="processserverfolderpath"></param>
		/// <param name="processname"></param>
		/// <param name="activityname"></param>
		/// <param name="eventname"></param>
		/// <param name="notify"></param>
		/// <param name="policyMapping"></param>
		public NotificationItem(string name, string processserverfolderpath, string processname, string activityname, string eventname, bool notify, string policyMapping)
		{
			Name = name;
			ProcessServerFolderPath = processserverfolderpath;
			ProcessName = processname;
			ActivityName = activityname;
			EventName = eventname;
			Notify = notify;
			// Only this seven-argument constructor turns UseCustomNotification on; the
			// six-argument one leaves it false and PolicyMapping null.
			UseCustomNotification = true;
			PolicyMapping = policyMapping;
		}

		~NotificationItem()
		{
			Dispose(false);
			_isDisposed = true;
		}
		#endregion

		#region Properties
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}

		public string ProcessServerFolderPath
		{
			get
			{
				return _processserverfolderpath;
			}
			set
			{
				_processserverfolderpath = value;
			}
		}

		public string ProcessName
		{
			get
			{
				return _processname;
			}
			set
			{
				_processname = value;
			}
		}

		public string ActivityName
		{
			get
			{
				return _activityname;
			}
			set
			{
				_activityname = value;
			}
		}

		public string EventName
		{
			get
			{
				return _eventname;
			}
			set
			{
				_eventname = value;
			}
		}

		public bool Notify
		{
			get
			{
				return _notify;
			}
			set
			{
				_notify = value;
			}
		}

		public bool UseCustomNotification
		{
			get
			{
				return _useCustomNotification;
			}
			set
			{
				_useCustomNotification = value;
			}
		}

		public string PolicyMapping
		{
			get
			{
				return _policyMapping;
			}
			set
			{
				_policyMapping = value;
			}
		}
		#endregion

		#region IDisposable interface
		/// <summary>
		/// The _isDisposed check makes repeat calls no-ops, and SuppressFinalize stops the
		/// finalizer from running Dispose(false) again later.
		/// </summary>
		public void Dispose()
		{
			if (_isDisposed)
				return;

			Dispose(true);

			GC.SuppressFinalize(this);
			_isDisposed = true;
		}

		/// <summary>
		/// Clears every string field but leaves the bool flags as they were.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			_name = null;
			_processserverfolderpath = null;
			_processname = null;
			_activityname = null;
			_eventname = null;
			_policyMapping = null;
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
            
	public class ServiceItem : IDisposable
	{
		#region Variable Declarations
		private NotificationCollection _notifications;
		private bool _isDisposed = false;
		#endregion

		#region Class Implementation
		#region Constructors
		public ServiceItem()
		{
			// A new ServiceItem starts with an empty collection, so Notifications.Add works
			// straight away.
			_notifications = new NotificationCollection();
		}

		~ServiceItem()
		{
			Dispose(false);
			_isDisposed = true;
		}
		#endregion

		#region Properties
		public NotificationCollection Notifications
		{
			get
			{
				return _notifications;
			}
			set
			{
				_notifications = value;
			}
		}
		#endregion

		#region Methods
		public string ToXmlString()
		{
			string serviceitem = string.Empty;
			MemoryStream stream = null;
			XmlSerializerNamespaces namespaces = null;
			StreamReader reader = null;

			try
			{
				XmlSerializer xs = new XmlSerializer(this.GetType());
				stream = new MemoryStream();
				namespaces = new XmlSerializerNamespaces();
				// Mapping the empty prefix to the empty namespace stops the serializer from
				// writing the xsi and xsd namespace declarations on the root element.
				namespaces.Add(string.Empty, string.Empty);

				xs.Serialize(stream, this, namespaces);
				// Rewinds the stream after writing; without this the reader starts at the end and
				// ReadToEnd returns an empty string.
				stream.Position = 0;
				reader = new StreamReader(stream, System.Text.Encoding.UTF8);

				//string filter out namespaces
				XmlDocument tempdoc = new XmlDocument();
				tempdoc.LoadXml(reader.ReadToEnd().ToString());
				// Reloading the text into an XmlDocument and taking the root's OuterXml drops the
				// XML declaration, so the result begins with the ServiceItem element.
				serviceitem = tempdoc.DocumentElement.OuterXml;

				stream.Close();
				reader.Close();
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				stream = null;
				namespaces = null;
				reader = null;
			}

			return serviceitem;
		}

		public static ServiceItem LoadFromXmlString(string xmlstring)
		{
			ServiceItem serviceitem = new ServiceItem();
			MemoryStream stream = null;

			try
			{
				XmlDocument x = new XmlDocument();
				// With no resolver, loading will not fetch external DTDs or entities named in the
				// input.
				x.XmlResolver = null;
				x.LoadXml(xmlstring);
				stream = new MemoryStream();
				// The parsed document is written back to a stream because the serializer reads
				// from the stream, not from the string. Malformed input fails earlier at LoadXml,
				// and that exception propagates.
				x.Save(stream);

				XmlSerializer xs = new XmlSerializer(serviceitem.GetType());
				stream.Position = 0;
				// Replaces the placeholder created at the top with the deserialized object; that
				// placeholder only supplied the type for the serializer.
				serviceitem = (ServiceItem)xs.Deserialize(stream);

				stream.Close();
			}
			catch (Exception ex)
			{
				throw ex;
			}
			finally
			{
				stream = null;
			}

			return serviceitem;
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
			if (disposing)
			{
				// Only an explicit Dispose walks the items. The finalizer path (disposing false)
				// just drops the collection reference, since the items may already have been
				// finalized.
				foreach (NotificationItem item in _notifications)
					item.Dispose();

				_notifications.Clear();
			}

			_notifications = null;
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
