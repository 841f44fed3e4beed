/*
 * Stores the configured desired port in a named output variable and skips the work when that
 * variable already exists. Populate must run first, because it loads the tokens from the target
 * and puts brackets around the variable name that Check and Execute then use.
 */
using System;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.VariableStore;

namespace SourceCode.Install.Package.Actions.IO
{
	public class DiscoverPort : AnalyzableAction
	{
		public readonly Tokens Input = new Tokens();

		/// <summary>Set of targets that apply to this task.</summary>
		public override TargetParameterCollection TargetParameters => Input.TargetParameters;

		public class Tokens : TokenPayload
		{
			/// <summary>Desired HTTP Port</summary>
			[InputParameter("DesiredPort")]
			public Int32 DesiredPort
			{
				get;
				set;
			}

			[InputParameter("OutputVariable"), Required]
			public String OutputVariable
			{
				get;
				set;
			}

			[InputParameter("SearchCutOff"), Default(500)]
			public Int32 SearchCutOff
			{
				get;
				set;
			}

			[InputParameter("SearchIncrement"), Default(5)]
			public Int32 SearchIncrement
			{
				get;
				set;
			}
		}

		/// <summary>Checks if the given output variable has a value</summary>
		public override Boolean Check()
		{
			// Execution is needed only while the bracketed output variable is missing from the
			// store.
			Boolean requiresExecution = !Store.VariableExists(Input.OutputVariable);
			if(!requiresExecution)
			{
				Log.Write($"Output variable [{Input.OutputVariable}] already set, skipping execution");
			}

			return requiresExecution;
		}

		/// <summary>Executes the task.</summary>
		/// <returns><c>true</c>, if execute was successful, otherwise <c>false</c>.</returns>
		public override Boolean Execute()
		{
			var chosenPort = Input.DesiredPort;
			Log.Write($"Using port: '{chosenPort}', set variable.");
			// For example, a DesiredPort of 8080 is stored as the text "8080" under the bracketed
			// variable name.
			Store.SetVariable(Input.OutputVariable, chosenPort.ToString(), VariableType.CleanText);

			return true;
		}

		public override Boolean Populate(Target target)
		{
			Boolean result = Input.Load(target);
			if(result)
			{
				// The name is wrapped in brackets, so an OutputVariable of HttpPort becomes
				// [HttpPort], the form used for every later store lookup.
				Input.OutputVariable = $"[{Input.OutputVariable}]";
			}

			return result;
		}
	}
}
