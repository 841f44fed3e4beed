/*
 * Holds the K2Field values and one boolean that describe an official file: site URL, library,
 * folder, name, URL, path, aliases and a part-of-process flag with its companion field. Every
 * K2Field property getter creates an empty K2Field through the setter when its backing field is
 * null, and every setter goes through OnNotifyPropertyChanged. OnLoad and OnSave form a pair:
 * OnSave skips empty K2Field values, and OnLoad only overwrites a property when the content
 * contains it, so omitted entries keep their constructor defaults. Clone and Dispose walk the same
 * set of fields as the persistence methods.
 */
using System.Collections;
using System.Xml.Serialization;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design.SharePoint.RecordsManagement
{
	public class SPOfficialFile
		: PersistableContainerObject
	{
		#region Variables

		private K2Field _siteURL;
		private K2Field _library;
		private K2Field _folder;
		private K2Field _name;
		private K2Field _url;
		private K2Field _path;
		private K2Field _aliases;
		private K2Field _partOfProcessField;

		/// <summary>
		/// Plain value rather than a K2Field, so it needs no lazy creation and starts as false.
		/// </summary>
		private bool _partOfProcess;

		#endregion

		#region Declarations

		public K2Field SiteURL
		{
			get
			{
				// Assigning through the setter rather than the field means the first read of an
				// unset value also raises change notification.
				if (_siteURL == null)
					SiteURL = new K2Field();
				return _siteURL;
			}
			set { OnNotifyPropertyChanged(nameof(SiteURL), ref _siteURL, value); }
		}

		public K2Field Library
		{
			get
			{
				if (_library == null)
					Library = new K2Field();
				return _library;
			}
			set { OnNotifyPropertyChanged(nameof(Library), ref _library, value); }
		}

		public K2Field Folder
		{
			get
			{
				if (_folder == null)
					Folder = new K2Field();
				return _folder;
			}
			set { OnNotifyPropertyChanged(nameof(Folder), ref _folder, value); }
		}

		public K2Field Name
		{
			get
			{
				if (_name == null)
					Name = new K2Field();
				return _name;
			}
			set { OnNotifyPropertyChanged(nameof(Name), ref _name, value); }
		}

		public K2Field URL
		{
			get
			{
				if (_url == null)
					URL = new K2Field();
				return _url;
			}
			set { OnNotifyPropertyChanged(nameof(URL), ref _url, value); }
		}

		public K2Field Path
		{
			get
			{
				if (_path == null)
					Path = new K2Field();
				return _path;
			}
			set { OnNotifyPropertyChanged(nameof(Path), ref _path, value); }
		}

		public K2Field Aliases
		{
			get
			{
				if (_aliases == null)
					Aliases = new K2Field();
				return _aliases;
			}
			set { OnNotifyPropertyChanged(nameof(Aliases), ref _aliases, value); }
		}

		public K2Field PartOfProcessField
		{
			get
			{
				if (_partOfProcessField == null)
					PartOfProcessField = new K2Field();
				return _partOfProcessField;
			}
			set { OnNotifyPropertyChanged(nameof(PartOfProcessField), ref _partOfProcessField, value); }
		}

		public bool PartOfProcess
		{
			get
			{
				return _partOfProcess;
			}
			set { OnNotifyPropertyChanged(nameof(PartOfProcess), ref _partOfProcess, value); }
		}

		#endregion
	
		#region Constructors

		/// <summary>
		/// Each argument goes through its property setter, so every assignment raises change
		/// notification in the order shown.
		/// </summary>
		public SPOfficialFile(K2Field SiteURL, K2Field Library, K2Field Folder, K2Field Name, K2Field URL, K2Field Path, K2Field Aliases, K2Field PartOfProcessField, bool PartOfProcess)
		{
			this.SiteURL = SiteURL;
			this.Library = Library;
			this.Folder = Folder;
			this.Name = Name;
			this.URL = URL;
			this.Path = Path;
			this.Aliases = Aliases;
			this.PartOfProcess = PartOfProcess;
			this.PartOfProcessField = PartOfProcessField;
		}

		/// <summary>
		/// Gives every K2Field property an empty instance so callers and OnLoad start from
		/// populated defaults.
		/// </summary>
		public SPOfficialFile()
		{
			SiteURL = new K2Field();
			URL = new K2Field();
			Library = new K2Field();
			Folder = new K2Field();
			Name = new K2Field();
			URL = new K2Field();
			Path = new K2Field();
			Aliases = new K2Field();
			PartOfProcess = false;
			PartOfProcessField = new K2Field();
		}

		/// <summary>
		/// Chains to the parameterless constructor so all fields exist before the instance is
		/// attached to its Container.
		/// </summary>
		public SPOfficialFile(PersistableContainerObject Parent)
			: this()
		{
			this.Container = Parent;
		}

		#endregion

		#region Load & Save Methods

		/// <summary>
		/// The base is loaded first; then each property is read only when the content has it, so a
		/// property missing from the content keeps the empty default from the constructor, e.g.
		/// content holding only Name leaves the other seven K2Field values empty.
		/// </summary>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			if (content.HasProperty(nameof(SiteURL)))
				SiteURL = (K2Field)content.GetPropertyAsPersistableObject(nameof(SiteURL));

			if (content.HasProperty(nameof(Library)))
				Library = (K2Field)content.GetPropertyAsPersistableObject(nameof(Library));

			if (content.HasProperty(nameof(Folder)))
				Folder = (K2Field)content.GetPropertyAsPersistableObject(nameof(Folder));

			if (content.HasProperty(nameof(Name)))
				Name = (K2Field)content.GetPropertyAsPersistableObject(nameof(Name));

			if (content.HasProperty(nameof(URL)))
				URL = (K2Field)content.GetPropertyAsPersistableObject(nameof(URL));

			if (content.HasProperty(nameof(Path)))
				Path = (K2Field)content.GetPropertyAsPersistableObject(nameof(Path));

			if (content.HasProperty(nameof(Aliases)))
				Aliases = (K2Field)content.GetPropertyAsPersistableObject(nameof(Aliases));

			if (content.HasProperty(nameof(PartOfProcess)))
				PartOfProcess = content.GetPropertyAsBoolean(nameof(PartOfProcess));

			if (content.HasProperty(nameof(PartOfProcessField)))
				PartOfProcessField = (K2Field)content.GetPropertyAsPersistableObject(nameof(PartOfProcessField));
		}

		/// <summary>
		/// Backing fields are read directly so saving does not trigger the lazy creation in the
		/// getters; null or empty K2Field values are left out of the content.
		/// </summary>
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			if (!K2Field.IsNullOrEmpty(_siteURL))
				content.SetProperty(nameof(SiteURL), _siteURL);

			if (!K2Field.IsNullOrEmpty(_library))
				content.SetProperty(nameof(Library), _library);

			if (!K2Field.IsNullOrEmpty(_folder))
				content.SetProperty(nameof(Folder), _folder);

			if (!K2Field.IsNullOrEmpty(_name))
				content.SetProperty(nameof(Name), _name);

			if (!K2Field.IsNullOrEmpty(_url))
				content.SetProperty(nameof(URL), _url);

			if (!K2Field.IsNullOrEmpty(_path))
				content.SetProperty(nameof(Path), _path);

			if (!K2Field.IsNullOrEmpty(_aliases))
				content.SetProperty(nameof(Aliases), _aliases);

			// The boolean is written unconditionally, so a false value is stored explicitly and
			// read back by OnLoad rather than falling back to the default.
			content.SetProperty(nameof(PartOfProcess), _partOfProcess);
			content.SetProperty(nameof(PartOfProcessField), _partOfProcessField);
		}

		#endregion

		#region Clone

		/// <summary>
		/// Starts from the base clone and replaces each non-empty K2Field with its own clone, so
		/// the copy does not share those field objects with this instance; the emptiness check on
		/// the backing field keeps the getters from creating values during cloning.
		/// </summary>
		public override T Clone<T>()
		{
			var copy = base.Clone<SPOfficialFile>();

			if (!K2Field.IsNullOrEmpty(_siteURL))
				copy.SiteURL = SiteURL.Clone<K2Field>();

			if (!K2Field.IsNullOrEmpty(_library))
				copy.Library = Library.Clone<K2Field>();

			if (!K2Field.IsNullOrEmpty(_folder))
				copy.Folder = Folder.Clone<K2Field>();

			if (!K2Field.IsNullOrEmpty(_name))
				copy.Name = Name.Clone<K2Field>();

			if (!K2Field.IsNullOrEmpty(_url))
				copy.URL = URL.Clone<K2Field>();

			if (!K2Field.IsNullOrEmpty(_path))
				copy.Path = Path.Clone<K2Field>();

			if (!K2Field.IsNullOrEmpty(_aliases))
				copy.Aliases = Aliases.Clone<K2Field>();

			if (!K2Field.IsNullOrEmpty(_partOfProcessField))
				copy.PartOfProcessField = PartOfProcessField.Clone<K2Field>();

			copy.PartOfProcess = PartOfProcess;

			return copy as T;
		}

		#endregion

		#region IDispose Methods

		/// <summary>
		/// Child K2Field values are disposed only when called with disposing true, but the
		/// references are cleared in both cases before the base class runs its own cleanup.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_siteURL != null && _siteURL != null)
					_siteURL.Dispose();

				if (_library != null && _library != null)
					_library.Dispose();

				if (_folder != null && _folder != null)
					_folder.Dispose();

				if (_name != null && _name != null)
					_name.Dispose();

				if (_aliases != null && _aliases != null)
					_aliases.Dispose();

				if (_url != null && _url != null)
					_url.Dispose();

				if (_partOfProcessField != null && _partOfProcessField != null)
					_partOfProcessField.Dispose();

				if (_path != null && _path != null)
					_path.Dispose();
			}

			_siteURL = null;
			_library = null;
			_folder = null;
			_name = null;
			_aliases = null;
			_url = null;
			_partOfProcessField = null;
			_path = null;

			base.Dispose(disposing);
		}

		#endregion

		/// <summary>
		/// Returning null exposes no child collection through the container contract.
		/// </summary>
		protected override IEnumerable ContainedList
		{
			get { return null; }
		}
	}
}
