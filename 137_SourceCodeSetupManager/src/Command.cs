/*
 * Pairs a help description and an action with the command-line words that trigger it.
 * CommandDefinition holds the instances, CommandProcessor finds one with MatchesInput and runs it
 * through Invoke, and the help text is built from GetDescription.
 */
using SourceCode.Install.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SetupManager
{

	public class Command
	{
		

		public delegate void CommandAction(string value);

		private Command.CommandAction _action;

		private string[] _words;

		private string _description;

		public Command(string description, CommandAction action, params string[] words)
		{
			_description = description;
			_words = words;
			_action = action;
		}

		public void Invoke(string value)
		{
			Log.Write(string.Format("Invoke command: '{0}' with parameter '{1}'", _description, value));
			_action.Invoke(value);
		}

		public bool MatchesInput(string command)
		{
			// Matching ignores case, so "HELP", "Help" and "help" all select the same command.
			return _words.Contains(command, StringComparer.OrdinalIgnoreCase);
		}

		public IEnumerable<string> GetSynonymns(string command)
		{
			// Except uses the default case-sensitive comparer and also drops repeated words, so
			// only a word spelled exactly like the input is removed.
			return _words.Except(new[] { command });
		}

		internal string GetDescription()
		{
			string cmdLineDescription = string.Empty;
			foreach (string word in _words)
			{
				cmdLineDescription += string.Format("/{0} | ", word);
			}

			// For words "a" and "auto" the loop builds "/a | /auto | "; Trim then Trim('|') leaves
			// "/a | /auto " before the two newlines and the tab-indented description.
			cmdLineDescription = cmdLineDescription.Trim().Trim('|') + Environment.NewLine + Environment.NewLine;
			cmdLineDescription += string.Format("\t{0}", _description);
			return cmdLineDescription;
		}
	}
}
