/*
 * Defines a family of serializable exceptions built on SCException, each carrying extra fields
 * such as an auth code, provider names, a label name or custom data. Each subclass calls the base
 * GetObjectData and then writes its own fields under fixed keys. Its protected serialization
 * constructor reads the same keys back, so a key renamed on one side breaks the round trip. Every
 * class follows the disposable pattern: overrides of Dispose(bool) chain to the base, and
 * constructors that fail after the base has run dispose through the base and rethrow.
 */
using System;
using System.Security.Permissions;
using System.Runtime.Serialization;

namespace SourceCode {
	namespace Hosting {
		namespace Exceptions {

			#region SCException


			/// <summary>
			/// Base of the hosting exceptions. It adds a source-taking constructor and an empty
			/// dispose pattern to Exception, and serializes only what Exception itself serializes.
			/// </summary>
			[Serializable]
			public class SCException : Exception, ISerializable, IDisposable
			{
				#region Forward Declarations

				protected String m_Message;
				protected String m_Source;

				#endregion
			
				//
				// This 'Special Constructor" looks identical to the ISerializable CTor,
				// except that it is Declared 'Protected' rather than as Public
				//
				protected SCException(SerializationInfo info, StreamingContext context)
					:	base( info, context )
				{}

				//
				// Custom Constructor for Custom Data
				//
				public SCException( String source, String message, Exception innerexception )
					:	base( message, innerexception )
				{
					// Sets the inherited Exception.Source property, so the base serialization
					// carries it with no extra key.
					Source = source;
				}

				public SCException( String source, String message )
					:	base( message )
				{
					Source = source;
				}	

				/// <summary>
				/// Leaves message, source and inner exception at Exception's defaults.
				/// </summary>
				public SCException()
				{}	

				#region GetObjectData and Dispose Methods

				//
				// Save Our Custom Data in the SerializationInfo object.
				// Since this Class is decorated with [Serializable], it
				// will be persistable in one way or another to RAM or disk.
				//
				[SecurityPermission(SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.SerializationFormatter)]
				public override void GetObjectData(SerializationInfo info, StreamingContext context)
				{
					// Exception writes its own state here, including message, source and inner
					// exception; no extra keys are added at this level.
					base.GetObjectData( info, context );
				}

				/// <summary>
				/// Holds no resources; subclasses override it and chain back here with the same
				/// disposing flag.
				/// </summary>
				protected virtual void Dispose(bool disposing)
				{
				}

				public void Dispose()
				{
					this.Dispose( true );
					// Dispose(true) runs first so overrides finish their work, then the runtime is
					// told no finalization is needed for this object.
					GC.SuppressFinalize(this);
				}			
				#endregion
			}
			#endregion


			#region AuthenticationException

			/// <summary>
			/// Adds an AuthExceptionCode, a provider type string, a provider friendly name and
			/// free-form custom data to SCException; all four travel through serialization.
			/// </summary>
			[Serializable]
			public class AuthenticationException : SCException, ISerializable
			{
				#region Forward Declarations
				protected AuthExceptionCode m_AuthExceptionCode;
				protected String m_ProviderTypeString;
				protected String m_ProviderFriendlyName;
				protected String m_CustomData;

				#endregion

				#region Special Serialization Constructor

				//
				// This 'Special Constructor" looks identical to the ISerializable CTor,
				// except that it is Declared 'Protected' rather than as Public
				//
				protected AuthenticationException( SerializationInfo info, StreamingContext context )
					:	base( info, context )
				{
                    // Each key read here must match a key written by GetObjectData below. A
                    // missing key makes GetValue or GetString throw, and the catch turns that into
                    // dispose and rethrow.
                    try
                    {
                        // Extract Object Data from SerializationInfo
                        this.m_AuthExceptionCode = (AuthExceptionCode) info.GetValue("m_AuthExceptionCode", typeof(AuthExceptionCode) ) ;
                        this.m_ProviderTypeString = info.GetString("m_ProviderTypeString");
                        this.m_ProviderFriendlyName = info.GetString("m_ProviderFriendlyName");
                        this.m_CustomData = info.GetString("m_CustomData");
                    }
                    catch
                    {
                        // Disposes through the base before the exception escapes, because an
                        // object whose construction failed never reaches a caller who could
                        // dispose it.
                        base.Dispose(true);
                        throw;
                    }
				}
				#endregion

				#region Constructors
			
				//
				// Custom Constructor for Custom Data
				//
				public AuthenticationException( String source, String message, AuthExceptionCode authexceptioncode, String providertypestring, Exception innerException )
					: base( source, message, innerException )
				{
                    try
                    {
					    this.m_AuthExceptionCode = authexceptioncode;
					    this.m_ProviderTypeString = providertypestring;
                        // The friendly name starts out equal to the provider type string; callers
                        // can replace it later through ProviderFriendlyName.
                        this.m_ProviderFriendlyName = providertypestring;
                    }
                    catch
                    {
                        base.Dispose(true);
                        throw;
                    }
				}

				/// <summary>
				/// Same as the constructor above but without an inner exception; in both,
				/// m_CustomData stays null until CustomData is set.
				/// </summary>
				public AuthenticationException( String source, String message, AuthExceptionCode authexceptioncode, String providertypestring )
					: base( source, message )
				{
                    try
                    {
					    this.m_AuthExceptionCode = authexceptioncode;
					    this.m_ProviderTypeString = providertypestring;
                        this.m_ProviderFriendlyName = providertypestring;
				    }
                    catch
                    {
                        base.Dispose(true);
                        throw;
                    }
				}	

				/// <summary>
				/// Leaves the code at the default value of AuthExceptionCode and all four strings
				/// null.
				/// </summary>
				public AuthenticationException()
				{}

				#endregion

				#region Properties
                

				public AuthExceptionCode ExceptionCode
				{
					get { return this.m_AuthExceptionCode; }
				}

				public String ProviderTypeString
				{
					get { return this.m_ProviderTypeString; }
				}
				
				public String ProviderFriendlyName
				{
					get { return this.m_ProviderFriendlyName; }
					set { this.m_ProviderFriendlyName = value; }
				}
				

				public String CustomData
				{
					get { return this.m_CustomData; }
					set { this.m_CustomData = value; }
				}

				#endregion

				#region GetObjectData and Dispose Methods

				//
				// Save Our Custom Data in the SerializationInfo object.
				// Since this Class is decorated with [Serializable], it
				// will be persistable in one way or another to RAM or disk.
				//
				[SecurityPermission(SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.SerializationFormatter)]
				public override void GetObjectData(SerializationInfo info, StreamingContext context)
				{
					base.GetObjectData( info, context ); 
					// Null strings become empty before writing, because each AddValue takes its
					// type from GetType on the value, which would throw on null. This also changes
					// the live object: a CustomData that was null reads back as empty afterwards.
					if( m_ProviderTypeString == null ) m_ProviderTypeString = "";
					if( m_ProviderFriendlyName == null ) m_ProviderFriendlyName = "";
					if( m_CustomData == null) m_CustomData = "";
					// Passing the runtime enum type lets the serialization constructor read the
					// value back with GetValue and cast it to AuthExceptionCode.
					info.AddValue( "m_AuthExceptionCode", this.m_AuthExceptionCode, this.m_AuthExceptionCode.GetType());
					info.AddValue( "m_ProviderTypeString", this.m_ProviderTypeString, this.m_ProviderTypeString.GetType());
					info.AddValue( "m_ProviderFriendlyName", this.m_ProviderFriendlyName, this.m_ProviderFriendlyName.GetType());
					info.AddValue( "m_CustomData", this.m_CustomData, this.m_CustomData.GetType());
				}

				/// <summary>
				/// Nothing is released at this level; the finally guarantees the base Dispose runs
				/// with the caller's flag.
				/// </summary>
				protected override void Dispose(bool disposing)
				{
					if ( disposing )
					{
						try {
						}
						finally
						{
							base.Dispose(true);
						}
					}
					else
					{
						base.Dispose(false);
					}
				}
				#endregion
			}
			#endregion
			
			#region APICommunicationException
			/// <summary>
			/// Adds custom data to SCException; only m_CustomData is serialized, under the same key
			/// name AuthenticationException uses.
			/// </summary>
			[Serializable]
			public class APICommunicationException : SCException, ISerializable
			{
				#region Forward Declarations
				protected String m_RequiredProvider;
				protected String m_CustomData;

				#endregion

				#region Special Serialization Constructor
				//
				// This 'Special Constructor" looks identical to the ISerializable CTor,
				// except that it is Declared 'Protected' rather than as Public
				//
				protected APICommunicationException( SerializationInfo info, StreamingContext context )
					:	base( info, context )
				{
                    // Reads back only the m_CustomData key written by GetObjectData; a stream
                    // lacking that key fails construction.
                    try
                    {
                        // Extract Object Data from SerializationInfo
                        this.m_CustomData = info.GetString("m_CustomData");
                    }
                    catch
                    {
                        base.Dispose(true);
                        throw;
                    }
				}

				#endregion

				#region Constructors
				//
				// Custom Constructor for Custom Data
				//
				public APICommunicationException( String source, String message, Exception innerexception )
					:	base( source, message, innerexception )
				{
				}

				public APICommunicationException( String source, String message )
					:	base( source, message )
				{
				}	

				public APICommunicationException()
				{}	

				#endregion

				#region Properties
				public String CustomData
				{
					get { return this.m_CustomData; }
					set { this.m_CustomData = value; }
				}
				#endregion

				#region GetObjectData and Dispose Methods
				//
				// Save Our Custom Data in the SerializationInfo object.
				// Since this Class is decorated with [Serializable], it
				// will be persistable in one way or another to RAM or disk.
				//
				[SecurityPermission(SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.SerializationFormatter)]
				public override void GetObjectData(SerializationInfo info, StreamingContext context)
				{
					base.GetObjectData( info, context ); 
					// An empty string replaces null so GetType can be called; a null CustomData
					// therefore comes back as empty after a round trip.
					if( m_CustomData == null) m_CustomData = "";
					info.AddValue( "m_CustomData", this.m_CustomData, this.m_CustomData.GetType());
				}

				/// <summary>
				/// Same chaining as the other subclasses: no local resources, and the base is
				/// disposed with the caller's flag.
				/// </summary>
				protected override void Dispose(bool disposing)
				{
					if ( disposing )
					{
						try {
						}
						finally
						{
							base.Dispose(true);
						}
					}
					else
					{
						base.Dispose(false);
					}
				}
				#endregion
			}
			#endregion

			#region LabelNotFoundException
			/// <summary>
			/// Adds a label name and custom data to SCException; both are serialized as strings
			/// under the keys "labelName" and "m_CustomData".
			/// </summary>
			[Serializable]
			public class LabelNotFoundException : SCException, ISerializable
			{
				#region Forward Declarations
				protected String labelName;
				protected String m_CustomData;

				#endregion

				#region Special Serialization Constructor
				//
				// This 'Special Constructor" looks identical to the ISerializable CTor,
				// except that it is Declared 'Protected' rather than as Public
				//
				protected LabelNotFoundException( SerializationInfo info, StreamingContext context )
					:	base( info, context )
				{
                    // Keys must match those written in GetObjectData; a failed read disposes
                    // through the base and rethrows.
                    try
                    {
                        // Extract Object Data from SerializationInfo
                        this.labelName = info.GetString("labelName");
                        this.m_CustomData = info.GetString("m_CustomData");
                    }
                    catch
                    {
                        base.Dispose(true);
                        throw;
                    }
				}

				#endregion

				#region Constructors
				//
				// Custom Constructor for Custom Data
				//
				public LabelNotFoundException( String source, String message, Exception innerexception )
					:	base( source, message, innerexception )
				{
				}

				/// <summary>
				/// Has the same arity as the inner-exception overload. A bare null as the third
				/// argument matches both String and Exception, so such a call is ambiguous and
				/// needs a cast.
				/// </summary>
				public LabelNotFoundException( String source, String message, String labelName )
					:	base( source, message )
				{
                    try
                    {
					    this.labelName = labelName;
                    }
                    catch
                    {
                        base.Dispose(true);
                        throw;
                    }
				}	

				public LabelNotFoundException( String source, String message )
					:	base( source, message )
				{
				}	

				public LabelNotFoundException()
				{}	

				#endregion

				#region Properties

				public String LabelName
				{
					get { return this.labelName; }
					set { this.labelName = value; }
				}
				
				public String CustomData
				{
					get { return this.m_CustomData; }
					set { this.m_CustomData = value; }
				}
				#endregion

				#region GetObjectData and Dispose Methods

				//
				// Save Our Custom Data in the SerializationInfo object.
				// Since this Class is decorated with [Serializable], it
				// will be persistable in one way or another to RAM or disk.
				//
				[SecurityPermission(SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.SerializationFormatter)]
				public override void GetObjectData(SerializationInfo info, StreamingContext context)
				{
					base.GetObjectData( info, context );  
					// Nulls become empty strings so GetType does not throw; a null LabelName
					// therefore reads back as empty, not null.
					if( labelName == null ) labelName = "";
					if( m_CustomData == null) m_CustomData = "";
					info.AddValue( "labelName", this.labelName, this.labelName.GetType());
					info.AddValue( "m_CustomData", this.m_CustomData, this.m_CustomData.GetType());
				}

				protected override void Dispose(bool disposing)
				{
					if ( disposing )
					{
						try {
						}
						finally
						{
							base.Dispose(true);
						}
					}
					else
					{
						base.Dispose(false);
					}
				}
				#endregion
			}
			#endregion

			#region NotLicensedException
			/// <summary>
			/// Adds no fields, so its serialization and dispose members only chain to the base. The
			/// protected serialization constructor is still required for a formatter to rebuild the
			/// object.
			/// </summary>
			[Serializable]
			public class NotLicensedException : SCException, ISerializable
			{
				#region Special Serialization Constructor

				//
				// This 'Special Constructor" looks identical to the ISerializable CTor,
				// except that it is Declared 'Protected' rather than as Public
				//
				protected NotLicensedException( SerializationInfo info, StreamingContext context )
					:	base( info, context )
				{
				}
				#endregion

				#region Constructors
				//
				// Custom Constructor for Custom Data
				//
				public NotLicensedException( String source, String message, Exception innerexception )
					:	base( source, message, innerexception )
				{

				}

				public NotLicensedException( String source, String message )
					:	base( source, message )
				{

				}	

				public NotLicensedException()
				{}	

				#endregion

				#region GetObjectData and Dispose Methods
				//
				// Save Our Custom Data in the SerializationInfo object.
				// Since this Class is decorated with [Serializable], it
				// will be persistable in one way or another to RAM or disk.
				//
				[SecurityPermission(SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.SerializationFormatter)]
				public override void GetObjectData(SerializationInfo info, StreamingContext context)
				{
					base.GetObjectData( info, context ); 
				}

				/// <summary>
				/// Same chaining as the other subclasses, with nothing of its own to release.
				/// </summary>
				protected override void Dispose(bool disposing)
				{
					if ( disposing )
					{
						try {
						}
						finally
						{
							base.Dispose(true);
						}
					}
					else
					{
						base.Dispose(false);
					}
				}
				#endregion
			}
			#endregion
		}
	}
}
