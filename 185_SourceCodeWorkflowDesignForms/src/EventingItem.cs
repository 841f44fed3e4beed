namespace SourceCode.Workflow.Design.Forms
{
	using System;
	using System.Collections;
	using System.Xml;

	using SourceCode.Framework;

	/// <summary>
	/// The eventing item represents a single eventing item for a workflow rule.
	/// </summary>
	/// <remarks>The rule specifies sections that are eventing; this is a single
	/// eventing 'cause' (i.e. view) for that section.</remarks>
	public class EventingItem : PersistableContainerObject
	{
		private Guid _id;
		private bool _isEnabled;

		/// <summary>
		/// The ID contained in the item.
		/// </summary>
		public Guid ID
		{
			get
			{
				return _id;
			}
			set
			{
				OnNotifyPropertyChanged("ID", ref _id, value);
			}
		}

		/// <summary>
		/// The IsEnabled contained in the item.
		/// </summary>
		public bool IsEnabled
		{
			get
			{
				return _isEnabled;
			}
			set
			{
				OnNotifyPropertyChanged("IsEnabled", ref _isEnabled, value);
			}
		}

		/// <summary>
		/// Called by the framework to allow saving state.
		/// </summary>
		/// <param name="content">The content of the save operation.</param>
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			content.SetProperty("ID", ID);
			content.SetProperty("IsEnabled", IsEnabled);
		}

		/// <summary>
		/// Called by the framework to allow loading state.
		/// </summary>
		/// <param name="content">The content for loading.</param>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			if (content.HasProperty("ID"))
			{
				ID = content.GetPropertyAsGuid("ID");
			}

			if (content.HasProperty("IsEnabled"))
			{
				IsEnabled = content.GetPropertyAsBoolean("IsEnabled");
			}
		}

		/// <summary>
		/// Customised clone.
		/// </summary>
		/// <typeparam name="T">The type specified for the cloned object.</typeparam>
		/// <returns>Returns an instance of the cloned object.</returns>
		public override T Clone<T>()
		{
			// Copies the fields after the base clone. Guid and bool are value types, so the clone
			// shares no state with this item.
			EventingItem clonedItem = base.Clone<EventingItem>();

			clonedItem.ID = this._id;
			clonedItem.IsEnabled = this._isEnabled;

			return clonedItem as T;
		}

		internal void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("Item");

			writer.WriteAttributeString("ID", _id.ToString());
			// Written as "True" or "False" rather than the XmlWriter boolean form, "true" or
			// "false".
			writer.WriteAttributeString("IsEnabled", _isEnabled ? "True" : "False");

			writer.WriteEndElement();
		}

		/// <summary>
		/// Only an item held by a WorkflowRule belongs to a list, the rule's EventingItemOverrides.
		/// Any other container gives null.
		/// </summary>
		protected override IEnumerable ContainedList
		{
			get
			{
				if (this.Container != null && this.Container is WorkflowRule)
				{
					WorkflowRule rule = this.Container as WorkflowRule;
					if (rule != null)
					{
						return rule.EventingItemOverrides;
					}
				}
				return null;
			}
		}
	}
}
