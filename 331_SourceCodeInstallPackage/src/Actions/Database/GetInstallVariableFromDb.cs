/*
 * Reads one install variable's value from the database and saves it in the variable store as a
 * Default variable under the same bracketed name. Execute always returns true.
 */
#region

using System.Data.SqlClient;

using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Security;
using SourceCode.Install.SQL;
using SourceCode.Install.VariableStore;

using Target = SourceCode.Install.Package.Targets.Target;
using DataRow = System.Data.DataRow;
#endregion

namespace SourceCode.Install.Package.Actions.Database
{
	public class GetInstallVariableFromDb : SimpleAction
	{
		public readonly Tokens InputTokens = new Tokens();

		public override TargetParameterCollection TargetParameters => InputTokens.TargetParameters;

		public override bool Execute()
		{
			Log.WriteIndent("Start.");
			// The name is wrapped in square brackets for both the database lookup and the store
			// key, e.g. "Foo" becomes "[Foo]".
			var variable = $"[{InputTokens.VariableName}]";
			var varValue = VariableHelper.GetVariableFromDb(variable, InputTokens.ConnectionString);
			Store.SetVariable(variable, varValue, VariableType.Default);
			Log.WriteUnindent("Done.");
			return true;
		}

		public override bool Populate(Target target) => InputTokens.Load(target);

		public class Tokens : SqlTokenPayload
		{
			[InputParameter("VariableName")]
			[Required]
			public string VariableName { get; set; }
		}

	}
}
