/*
 * Represents a control as a field part, adding the owning container's name and ID, an instance ID
 * and a view flag to the base name, display name and ID. The five-argument constructor sets the
 * view flag; the four-argument one leaves it false. Clone, OnLoad and OnSave each run the base
 * logic first and then copy, read or write the four extra values under their own keys, so a new
 * field must be added to all three.
 */
using System;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.Forms.FieldParts
{
	public class ControlPart : FieldPartBase
	{
		private Guid _containerId;
		private string _containerName;
		private Guid _instanceId;
		private bool _isViewControl;

		private string _controlText;

		/// <summary>
		/// Chains to the four-argument constructor, so container and control values are in place
		/// before the instance ID and view flag are set.
		/// </summary>
		public ControlPart(string containerName, Guid containerId, string controlName, Guid controlId, Guid instanceId)
			: this(containerName, containerId, controlName, controlId)
		{
			_instanceId = instanceId;
			_isViewControl = true;
		}

		/// <summary>
		/// Passes null as the display name; Text below builds its own label instead of using
		/// DisplayName.
		/// </summary>
		public ControlPart(string containerName, Guid containerId, string controlName, Guid controlId)
			:
			base(controlName, null, controlId)
		{
			_containerId = containerId;
			_containerName = containerName;
		}

		public ControlPart()
		{
		}

		public bool IsViewControl
		{
			get { return _isViewControl; }
			set { base.OnNotifyPropertyChanged("IsViewControl", ref _isViewControl, value); }
		}
		public Guid ContainerID
		{
			get { return _containerId; }
			set { base.OnNotifyPropertyChanged("ContainerID", ref _containerId, value); }
		}
		private string ContainerName
		{
			get { return _containerName; }
			set { base.OnNotifyPropertyChanged("ContainerName", ref _containerName, value); }
		}
		public Guid InstanceID
        {
			get { return _instanceId; }
			set { base.OnNotifyPropertyChanged("InstanceID", ref _instanceId, value); }
		}

		/// <summary>
		/// Built on first read and cached: container "Orders" with control "Save" gives "Orders -
		/// Save". The cache is refilled only while empty, so later changes to either name do not
		/// show.
		/// </summary>
		public override string Text
		{
			get
			{
				if (string.IsNullOrEmpty(_controlText))
					_controlText = string.Format("{0} - {1}", _containerName, Name);

				return _controlText;
			}
		}

		public override T Clone<T>()
		{
			ControlPart baseClone = base.Clone<ControlPart>();
			baseClone.ContainerName = _containerName;
			baseClone.ContainerID = _containerId;
			baseClone.IsViewControl = _isViewControl;
			baseClone.InstanceID = _instanceId;

			return baseClone as T;
		}

		protected override void OnLoad(ISerializationInfo serializationInfo)
		{
			base.OnLoad(serializationInfo);
			if (serializationInfo.HasProperty("ContainerName"))
				ContainerName = serializationInfo.GetPropertyAsString("ContainerName");
			if (serializationInfo.HasProperty("ContainerID"))
				ContainerID = serializationInfo.GetPropertyAsGuid("ContainerID");
			if (serializationInfo.HasProperty("IsViewControl"))
				IsViewControl = serializationInfo.GetPropertyAsBoolean("IsViewControl");
			if (serializationInfo.HasProperty("InstanceID"))
                InstanceID = serializationInfo.GetPropertyAsGuid("InstanceID");
		}

		protected override void OnSave(ISerializationInfo serializationInfo)
		{
			base.OnSave(serializationInfo);
			// Default values are not written, and OnLoad leaves a field at its default when its
			// key is missing.
			if (!string.IsNullOrEmpty(_containerName))
				serializationInfo.SetProperty("ContainerName", ContainerName);
			if (_containerId != Guid.Empty)
				serializationInfo.SetProperty("ContainerID", ContainerID);
			if (_isViewControl)
				serializationInfo.SetProperty("IsViewControl", IsViewControl);
			if (_instanceId != Guid.Empty)
				serializationInfo.SetProperty("InstanceID", InstanceID);
		}
	}
}
