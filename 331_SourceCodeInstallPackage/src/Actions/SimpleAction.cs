using System;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;

namespace SourceCode.Install.Package.Actions
{
	/// <summary>
	/// An action that loads its inputs from the target (Populate), checks that there is work to
	/// do (Check) and then runs (Execute); a failed load or an exception fails the target.
	/// </summary>
	public abstract class SimpleAction : ActionBase
	{
		public abstract bool Execute();

		public abstract bool Populate(Target target);

		/// <summary>
		/// False when there is nothing to do: the action is then skipped and the target succeeds.
		/// </summary>
		public virtual bool Check()
		{
			return true;
		}

		public override bool Execute(Target target)
		{
			if (target.Action == null)
			{
				target.Action = this;
			}

			Log.WriteIndent($"Start action: {this}: {target.ID}");
			var success = false;
			try
			{
				if (!Populate(target))
				{
					Log.WriteError("Population of variables failed");
				}
				else if (Check())
				{
					success = Execute();
				}
				else
				{
					Log.Write("Check returned false, skipping action.");
					success = true;
				}
			}
			catch (Exception ex)
			{
				Log.WriteError($"Error while running action: {ex}");
			}
			Log.WriteUnindent($"End action: {this}: {target.ID}, result: {success}");
			return LogWarningsErrors(success, target);
		}
	}
}
