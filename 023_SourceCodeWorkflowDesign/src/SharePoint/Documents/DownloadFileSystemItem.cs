/*
 * Holds a document item's settings: the location and process settings kept by ItemBase, plus a
 * path field, a file name field and an overwrite flag of its own. OnSave, OnLoad, Clone and
 * Dispose each call ItemBase first, then handle these three values in the same way as the base
 * ones.
 */
#region Using Directives

using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using System.Collections;

#endregion

namespace SourceCode.Workflow.Design.SharePoint.Documents
{
	public class DownloadFileSystemItem : ItemBase
	{
		#region DownloadPath
		private K2Field _downloadPath = null;

		public K2Field DownloadPath
		{
			get
			{
				// The field is created on first read and assigned through the setter, so the
				// getter never returns null. This depends on OnNotifyPropertyChanged storing the
				// value into _downloadPath.
				if( _downloadPath == null )
					DownloadPath = new K2Field( this );

				return _downloadPath;
			}
			set
			{
				OnNotifyPropertyChanged( "DownloadPath", ref _downloadPath, value );
			}
		}
		#endregion
	
		#region DownloadFileName
		private K2Field _downloadFileName = null;

		public K2Field DownloadFileName
		{
			get
			{
				if( _downloadFileName == null )
					DownloadFileName = new K2Field( this );

				return _downloadFileName;
			}
			set
			{
				OnNotifyPropertyChanged( "DownloadFileName", ref _downloadFileName, value );
			}
		}
		#endregion
		
		#region OverwriteLocal
		/// <summary>
		/// Defaults to false, and false is never written by OnSave, so an item saved with false
		/// loads back with the default.
		/// </summary>
		private bool _overwriteLocal = false;

		public bool OverwriteLocal
		{
			get
			{
				return _overwriteLocal;
			}
			set
			{
				OnNotifyPropertyChanged( "OverwriteLocal", ref _overwriteLocal, value );
			}
		}
		#endregion

		#region Constructors
		public DownloadFileSystemItem()
		{}
		public DownloadFileSystemItem( DocumentEventItem docEventItem )
			:
			base( docEventItem )
		{
			base.Container = docEventItem;
		}

		/// <summary>
		/// Each K2Field argument is stored as a clone, so every one of them must be non-null.
		/// base(docEventItem) first runs ItemBase(), and these clones replace the empty fields it
		/// created.
		/// </summary>
		public DownloadFileSystemItem(
			DocumentEventItem docEventItem,
			K2Field siteUrl,
			K2Field docLibName,
			K2Field docLibFolder,
			K2Field docName,
			bool checkOut,
			K2Field path,
			K2Field filename,
			bool overwriteLocalFile )
			:
			
			base( docEventItem )
		{
			base.SPSUrl = siteUrl.Clone<K2Field>();
			base.DocumentLibrary = docLibName.Clone<K2Field>();
			base.DocLibFolder = docLibFolder.Clone<K2Field>();
			base.DocumentName = docName.Clone<K2Field>();
			base.CheckOutDoc = checkOut;
			_downloadPath = path.Clone<K2Field>();
			_downloadFileName = filename.Clone<K2Field>();
			_overwriteLocal = overwriteLocalFile;
		}
		#endregion

		#region OnSave/OnLoad
		protected override void OnSave( ISerializationInfo content )
		{
			base.OnSave (content);
			// Empty fields and a false flag are not written, and OnLoad assigns only keys that are
			// present. For example, an empty file name saves no DownloadFileName key, and after
			// loading the getter supplies a new empty field.
			if( ! K2Field.IsNullOrEmpty( _downloadPath ) )
			{
				content.SetProperty( "DownloadPath", _downloadPath );
			}
			if( ! K2Field.IsNullOrEmpty( _downloadFileName ) )
			{
				content.SetProperty( "DownloadFileName", _downloadFileName );
			}
			if( _overwriteLocal != false )
			{
				content.SetProperty( "OverwriteLocal", _overwriteLocal );
			}
		}

		protected override void OnLoad( ISerializationInfo content )
		{
			base.OnLoad( content );
			if( content.HasProperty( "DownloadPath" ) )
			{
				DownloadPath = ( K2Field ) content.GetPropertyAsPersistableObject( "DownloadPath" );
			}
			if( content.HasProperty( "DownloadFileName" ) )
			{
				DownloadFileName = ( K2Field ) content.GetPropertyAsPersistableObject( "DownloadFileName" );
			}
			if( content.HasProperty( "OverwriteLocal" ) )
			{
				OverwriteLocal = content.GetPropertyAsBoolean( "OverwriteLocal" );
			}
		}

		protected override IEnumerable ContainedList
		{
			get
			{
				// Requires the container to be a DocumentEventItem. With any other container or
				// none, the as cast gives null and this access throws a NullReferenceException.
				return ( base.Container as DocumentEventItem ).DownloadFileSystemColl;
			}
		}

		#endregion
		
		#region CLone
		public override T Clone<T>()
		{
			// ItemBase.Clone copies the shared settings first. Only non-empty fields and a true
			// flag are then copied here, and each field is copied as its own clone.
			DownloadFileSystemItem retval = base.Clone<DownloadFileSystemItem>();
			if( ! K2Field.IsNullOrEmpty( _downloadPath ) )
			{
				retval.DownloadPath = this._downloadPath.Clone<K2Field>();
			}
			if( ! K2Field.IsNullOrEmpty( _downloadFileName ) )
			{
				retval.DownloadFileName = this._downloadFileName.Clone<K2Field>();
			}
			if( _overwriteLocal != false )
			{
				retval.OverwriteLocal = this._overwriteLocal;
			}
			return retval as T;
		}

		#endregion

		#region Dispose

		protected override void Dispose( bool disposing )
		{
			if( disposing)
			{
				// When disposing, the owned fields are disposed before they are cleared. The
				// references are nulled in either case, and base.Dispose runs last so that
				// ItemBase then releases its own fields.
				if( _downloadPath != null )
				{
					_downloadPath.Dispose();
				}
				if( _downloadFileName != null )
				{
					_downloadFileName.Dispose();
				}
			}

			// Cleanup class Managed references
			_downloadPath = null;
			_downloadFileName = null;
			
			base.Dispose( disposing );
		}

		#endregion
	}
}
