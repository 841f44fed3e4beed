using System;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design
{
	/// <summary>
	/// Persistable event layout data item
	/// </summary>
	public class ProcessViewEventLayoutData : PersistableContainerObject
	{
		/// <summary>
		/// Layout state kept per event in an activity: an optional custom icon and the name that
		/// links it to its event.
		/// </summary>
		bool _isCustomIconXAML;
		bool _hasCustomIcon;
		string _icon;
		string _name;

		/// <summary>
		/// Constructor.
		/// </summary>
		public ProcessViewEventLayoutData()
		{
		}

		internal ProcessViewEventLayoutData(SourceCode.Workflow.Authoring.Event event_) : this()
		{
			// The name is the event Guid in braces, which is how the entry finds its event again.
			this.Name = event_.Guid.ToString("B");

			// A newly created entry does not count as an unsaved change.
			this.SetModified(false);
		}

		/// <summary>
		/// On Load
		/// </summary>
		/// <param name="content">Element to load.</param>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			// Each property is optional, so older saved data that lacks one loads with its
			// default.
			if (content.HasProperty("Name"))
			{
				Name = content.GetPropertyAsString("Name");
			}

			if (content.HasProperty("HasCustomIcon"))
			{
				HasCustomIcon = content.GetPropertyAsBoolean("HasCustomIcon");
			}

			if (content.HasProperty("IsCustomIconXAML"))
			{
				IsCustomIconXAML = content.GetPropertyAsBoolean("IsCustomIconXAML");
			}

			if (content.HasProperty("Icon"))
			{
				Icon = content.GetPropertyAsString("Icon");
			}
		}

		/// <summary>
		/// On Save
		/// </summary>
		/// <param name="content">Element to save to.</param>
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			// Only non-default values are saved; the Icon is saved only together with
			// HasCustomIcon, so an icon without that flag is lost on save.
			if (!string.IsNullOrEmpty(Name))
			{
				content.SetProperty("Name", Name);
			}

			if (IsCustomIconXAML)
			{
				content.SetProperty("IsCustomIconXAML", IsCustomIconXAML);
			}

			if (HasCustomIcon)
			{
				content.SetProperty("HasCustomIcon", HasCustomIcon);
				content.SetProperty("Icon", Icon);
			}
		}

		/// <summary>
		/// Clones for current item.
		/// Needed for copy/paste operation
		/// </summary>
		/// <typeparam name="T">The type of the clone.</typeparam>
		/// <returns>Returns the cloned object.</returns>
		public override T Clone<T>()
		{
			ProcessViewEventLayoutData clone = base.Clone<ProcessViewEventLayoutData>();

			// Name must be a Guid string, or cloning throws.
			Guid oldActivityGuid = new Guid(Name);
			// When the event itself was cloned in the same operation, the copy is pointed at the
			// new event, so pasted layouts stay attached to pasted events.
			if (HasObjectBeenCloned(oldActivityGuid))
			{
				SourceCode.Workflow.Authoring.Event eventItem = GetClonedInstance<SourceCode.Workflow.Authoring.Event>(oldActivityGuid);
				clone.Name = eventItem.Guid.ToString("B");
			}
			else
			{
				clone.Name = Name;
			}

			clone.IsCustomIconXAML = IsCustomIconXAML;
			clone.HasCustomIcon = HasCustomIcon;
			if (HasCustomIcon)
			{
				clone.Icon = Icon;
			}
			return clone as T;
		}

		/// <summary>
		/// Dispose the object
		/// </summary>
		/// <param name="disposing"><see cref="System.IDisposable.Dispose()"/></param>
		protected override void Dispose(bool disposing)
		{
			if (IsDisposed) { return; }

			_icon = null;
			_name = null;

			base.Dispose(disposing);
		}

		#region Properties
		/// <summary>
		/// Container
		/// </summary>
		/// <value></value>
		protected override System.Collections.IEnumerable ContainedList
		{
			// Siblings are the events of the owning activity's layout; with no owner there is no
			// list.
			get { return ParentContainer != null ? ParentContainer.EventsLayoutData : null; }
		}

		/// <summary>
		/// Flag for determining if custom XAML icon or not
		/// </summary>
		public bool IsCustomIconXAML
		{
			get { return _isCustomIconXAML; }
			set { OnNotifyPropertyChanged("IsCustomIconXAML", ref _isCustomIconXAML, value); }
		}

		/// <summary>
		/// Flag for determining if custom icon or not
		/// </summary>
		public bool HasCustomIcon
		{
			get { return _hasCustomIcon; }
			set { OnNotifyPropertyChanged("HasCustomIcon", ref _hasCustomIcon, value); }
		}

		/// <summary>
		/// Custom icon
		/// </summary>
		public string Icon
		{
			get { return _icon; }
			set { OnNotifyPropertyChanged("Icon", ref _icon, value); }
		}

		/// <summary>
		/// Parent container
		/// </summary>
		internal ProcessViewActivityLayoutData ParentContainer
		{
			get { return (ProcessViewActivityLayoutData)Container; }
			set { Container = value; }
		}

		/// <summary>
		/// Name
		/// </summary>
		public string Name
		{
			get { return _name; }
			set { OnNotifyPropertyChanged("Name", ref _name, value); }
		}
		#endregion
	}
}
