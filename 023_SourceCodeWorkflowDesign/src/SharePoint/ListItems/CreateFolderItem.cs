namespace SourceCode.Workflow.Design.SharePoint.ListItems
{
	using System.Collections;

	using SourceCode.Framework;
	using SourceCode.Workflow.Authoring;

	/// <summary>
	/// Holds a single CreateFolder action
	/// </summary>
	public class CreateFolderItem : PersistableContainerObject
	{
		/// <summary>
		/// Each field is built empty on first read through its getter, so callers never get null.
		/// </summary>
		private K2Field _SPSUrl;
		private K2Field _listName;
		private K2Field _listFolder;
		private K2Field _folderName;

		/// <summary>
		/// Gets or sets the SPS URL.
		/// </summary>
		/// <value>The SPS URL.</value>
		public K2Field SPSUrl
		{
			get
			{
				if (_SPSUrl == null)
					SPSUrl = new K2Field(this);
				return _SPSUrl;
			}
			set { OnNotifyPropertyChanged("SPSUrl", ref _SPSUrl, value); }
		}

		/// <summary>
		/// Gets or sets the name of the list.
		/// </summary>
		/// <value>The name of the list.</value>
		public K2Field ListName
		{
			get
			{
				if (_listName == null)
					ListName = new K2Field(this);
				return _listName;
			}
			set { OnNotifyPropertyChanged("ListName", ref _listName, value); }
		}

		/// <summary>
		/// Gets or sets the list folder.
		/// </summary>
		/// <value>The list folder.</value>
		public K2Field ListFolder
		{
			get
			{
				if (_listFolder == null)
					ListFolder = new K2Field(this);
				return _listFolder;
			}
			set { OnNotifyPropertyChanged("ListFolder", ref _listFolder, value); }
		}

		/// <summary>
		/// Gets or sets the name of the folder.
		/// </summary>
		/// <value>The name of the folder.</value>
		public K2Field FolderName
		{
			get
			{
				if (_folderName == null)
					FolderName = new K2Field(this);
				return _folderName;
			}
			set { OnNotifyPropertyChanged("FolderName", ref _folderName, value); }
		}

		/// <summary>
		/// Gets or sets the parent container.
		/// </summary>
		/// <value>The parent container.</value>
		public ListItemEventItem ParentContainer
		{
			// Null when the container is missing or is not a ListItemEventItem.
			get { return Container as ListItemEventItem; }
			set { Container = value; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CreateFolderItem"/> class.
		/// </summary>
		public CreateFolderItem()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CreateFolderItem"/> class.
		/// </summary>
		/// <param name="listItemEventItem">The list item event item.</param>
		public CreateFolderItem(ListItemEventItem listItemEventItem)
		{
			Container = listItemEventItem;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CreateFolderItem"/> class.
		/// </summary>
		/// <param name="listItemEventItem">The list item event item.</param>
		/// <param name="siteUrl">The site URL.</param>
		/// <param name="listName">Name of the list.</param>
		/// <param name="listFolder">The list folder.</param>
		/// <param name="folder">The folder.</param>
		public CreateFolderItem(ListItemEventItem listItemEventItem, K2Field siteUrl, K2Field listName, K2Field listFolder, K2Field folder)
		{
			Container = listItemEventItem;
			// Each argument is cloned, so every argument must be non-null or this throws; the item
			// then owns its own copies.
			SPSUrl = siteUrl.Clone<K2Field>();
			ListName = listName.Clone<K2Field>();
			ListFolder = listFolder.Clone<K2Field>();
			FolderName = folder.Clone<K2Field>();
		}

		#region Public Methods

		/// <summary>
		/// Initializes the saving.
		/// </summary>
		/// <param name="content">The content.</param>
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			// Only fields with a value are written; OnLoad leaves a field unchanged when its key
			// is missing.
			if (!K2Field.IsNullOrEmpty(_SPSUrl))
				content.SetProperty("SPSUrl", _SPSUrl);
			if (!K2Field.IsNullOrEmpty(_listName))
				content.SetProperty("ListName", _listName);
			if (!K2Field.IsNullOrEmpty(_listFolder))
				content.SetProperty("ListFolder", _listFolder);
			if (!K2Field.IsNullOrEmpty(_folderName))
				content.SetProperty("FolderName", _folderName);
		}

		/// <summary>
		/// Initializes the opening.
		/// </summary>
		/// <param name="content">The content.</param>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			// These key names must match the ones written in OnSave.
			if (content.HasProperty("SPSUrl"))
				SPSUrl = (K2Field)content.GetPropertyAsPersistableObject("SPSUrl");
			if (content.HasProperty("ListName"))
				ListName = (K2Field)content.GetPropertyAsPersistableObject("ListName");
			if (content.HasProperty("ListFolder"))
				ListFolder = (K2Field)content.GetPropertyAsPersistableObject("ListFolder");
			if (content.HasProperty("FolderName"))
				FolderName = (K2Field)content.GetPropertyAsPersistableObject("FolderName");
		}

		/// <summary>
		/// Gets the contained list.
		/// </summary>
		/// <value>The contained list.</value>
		protected override IEnumerable ContainedList
		{
			// Assumes the container is a ListItemEventItem; with no container, or one of another
			// type, this throws a NullReferenceException.
			get { return (Container as ListItemEventItem).CreateFolderColl; }
		}

		/// <summary>
		/// Dispose of this object instance.
		/// </summary>
		/// <param name="disposing">
		/// <b>true</b> if <b>Dispose</b> was called directly; <b>false</b> otherwise.
		/// </param>
		protected override void Dispose(bool disposing)
		{
			// The four fields are owned by this item, since the constructor and Clone only ever
			// store copies, so disposing them here is safe for callers.
			if (disposing)
			{
				if (_SPSUrl != null)
					_SPSUrl.Dispose();
				if (_listName != null)
					_listName.Dispose();
				if (_listFolder != null)
					_listFolder.Dispose();
				if (_folderName != null)
					_folderName.Dispose();
			}
			_SPSUrl = null;
			_listName = null;
			_listFolder = null;
			_folderName = null;

			base.Dispose(disposing);
		}

		/// <summary>
		/// Clones the specified T.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <returns></returns>
		public override T Clone<T>()
		{
			// Empty fields are left unset, so the clone builds empty ones on first read.
			CreateFolderItem createFolderItem = base.Clone<CreateFolderItem>();
			if (!K2Field.IsNullOrEmpty(_SPSUrl))
				createFolderItem.SPSUrl = _SPSUrl.Clone<K2Field>();
			if (!K2Field.IsNullOrEmpty(_listName))
				createFolderItem.ListName = _listName.Clone<K2Field>();
			if (!K2Field.IsNullOrEmpty(_listFolder))
				createFolderItem.ListFolder = _listFolder.Clone<K2Field>();
			if (!K2Field.IsNullOrEmpty(_folderName))
				createFolderItem.FolderName = _folderName.Clone<K2Field>();
			return createFolderItem as T;
		}

		#endregion Public Methods
	}
}
