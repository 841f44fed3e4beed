/*
 * Field part naming an object property together with the ID of the instance it belongs to; the
 * constructor passes an empty ID and a null display name. Save, load and clone extend the base
 * with the instance ID, which is written only when it is not empty.
 */
using System;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.Forms.FieldParts
{
	public class ObjectPropertyPart : FieldPartBase
	{
		private Guid _instanceId;
		private string _fieldText;

		public ObjectPropertyPart(string propertyName, Guid instanceId)
			:
				base(propertyName, null, System.Guid.Empty)
		{
			_instanceId = instanceId;
		}

		public ObjectPropertyPart()
		{
		}

		public Guid InstanceID
		{
			get { return _instanceId; }
			set { base.OnNotifyPropertyChanged("InstanceID", ref _instanceId, value); }
		}

		/// <summary>
		/// Cached on first read as the property name; while the name is null or empty it is rebuilt
		/// on every read.
		/// </summary>
		public override string Text
		{
			get
			{
				if (string.IsNullOrEmpty(_fieldText))
					_fieldText = string.Format("{0}", Name);
				return _fieldText;
			}
		}

		public override T Clone<T>()
		{
			ObjectPropertyPart baseClone = base.Clone<ObjectPropertyPart>();
			baseClone.InstanceID = _instanceId;
			return baseClone as T;
		}

		protected override void OnLoad(ISerializationInfo serializationInfo)
		{
			base.OnLoad(serializationInfo);
			if (serializationInfo.HasProperty("InstanceID"))
				InstanceID = serializationInfo.GetPropertyAsGuid("InstanceID");
		}

		protected override void OnSave(ISerializationInfo serializationInfo)
		{
			base.OnSave(serializationInfo);
			if (_instanceId != Guid.Empty)
				serializationInfo.SetProperty("InstanceID", _instanceId);
		}
	}
}
