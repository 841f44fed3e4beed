using System;
using System.Collections;
using System.Xml;
using System.IO;
using System.Timers;
using System.Threading;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Management;

namespace SourceCode.ServiceObjectModel.UI.Shared.BPHelpers
{
	public class RefreshServiceInstance : XmlSerializable
	{
		#region Properties
		private RefreshCollection _refreshCollection;
		/// <summary>
		/// The schedule file path is fixed here; the constructor's fileName is what the collection
		/// actually reads and writes.
		/// </summary>
		const string _fileName = @"C:\Program Files\CALRELIO BelbeRa\Host Server\Bin\refreshServiceInstance.xml";
		
		/// <summary>
		/// Initializes a new instance of the <see cref="RefreshServiceInstance"/> class.
		/// </summary>
		/// <param name="fileName">The name of the file.</param>
		public RefreshServiceInstance(string fileName)
		{
			_refreshCollection = new RefreshCollection(this, fileName);
		}
		
		/// <summary>
		/// Gets the Refresh collection.
		/// </summary>
		/// <value>The Refresh collection.</value>
		public RefreshCollection RefreshCollection
		{
			get { return _refreshCollection; }
		}
		
		/// <summary>
		/// Gets the name of the file.
		/// </summary>
		/// <value>The name of the file.</value>
		public static string FileName
		{
			get { return _fileName; }
		}
		#endregion
		
		#region EventLink
		/// <summary>
		/// Occurs when [service instance refreshed].
		/// </summary>
		public delegate void onServiceInstanceRefreshed(ServiceInstanceInfo serviceInstance);
		/// <summary>
		/// Occurs when [service instance refreshed].
		/// </summary>
		public event onServiceInstanceRefreshed ServiceInstanceRefreshed;
		
		/// <summary>
		/// Raise the service Refreshed.
		/// </summary>
		internal void RaiseServiceInstanceRefreshed(ServiceInstanceInfo serviceInstance)
		{
			if (ServiceInstanceRefreshed != null)
			{
				ServiceInstanceRefreshed(serviceInstance);
			}
		}

		/// <summary>
		/// Delegate for OnServerError.
		/// </summary>
		public delegate void onServerError(System.Exception ex);
		/// <summary>
		/// Event trigger if a server error occures while trying to refresh service instance.
		/// </summary>
		public event onServerError ServerError;
		/// <summary>
		/// Raise the ServerError Event.
		/// </summary>
		internal void RaiseServerError( System.Exception ex )
		{
			if ( ServerError != null )
			{
				ServerError(ex);
			}
		}
		#endregion

		/// <summary>
		/// Writes to xml.
		/// </summary>
		/// <param name="writer">The writer.</param>
		override public void WriteXml(XmlTextWriter writer)
		{
			this.RefreshCollection.WriteXml(writer);
		}
		
		/// <summary>
		/// Reads from xml.
		/// </summary>
		/// <param name="reader">The reader.</param>
		override public void ReadXml(XmlTextReader reader)
		{
			this.RefreshCollection.ReadXml(reader);
		}

		/// <summary>
		/// Adds the service instance.
		/// </summary>
		/// <param name="serviceInstance">The service instance.</param>
		public void AddServiceInstance( ServiceInstanceInfo serviceInstance, SCConnectionStringBuilder connectionString, TimeSpan timeSpan)
		{
			_refreshCollection.Add(serviceInstance, connectionString, timeSpan);
		}

		/// <summary>
		/// Stops all the refreshers.
		/// </summary>
		public void RemoveAll()
		{
			// The collection is copied to an array first; Stop saves the collection to disk, and
			// the copy keeps that from touching the list while it is being walked.
			Refresher[] array = _refreshCollection.ToArray();
			foreach (Refresher refresher in array)
			{
				// This only disables the timers; the refreshers stay in the collection and are
				// saved as disabled.
				refresher.Stop();
			}
		}
		
		/// <summary>
		/// Gets the collection from disk.
		/// </summary>
		public void GetCollectionFromDisk()
		{
			_refreshCollection.GetCollectionFromDisk();
		}

		/// <summary>
		/// Handles the ServiceInstanceRefreshed event of the refresher control.
		/// </summary>
		/// <param name="serviceInstance">The service instance.</param>
		public void refresher_ServiceInstanceRefreshed(ServiceInstanceInfo serviceInstance)
		{
			RaiseServiceInstanceRefreshed(serviceInstance);
		}

		/// <summary>
		/// Event to pass the OnServerError to the Host Client.
		/// </summary>
		/// <param name="ex">The ex.</param>
		public void refresher_ServerError( System.Exception ex )
		{
			RaiseServerError(ex);
		}
	}
	
	/// <summary>
	/// A Refresher to refresh the service instances.
	/// Refers to #RefreshCollection
	/// </summary>
	public class Refresher : XmlSerializable, System.IDisposable
	{
		#region Private Fields

		/// <summary>
		/// The management server used to refresh the service instance.
		/// </summary>
		private SourceCode.SmartObjects.Management.SmartObjectManagementServer SO_ManagementServer = new SourceCode.SmartObjects.Management.SmartObjectManagementServer();
		/// <summary>
		/// The service instance being refreshed.
		/// </summary>
		private ServiceInstanceInfo _serviceInstance;
		
		/// <summary>
		/// The connection string builder.
		/// </summary>
		private SCConnectionStringBuilder _connectionBuilder;
		
		/// <summary>
		/// Gets or sets the connection builder.
		/// </summary>
		/// <value>The connection builder.</value>
		private SCConnectionStringBuilder ConnectionBuilder
		{
			get { return _connectionBuilder; }
			set { _connectionBuilder = value; }
		}

		/// <summary>
		/// The time span for the refresher to refresh the service instance.
		/// </summary>
		private TimeSpan _timeSpan;
		
		/// <summary>
		/// The timer that piggibacks off the _timeSpan and refreshes the service instance.
		/// </summary>
		System.Timers.Timer _timer;
		
		/// <summary>
		/// Threading to not stop the application while refreshing the service instance.
		/// </summary>
		Thread _thread;
		
		/// <summary>
		/// Parent RefreshCollection
		/// </summary>
		private RefreshCollection RefreshCollection;
		
		/// <summary>
		/// Parent RefreshServiceInstance
		/// </summary>
		RefreshServiceInstance _refreshServiceInstance;
		
		/// <summary>
		/// Gets the RefreshServiceInstanceObject.
		/// </summary>
		/// <value>The Refresh service instance.</value>
		private RefreshServiceInstance RefreshServiceInstance
		{
			get 
			{ 
				// The public constructor sets an explicit event parent; otherwise events are
				// routed through the parent collection's owner.
				if (_refreshServiceInstance != null) 
				{
					return _refreshServiceInstance;
				}
				else
				{
					return RefreshCollection.RefreshServiceInstance;
				}
			}
		}

		#endregion
		#region Properties
		
		/// <summary>
		/// Gets the name of the service instance.
		/// </summary>
		/// <value>The name of the service instance.</value>
		public string ServiceInstanceName
		{
			get { return _serviceInstance.Metadata; }
		}

		/// <summary>
		/// Gets the state of the service instance refresher.
		/// </summary>
		/// <value>The state.</value>
		public string State
		{
			get
			{
				// Refreshers made with the public constructor have no timer, so reading State or
				// TimerEnabled on them throws a NullReferenceException.
				if (_timer.Enabled)
				{
					return "Started";
				}
				return "Stopped";
			}
		}

		/// <summary>
		/// Gets or sets the refresh rate in Seconds.
		/// </summary>
		/// <value>The refresh rate.</value>
		public double RefreshRate
		{
			get
			{
				return _timeSpan.TotalSeconds;
			}
			set
			{
				// A setter call with an unchanged value skips both the timer update and the save
				// to disk.
				if (value != _timeSpan.TotalSeconds)
				{
					// The rate is rebuilt from the value in seconds, keeping any fractional part.
					_timeSpan = TimeSpan.FromSeconds(value);
					if (_timer == null)
					{
						_timer = new System.Timers.Timer(_timeSpan.TotalMilliseconds);
					}
					else
					{
						_timer.Interval = _timeSpan.TotalMilliseconds;
					}
					// Every rate change persists the whole collection, so each setter call costs a
					// full file rewrite.
					this.RefreshCollection.SaveCollectionToDisk();
				}
			}
		}
		
		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="Refresher"/> is enabled.
		/// </summary>
		/// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
		bool TimerEnabled
		{
			get { return _timer.Enabled; }
			set 
			{ 
				_timer.Enabled = value;
				// Enabling or disabling the timer always persists the collection; Start and Stop
				// therefore both write the file.
				this.RefreshCollection.SaveCollectionToDisk();
			}
		}

		/// <summary>
		/// Gets the service instance GUID.
		/// </summary>
		/// <value>The service instance GUID.</value>
		internal Guid ServiceInstanceGuid
		{
			get { return _serviceInstance.Guid; }
		}

		/// <summary>
		/// Gets the connection string.
		/// </summary>
		/// <value>The connection string.</value>
		internal SCConnectionStringBuilder ConnectionString
		{
			get { return _connectionBuilder; }
		}
		#endregion
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="Refresher"/> class.
		/// </summary>
		/// <param name="parent">Parent <see cref="RefreshCollection"/> object.</param>
		/// <param name="serviceInstance">The service instance.</param>
		/// <param name="connectionString">The connection string.</param>
		/// <param name="timeSpan">The time span (the refresh rate).</param>
		internal Refresher(RefreshCollection parent, ServiceInstanceInfo serviceInstance, SCConnectionStringBuilder connectionString, TimeSpan timeSpan)
		{
			this.RefreshCollection = parent;
			_serviceInstance = serviceInstance;
			_connectionBuilder = connectionString;
			_timeSpan = timeSpan;
			_timer = new System.Timers.Timer(timeSpan.TotalMilliseconds);
			_timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Refresher"/> class.
		/// </summary>
		/// <param name="eventParent"></param>
		/// <param name="serviceInstance">The service instance.</param>
		/// <param name="connectionString">The connection string.</param>
		public Refresher(RefreshServiceInstance eventParent, ServiceInstanceInfo serviceInstance, SCConnectionStringBuilder connectionString)
		{
			_serviceInstance = serviceInstance;
			_connectionBuilder = connectionString;
			_refreshServiceInstance = eventParent;
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="Refresher"/> class.
		/// </summary>
		/// <param name="parent">The parent.</param>
		Refresher(RefreshCollection parent)
		{
			this.RefreshCollection = parent;
			_timer = new System.Timers.Timer();
			_timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
		}

		/// <summary>
		/// Finalizes an instance of the <see cref="Refresher"/> class.
		/// </summary>
		~Refresher()
		{
			// The finalizer reuses Dispose, which only clears managed references and disables the
			// timer.
			Dispose();
		}
		
		#endregion
		#region XML
		/// <summary>
		/// Writes to xml.
		/// </summary>
		/// <param name="writer">The writer.</param>
		override public void WriteXml(XmlTextWriter writer)
		{
			writer.WriteStartElement("refresher");
			writer.WriteAttributeString("connectionstring", ConnectionBuilder.ConnectionString);
			// The boolean is lower-cased for the file; Boolean.Parse in ReadXml accepts either
			// case.
			writer.WriteAttributeString("enabled", TimerEnabled.ToString().ToLower());
			writer.WriteAttributeString("refreshrate", RefreshRate.ToString());
			this._serviceInstance.WriteXml(writer);
			writer.WriteEndElement();
		}
		
		/// <summary>
		/// Reads from xml.
		/// </summary>
		/// <param name="reader">The reader.</param>
		override public void ReadXml(XmlTextReader reader)
		{
			this.ConnectionBuilder = new SCConnectionStringBuilder(reader.GetAttribute("connectionstring"));
			// Setting RefreshRate and TimerEnabled here triggers SaveCollectionToDisk on the
			// parent collection, so reading a file can rewrite that same file while only part of
			// it has been applied.
			this.RefreshRate = Double.Parse(reader.GetAttribute("refreshrate"));
			this.TimerEnabled = Boolean.Parse(reader.GetAttribute("enabled"));

			// Attributes are read before ReadStartElement because that call moves the reader past
			// the refresher element's attributes.
			reader.ReadStartElement("refresher");
			_serviceInstance = new ServiceInstanceInfo();
			_serviceInstance.ReadXml(reader);
			reader.ReadEndElement();
		}
		#endregion
		/// <summary>
		/// Create a connection object for the server.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		private void ManagementServerConnect(SCConnectionStringBuilder connectionString)
		{
			if (SO_ManagementServer.Connection == null)
				SO_ManagementServer.CreateConnection();

			if (!SO_ManagementServer.Connection.IsConnected)
				SO_ManagementServer.Connection.Open(connectionString.ConnectionString);
		
		}

		private void ManagementServiceCloseConnection()
		{
			if (SO_ManagementServer != null && SO_ManagementServer.Connection != null && SO_ManagementServer.Connection.IsConnected)
				SO_ManagementServer.Connection.Close();
		}
		
		/// <summary>
		/// Refreshes the service instance.
		/// </summary>
		public void Refresh()
		{
			try
			{
				
				// The connection is opened lazily on each refresh and closed in the finally block,
				// so no connection stays open between ticks.
				ManagementServerConnect(_connectionBuilder);
				SO_ManagementServer.RefreshService(_serviceInstance.Guid);

				//raise the ServiceInstance Event to update the client.
				this.RefreshServiceInstance.RaiseServiceInstanceRefreshed(_serviceInstance);
			}
			catch (Exception ex)
			{
				// Any failure, including connection errors, goes to ServerError rather than
				// escaping the worker thread.
				this.RefreshServiceInstance.RaiseServerError(ex);
			}
			finally
			{
				ManagementServiceCloseConnection();
			}
			
		}
		
		/// <summary>
		/// Handles the Elapsed event of the timer control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Timers.ElapsedEventArgs"/> instance containing the event data.</param>
		private void timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			RefreshNow();
		}
		
		/// <summary>
		/// Creates a thread to refresh the service instance.
		/// Refreshes the now.
		/// </summary>
		private void RefreshNow()
		{
			// Refreshers built without a parent collection never start a refresh thread; a tick in
			// that state disposes the refresher instead.
			if (this.RefreshCollection != null)
			{
				// Each tick starts a fresh thread, so a refresh that runs longer than the interval
				// overlaps with the next one on the same management server object.
				ThreadStart threadStart = new ThreadStart(this.Refresh);
				_thread = new Thread(threadStart);
				_thread.Start();
			}
			else
				Dispose();
		}
		
		/// <summary>
		/// Starts the refresher.
		/// </summary>
		public void Start()
		{
			TimerEnabled = true;
		}
		
		/// <summary>
		/// Stops the refresher.
		/// </summary>
		public void Stop()
		{
			TimerEnabled = false;
		}
		
		/// <summary>
		/// Creates the specified parent.
		/// </summary>
		/// <param name="parent">The parent.</param>
		/// <param name="reader">The reader.</param>
		/// <returns></returns>
		public static Refresher Create(RefreshCollection parent, XmlTextReader reader)
		{
			Refresher refresher = new Refresher(parent);
			refresher.ReadXml(reader);
			return refresher;
		}
		
		/// <summary>
		/// Creates the specified parent.
		/// </summary>
		/// <param name="parent">The parent.</param>
		/// <param name="refresherXml">The refresher XML.</param>
		/// <returns></returns>
		public static Refresher Create(RefreshCollection parent, string refresherXml)
		{
			Refresher refresher = new Refresher(parent);
			refresher.FromXml(refresherXml);
			return refresher;
		}
		
		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			// Disabling the timer first stops further Elapsed events before the fields are
			// cleared.
			if (_timer != null)
			{
				_timer.Enabled = false;
			}
			_serviceInstance = null;
			_connectionBuilder = null;
			_timer = null;
			_thread = null;
			SO_ManagementServer = null;
		}
	}
	
	/// <summary>
	/// Collection of Refreshers.
	/// </summary>
	public class RefreshCollection : System.Collections.CollectionBase, IXmlTextSerialization
	{
		internal RefreshServiceInstance RefreshServiceInstance;
		private string _filePath = String.Empty;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="RefreshCollection"/> class.
		/// </summary>
		/// <param name="parent">The parent.</param>
		/// <param name="filePath">The file path.</param>
		internal RefreshCollection(RefreshServiceInstance parent, string filePath)
		{
			this.RefreshServiceInstance = parent;
			_filePath = filePath;
		}
		
		/// <summary>
		/// Gets or sets the file path.
		/// </summary>
		/// <value>The file path.</value>
		private string FilePath
		{
			get { return _filePath; }
			set { _filePath = value; }
		}
		
		/// <summary>
		/// Adds the specified refresh.
		/// </summary>
		/// <param name="refresh">The refresh.</param>
		private void Add(Refresher refresh)
		{
			int i = GetItemByGuid(refresh.ServiceInstanceGuid);
			if (i != -1)
			{
				Refresher r1 = this[i];
				// An existing entry with the same Guid is replaced only when its rate, state or
				// connection string differs; an identical newcomer is disposed and the list stays
				// unchanged.
				if (
					r1.RefreshRate != refresh.RefreshRate ||
					r1.State != refresh.State ||
					r1.ConnectionString.ConnectionString != refresh.ConnectionString.ConnectionString
				)
				{
					// The old refresher is disposed before removal so its timer stops raising
					// Elapsed once it leaves the list.
					this[i].Dispose();
					InnerList.Remove(this[i]);
				}
				else
				{
					refresh.Dispose();
					return;
				}
			}

			// Only a new or replacing refresher reaches this point, so the file is saved once per
			// actual change.
			InnerList.Add(refresh);
			SaveCollectionToDisk();
		}
		
		/// <summary>
		/// Adds the specified service instance.
		/// </summary>
		/// <param name="serviceInstance">The service instance.</param>
		/// <param name="connectionString">The connection string.</param>
		/// <param name="timeSpan">The time span.</param>
		internal void Add(ServiceInstanceInfo serviceInstance, SCConnectionStringBuilder connectionString, TimeSpan timeSpan)
		{
			// The refresher is started before it is added, so Start saves the collection without
			// the new entry and Add saves it again with it.
			Refresher refresher = new Refresher(this, serviceInstance, connectionString, timeSpan);
			refresher.Start();
			Add(refresher);
		}

		/// <summary>
		/// Removes the specified refresh.
		/// </summary>
		/// <param name="refresh">The refresh.</param>
		public void Remove(Refresher refresh)
		{
			InnerList.Remove(refresh);
			refresh.Dispose();
			SaveCollectionToDisk();
		}

		/// <summary>
		/// Gets or sets the <see cref="Refresher"/> at the specified i.
		/// </summary>
		/// <value></value>
		public Refresher this[int i]
		{
			get { return (Refresher)InnerList[i]; }
			set { InnerList[i] = value; }
		}

		/// <summary>
		/// Containses the specified refresh.
		/// </summary>
		/// <param name="refresh">The refresh.</param>
		/// <returns></returns>
		public bool Contains(Refresher refresh)
		{
			if (InnerList.Contains(refresh))
				return true;

			return false;
		}
		
		/// <summary>
		/// Gets the item.
		/// </summary>
		/// <param name="guid">The GUID.</param>
		/// <returns></returns>
		private int GetItemByGuid(Guid guid)
		{
			// search for the Guid
			for (int i = 0; i < InnerList.Count; i++)
				if ((InnerList[i] as Refresher).ServiceInstanceGuid == guid)
					return i;

			return -1;
		}

		/// <summary>
		/// Converts to array.
		/// </summary>
		/// <returns></returns>
		public Refresher[] ToArray()
		{
			return (Refresher[])InnerList.ToArray(typeof(Refresher));
		}
		
		/// <summary>
		/// Saves the collection to disk.
		/// </summary>
		internal void SaveCollectionToDisk()
		{
			// An empty path turns off persistence entirely; nothing is written and no error is
			// raised.
			if (_filePath != String.Empty)
			{
				try
				{
					// The file is deleted first because the stream below opens with CreateNew,
					// which fails if the file already exists.
					if (System.IO.File.Exists(_filePath))
					{
						System.IO.File.Delete(_filePath);
					}
					using (System.IO.FileStream file = new System.IO.FileStream(_filePath, System.IO.FileMode.CreateNew))
					{
						this.RefreshServiceInstance.ToXml(file);
					}
				}
				catch (Exception ex)
				{
					// Save failures are reported through ServerError instead of being thrown, so
					// callers of the setters never see an IO exception from here.
					this.RefreshServiceInstance.RaiseServerError(ex);
				}
			}
		}

		/// <summary>
		/// Gets the collection from disk.
		/// </summary>
		internal void GetCollectionFromDisk()
		{
			// A missing file leaves the collection unchanged, with no error raised.
			if (System.IO.File.Exists(FilePath))
			{
				string strFile = String.Empty;
				using (System.IO.StreamReader reader = new System.IO.StreamReader(FilePath))
				{
					strFile = reader.ReadToEnd();
				}

				this.RefreshServiceInstance.FromXml(strFile);
			}
		}

		#region XmlTextSerialization
		/// <summary>
		/// Writes to xml.
		/// </summary>
		/// <param name="writer">The writer.</param>
		public void WriteXml(XmlTextWriter writer)
		{
			writer.WriteStartElement("refreshcollection");
			foreach (Refresher refresher in this)
			{
				refresher.WriteXml(writer);
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// Reads from xml.
		/// </summary>
		/// <param name="reader">The reader.</param>
		public void ReadXml(XmlTextReader reader)
		{
			reader.ReadStartElement("refreshcollection");
			while (reader.IsStartElement("refresher"))
			{
				// Each refresher read from the file goes through the Guid-based Add, so duplicate
				// Guids in the file collapse to a single entry.
				Add(Refresher.Create(this, reader));
			}
			reader.ReadEndElement();
		}

		/// <summary>
		/// To the XML.
		/// </summary>
		/// <returns></returns>
		public string ToXml()
		{
			throw new Exception("The method or operation is not implemented.");
		} 
		#endregion
	}

	/// <summary>
	/// Information about the ServiceInstance.
	/// </summary>
	public class ServiceInstanceInfo : XmlSerializable
	{
		Guid _guid;
		string _Metadata;
		
		/// <summary>
		/// Gets or sets the GUID.
		/// </summary>
		/// <value>The GUID.</value>
		public Guid Guid
		{
			get { return _guid; }
			set { _guid = value; }
		}

		/// <summary>
		/// Gets or sets the metadata.
		/// </summary>
		/// <value>The metadata.</value>
		public string Metadata
		{
			get { return _Metadata; }
			set { _Metadata = value; }
		}
		
		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			return this.Metadata;
		}
		
		/// <summary>
		/// Writes to xml.
		/// </summary>
		/// <param name="writer">The writer.</param>
		public override void WriteXml(XmlTextWriter writer)
		{
			writer.WriteStartElement("serviceinstance");
			writer.WriteAttributeString("guid", this.Guid.ToString());
			writer.WriteAttributeString("Metadata", this.Metadata);
			writer.WriteEndElement();	
		}
		
		/// <summary>
		/// Reads from xml.
		/// </summary>
		/// <param name="reader">The reader.</param>
		public override void ReadXml(XmlTextReader reader)
		{
			// Without a serviceinstance element the Guid stays empty and Metadata stays null; Skip
			// moves past the whole element so the caller's ReadEndElement lines up.
			if (reader.IsStartElement("serviceinstance"))
			{
				this.Guid = new Guid(reader.GetAttribute("guid"));
				this.Metadata = reader.GetAttribute("Metadata");
				reader.Skip();
			}
		}
		
	}
	
	/// <summary>
	/// Serializable class, used for ReadXml and WriteXml, and ToXml methods.
	/// </summary>
	public abstract class XmlSerializable : IXmlTextSerialization
	{
		/// <summary>
		/// Writes to writer.
		/// </summary>
		/// <param name="writer">The writer.</param>
		public abstract void WriteXml(XmlTextWriter writer);

		/// <summary>
		/// Reads from reader.
		/// </summary>
		/// <param name="reader">The reader.</param>
		public abstract void ReadXml(XmlTextReader reader);

		/// <summary>
		/// To the XML.
		/// </summary>
		/// <returns></returns>
		public virtual string ToXml()
		{
			return XMLHelper.ToXml(this);
		}

		/// <summary>
		/// From xml.
		/// </summary>
		/// <param name="strXml">The STR XML.</param>
		public void FromXml(string strXml)
		{
			XMLHelper.FromXml(this, strXml);
		}
		
		/// <summary>
		/// To the XML.
		/// </summary>
		/// <param name="stream">The stream.</param>
		public void ToXml(Stream stream)
		{
			byte[] buf = XMLHelper.StrToByteArray(this.ToXml());
			// The stream is rewound so the XML is written from the start; bytes beyond the new
			// length are not truncated.
			stream.Seek(0, SeekOrigin.Begin);
			stream.Write(buf, 0, buf.Length);
		}
	}
}
