/*
 * Declares every recognised command-line switch as a Command, with its help text, the action it
 * runs and its accepted words. CommandProcessor searches this list to dispatch each parsed
 * argument and walks it in order to print help. GetSynonyms lets CommandProcessor learn the
 * aliases of the execution-mode words. Actions that need input take the text after the colon in
 * "/word:value", which is an empty string when no colon is given.
 */
using System.Collections.Generic;
using System.Linq;
using SourceCode.Install;
using SourceCode.Install.Logging;
using SourceCode.Install.Validation.Validators;

namespace SourceCode.SetupManager
{
    public static class CommandDefinition
	{
		/// <summary>
		/// Returns the other words of the first command that matches the input case-insensitively,
		/// or an empty sequence when nothing matches. For "Update" it returns "update", "upgrade",
		/// "s" and "silent", because the exact-case removal leaves the lower-case "update" in
		/// place.
		/// </summary>
		internal static IEnumerable<string> GetSynonyms(string command)
		{
			// Find returns the first match, so if two commands shared a word, only the earlier one
			// in the list would ever be reached.
			var matchedCommand = CommandDefinition.Commands.Find(c => c.MatchesInput(command));
			return matchedCommand != null ? matchedCommand.GetSynonymns(command) : Enumerable.Empty<string>();
		}

		/// <summary>
		/// List order is the order of the help output and the order in which Find searches. The
		/// install, config and update entries pass a fixed mode name to ProcessExecutionCommand, so
		/// typing "upgrade", "s" or "silent" still passes "update". The attached value for those
		/// three entries is either a file path or a connection string, which
		/// GoIntoModeForGivenCommand tells apart. The list is a public mutable static field, so
		/// anything that adds entries before parsing changes both dispatch and help.
		/// </summary>
		public static List<Command> Commands = new List<Command>()
		{
			new Command("Shows a list of all available commands.", value => CommandProcessor.ShowHelp(), "?", "help"),
			new Command("Allow a second instance of the install to run.", value => CommandProcessor.AllowSecondInstance(), "^"),
			new Command("Launch the configuration analysis tool", value => CommandProcessor.GoIntoAnalysisMode(), "analyze"),
			new Command("Runs the install in UI mode and try to guess every value", value => CommandProcessor.SetAutoMode(), "a", "auto"),
			new Command("Add additional logging and enables debug mode", value => CommandProcessor.SetDebugMode(), "d", "debug"),
			new Command("Allows the install to use the built in SYSTEM account", value => CommandProcessor.AllowSysMode(), "allowsys"),
			new Command("Skip component dependency checks", value => CommandProcessor.DisableDependencyChecks(), "nodependency", "nodepend", "nodep"),
            new Command("Don't stop execution upon a blocking error.", value => CommandProcessor.DisableBreakOnCritical(), "nb", "noblock", "noblocking"),
            new Command("Disables certain validation checks", value => CommandProcessor.DisableValidationChecks(), "noval", "novalidation"),
			new Command("Writes important execution output to the console", value => CommandProcessor.EnableConsoleLogging(), "logtoconsole", "ltc"),
			new Command("Logs to the given location", value => CommandProcessor.ChangeLogFileLocation(value), "loglocation", "ll"),
			new Command("Read install variables from given xml file", value => VariablePopulationHelper.UpdateVariablesFromXmlFile(value), "xml"),
			new Command("Read install variables from given json file", value => VariablePopulationHelper.UpdateVariablesFromJsonFile(value), "json"),
			new Command("Overrides variables with given value", value => VariablePopulationHelper.SetOverrideVariables(value), "overridevar", "var"),
			new Command("Selects only the given components to install", value => CommandProcessor.SelectComponentsFromInput(value), "c", "comp", "components"),
			new Command("Install and loads values from the given connection string", value => VariablePopulationHelper.UpdateVariablesFromConnection(value), "conn", "connection"),
			new Command("Install with a mod or use a prebuilt mod", value => CommandProcessor.ApplyMod(value), "m", "mod"),
			new Command("Generates the system key for this install", value => CommandProcessor.PrintSystemKeyAndExit(value), "systemkey"),
			new Command("Override warnings and continue with the install", value => CommandProcessor.SetIgnoreWarningsAndContinue(), "force"),
			new Command("Spawn the UI and save the values as a variable file", value => CommandProcessor.EnterGenerateSilentConfigFileMode(value), "output"),
			new Command("Recover the last install if possible", value => CommandProcessor.GoIntoRecoveryMode(), "recover"),
            new Command("Install with selected variables and components", value => CommandProcessor.ProcessExecutionCommand("install", value), "install"),
            new Command("Reconfigure with selected variables and components", value => CommandProcessor.ProcessExecutionCommand("config", value), "config"),
            new Command("Update selected variables and components", value => CommandProcessor.ProcessExecutionCommand("update", value), "update", "upgrade", "s", "silent"),
            new Command("Deprecated", value => CommandProcessor.ShowDeprecatedNoUiMessage(), "noui"),
			new Command("Allow the installer to update connection encryption.", value => ConnectionEncryptionValidation.AcceptChange(true), "UpdateConnectionEncryption", "uce"),
        };
	}
}
