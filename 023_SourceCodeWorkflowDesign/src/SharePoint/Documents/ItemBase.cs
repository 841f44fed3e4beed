/*
 * Holds the document settings shared by the document items: site URL, library, folder, content
 * type and document name as K2Fields, plus check-out, overwrite and process flags, process and
 * metadata fields, and two plain names. The constructor creates every K2Field up front, and the
 * lazy getters recreate any that have been cleared. OnSave, OnLoad, Clone and Dispose each handle
 * the same values in the same order. Each derived item calls these overrides before handling its
 * own values.
 */
#region Using Directives

using System;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using System.Collections;

#endregion

namespace SourceCode.Workflow.Design.SharePoint.Documents
{
	public class ItemBase : PersistableContainerObject
	{
		#region Fields

		/// <summary>
		/// Each K2Field here is owned by this item: the constructor creates it with this as owner,
		/// and Dispose releases it.
		/// </summary>
		private K2Field _spsUrl = null;
		private K2Field _documentLibrary = null;
		private K2Field _docLibFolder = null;
		private K2Field _contentType = null;
		private K2Field _documentName = null;
		/// <summary>
		/// The flags default to false. Only true values are saved or cloned, so false is the state
		/// a missing key implies.
		/// </summary>
		private bool _checkOutDoc = false;
		private bool _overwriteDoc = false;
		private bool _partOfProcess = false;
		private bool _usePartOfProcessItems = false;
		private K2Field _processField = null;
		/// <summary>
		/// The two string fields have no default value and stay null until they are set or loaded.
		/// </summary>
		private string _processFieldName = null;
		private K2Field _metaDataDetail = null;
		private K2Field _metaDataXmlField = null;
		private bool _useMDXmlField = false;
		private string _xmlFieldName = null;

		#endregion

		#region Properties
		public K2Field SPSUrl
		{
			get
			{
				// Like every K2Field property here, the getter rebuilds a null field through its
				// setter, so callers never get null. This relies on OnNotifyPropertyChanged
				// storing the value into the referenced field.
				if( _spsUrl == null )
					SPSUrl = new K2Field( this );

				return _spsUrl;
			}
			set
			{
				OnNotifyPropertyChanged( "SPSUrl", ref _spsUrl, value );
			}
		}

		public K2Field DocumentLibrary
		{
			get
			{
				if( _documentLibrary == null )
					DocumentLibrary = new K2Field( this );

				return _documentLibrary;
			}
			set
			{
				OnNotifyPropertyChanged( "DocumentLibrary", ref _documentLibrary, value );
			}
		}

		public K2Field DocLibFolder
		{
			get
			{
				if( _docLibFolder == null )
					DocLibFolder = new K2Field( this );

				return _docLibFolder;
			}
			set
			{
				OnNotifyPropertyChanged( "DocLibFolder", ref _docLibFolder, value );
			}
		}

		public K2Field ContentType
		{
			get
			{
				if( _contentType == null )
					ContentType = new K2Field( this );

				return _contentType;
			}
			set
			{
				OnNotifyPropertyChanged( "ContentType", ref _contentType, value );
			}
		}

		public K2Field DocumentName
		{
			get
			{
				if( _documentName == null )
					DocumentName = new K2Field( this );

				return _documentName;
			}
			set
			{
				OnNotifyPropertyChanged( "DocumentName", ref _documentName, value );
			}
		}

		public bool CheckOutDoc
		{
			get
			{
				return _checkOutDoc;
			}
			set
			{
				OnNotifyPropertyChanged( "CheckOutDoc", ref _checkOutDoc, value );
			}
		}

		public bool OverwriteDoc
		{
			get
			{
				return _overwriteDoc;
			}
			set
			{
				OnNotifyPropertyChanged( "OverwriteDoc", ref _overwriteDoc, value );
			}
		}

		public bool PartOfProcess
		{
			get
			{
				return _partOfProcess;
			}
			set
			{
				OnNotifyPropertyChanged( "PartOfProcess", ref _partOfProcess, value );
			}
		}

		public bool UsePartOfProcessItems
		{
			get
			{
				return _usePartOfProcessItems;
			}
			set
			{
				OnNotifyPropertyChanged( "UsePartOfProcessItems", ref _usePartOfProcessItems, value );
			}
		}

		public K2Field ProcessField
		{
			get
			{
				if( _processField == null )
					ProcessField = new K2Field( this );

				return _processField;
			}
			set
			{
				OnNotifyPropertyChanged( "ProcessField", ref _processField, value );
			}
		}

		/// <summary>
		/// Unlike the K2Field properties, this can return null, because no default value is created
		/// for it.
		/// </summary>
		public string ProcessFieldName
		{
			get
			{
				return _processFieldName;
			}
			set
			{
				OnNotifyPropertyChanged( "ProcessFieldName", ref _processFieldName, value );
			}
		}

		public K2Field MetaDataDetail
		{
			get
			{
				if( _metaDataDetail == null )
					MetaDataDetail = new K2Field( this );

				return _metaDataDetail;
			}
			set
			{
				OnNotifyPropertyChanged( "MetaDataDetail", ref _metaDataDetail, value );
			}
		}

		public K2Field MetaDataXmlField
		{
			get
			{
				if( _metaDataXmlField == null )
					MetaDataXmlField = new K2Field( this );

				return _metaDataXmlField;
			}
			set
			{
				OnNotifyPropertyChanged( "MetaDataXmlField", ref _metaDataXmlField, value );
			}
		}

		public bool UseMDXmlField
		{
			get
			{
				return _useMDXmlField;
			}
			set
			{
				OnNotifyPropertyChanged( "UseMDXmlField", ref _useMDXmlField, value );
			}
		}

		/// <summary>
		/// Backed by _xmlFieldName. It may return null, and on save an empty string is treated the
		/// same as null.
		/// </summary>
		public string MDXMLFieldName
		{
			get
			{
				return _xmlFieldName;
			}
			set
			{
				OnNotifyPropertyChanged( "MDXMLFieldName", ref _xmlFieldName, value );
			}
		}

		public DocumentEventItem ParentContainer
		{
			get
			{
				// Returns null when the container is missing or is not a DocumentEventItem.
				return base.Container as DocumentEventItem;
			}
			set
			{
				base.Container = value;
			}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Creates a new ItemBase with default values
		/// </summary>
		public ItemBase()
		{
			// The fields are assigned directly rather than through the setters, so
			// OnNotifyPropertyChanged is not called during construction. Every K2Field is owned by
			// this new item.
			_spsUrl = new K2Field( this );
			_documentLibrary = new K2Field( this );
			_docLibFolder = new K2Field( this );
			_contentType = new K2Field( this );
			_documentName = new K2Field( this );
			_processField = new K2Field( this );
			_metaDataDetail = new K2Field( this );
			_metaDataXmlField = new K2Field( this );
		}

		/// <summary>
		/// Creates a ItemBase with a parent DocumentEventItem
		/// </summary>
		/// <param name="docEventItem"></param>
		public ItemBase( DocumentEventItem docEventItem )
			:
			this()
		{
			// this() runs first, so all eight fields exist before the container is set.
			base.Container = docEventItem;
		}
		#endregion

		#region PersistableObject Overrides

		/// <summary>
		/// OnSave
		/// </summary>
		/// <param name="content"></param>
		protected override void OnSave( ISerializationInfo content )
		{
			// The base state is written before these values. Derived items write theirs after this
			// method returns.
			base.OnSave( content );

			// SPS url
			if( ! K2Field.IsNullOrEmpty( _spsUrl ) )
			{
				content.SetProperty( "SPSUrl", _spsUrl );
			}

			// Document Library
			if( !K2Field.IsNullOrEmpty( _documentLibrary ) )
			{
				content.SetProperty( "DocumentLibrary", _documentLibrary );
			}

			// Doc Lib Folder
			if( !K2Field.IsNullOrEmpty( _docLibFolder ) )
			{
				content.SetProperty( "DocLibFolder", _docLibFolder );
			}

			// Content Type
			if( !K2Field.IsNullOrEmpty( _contentType ) )
			{
				content.SetProperty( "ContentType", _contentType );
			}

			// DocumentName
			if( !K2Field.IsNullOrEmpty( _documentName ) )
			{
				content.SetProperty( "DocumentName", _documentName );
			}

			// CheckOutDoc
			if( _checkOutDoc != false )
			{
				content.SetProperty( "CheckOutDoc", _checkOutDoc );
			}

			// OverWriteDoc
			if( _overwriteDoc != false )
			{
				content.SetProperty( "OverwriteDoc", _overwriteDoc );
			}

			// PartOfProcess
			if( _partOfProcess != false )
			{
				content.SetProperty( "PartOfProcess", _partOfProcess );
			}

			// UsePartOfProcessItems
			if( _usePartOfProcessItems != false )
			{
				content.SetProperty( "UsePartOfProcessItems", _usePartOfProcessItems );
			}

			// ProcessField
			if( !K2Field.IsNullOrEmpty( _processField ) )
			{
				content.SetProperty( "ProcessField", _processField );
			}

			// ProcessFieldName
			if( ! string.IsNullOrEmpty( _processFieldName ) )
			{
				content.SetProperty( "ProcessFieldName", _processFieldName );
			}

			// MetaDataDetail
			if( !K2Field.IsNullOrEmpty( _metaDataDetail ) )
			{
				content.SetProperty( "MetaDataDetail", _metaDataDetail );
			}

			// MetaDataXmlField
			if( !K2Field.IsNullOrEmpty( _metaDataXmlField ) )
			{
				content.SetProperty( "MetaDataXmlField", _metaDataXmlField );
			}

			// UseMDXmlField
			if( _useMDXmlField != false )
			{
				content.SetProperty( "UseMDXmlField", _useMDXmlField );
			}

			// MDXMLFieldName
			if( ! string.IsNullOrEmpty( _xmlFieldName ) )
			{
				content.SetProperty( "MDXMLFieldName", _xmlFieldName );
			}

		}

		/// <summary>
		/// OnLoad
		/// </summary>
		/// <param name="content"></param>
		protected override void OnLoad( ISerializationInfo content )
		{
			// Each key is read only when present, so a missing key leaves the current value in
			// place: on a new item that is an empty field, false or null. Values are assigned
			// through the setters, so they replace the fields created by the constructor.
			base.OnLoad( content );
			
			#region SPSUrl
			if( content.HasProperty( "SPSUrl" ) )
			{
				// The cast requires the stored object to be a K2Field. Any other type throws an
				// InvalidCastException.
				SPSUrl = ( K2Field ) content.GetPropertyAsPersistableObject( "SPSUrl" );
			}
			#endregion

			#region DocumentLibrary
			if( content.HasProperty( "DocumentLibrary" ) )
			{
				DocumentLibrary = ( K2Field ) content.GetPropertyAsPersistableObject( "DocumentLibrary" );
			}
			#endregion

			#region DocLibFolder
			if( content.HasProperty( "DocLibFolder" ) )
			{
				DocLibFolder = ( K2Field ) content.GetPropertyAsPersistableObject( "DocLibFolder" );
			}
			#endregion

			#region ContentType
			if( content.HasProperty( "ContentType" ) )
			{
				ContentType = ( K2Field ) content.GetPropertyAsPersistableObject( "ContentType" );
			}
			#endregion

			#region DocumentName
			if( content.HasProperty( "DocumentName" ) )
			{
				DocumentName = ( K2Field ) content.GetPropertyAsPersistableObject( "DocumentName" );
			}
			#endregion

			#region CheckOutDoc
			if( content.HasProperty( "CheckOutDoc" ) )
			{
				CheckOutDoc = content.GetPropertyAsBoolean( "CheckOutDoc" );
			}
			#endregion

			#region OverwriteDoc
			if( content.HasProperty( "OverwriteDoc" ) )
			{
				OverwriteDoc = content.GetPropertyAsBoolean( "OverwriteDoc" );
			}
			#endregion

			#region PartOfProcess
			if( content.HasProperty( "PartOfProcess" ) )
			{
				PartOfProcess = content.GetPropertyAsBoolean( "PartOfProcess" );
			}
			#endregion

			#region UsePartOfProcessItems
			if( content.HasProperty( "UsePartOfProcessItems" ) )
			{
				UsePartOfProcessItems = content.GetPropertyAsBoolean( "UsePartOfProcessItems" );
			}
			#endregion

			#region ProcessField
			if( content.HasProperty( "ProcessField" ) )
			{
				ProcessField = ( K2Field ) content.GetPropertyAsPersistableObject( "ProcessField" );
			}
			#endregion

			#region ProcessFieldName
			if( content.HasProperty( "ProcessFieldName" ) )
			{
				// String values are read with GetPropertyAsString, matching the plain strings that
				// OnSave writes.
				ProcessFieldName = content.GetPropertyAsString( "ProcessFieldName" );
			}
			#endregion

			#region MetaDataDetail
			if( content.HasProperty( "MetaDataDetail" ) )
			{
				MetaDataDetail = ( K2Field ) content.GetPropertyAsPersistableObject( "MetaDataDetail" );
			}
			#endregion

			#region MetaDataXmlField
			if( content.HasProperty( "MetaDataXmlField" ) )
			{
				MetaDataXmlField = ( K2Field ) content.GetPropertyAsPersistableObject( "MetaDataXmlField" );
			}
			#endregion

			#region UseMDXmlField
			if( content.HasProperty( "UseMDXmlField" ) )
			{
				UseMDXmlField = content.GetPropertyAsBoolean( "UseMDXmlField" );
			}
			#endregion

			#region MDXMLFieldName
			if( content.HasProperty( "MDXMLFieldName" ) )
			{
				MDXMLFieldName = content.GetPropertyAsString( "MDXMLFieldName" );
			}
			#endregion
		
		}

		protected override IEnumerable ContainedList
		{
			get 
			{
				// Returns null here. Each derived item shown overrides this to return its own
				// collection from the DocumentEventItem container.
				return null;
			}
		}


		protected override void Dispose( bool disposing )
		{
			// Only the K2Fields are disposed. The strings and flags hold nothing that needs
			// releasing.
			if( disposing )
			{
				if( _spsUrl != null )
				{
					_spsUrl.Dispose();
				}
				if( _documentLibrary != null )
				{
					_documentLibrary.Dispose();
				}
				if( _docLibFolder != null )
				{
					_docLibFolder.Dispose();
				}
				if( _contentType != null )
				{
					_contentType.Dispose();
				}
				if( _documentName != null )
				{
					_documentName.Dispose();
				}
				if( _processField != null )
				{
					_processField.Dispose();
				}
				if( _metaDataDetail != null )
				{
					_metaDataDetail.Dispose();
				}
				if( _metaDataXmlField != null )
				{
					_metaDataXmlField.Dispose();
				}
			}

			// The references are cleared whether or not disposing is true. A later read through a
			// getter creates a new empty field instead of returning a disposed one.
			_spsUrl = null;
			_documentLibrary = null;
			_docLibFolder = null;
			_contentType = null;
			_documentName = null;
			_processField = null;
			_metaDataDetail = null;
			_metaDataXmlField = null;

			// The base class is disposed last, after this item's fields have been released.
			base.Dispose( disposing );
		}

		public override T Clone<T>()
		{
			// base.Clone builds the copy. Each non-empty K2Field is then replaced with its own
			// clone, so the copy and the original do not share field objects.
			ItemBase retval = base.Clone<ItemBase>();

			if( ! K2Field.IsNullOrEmpty( _spsUrl ) )
			{
				retval.SPSUrl = this._spsUrl.Clone<K2Field>();
			}

			if( ! K2Field.IsNullOrEmpty( _documentLibrary ) )
			{
				retval.DocumentLibrary = this._documentLibrary.Clone<K2Field>();
			}

			if( ! K2Field.IsNullOrEmpty( _docLibFolder ) )
			{
				retval.DocLibFolder = this._docLibFolder.Clone<K2Field>();
			}

			if( ! K2Field.IsNullOrEmpty( _contentType ) )
			{
				retval.ContentType = this._contentType.Clone<K2Field>();
			}

			if( ! K2Field.IsNullOrEmpty( _documentName ) )
			{
				retval.DocumentName = this._documentName.Clone<K2Field>();
			}

			// A false flag is not copied, which leaves the copy with whatever value the base clone
			// produced.
			if( _checkOutDoc != false )
			{
				retval.CheckOutDoc =  this._checkOutDoc;
			}

			if( _overwriteDoc != false )
			{
				retval.OverwriteDoc =  this._overwriteDoc;
			}

			if( _partOfProcess != false )
			{
				retval.PartOfProcess =  this._partOfProcess;
			}

			if( _usePartOfProcessItems != false )
			{
				retval.UsePartOfProcessItems =  this._usePartOfProcessItems;
			}

			if( ! K2Field.IsNullOrEmpty( _processField ) )
			{
				retval.ProcessField = this._processField.Clone<K2Field>();
			}

			// The strings are assigned directly. Empty strings are skipped, in the same way as in
			// OnSave.
			if( !string.IsNullOrEmpty( _processFieldName ) )
			{
				retval.ProcessFieldName =  this._processFieldName;
			}

			if( ! K2Field.IsNullOrEmpty( _metaDataDetail ) )
			{
				retval.MetaDataDetail = this._metaDataDetail.Clone<K2Field>();
			}

			if( ! K2Field.IsNullOrEmpty( _metaDataXmlField ) )
			{
				retval.MetaDataXmlField = this._metaDataXmlField.Clone<K2Field>();
			}

			if( _useMDXmlField != false )
			{
				retval.UseMDXmlField =  this._useMDXmlField;
			}

			if( ! string.IsNullOrEmpty( _xmlFieldName ) )
			{
				retval.MDXMLFieldName =  this._xmlFieldName;
			}

			// If the copy is not a T, the as cast returns null rather than throwing.
			return retval as T;
		}
	
		#endregion

	}
}
