/*
 * Turns the program's arguments into settings and a single ExecutionMode. ProcessArgs splits each
 * "/word:value" argument into a dictionary. If any argument names an execution mode, it
 * initialises the packages, then dispatches every pair through the matching Command. Most actions
 * set global flags. The mode-setting actions write the shared _commandExecutionMode, so whichever
 * of them runs last decides the returned mode. Help and system-key actions end the process through
 * Program.Exit.
 */
using SourceCode.Install;
using SourceCode.Install.Licensing;
using SourceCode.Install.Logging;
using SourceCode.Install.Package;
using SourceCode.Install.Package.Components;
using SourceCode.Install.Runtime;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SourceCode.SetupManager
{
    public static class CommandProcessor
    {
        /// <summary>
        /// The names double as command words: Enum.Parse in GoIntoModeForGivenCommand and
        /// GetExecutionCommands both rely on them matching the command text case-insensitively.
        /// </summary>
        public enum ExecutionMode
        {
            Install,
            Config,
            Update,
            Analyze,
            None,
            Recover
        }

        #region Tracking variables

        private static ExecutionMode _commandExecutionMode = ExecutionMode.None;

        /// <summary>
        /// Holds the arguments parsed by the most recent ProcessArgs call; every call replaces it.
        /// </summary>
        private static Dictionary<string, string> _processedCommands = new Dictionary<string, string>();

        #endregion

        #region Public methods

        /// <summary>
        /// "/c:web,db" yields key "c" and value "web,db". Splitting into at most two parts keeps
        /// later colons in the value, so "/conn:a:b" gives value "a:b". An argument with no colon
        /// gets an empty value, not null. The key is lower-cased, so "/C" and "/c" given together
        /// make Dictionary.Add throw ArgumentException for the duplicate key.
        /// </summary>
        public static Dictionary<String, String> GetCommandValuePairsFromArgs(string[] inputArgs)
		{
			Dictionary<string, string> commandPairs = new Dictionary<string, string>();
			foreach (var input in inputArgs)
			{
				// TrimStart removes any mix of leading slashes and dashes, so "--debug", "-debug"
				// and "/debug" all give "debug".
				var strArray = input.TrimStart('/', '-').Split(new[] { ':' }, 2);
				var key = strArray[0].ToLower();
				var value = strArray.Length > 1 ? strArray[1] : string.Empty;

				commandPairs.Add(key, value);
			}
			return commandPairs;
		}

		public static string PrintCommandLineHelp()
		{
			string helpOutput = string.Empty;
			var versionString = Global.GetString("VERSION");
            var separator = Environment.NewLine + Environment.NewLine;

            //Global variables - Version string (e.g. Version: 1.0.0)
            helpOutput += string.Format(Global.GetString("COMMANDLINE_FIRST"), versionString) + separator;

			//Command string (e.g. Usage: setup_manager.exe)
			var cmdLineDescription = GetCommandLineDescription();
			helpOutput += cmdLineDescription + separator;
			return helpOutput;
		}

		private static string GetCommandLineDescription()
		{
			string description = string.Empty;
			foreach (Command command in CommandDefinition.Commands)
			{
				description += command.GetDescription();
				description = description + Environment.NewLine + Environment.NewLine;
			}
			return description;
		}

		/// <summary>
		/// A recoverable state found by Execution takes precedence: the requested install, config
		/// or update mode is replaced by Recover, and its value is ignored.
		/// </summary>
		public static void ProcessExecutionCommand(string command, string value)
		{
			string cause;
			if (Execution.IsRecoverableState(out cause))
			{
				GoIntoRecoveryMode();
			}
			else
			{
				GoIntoModeForGivenCommand(command, value);
			}
		}

		public static ExecutionMode ProcessArgs(string[] inputArgs)
		{
			// Resets the mode, so a call with no mode-setting argument returns None even after an
			// earlier call set one.
			_commandExecutionMode = ExecutionMode.None;
			_processedCommands = GetCommandValuePairsFromArgs(inputArgs);

			// Initialisation happens before any command runs, so /c can only find components that
			// this step has loaded.
			InitializeComponentsIfNeeded(_processedCommands);

			//Parse/process the command line
			foreach (var command in _processedCommands)
			{
				ProcessCommand(command.Key, command.Value);
			}
			return _commandExecutionMode;
		}

		public static void AllowSecondInstance()
		{
			Log.Write("Allow second instance");
			Program.AllowSecondInstance = true;
		}

		public static void AllowSysMode()
		{
			Program.AllowSys = true;
		}

		/// <summary>
		/// An existing file path is loaded as a mod. Any other value is passed to InstallMod.Get.
		/// </summary>
		public static void ApplyMod(string value)
		{
			InstallMod loadMod;
			if (File.Exists(value))
			{
				loadMod = InstallMod.Load(value);
			}
			else
			{
				loadMod = InstallMod.Get(value);
			}

            ComponentManager.ApplyMod(loadMod);
        }

		public static void ChangeLogFileLocation(string value)
		{
			Log.ReInstantiate(new InstallTrace(value));
		}

		public static void DisableDependencyChecks()
		{
			Settings.NoDependency = true;
			Log.Write("***WARNING DEPENDENCY CHECKING HAS BEEN DISABLED***");
		}

		public static void DisableBreakOnCritical()
		{
			SourceCode.Install.Settings.BreakOnCritical = false;
            Log.Write("The installer will not stop when blocking error occurs.");
        }

		public static void DisableValidationChecks()
		{
			Global.SkipValidation = true;
			Log.Write("***WARNING VALIDATION HAS BEEN DISABLED***");
		}

		public static void EnableConsoleLogging()
		{
			Log.LogToConsole = true;
		}

		/// <summary>
		/// An empty value, for example "/output" with no colon, is rejected before the silent-file
		/// globals are set.
		/// </summary>
		public static void EnterGenerateSilentConfigFileMode(string value)
		{
            if (string.IsNullOrEmpty(value))
            {
                throw new Exception("No {filename} specified for the /output command. See /? for more info.");
            }

			//Don't run the install, just spawn the UI and save the file
			Global.GeneratingSilentFile = true;
			Global.SilentConfigFile = value;
		}

		public static void GoIntoAnalysisMode()
		{
			_commandExecutionMode = ExecutionMode.Analyze;
		}

		/// <summary>
		/// The value decides where variables come from. An existing file is read as an old input
		/// file. Any other non-empty text is treated as a connection string. An empty value falls
		/// back to the connection string found on the machine, which can throw if server or web
		/// components are selected.
		/// </summary>
		public static void GoIntoModeForGivenCommand(string command, string value)
		{
			EnableConsoleLogging();
			//Get the Variables for the install

			if (!string.IsNullOrEmpty(value))
			{
				if (File.Exists(value))
				{
					VariablePopulationHelper.GetVariablesFromOldInputFile(value);
				}
				else
				{
					VariablePopulationHelper.GetVariablesFromConnection(value);
				}
			}
			else
			{
				VariablePopulationHelper.GetVariablesFromInstalledConnectionString();
			}

			//Launch the command line flow for the given mode

			// accept the old command name as valid input
			if (command.Equals("upgrade", StringComparison.InvariantCultureIgnoreCase))
			{
				command = "update";
			}

			// Enum.Parse with ignoreCase maps "install" to Install. A word with no matching enum
			// name throws ArgumentException.
			_commandExecutionMode = (ExecutionMode)Enum.Parse(typeof(ExecutionMode), command, true);
		}

		public static void GoIntoRecoveryMode()
		{
			Log.Write("Recover mode.");
			Log.LogToConsole = true;
			_commandExecutionMode = ExecutionMode.Recover;
		}

		/// <summary>
		/// Global.Initialize runs only when some key is an execution command. Because the list
		/// includes lower-case synonyms such as "recover" and "analyze", those switches trigger it
		/// as well.
		/// </summary>
		public static void InitializeComponentsIfNeeded(Dictionary<string, string> commandValuePairs)
		{
			var execCommands = GetExecutionCommands();
			if (commandValuePairs.Keys.Any(command => execCommands.Contains(command, StringComparer.OrdinalIgnoreCase)))
			{
				Log.Write("Execution command found, initialize packages");
				Global.Initialize(new string[0]);
			}
		}

        /// <summary>
        /// Collects each enum name plus the synonyms of its command. Install adds "Install" and
        /// "install". Update adds "Update" plus "update", "upgrade", "s" and "silent". None
        /// contributes only its own name, because no command matches it.
        /// </summary>
        private static List<string> GetExecutionCommands()
		{
			List<string> execCommands = new List<string>();
			var executionmodes = Enum.GetValues(typeof(CommandProcessor.ExecutionMode));
			foreach (ExecutionMode mode in executionmodes)
			{
				var command = mode.ToString();
				execCommands.Add(command);
				execCommands.AddRange(CommandDefinition.GetSynonyms(command));
			}
			return execCommands;
		}

		public static void PrintSystemKeyAndExit(string value)
		{
			Log.Write("Retrieving system key...");
			// Console logging is off while the license folder and warning are resolved, then
			// turned back on so that only the warning and the key reach the console.
			Log.LogToConsole = false;

			var licenseFolderPath = Global.GetLicenseFolderPathFromArgs(value);
			var systemKeyWarning = Global.GetSystemKeyWarning(licenseFolderPath);

			Log.LogToConsole = true;
			//If any messages, print them
			if (!string.IsNullOrEmpty(systemKeyWarning))
			{
				Log.WriteImportant(systemKeyWarning, ConsoleColor.Yellow);
			}

			Log.WriteImportant($"System key: '{new Licensing(licenseFolderPath).MachineKey}'", ConsoleColor.Green);
			//force exit
			Program.Exit(false);
		}

        public static void PrintUnkownOutputMessageAndThrowException(string command)
		{
			string errorMessage = string.Format("\n\n\tUnknown command: {0}\n\n", command);
			// Appends the full original command line, joined by spaces, so the error shows exactly
			// what was passed.
			errorMessage += Environment.GetCommandLineArgs().Aggregate<string>((current, next) => current + " " + next);
			errorMessage += Environment.NewLine + Environment.NewLine + PrintCommandLineHelp();

			throw new Exception($"Invalid arguments specified: {errorMessage}");
		}

		public static void ProcessCommand(string command, string value)
		{
			var commandObj = CommandDefinition.Commands.Find(c => c.MatchesInput(command));
			if (commandObj != null)
			{
				commandObj.Invoke(value);
			}
			else
			{
				PrintUnkownOutputMessageAndThrowException(command);
			}
		}

		/// <summary>
		/// Every component is first reset to None, so only the listed ones, plus whatever the child
		/// and parent updates flag, end up installed.
		/// </summary>
		public static void SelectComponentsFromInput(string components)
		{
			foreach (var component in ComponentManager.InstallPackageComponents)
			{
				component.ComponentAction = ComponentAction.None;
			}

			// The null branch flags every component whose dependencies are met. ProcessArgs passes
			// an empty string rather than null for "/c", which splits into one empty id that
			// matches nothing.
			if (components == null)
			{
				Log.Write("No components given flag all.");
				foreach (var component in ComponentManager.InstallPackageComponents)
				{
					if (component.DependenciesMet)
					{
						component.ComponentAction = ComponentAction.Install;
					}
				}
			}
			else
			{
				Log.Write(string.Format("Flagging comps to install: {0}", components));

				string[] compList = components.Split(',');
				for (int i = 0; i < compList.Length; i++)
				{
					string comp = compList[i];
					// IDs are compared ignoring case but not trimmed, so "web, db" looks for " db"
					// and does not find "db". Unknown IDs are skipped silently.
					var componentOb = ComponentManager.InstallPackageComponents.FirstOrDefault(c => c.ID.Equals(comp, StringComparison.InvariantCultureIgnoreCase));
					if (componentOb != null)
					{
						componentOb.ComponentAction = ComponentAction.Install;
						// After a component is flagged, its children and parents are updated
						// through ComponentManager.
						ComponentManager.SetChildComponentState(componentOb);
						ComponentManager.SetParentComponentState(componentOb);
					}
				}
			}
		}

		public static void SetAutoMode()
		{
			Program.AllowSecondInstance = true;
			Global.AutoUI = true;
		}

		public static void SetDebugMode()
		{
			Settings.DiagnosticMode = true;
			Log.DebugLogging = true;
		}

		public static void SetIgnoreWarningsAndContinue()
		{
			Global.Force = true;
		}

		public static void ShowDeprecatedNoUiMessage()
		{
			Log.WriteWarning("The /noui parameter is no longer used and can be removed from your call safely.");
		}

		public static void ShowHelp()
		{
			// Console logging is off while the help text is built and back on to write it; then
			// the process exits.
			Log.LogToConsole = false;
			var cmdDescriptions = PrintCommandLineHelp();
			Log.LogToConsole = true;
			Log.Write(cmdDescriptions);
			Program.Exit(false);
		}

		#endregion
    }
}
