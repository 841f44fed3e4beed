// Stand-in for the function field part of SourceCode.Workflow.Functions.Design, which no part holds:
// a field part that names the function it calls, resolved at run time by the function resolver.
using System;
using System.Text;
using System.Xml;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Functions.Design
{
	public class FunctionFieldPart : K2FieldPart
	{
		private string _name;
		private FunctionInputCollection _inputs;

		/// <summary>
		/// The name of the function.
		/// </summary>
		public string Name
		{
			get { return _name; }
			set { OnNotifyPropertyChanged("Name", ref _name, value); }
		}

		public string MethodDescription { get; set; }

		/// <summary>
		/// The name shown for the function in place of its own.
		/// </summary>
		public string CustomName { get; set; }

		/// <summary>
		/// The wizard that configured the function.
		/// </summary>
		public WizardDefinition WizardDefinition { get; set; }

		/// <summary>
		/// The function's type, assembly and method: "Namespace.Type, Assembly|Method".
		/// </summary>
		public string MethodPath { get; set; }

		public Type ReturnType { get; set; }

		public FunctionInputCollection Inputs
		{
			get
			{
				if (_inputs == null)
					_inputs = new FunctionInputCollection(this);
				return _inputs;
			}
		}

		public override string Description
		{
			get { return _name ?? string.Empty; }
		}

		protected override string ResolverId
		{
			// The function resolver's id (ResolverConstants.FunctionFieldPartResolverGUID).
			get { return "22d1b47c-1d4a-4a8f-9f7e-3cb991e144c6"; }
		}

		/// <summary>
		/// The call as the function resolver reads it: the method path, the value and return types,
		/// and each input with its field's part data.
		/// </summary>
		public override string OnGetGetRuntimeData()
		{
			StringBuilder buffer = new StringBuilder();
			using (XmlWriter writer = XmlWriter.Create(buffer, new XmlWriterSettings { OmitXmlDeclaration = true }))
			{
				writer.WriteStartElement("Parts");
				writer.WriteElementString("MethodPath", MethodPath);
				writer.WriteElementString("ValueType", (ValueType ?? typeof(string)).AssemblyQualifiedName);
				writer.WriteElementString("ReturnType", (ReturnType ?? typeof(string)).AssemblyQualifiedName);
				writer.WriteStartElement("Inputs");
				foreach (FunctionInput input in Inputs)
				{
					writer.WriteStartElement("Input");
					writer.WriteElementString("Name", input.Name);
					writer.WriteElementString("Type", (input.Type ?? typeof(string)).AssemblyQualifiedName);
					StringBuilder value = new StringBuilder("<Value>");
					if (input.Value != null)
						foreach (K2FieldPart part in input.Value.Parts)
							value.Append("<PartData>").Append(System.Security.SecurityElement.Escape(part.GetGetRuntimeData())).Append("</PartData>");
					writer.WriteElementString("Value", value.Append("</Value>").ToString());
					writer.WriteElementString("Optional", input.Optional.ToString());
					writer.WriteElementString("Deferred", bool.FalseString);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
			return buffer.ToString();
		}

		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);
			if (_name != null)
				content.SetProperty("Name", _name);
			if (MethodDescription != null)
				content.SetProperty("MethodDescription", MethodDescription);
			if (MethodPath != null)
				content.SetProperty("MethodPath", MethodPath);
			if (ReturnType != null)
				content.SetProperty("ReturnType", ReturnType.AssemblyQualifiedName);
			if (_inputs != null && _inputs.Count > 0)
				content.SetListProperty("Inputs", _inputs);
		}

		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);
			if (content.HasProperty("Name"))
				_name = content.GetPropertyAsString("Name");
			if (content.HasProperty("MethodDescription"))
				MethodDescription = content.GetPropertyAsString("MethodDescription");
			if (content.HasProperty("MethodPath"))
				MethodPath = content.GetPropertyAsString("MethodPath");
			if (content.HasProperty("ReturnType"))
				ReturnType = Type.GetType(content.GetPropertyAsString("ReturnType"));
			if (content.HasProperty("Inputs"))
				content.GetListProperty("Inputs", Inputs);
		}
	}
}
