using System;
using Microsoft.Build.Evaluation;
using SourceCode.Framework;

namespace SourceCode.ProjectSystem
{
	/// <summary>
	/// Base for the objects of a project that stand for an MSBuild item: the item's type is
	/// <see cref="ItemName"/> and its include is <see cref="ItemInclude"/>. The item is created
	/// in the owning project when the object is added, and kept up to date by
	/// <see cref="UpdateBuildItem"/>.
	/// </summary>
	public abstract class ProjectBuildItem : PersistableContainerObject
	{
		private ProjectItem _buildItem;
		private string _itemName;
		private string _itemInclude;

		protected ProjectBuildItem()
			: base()
		{ }

		/// <summary>
		/// Creates the object for an item already in an MSBuild project and fills it from the
		/// item; the object starts unmodified.
		/// </summary>
		protected ProjectBuildItem(ProjectItem buildItem)
			: this()
		{
			if (buildItem == null)
				throw new ArgumentNullException("buildItem", Resources.ErrorBuildItemCannotBeNull);

			_buildItem = buildItem;
			this.ItemName = buildItem.ItemType;
			this.ItemInclude = buildItem.EvaluatedInclude;
			this.OnPopulateFromBuildItem();
			this.SetModified(false);
		}

		/// <summary>
		/// Gets the MSBuild item this object stands for; null until the item is created.
		/// </summary>
		public ProjectItem BuildItem
		{
			get { return _buildItem; }
			set { _buildItem = value; }
		}

		/// <summary>
		/// Gets or sets the MSBuild item type.
		/// </summary>
		protected internal virtual string ItemName
		{
			get { return _itemName; }
			set { _itemName = value; }
		}

		/// <summary>
		/// Gets or sets the MSBuild item include.
		/// </summary>
		protected internal virtual string ItemInclude
		{
			get { return _itemInclude; }
			set { _itemInclude = value; }
		}

		/// <summary>
		/// Gets the nearest project that holds this object (a project is not its own).
		/// </summary>
		public BuildProject Project
		{
			get { return this.Container != null ? this.Container.FindContainerOfType<BuildProject>() : null; }
		}

		/// <summary>
		/// Gets the object that holds this one directly.
		/// </summary>
		public PersistableContainerObject Parent
		{
			get { return this.Container; }
		}

		protected virtual void OnPopulateFromBuildItem()
		{
		}

		internal bool CanCreateBuildItem()
		{
			return this.OnCanCreateBuildItem();
		}

		/// <summary>
		/// An item can be created when the project holds no item of the same type and include.
		/// </summary>
		protected virtual bool OnCanCreateBuildItem()
		{
			return this.Project != null && !this.Project.ItemExistsInMSBuild(this.ItemName, this.ItemInclude);
		}

		internal void CreateBuildItem()
		{
			_buildItem = this.Project.AddMSBuildItem(this.ItemName, this.ItemInclude);
		}

		public void ResolveBuildItem()
		{
			this.OnResolveBuildItem();
		}

		protected virtual void OnResolveBuildItem()
		{
		}

		/// <summary>
		/// Writes this object's state to its MSBuild item. Nothing is written while there is no
		/// item, or when the project does not own its MSBuild project.
		/// </summary>
		protected internal void UpdateBuildItem()
		{
			if (_buildItem == null || (this.Project != null && !this.Project.IsOwnerOfMSBuildProject))
				return;

			this.OnUpdateBuildItem();
		}

		protected virtual void OnUpdateBuildItem()
		{
			if (!String.IsNullOrEmpty(this.ItemName) && _buildItem.ItemType != this.ItemName)
				_buildItem.ItemType = this.ItemName;

			if (!String.IsNullOrEmpty(this.ItemInclude) && _buildItem.UnevaluatedInclude != this.ItemInclude)
				_buildItem.UnevaluatedInclude = this.ItemInclude;
		}

		internal void BuildItemLoaded()
		{
			this.OnBuildItemLoaded();
		}

		protected virtual void OnBuildItemLoaded()
		{
		}

		/// <summary>
		/// Called when the folder this object lives in has changed.
		/// </summary>
		internal virtual void LocationChanged()
		{
		}

		protected internal override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			if (!String.IsNullOrEmpty(_itemName))
				content.SetProperty("ItemName", _itemName);
			if (!String.IsNullOrEmpty(_itemInclude))
				content.SetProperty("ItemInclude", _itemInclude);
		}

		protected internal override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			if (content.HasProperty("ItemName"))
				_itemName = content.GetPropertyAsString("ItemName");
			if (content.HasProperty("ItemInclude"))
				_itemInclude = content.GetPropertyAsString("ItemInclude");
		}

		public override T Clone<T>()
		{
			ProjectBuildItem clone = base.Clone<ProjectBuildItem>();
			clone._itemName = _itemName;
			clone._itemInclude = _itemInclude;

			return clone as T;
		}

		protected override void Dispose(bool disposing)
		{
			_buildItem = null;

			base.Dispose(disposing);
		}
	}
}
