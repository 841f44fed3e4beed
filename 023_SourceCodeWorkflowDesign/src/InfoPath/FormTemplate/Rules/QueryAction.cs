using System;
using System.Xml;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.DataConnections;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Resources;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Validation;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Rules {
	/// <summary>
	/// A query action returns the data defined in the secondary data source using queries defined through the data connections.
	/// </summary>
	/// <remarks>
	/// A rule is made up of one or more actions. The condition for the rule determines whether the action is taken.
	/// Each secondary data source can contain multiple queries that can be used to populate it.
	/// The secondary data source can contain queries from multiple types of data connections (database connections, web services, or a SharePoint form library).
	/// </remarks>
	public class QueryAction : RuleAction {
		DataObject _adapter;
		bool _dependantDataConnectionIsMissing;
		string _missingAdapterReference;

		/// <summary>
		/// Initializes a new instance of the <see cref="QueryAction"/> class.
		/// </summary>
		/// <param name="adapter">The adapter.</param>
		public QueryAction(DataObject adapter) {
			// A null adapter is not an error here: it marks the action as referencing a missing
			// data source and keeps it invalid instead of failing the load.
			try {
				ValidateArgument("IsNotNull", "adapter", adapter);
			}
			catch(ArgumentException) {
				_dependantDataConnectionIsMissing = true;
				InvalidMessage = Resource.errorInfoPathQueryRuleReferencesMissingDataSource;
			}

			// The parent check only runs for a real adapter, since it dereferences the value.
			if(!_dependantDataConnectionIsMissing) {
				ValidateArgument("AdapterNoParent", "adapter", adapter);
				_adapter = adapter;
			}
		}

		#region Public Properties

		/// <summary>
		/// Gets or sets the adapter used to carry out the query.
		/// </summary>
		/// <value>The adapter</value>
		public DataObject Adapter {
			get {
				return _adapter;
			}
			set {
				// Compared before the null check; the static Equals also handles an action
				// built without an adapter.
				if(object.Equals(_adapter, value))
					return;

				ValidateArgument(ValidateThat.IsNotNull, "Adapter", value);
				// Passes the adapter itself to the parent check, like SubmitAction.
				ValidateArgument("AdapterNoParent", "Adapter", value);

				PropertyEventArgs e = new PropertyEventArgs("Adapter", _adapter, value);
				OnPropertyChanging(e);

				_adapter = value;
				_dependantDataConnectionIsMissing = false;
			}
		}

		/// <summary>
		/// Gets a value indicating whether [dependant data connection is missing].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [dependant data connection is missing] value;
		/// 	<c>false</c> otherwise.
		/// </value>
		public bool DependantDataConnectionIsMissing {
			get {
				return _dependantDataConnectionIsMissing;
			}
		}

		/// <summary>
		/// Gets a value that indicates whether this object is valid.
		/// </summary>
		/// <value></value>
		public override bool IsValid {
			get {
				// An action with a missing data connection is invalid even if the base reports it
				// valid.
				return base.IsValid && !_dependantDataConnectionIsMissing;
			}
		}

		/// <summary>
		/// Gets the missing adapter reference.
		/// </summary>
		public string MissingAdapterReference {
			get {
				return _missingAdapterReference;
			}
		}

		#endregion
		#region Internal Methods
		/// <summary>
		/// Get an instance of this class.
		/// </summary>
		/// <param name="node">node to get the class data from</param>
		/// <param name="dataObjects">data objects containing potential data adapters</param>
		/// <returns></returns>
		internal static  QueryAction GetQueryAction(XmlNode node, DataObjectCollection dataObjects) {

			// Looks up the adapter by the node's adapter attribute; an unmatched name gives a null
			// adapter and so a missing-connection action.
			QueryAction queryAction = new QueryAction(dataObjects[node.Attributes["adapter"].Value]);

			if(queryAction.DependantDataConnectionIsMissing) {
				// Keeps the unresolved adapter name so the missing reference can be reported.
				queryAction._missingAdapterReference = node.Attributes["adapter"].Value;
			}

			return queryAction;
		}

		#endregion
		#region Overriden Methods

		protected override void Dispose(bool disposing) {

			_adapter = null;
			_missingAdapterReference = null;

			base.Dispose(disposing);
		}
		#endregion
	}
}
