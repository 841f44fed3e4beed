/*
 * Field part that carries one Data string alongside the base values, saving it under "Data" only
 * when non-empty, reading it back when present and copying it on clone.
 */
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.Forms.FieldParts
{
	public sealed class GenericMappingPart : FieldPartBase
	{
		private string _data;

		public GenericMappingPart()
		{
		}

		protected override void OnSave(ISerializationInfo serializationInfo)
		{
			base.OnSave(serializationInfo);
			if (!string.IsNullOrEmpty(_data))
				serializationInfo.SetProperty("Data", _data);
		}

		protected override void OnLoad(ISerializationInfo serializationInfo)
		{
			base.OnLoad(serializationInfo);
			if (serializationInfo.HasProperty("Data"))
				Data = serializationInfo.GetPropertyAsString("Data");
		}

		public override T Clone<T>()
		{
			GenericMappingPart baseClone = base.Clone<GenericMappingPart>();
			baseClone.Data = Data;
			return baseClone as T;
		}

		/// <summary>
		/// Setter raises a change notification, which both clone and load go through.
		/// </summary>
		public string Data
		{
			get { return _data; }
			set { base.OnNotifyPropertyChanged("Data", ref _data, value); }
		}
	}
}
