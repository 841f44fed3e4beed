using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using SourceCode.Workflow.Authoring.Design.Serialization;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Diagnostics;
using System.Xml;
using SourceCode.Framework;
using SourceCode.Framework.Data;
using System.Xml.Serialization;

namespace SourceCode.Workflow.Authoring
{
	/// <summary>
	///		Represents a collection of field parts that identify some set of data
	///     at runtime.
	/// </summary>
	public sealed class K2Field: K2FieldPart
	{
		/// <summary>
		/// Created on first read of Parts, so a null field here means no part has ever been
		/// touched; the save, text and runtime-data paths test it to avoid allocating an empty
		/// collection.
		/// </summary>
		private K2FieldPartCollection _k2FieldParts;

		/// <summary>
		/// Element names of the runtime data document: a root "cd" wrapping one "p" per part in
		/// order, plus an optional "vp" for the virtualizing part.
		/// </summary>
		private const string ContextDataElementName				= "cd";
		private const string ContextDataPartElementName				= "p";
		private const string ContextDataVirtualizingPartElementName	= "vp";

		private K2FieldPart _virtualizingFieldPart;
		/// <summary>
		/// Initializes a new instance of the <see cref="Field"/> class.
		/// </summary>
		public K2Field()
			: base()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Field"/> class.
		/// </summary>
		/// <param name="parts">An array of <see cref="IK2FieldPart"/> objects.</param>
		public K2Field(params K2FieldPart[] parts)
			: this()
		{
			// Each part goes through the collection's Add, so a part that already has a container
			// is cloned rather than moved.
			foreach( K2FieldPart part in parts )
				Parts.Add( part );
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Field"/> class.
		/// </summary>
		/// <param name="parent">The <see cref="PersistableContainerObject">container object</see> which will contain the field.</param>
		/// <exception cref="ObjectDisposedException">If the <see cref="PersistableObject.IsDisposed"/> property is true.</exception>
		public K2Field(PersistableContainerObject parent)
			: this()
		{
			Container = parent;
		}


		/// <summary>
		/// Raised by the <see cref="K2FieldPart.GetRuntimeData()"/> method. 
		/// Used to return any data required by the event to run at runtime.
		/// </summary>
		/// <exception cref="ObjectDisposedException">If the <see cref="PersistableObject.IsDisposed"/> property is true.</exception>
		/// <returns>A string containing serialized XML with runtime data for the event.</returns>
		public override string OnGetGetRuntimeData()
		{
			if( IsDisposed )
				throw new ObjectDisposedException( "K2Field" );

			// Builds <cd><p>...</p>...<vp>...</vp></cd>. Part data is written as escaped text, not
			// raw XML, so a reader must unescape each element's content.
			StringBuilder buffer = null;
			XmlWriterSettings settings = null;

			try
			{
				buffer = new StringBuilder();
				settings = new XmlWriterSettings();
				// Auto conformance lets the writer start without an XML declaration; the result is
				// a fragment string, so the UTF8 encoding does not change the characters written
				// to the StringBuilder.
				settings.ConformanceLevel = ConformanceLevel.Auto;
				settings.Encoding = Encoding.UTF8;

				using( XmlWriter writer = XmlWriter.Create( buffer, settings ) )
				{
					writer.WriteStartElement( ContextDataElementName );
					// Checks the field rather than Parts so that reading does not create an empty
					// collection; a field with no parts yields just the empty root element.
					if( _k2FieldParts != null )
					{
						foreach( IRuntimeDataProvider provider in Parts )
						{
							writer.WriteStartElement( ContextDataPartElementName );
							writer.WriteString( provider.GetGetRuntimeData() );
							writer.WriteEndElement();
						}
					}

					// The virtualizing part always comes after the ordinary parts, so readers can
					// rely on "vp" being the last child.
					if( _virtualizingFieldPart != null )
					{
						writer.WriteStartElement( ContextDataVirtualizingPartElementName );
						writer.WriteString( _virtualizingFieldPart.GetGetRuntimeData() );
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
					// Flush before reading the buffer, otherwise pending output may be missing
					// from the returned string.
					writer.Flush();

					writer.Close();
					return buffer.ToString();
				}
			}
			catch
			{
				throw;
			}
			finally
			{
				settings = null;
				buffer = null;
			}
		}

		/// <summary>
		/// Raised by the <see cref="K2FieldPart.GetSetRuntimeData"/> method.
		/// Used to return data set by the user at runtime.
		/// </summary>
		/// <exception cref="ObjectDisposedException">If the <see cref="PersistableObject.IsDisposed"/> property is true.</exception>
		/// <returns>A string containing serialized XML with runtime data set by the user.</returns>
		public override string OnGetSetRuntimeData()
		{
			if( IsDisposed )
				throw new ObjectDisposedException( "K2Field" );

			StringBuilder buffer = null;
			XmlWriterSettings settings = null;

			try
			{
				buffer = new StringBuilder();
				settings = new XmlWriterSettings();
				settings.ConformanceLevel = ConformanceLevel.Auto;


				// Same layout as the get data, but the virtualizing part is never written here;
				// WriteElementString also escapes each part's value.
				using( XmlWriter writer = XmlWriter.Create( buffer, settings ) )
				{
					writer.WriteStartElement( ContextDataElementName );
					if( _k2FieldParts != null )
					{
						foreach( IRuntimeDataProvider provider in Parts )
						{
							writer.WriteElementString( ContextDataPartElementName, provider.GetSetRuntimeData() );
						}
					}
					writer.WriteEndElement();
					writer.Flush();
					writer.Close();
					return buffer.ToString();
				}
			}
			catch
			{
				throw;
			}
			finally
			{
				settings = null;
				buffer = null;
			}
		}

		/// <summary>
		/// True if the data can be read; otherwise, false.
		/// </summary>
		/// <exception cref="ObjectDisposedException">If the <see cref="PersistableObject.IsDisposed"/> property is true.</exception>
		public override bool CanRead
		{
			get
			{
				if( IsDisposed )
					throw new ObjectDisposedException( "K2Field" );

				// Reads are allowed for zero parts or several parts, since these concatenate to
				// text; only a single part decides for itself.
				return ( Parts.Count != 1 || Parts[0].CanRead );
			}
		}

		/// <summary>
		/// True if the data can be written; otherwise, false.
		/// </summary>
		/// <exception cref="ObjectDisposedException">If the <see cref="PersistableObject.IsDisposed"/> property is true.</exception>
		public override bool CanWrite
		{
			get
			{
				if( IsDisposed )
					throw new ObjectDisposedException( "K2Field" );

				// Writes need exactly one part that is itself writable; an empty field or a
				// composed field of two or more parts can never be written.
				return ( Parts.Count == 1 && Parts[0].CanWrite );
			}
		}

		/// <summary>
		/// Gets the resolver id.
		/// </summary>
		/// <value>The resolver id.</value>
		/// <exception cref="ObjectDisposedException">If the <see cref="PersistableObject.IsDisposed"/> property is true.</exception>
		protected internal override string ResolverId
		{
			get
			{
				if( IsDisposed )
					throw new ObjectDisposedException( "K2Field" );

				return "106C5886-18B1-4c09-BEB3-6F7342669D18";
			}
		}

		/// <summary>
		/// Get the parent container.
		/// </summary>
		/// <value>The parent container.</value>
		/// <exception cref="ObjectDisposedException">If the <see cref="PersistableObject.IsDisposed"/> property is true.</exception>
		public PersistableContainerObject Parent
		{
			get
			{
				if( IsDisposed )
					throw new ObjectDisposedException( "K2Field" );

				return Container;
			}
			internal set
			{
				if( IsDisposed )
					throw new ObjectDisposedException( "K2Field" );

				Container = value;
			}
		}

		/// <summary>
		/// Gets the owner Process object of the Field object.
		/// </summary>
		/// <value>An instance of a SourceCode.Workflow.Authoring.Process object.</value>
		/// <exception cref="ObjectDisposedException">If the <see cref="PersistableObject.IsDisposed"/> property is true.</exception>
		public Process Process
		{
			get
			{
				if( IsDisposed )
					throw new ObjectDisposedException( "K2Field" );

				PersistableContainerObject parent = this.Container;
				// Walks up the container chain to the first Process; returns null if the field is
				// not yet placed under one.
				while( parent != null && !( parent is Process ) )
					parent = parent.Container;

				return ( parent as Process );
			}
		}

		/// <summary>
		/// Returns null always as this type cannot be a container.
		/// </summary>
		/// <value>Returns null.</value>
		/// <exception cref="ObjectDisposedException">If the <see cref="PersistableObject.IsDisposed"/> property is true.</exception>
		protected override IEnumerable ContainedList
		{
			get
			{
				if( IsDisposed )
					throw new ObjectDisposedException( "K2Field" );

				return null;
			}
		}

		/// <summary>
		/// Override to handle when the <see cref="PersistableObject.Container">container</see> has changed.
		/// </summary>
		protected override void OnContainerChanged()
		{
			// Parts only get notified when the collection exists; the virtualizing part is
			// notified only in that case too, so a field with only a virtualizing part does not
			// pass the change on.
			base.OnContainerChanged();
			if( _k2FieldParts != null )
			{
				foreach( K2FieldPart part in Parts )
				{
					part.ContainerChanged();
				}

				if( _virtualizingFieldPart != null )
					_virtualizingFieldPart.ContainerChanged();
			}
		}

		/// <summary>
		/// Determines whether two instances of K2Field are equal.
		/// </summary>
		/// <param name="obj">The K2Field to compare with the current instance.</param>
		/// <exception cref="ObjectDisposedException">If the <see cref="PersistableObject.IsDisposed"/> property is true.</exception>
		public bool Equals( K2Field obj )
		{
			if( IsDisposed )
				throw new ObjectDisposedException( "K2Field" );

			// Equality comes from the base class and does not compare parts.
			return base.Equals( obj );
		}

		/// <summary>
		/// Gets the part collection for the field.
		/// </summary>
		/// <value>An instance of a <see cref="FieldPartCollection"/> object.</value>
		/// <exception cref="ObjectDisposedException">If the <see cref="PersistableObject.IsDisposed"/> property is true.</exception>
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public K2FieldPartCollection Parts
		{
			get
			{
				if( IsDisposed )
					throw new ObjectDisposedException( "K2Field" );

				if( _k2FieldParts == null )
				{
					_k2FieldParts = new K2FieldPartCollection( this );
				}
				return _k2FieldParts;
			}
			set
			{
				if( IsDisposed )
					throw new ObjectDisposedException( "K2Field" );

				// Replaces the collection without disposing the old one or re-parenting; a null
				// value makes the next get create a fresh empty collection.
				_k2FieldParts = value;
			}
		}

		/// <summary>
		/// The virtualizing field part is used to supply data directly from a well defined virtual source.
		/// </summary>
		[Obsolete]
		public K2FieldPart VirtualizingFieldPart
		{
			get
			{
				if( IsDisposed )
					throw new ObjectDisposedException( "K2Field" );

				return _virtualizingFieldPart;
			}
			set
			{
				_virtualizingFieldPart = value;
			}
		}

		/// <summary>
		/// Gets a string value containing the design time value of the object.
		/// </summary>
		/// <value>A <see cref="string"/> containing the design time value of the object.</value>
		/// <exception cref="ObjectDisposedException">If the <see cref="PersistableObject.IsDisposed"/> property is true.</exception>
		public override string DesignTimeValue
		{
			get
			{
				if( IsDisposed )
					throw new ObjectDisposedException( "K2Field" );

				if( _k2FieldParts == null )
					return String.Empty;

				StringBuilder text = new StringBuilder();
				// Parts are concatenated with no separator, for example "Order " and a data field
				// part give "Order " followed by that field's value.
				foreach( IK2FieldPart part in this.Parts )
				{
					text.Append( part.DesignTimeValue );
				}
				return text.ToString();
			}
		}

		/// <summary>
		/// Gets the text of the <see cref="IObjectText"/> instance.
		/// </summary>
		/// <value>The text of the <see cref="IObjectText"/> instance.</value>
		/// <exception cref="ObjectDisposedException">If the <see cref="PersistableObject.IsDisposed"/> property is true.</exception>
		public override string Text
		{
			get
			{
				if( IsDisposed )
					throw new ObjectDisposedException( "K2Field" );

				if( _k2FieldParts == null )
					return String.Empty;

				StringBuilder text = new StringBuilder();
				foreach( IK2FieldPart part in this.Parts )
				{
					text.Append( part.Text );
				}
				return text.ToString();
			}
		}

		/// <summary>
		/// Disposes of all resources.
		/// </summary>
		/// <param name="disposing">Dispose of managed resources.</param>
		protected override void Dispose( bool disposing )
		{
			// Owned parts are disposed only on an explicit dispose; references are dropped in both
			// cases.
			if( disposing )
			{
				if( _k2FieldParts != null )
					_k2FieldParts.Dispose();

				if( _virtualizingFieldPart != null )
					_virtualizingFieldPart.Dispose();
			}
			_k2FieldParts = null;
			_virtualizingFieldPart = null;

			base.Dispose( disposing );
		}

		/// <summary>
		/// Called by the <see cref="PersistableObject.Save"/> method when the object needs to save its state.
		/// </summary>
		/// <param name="content">A <see cref="SerializationInfo"/> that contains the state of the saved object.</param>
		protected override void OnSave( SourceCode.Framework.ISerializationInfo content )
		{
			base.OnSave( content );

			// An empty collection is not saved, so after a load Parts and the part count look the
			// same as for a new field.
			if( _k2FieldParts != null && _k2FieldParts.Count > 0 )
				content.SetListProperty( "Parts", this.Parts );

			if( _virtualizingFieldPart != null )
				content.SetProperty( "VirtualizingFieldPart", _virtualizingFieldPart );
		}

		/// <summary>
		/// Called by the <see cref="PersistableObject.Load"/> method when the object needs to load a previously
		/// saved state from a <see cref="SerializationInfo"/> object.
		/// </summary>
		/// <param name="content">A <see cref="SerializationInfo"/> that contains the state of the saved object.</param>
		protected override void OnLoad( ISerializationInfo content )
		{
			base.OnLoad( content );

			// Loaded parts are appended to any parts already present, not replacing them.
			if( content.HasProperty( "Parts" ) )
				content.GetListProperty( "Parts", this.Parts );

			if( content.HasProperty( "VirtualizingFieldPart" ) )
				_virtualizingFieldPart = (K2FieldPart)content.GetPropertyAsPersistableObject( "VirtualizingFieldPart" );
		}

		/// <summary>
		/// Clones the source object.
		/// </summary>
		/// <typeparam name="T">The parameter should be of K2Field type.</typeparam>
		/// <returns>A clone of the instance.</returns>
		public override T Clone<T>()
		{
			// The base clone may share or copy the part list, so it is cleared and refilled with
			// clones of each part, ensuring the copy owns its own parts.
			K2Field clone = base.Clone<K2Field>();

			if( this._k2FieldParts != null )
			{
				clone.Parts.Clear();
				foreach( K2FieldPart part in this.Parts )
					clone.Parts.Add( part.Clone<K2FieldPart>() );
			}

			if( this._virtualizingFieldPart != null )
				clone._virtualizingFieldPart = this._virtualizingFieldPart.Clone<K2FieldPart>();

			return clone as T;
		}

		/// <summary>
		/// Gets the description of the field. This always returns an empty string.
		/// </summary>
		/// <value>Returns an empty string.</value>
		public override string Description
		{
			get
			{
				if( IsDisposed )
					throw new ObjectDisposedException( "K2Field" );

				return String.Empty;
			}
		}

		/// <summary>
		/// Determines if a field is null or has no parts.
		/// </summary>
		/// <param name="k2field">The field object to test.</param>
		/// <returns></returns>
		public static bool IsNullOrEmpty( K2Field k2field )
		{
			// Reading Parts on a non-null field creates the collection, and it throws if the field
			// has been disposed.
			return k2field == null || k2field.Parts.Count == 0;
		}
	}

	/// <summary>
	///		A <see cref="I2IPart">field part</see> collection.
	/// </summary>
	public class K2FieldPartCollection : PersistableObjectCollectionBase<K2Field, K2FieldPart>
	{
		internal K2FieldPartCollection( K2Field parent )
			: base( parent )
		{
		}

		/// <summary>
		/// Called by the <see cref="Clear"/> method when the clear action is occurring.
		/// </summary>
		protected override void OnClear()
		{
			base.OnClear();
		}

		/// <summary>
		/// Gets or sets a <see cref="FieldPart"/> object by index.
		/// </summary>
		/// <param name="index">The zero-based index of the item.</param>
		public override K2FieldPart this[int index]
		{
			get
			{
				return base[index];
			}
			set
			{
				base[index] = value;
			}
		}

		/// <summary>
		/// A part already owned by a container is cloned, so one part instance never belongs to two
		/// collections; the caller's instance then isn't the one stored.
		/// </summary>
		public override int Add( K2FieldPart item )
		{
			if( item.Container != null )
				item = item.Clone<K2FieldPart>();

			return base.Add( item );
		}

		public void AddRange( K2FieldPart[] parts )
		{
			foreach( K2FieldPart part in parts )
			{
				K2FieldPart p = null;
				// Repeats the clone check Add already does; a part is cloned at most once because
				// the clone has no container yet.
				if( part.Container != null )
					p = part.Clone<K2FieldPart>();
				else
					p = part;

				this.Add( p );
			}
		}

		/// <summary>
		/// Adds a text value field part to the end of the collection.
		/// </summary>
		/// <param name="value">A string value to be added to the end of the collection.</param>
		/// <returns>The position of the added field, or -1 if the parts could not be added.</returns>
		public int Add( string value )
		{
			return this.Add( new SourceCode.Workflow.Design.ValueTypePart( value ) );
		}

		public int Add( DataField value )
		{
			return this.Add( new SourceCode.Workflow.Design.DataFieldPart( value ) );
		}

		public int Add( XmlField value, string xPath )
		{
			return this.Add( new SourceCode.Workflow.Design.XmlFieldPart( value, xPath ) );
		}

		public int Add( XmlField value, string xPath, string extendedXPath )
		{
			return this.Add( new SourceCode.Workflow.Design.XmlFieldPart( value, xPath, extendedXPath ) );
		}

		public void AddFormat( string format, params K2FieldPart[] parts )
		{
		}

		/// <summary>
		/// Exports the contents of a <see cref="FieldPartCollection"/> to a new <see cref="FieldPart"/> array.
		/// </summary>
		/// <returns>A new <see cref="FieldPart"/> array.</returns>
		public K2FieldPart[] ToArray()
		{
			return (K2FieldPart[])this.InnerList.ToArray( typeof( K2FieldPart ) );
		}

		/// <summary>
		/// Parts have no names, so lookup by name never finds one.
		/// </summary>
		protected override int GetItemIndexByName( string name )
		{
			return -1;
		}
    }
}
