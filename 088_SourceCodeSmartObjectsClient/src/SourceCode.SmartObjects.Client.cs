/*
 * Defines serializable carriers for error details reported by SmartObject services, a typed list
 * to hold them, and two exceptions for a missing SmartObject or method. Each data object is filled
 * once through its internal constructor and then only read; the collection stores items in the
 * base list and casts them back on index.
 */
#pragma warning disable 1591

namespace SourceCode.SmartObjects.Client
{

	/// <summary>
	/// SmartObjectExceptionData
	/// </summary>
	[System.Serializable()]
	public class SmartObjectExceptionData
	{
		#region Private Varibles
			/// <summary>
			/// Fields start as empty strings, but the constructor replaces them with whatever is
			/// passed in.
			/// </summary>
			SeverityType _serverity;
			string _serviceName = string.Empty;
			string _serviceGuid = string.Empty;
			string _message = string.Empty;
			string _innerExeption = string.Empty;
		#endregion
		/// <summary>
		/// Internal, so only this assembly can create instances, and with no setters the values are
		/// fixed after construction.
		/// </summary>
		internal SmartObjectExceptionData( string serviceName, string serviceGuid, string message,string innerExceptionMessage,SeverityType serverity)
		{
			_serviceName = serviceName;
			_serviceGuid = serviceGuid;
			_message = message;
			_innerExeption = innerExceptionMessage;
			_serverity = serverity;
		}
		public string ServiceName
		{
			get{return _serviceName;}
		}
		public string ServiceGuid
		{
			get{return _serviceGuid;}
		}
		public string Message
		{
			get{return _message;}
		}
		public string InnerExceptionMessage
		{
			get{return _innerExeption;}
		}
		public  SeverityType Severity
		{
			get{return _serverity;}
		}
	}
	/// <summary>
	/// SmartObjectExceptionDataCollection
	/// </summary>
	[System.Serializable()]
	public class SmartObjectExceptionDataCollection : System.Collections.CollectionBase
	{
		#region Methods

			/// <summary>
			/// Passes straight to the base list, so duplicate entries are kept.
			/// </summary>
			public void Add(SmartObjectExceptionData data)
			{
				this.List.Add(data);
			}

			public SmartObjectExceptionData this[int index]
			{
				// An index outside 0 to Count-1 throws from the underlying list.
				get { return (SmartObjectExceptionData)this.List[index]; }
			}

		#endregion
	}

	[System.Serializable()]
	public class SmartObjectNotFoundException : System.Exception
    {
        public SmartObjectNotFoundException()
        {}
		   
        public SmartObjectNotFoundException(string message) : base (message)
        {}
		   
        public SmartObjectNotFoundException(string message, System.Exception innerException ) : base (message, innerException)
        {}
		   
        /// <summary>
        /// Lets the runtime rebuild the exception from serialized data.
        /// </summary>
        public SmartObjectNotFoundException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info,context)
        {}
    }

	/// <summary>
	/// Unlike the type above, it offers no inner-exception or serialization constructor.
	/// </summary>
	[System.Serializable()]
	public class SmartObjectMethodNotFoundException : System.Exception
    {
        public SmartObjectMethodNotFoundException()
        {}
		   
        public SmartObjectMethodNotFoundException(string message) : base (message)
        {}
    }

}
#pragma warning restore 1591
