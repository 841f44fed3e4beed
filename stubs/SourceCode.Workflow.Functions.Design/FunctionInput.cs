// Stand-in for the function input of SourceCode.Workflow.Functions.Design, which no part holds:
// one named, typed input of a function field part, whose value is a field.
using System;
using System.Collections;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Functions.Design
{
	public class FunctionInput : PersistableContainerObject
	{
		private K2Field _value;

		public string Name { get; set; }

		public string Description { get; set; }

		public Type Type { get; set; }

		public bool Optional { get; set; }

		public K2Field Value
		{
			get { return _value; }
			set { OnNotifyPropertyChanged("Value", ref _value, value); }
		}

		protected override IEnumerable ContainedList
		{
			get { return Container is FunctionFieldPart ? ((FunctionFieldPart)Container).Inputs : null; }
		}

		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);
			if (Name != null)
				content.SetProperty("Name", Name);
			if (Description != null)
				content.SetProperty("Description", Description);
			if (Type != null)
				content.SetProperty("Type", Type.AssemblyQualifiedName);
			content.SetProperty("Optional", Optional);
			if (_value != null)
				content.SetProperty("Value", _value);
		}

		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);
			if (content.HasProperty("Name"))
				Name = content.GetPropertyAsString("Name");
			if (content.HasProperty("Description"))
				Description = content.GetPropertyAsString("Description");
			if (content.HasProperty("Type"))
				Type = Type.GetType(content.GetPropertyAsString("Type"));
			Optional = content.GetPropertyAsBoolean("Optional");
			if (content.HasProperty("Value"))
				Value = (K2Field)content.GetPropertyAsPersistableObject("Value");
		}
	}
}
