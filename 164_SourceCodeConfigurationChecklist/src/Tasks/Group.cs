using System.Xml;
using SourceCode.Configuration.Checklist.Model;
using SourceCode.Configuration.Checklist.Properties;
using SourceCode.Configuration.Checklist.Resolvers;
using SourceCode.Configuration.Checklist.View;

namespace SourceCode.Configuration.Checklist.Tasks
{
	/// <summary>
	/// A DataGroup that contains its own sub tasks. Groups are used to give context and
	/// structure to specific sets of tasks.
	/// </summary>
	/// <seealso cref="SourceCode.Configuration.Checklist.Model.Task" />
	public class Group : Task
	{
		/// <summary>
		/// Resolved display text for the group header, falling back to the generic group name.
		/// </summary>
		private Resolver _text;

		/// <summary>
		/// Called when validating the instance. Validation should occur inside this method.
		/// </summary>
		protected override void OnValidate() => new GroupResult(this);

		/// <summary>
		/// Called when repairing the instance.
		/// </summary>
		protected override void OnRepair() => new GroupResult(this);
        
		/// <summary>
		/// Called when loading the instance from xml. The resolvers should be loaded here.
		/// </summary>
		/// <param name="element">The element.</param>
		/// <param name="mgr">The xml namespace manager.</param>
		protected override void OnLoad(XmlElement element
		                             , XmlNamespaceManager mgr)
		{
			base.OnLoad(element, mgr);
			_text = new Resolver(element.SelectSingleNode("@name") as XmlAttribute, Resources.GroupTask);
		}

		/// <summary>
		/// Result class for <see cref="Group"/> tasks
		/// </summary>
		/// <seealso cref="SourceCode.Configuration.Checklist.Model.Result" />
		private class GroupResult : Result
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="GroupResult"/> class.
			/// </summary>
			/// <param name="parent">The parent.</param>
			public GroupResult(Task parent) 
				: base(parent, true) => Initialize();

			/// <summary>
			/// Method called to generate the view.
			/// </summary>
			/// <param name="view">The view.</param>
			public override void GenerateView(IDataView view)
			{
				base.GenerateView(view);
				// The explicit string cast relies on the resolver's string conversion.
				view.CreateText((string) ((Group) Parent)._text);
			}
		}
	}
}
