// Stand-in for the function field part of SourceCode.Workflow.Functions.Design, which no part holds:
// a field part that names the function it calls, resolved at run time by the function resolver.
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Functions.Design
{
	public class FunctionFieldPart : K2FieldPart
	{
		private string _name;

		/// <summary>
		/// The name of the function.
		/// </summary>
		public string Name
		{
			get { return _name; }
			set { OnNotifyPropertyChanged("Name", ref _name, value); }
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

		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);
			if (_name != null)
				content.SetProperty("Name", _name);
		}

		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);
			if (content.HasProperty("Name"))
				_name = content.GetPropertyAsString("Name");
		}
	}
}
