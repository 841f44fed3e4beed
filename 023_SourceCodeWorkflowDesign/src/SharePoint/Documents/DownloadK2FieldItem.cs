/*
 * Holds a document item's settings: the location and process settings kept by ItemBase plus one
 * K2Field of its own, DownloadField. Saving, loading, cloning and disposing each run the ItemBase
 * step before handling that field.
 */
#region Using Directives

using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using System.Collections;

#endregion

namespace SourceCode.Workflow.Design.SharePoint.Documents
{
	public class DownloadK2FieldItem : Design.SharePoint.Documents.ItemBase
	{
		#region DownloadField

		private K2Field _downloadField = null;

		public K2Field DownloadField
		{
			get
			{
				// The field is created lazily through the setter, so a read never returns null.
				// After Dispose has cleared the field, a read creates a new empty one.
				if( _downloadField == null )
					DownloadField = new K2Field( this );

				return _downloadField;
			}
			set
			{
				OnNotifyPropertyChanged( "DownloadField", ref _downloadField, value );
			}
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Creates a new DownloadK2FieldItem with default Values
		/// </summary>
		public DownloadK2FieldItem()
		{}

		/// <summary>
		/// Creates a new DownloadK2FieldItem with a parent
		/// </summary>
		/// <param name="docEventItem"></param>
		public DownloadK2FieldItem( DocumentEventItem docEventItem )
			:
			base( docEventItem )
		{
			// base(docEventItem) runs ItemBase(), so all base fields exist before the container is
			// recorded.
			base.Container = docEventItem;
		}

		/// <summary>
		/// Creates a DownloadK2FieldItem with the properties provided
		/// </summary>
		/// <param name="docEventItem"></param>
		/// <param name="siteUrl"></param>
		/// <param name="docLibName"></param>
		/// <param name="docLibFolder"></param>
		/// <param name="docName"></param>
		/// <param name="checkOut"></param>
		/// <param name="field"></param>
		public DownloadK2FieldItem( DocumentEventItem docEventItem,
			K2Field siteUrl,
			K2Field docLibName,
			K2Field docLibFolder,
			K2Field docName,
			bool checkOut,
			K2Field field )
			:
			base( docEventItem )
		{
			// Each argument is stored as its own clone, so none of them may be null. The clones
			// replace the empty base fields that ItemBase() created during base(docEventItem).
			base.SPSUrl = siteUrl.Clone<K2Field>();
			base.DocumentLibrary = docLibName.Clone<K2Field>();
			base.DocLibFolder = docLibFolder.Clone<K2Field>();
			base.DocumentName = docName.Clone<K2Field>();
			base.CheckOutDoc = checkOut;
			_downloadField = field.Clone<K2Field>();
		}
		#endregion

		#region OnSaveOnLoad
		protected override void OnSave( ISerializationInfo content )
		{
			base.OnSave( content );
			// An empty DownloadField is not written. On load the key is then absent, and the
			// getter supplies a fresh empty field.
			if( ! K2Field.IsNullOrEmpty( _downloadField ) )
			{
				content.SetProperty( "DownloadField", _downloadField );
			}
		}

		protected override void OnLoad( ISerializationInfo content )
		{
			base.OnLoad( content );
			if( content.HasProperty( "DownloadField" ) )
			{
				DownloadField = ( K2Field ) content.GetPropertyAsPersistableObject( "DownloadField" );
			}
		}

		protected override IEnumerable ContainedList
		{
			get
			{
				// The container must be a DocumentEventItem. Otherwise the as cast gives null and
				// the property access throws.
				return ( base.Container as DocumentEventItem ).DownloadK2FieldColl;
			}
		}

		#endregion
		#region Dispose

		protected override void Dispose( bool disposing )
		{
			// Cleanup class Managed references
			if( disposing)
			{
				// The field is disposed only when disposing is true, but it is cleared in both
				// cases. base.Dispose runs afterwards to release the shared fields.
				if( _downloadField != null )
				{
					_downloadField.Dispose();
				}
			}

			_downloadField = null;

			base.Dispose( disposing );
		}

		#endregion

		#region Clone
		public override T Clone<T>()
		{
			// ItemBase.Clone copies the shared settings first. The download field is then cloned
			// only when it is non-empty. If the copy is not a T, the final as cast returns null.
			DownloadK2FieldItem retval = base.Clone<DownloadK2FieldItem>();
			if( ! K2Field.IsNullOrEmpty( _downloadField ) )
			{
				retval.DownloadField = this._downloadField.Clone<K2Field>();
			}
			return retval as T;
		}
		#endregion
	}
}
