/*
 * Base for database actions: parameters come from the SQL token set, Populate fills those tokens
 * from the target, and Check always passes, leaving Execute to subclasses.
 */
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Actions.Database;
using SourceCode.Install.Package.Targets;

namespace SourceCode.Install.Package.Actions
{
	public abstract class SimpleDatabaseAction : AnalyzableAction
	{
		public override TargetParameterCollection TargetParameters => this.InputTokens.TargetParameters;

		public readonly Tokens InputTokens = new Tokens();

		public class Tokens : SqlTokenPayload { }

		public override bool Check()
		{
			return true;
		}

		public override bool Populate(Target target)
		{
			return this.InputTokens.Load(target);
		}
	}
}
