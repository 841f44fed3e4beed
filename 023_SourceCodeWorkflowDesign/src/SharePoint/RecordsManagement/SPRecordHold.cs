/*
 * Holds six K2Field values that describe a record hold: name, description, managed-by, site URL,
 * result and metadata. The K2Field properties create an empty K2Field on first read and route
 * every assignment through OnNotifyPropertyChanged. OnSave writes only non-empty values and OnLoad
 * only replaces properties present in the content, so round-tripping an empty field returns the
 * constructor default. Clone deep-copies the non-empty values onto the base clone, and Dispose
 * clears the references before the base cleanup.
 */
using System.Collections;
using System.Xml.Serialization;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design.SharePoint.RecordsManagement
{
	public class SPRecordHold
		: PersistableContainerObject
	{
		#region Variables

		private K2Field _name;
		private K2Field _description;
		private K2Field _managedBy;
		private K2Field _siteURL;
		private K2Field _result;
		private K2Field _metaData;

		#endregion

		#region Declarations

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

		public K2Field Description
		{
			get
			{
				if (_description == null)
					Description = new K2Field();
				return _description;
			}
			set { OnNotifyPropertyChanged(nameof(Description), ref _description, value); }
		}

		public K2Field ManagedBy
		{
			get
			{
				if (_managedBy == null)
					ManagedBy = new K2Field();
				return _managedBy;
			}
			set { OnNotifyPropertyChanged(nameof(ManagedBy), ref _managedBy, value); }
		}

		public K2Field SiteURL
		{
			get
			{
				if (_siteURL == null)
					SiteURL = new K2Field();
				return _siteURL;
			}
			set { OnNotifyPropertyChanged(nameof(SiteURL), ref _siteURL, value); }
		}

		public K2Field Result
		{
			get
			{
				if (_result == null)
					Result = new K2Field();
				return _result;
			}
			set { OnNotifyPropertyChanged(nameof(Result), ref _result, value); }
		}

		public K2Field MetaData
		{
			get
			{
				if (_metaData == null)
					MetaData = new K2Field();
				return _metaData;
			}
			set { OnNotifyPropertyChanged(nameof(MetaData), ref _metaData, value); }
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Parameter names differ from the properties they fill: DocumentName becomes Name and
		/// Comment becomes Description.
		/// </summary>
		public SPRecordHold(K2Field DocumentName, K2Field Comment, K2Field ManagedBy, K2Field MetaData, K2Field SiteURL, K2Field Result)
		{
			this.Name = DocumentName;
			this.Description = Comment;
			this.ManagedBy = ManagedBy;
			this.MetaData = MetaData;
			this.MetaData = MetaData;
			this.SiteURL = SiteURL;
			this.Result = Result;
		}

		/// <summary>
		/// Starts every property as an empty K2Field so OnLoad can leave absent entries at these
		/// defaults.
		/// </summary>
		public SPRecordHold()
		{
			Name = new K2Field();
			Description = new K2Field();
			ManagedBy = new K2Field();
			MetaData = new K2Field();
			SiteURL = new K2Field();
			Result = new K2Field();
		}

		/// <summary>
		/// Runs the parameterless constructor first so the fields are set before the parent becomes
		/// the Container.
		/// </summary>
		public SPRecordHold(PersistableContainerObject Parent)
			: this()
		{
			this.Container = Parent;
		}

		#endregion

		#region Load & Save Methods

		/// <summary>
		/// Runs the base load, then replaces only the properties present in the content; any other
		/// property keeps its current value.
		/// </summary>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			if (content.HasProperty(nameof(Name)))
				Name = (K2Field)content.GetPropertyAsPersistableObject(nameof(Name));

			if (content.HasProperty(nameof(Description)))
				Description = (K2Field)content.GetPropertyAsPersistableObject(nameof(Description));

			if (content.HasProperty(nameof(ManagedBy)))
				ManagedBy = (K2Field)content.GetPropertyAsPersistableObject(nameof(ManagedBy));

			if (content.HasProperty(nameof(MetaData)))
				MetaData = (K2Field)content.GetPropertyAsPersistableObject(nameof(MetaData));

			if (content.HasProperty(nameof(SiteURL)))
				SiteURL = (K2Field)content.GetPropertyAsPersistableObject(nameof(SiteURL));

			if (content.HasProperty(nameof(Result)))
				Result = (K2Field)content.GetPropertyAsPersistableObject(nameof(Result));
		}

		/// <summary>
		/// Each value is checked through its backing field, so saving never creates fields, and a
		/// hold whose six fields are all empty adds nothing beyond what the base writes.
		/// </summary>
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			if (!K2Field.IsNullOrEmpty(_name))
				content.SetProperty(nameof(Name), _name);

			if (!K2Field.IsNullOrEmpty(_description))
				content.SetProperty(nameof(Description), _description);

			if (!K2Field.IsNullOrEmpty(_managedBy))
				content.SetProperty(nameof(ManagedBy), _managedBy);

			if (!K2Field.IsNullOrEmpty(_metaData))
				content.SetProperty(nameof(MetaData), _metaData);

			if (!K2Field.IsNullOrEmpty(_siteURL))
				content.SetProperty(nameof(SiteURL), _siteURL);

			if (!K2Field.IsNullOrEmpty(_result))
				content.SetProperty(nameof(Result), _result);
		}

		#endregion

		#region Clone

		/// <summary>
		/// Only non-empty values are cloned onto the copy, and each is cloned separately, so
		/// editing the copy's fields leaves this instance unchanged.
		/// </summary>
		public override T Clone<T>()
		{
			var copy = base.Clone<SPRecordHold>();

			if (!K2Field.IsNullOrEmpty(_name))
				copy.Name = Name.Clone<K2Field>();

			if (!K2Field.IsNullOrEmpty(_description))
				copy.Description = Description.Clone<K2Field>();

			if (!K2Field.IsNullOrEmpty(_managedBy))
				copy.ManagedBy = ManagedBy.Clone<K2Field>();

			if (!K2Field.IsNullOrEmpty(_metaData))
				copy.MetaData = MetaData.Clone<K2Field>();

			if (!K2Field.IsNullOrEmpty(_siteURL))
				copy.SiteURL = SiteURL.Clone<K2Field>();

			if (!K2Field.IsNullOrEmpty(_result))
				copy.Result = Result.Clone<K2Field>();

			return copy as T;
		}

		#endregion

		#region IDispose Methods

		/// <summary>
		/// Clears the six references without calling Dispose on the K2Field values, in either
		/// disposing mode, then hands over to the base class.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			_name = null;
			_description = null;
			_managedBy = null;
			_metaData = null;
			_siteURL = null;
			_result = null;

			base.Dispose(disposing);
		}

		#endregion

		/// <summary>
		/// No child collection is exposed, so the container contract sees nothing to enumerate.
		/// </summary>
		protected override IEnumerable ContainedList
		{
			get { return null; }
		}
	}
}
