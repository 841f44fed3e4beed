/*
 * Pairs a source K2Field with a target K2Field for action mappings and for view parameters and
 * results. Each side is saved and loaded only when set, and Clone copies both sides deeply.
 * WriteMapping renders the pair as one Mapping element, using the field-part writers in
 * Extensions.
 */
namespace SourceCode.Workflow.Design.Forms
{
	using System.Collections;
	using System.Xml;

	using SourceCode.Workflow.Authoring;
	using SourceCode.Workflow.Design.Forms.FieldParts;

	using SourceCode.Forms.Authoring.Eventing;
	using SourceCode.Framework;

	/// <summary>
	/// Mapping used for parameters and results.
	/// </summary>
	public class WorkflowMapping : PersistableContainerObject
	{
		private K2Field _source;
		private K2Field _target;

		public K2Field Source
		{
			get
			{
				return _source;
			}
			set
			{
				OnNotifyPropertyChanged("Source", ref _source, value);
			}
		}

		public K2Field Target
		{
			get
			{
				return _target;
			}
			set
			{
				OnNotifyPropertyChanged("Target", ref _target, value);
			}
		}

		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			if (null != _source)
			{
				content.SetProperty("Source", Source);
			}
			if (null != _target)
			{
				content.SetProperty("Target", Target);
			}
		}

		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			if (content.HasProperty("Source"))
			{
				Source = (K2Field)content.GetPropertyAsPersistableObject("Source");
			}
			if (content.HasProperty("Target"))
			{
				Target = (K2Field)content.GetPropertyAsPersistableObject("Target");
			}
		}

		public override T Clone<T>()
		{
			WorkflowMapping clonedMap = base.Clone<WorkflowMapping>();

			// Either field may be null if it was never set.
			clonedMap.Source = this._source != null ? this._source.Clone<K2Field>() : null;
			clonedMap.Target = this._target != null ? this._target.Clone<K2Field>() : null;

			return clonedMap as T;
		}

		internal virtual void WriteMapping(XmlWriter writer)
		{
			writer.WriteStartElement("Mapping");
			// Target attributes are written only when the target has exactly one part. The source
			// is always written after them, so both Source and Target must be set before this is
			// called.
			if (_target.Parts.Count == 1)
			{
				_target.Parts[0].WriteAttributes(writer, true);
			}
			_source.WriteSourceValue(writer);
			writer.WriteEndElement();
		}

		protected override IEnumerable ContainedList
		{
			get
			{
				// Only a WorkflowAction container yields a sibling list, namely its Mappings; any
				// other container, or none, gives null.
				if (this.Container != null && this.Container is WorkflowAction)
				{
					WorkflowAction action = this.Container as WorkflowAction;
					if (action != null)
					{
						return action.Mappings;
					}
				}
				return null;
			}
		}
	}
}
