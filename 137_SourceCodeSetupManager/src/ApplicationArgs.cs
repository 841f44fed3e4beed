/*
 * Turns the setup program's command-line arguments into one command value plus a dictionary of
 * extra switch values, and builds the localized console text shown for each outcome. Parsing
 * writes straight into shared global state: the install type, the log level, the subscription
 * licence limit, component selection and the console text. The constructor parses, then creates
 * dialogs, then preloads a host-server connection variable from the data file, and that order
 * matters because the parsers can change the install type that the dialogs are built for. Errors
 * are reported by setting the command to ShowError and storing help text in the global console
 * text; the constructor never throws for bad input.
 */
using System;
using System.IO;
using System.Collections.Generic;
using SourceCode.Install.Common;
using SourceCode.Install.Common.Classes;

namespace SourceCode.SetupManager
{
	#region CommandArgumentException
	/// <summary>
	/// Exception that carries a message in its own field plus a ShowHelp flag; the one-argument
	/// constructor chains to the two-argument one with ShowHelp false.
	/// </summary>
	public class CommandArgumentException : Exception
	{
		private string _message;
		private bool _showHelp;
        
		public string Message
		{
			get
			{
				return _message;
			}
			set
			{
				_message = value;
			}
		}

		public bool ShowHelp
		{
			get
			{
				return _showHelp;
			}
			set
			{
				_showHelp = value;
			}
        }

        public CommandArgumentException(string message)
            : this(message, false)
		{
		}

		public CommandArgumentException(string message, bool showHelp)
		{
			_message = message;
			_showHelp = showHelp;
		}
	}
	#endregion

	#region Application Arguments
	/// <summary>
	/// Holds the parsed result of the command line: the chosen command, the extra switch values,
	/// and the derived data file path.
	/// </summary>
	public class ApplicationArgs
	{
		#region fields
		private CommandSwitch _command;
		/// <summary>
		/// Created empty by the constructor before parsing, so the parsers can write to it without
		/// a null check; parsers that use Add will throw if the same key is added twice.
		/// </summary>
		private Dictionary<AdditionalSwitch, string> _switches;
        private string _dataFile;
        #endregion
		
		#region properties
		public CommandSwitch Command
		{
			get
			{
				return _command;
			}
			set
			{
				_command = value;
			}
		}

		public Dictionary<AdditionalSwitch, string> Switches
		{
			get
			{
				return _switches;
			}
			set
			{
				_switches = value;
			}
        }

        /// <summary>
        /// Prefers the File switch and falls back to the Path switch, so after /systemkey this
        /// returns a directory rather than a file; returns an empty string, not null, when neither
        /// switch is present.
        /// </summary>
        public string DataFile
        {
            get
            {
                if (_switches != null && _switches.ContainsKey(AdditionalSwitch.File))
				    return _switches[AdditionalSwitch.File];
				else if (_switches != null && _switches.ContainsKey(AdditionalSwitch.Path))
                    return _switches[AdditionalSwitch.Path];
				else
                    return string.Empty;
            }
        }

		#endregion

		#region constructor

		/// <summary>
		/// Default constructor
		/// </summary>
		/// <param name="sArgs">Application Arguments passed to the Application from command line</param>
		public ApplicationArgs(string[] sArgs)
		{
			// Must exist before parseArguments runs, because every parser and the Components check
			// below read or write it.
			_switches = new Dictionary<AdditionalSwitch,string>();
			// This is important, this will start the console help
			Global.ProductConfig.InstallType = SC_Product.INSTALLTYPE.WORKFLOW_COMMAND_LINE;
            
            // A false result covers both a parse exception and an empty argument array, since
            // success is only recorded after at least one argument is handled.
            if (!parseArguments(sArgs))
			{
				_command = CommandSwitch.ShowError;
				Global.sConsoleText = printCommandLineHelp("Invalid argument specified.");
			}
            
            // Visual styles are enabled before any dialog is created by GetDialogs below.
            System.Windows.Forms.Application.EnableVisualStyles();

            //Create the GUI dialogs only if the user is not trying to install components
            if (!_switches.ContainsKey(AdditionalSwitch.Components))
                Config.GetDialogs((int)Global.ProductConfig.InstallType, Global.ProductConfig.UItype);

            // File.Exists returns false for a directory, so the Path value left by /systemkey does
            // not lead to an XML load.
            if (DataFile != null &&
                File.Exists(DataFile))
            {
                SC_Trace.Write("Load primary conneciton variable from datafile argument");
                try
                {
                    System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                    doc.Load(DataFile);
                    SC_Trace.Write("Load [HOSTSERVERCONNECTIONSTRING] variable first if it exists ");
                    // Expects the document element to contain VARIABLES/add elements keyed by
                    // name; only the element text of the first match is used.
                    System.Xml.XmlNode node = doc.DocumentElement.SelectSingleNode("VARIABLES/add[@key='[HOSTSERVERCONNECTIONSTRING]']");
                    if (node != null)
                    {
                        SC_Trace.Write("Found [HOSTSERVERCONNECTIONSTRING]");
                        Config.SetVariable("[HOSTSERVERCONNECTIONSTRING]", node.InnerText);
                    }
                    else
                        SC_Trace.Write("No [HOSTSERVERCONNECTIONSTRING] variable found");
                }
                catch (Exception ex)
                {
                    // Any load or XPath failure is traced and swallowed, so a bad data file never
                    // stops construction.
                    SC_Trace.Write("Could not load [HOSTSERVERCONNECTIONSTRING] variable: {0}", ex.ToString());
                }
            }
        }
		#endregion

		#region Set Switches
		/// <summary>
		/// Handles each argument in turn; later switches can overwrite the command set by earlier
		/// ones, so for "/install:a.xml /a" the final command is Analyze.
		/// </summary>
		private bool parseArguments(string[] sArgs)
		{
			bool isSuccess = false;

			try
			{
				foreach (string s in sArgs)
				{
					string arg = "";
					// A colon at position 0 is treated as no colon; for "/install:c:\setup.xml"
					// only the text before the first colon, "/install", is used as the switch
					// name.
					if (s.IndexOf(":") > 0)
					    arg = s.Split(':')[0].Trim().ToLower();
					else
						arg = s.Trim().ToLower();

                    switch (arg)
					{
						case "/analyze":
                        case "/a":
							this._command = CommandSwitch.Analyze;
							break;
						case "/systemkey":
							parseMachineKeyArgs(s);
							break;
						case "/install":
							// Receives the whole array, not the current argument, because it also
							// looks for /logfile and /loglevel anywhere on the line.
							parseInstallArgs(sArgs); // we need more detail here
							break;
						case "/output":
							parseOutputArgs(s);
							break;
						case "/config":
							parseConfigureArgs(s);
							break;
						case "/configcomps":
                            parseComponentConfigureArgs(s);
                            // Runs right after the Components value is stored, so selection
                            // follows the list given with this switch.
                            customConfigure();							
							break;
                        case "/lu":
                            parseLimitedUIArgs(s);
                            // The same selection step as /configcomps, applied after the
                            // limited-UI settings are made.
                            customConfigure();
                            break;
						case "/remove":
                            parseRemoveArgs();
							break;
                        case "/h": // show the console version of the help
						case "/help": // show the console version of the help
						case "/?": // show the console version of the help
							this._command = CommandSwitch.Help;
							break;
						case "/upgrade":
							// Like /install, this scans the whole array for the file and log
							// options.
							parseUpgradeArgs(sArgs);
                            break;
                        case "/subliclimit":
                            ParseSubscriptionLicenseLimitArgs(s);
							break;
                        case "/loglevel":
                        case "/logfile":
                            // This is the correct behavior, this value is already parsed and set in the parseInstallArgs method
                            break;
						default:
							// Any unknown switch lands in the catch below, which replaces the
							// command with ShowError and builds the help text.
							throw new Exception("Invalid arguments specified.");
					}
					// Set after each handled argument, so it only stays false if the array is
					// empty or an exception ends the loop.
					isSuccess = true;
				}
			}
			catch (Exception)
			{
				// Catches exceptions from the helper parsers too, such as a non-numeric /loglevel
				// or a duplicate dictionary key.
				this._command = CommandSwitch.ShowError;
				Global.sConsoleText = printCommandLineHelp("Invalid arguments specified.");
				isSuccess = false;
			}

			return isSuccess;
        }

        /// <summary>
        /// Failures here are traced and swallowed, so they never reach parseArguments and the
        /// previous global limit stays in place.
        /// </summary>
        private void ParseSubscriptionLicenseLimitArgs(string arg)
        {
            SC_Trace.WriteIndent("Parsing install argument: {0}", arg);
            try
            {
                // Takes the text after the first colon, so "/subliclimit: 25" gives 25; with no
                // colon IndexOf gives -1, the whole argument is parsed and a FormatException is
                // traced.
                Global.SubscriptionLicenseLimit = int.Parse(arg.Substring(arg.IndexOf(":") + 1).Trim());
            }
            catch (FormatException)
            {
                SC_Trace.WriteIndent("Could not parse the argument. The value should be of type integer.");
            }
            catch (Exception ex)
            {
                SC_Trace.WriteIndent("Could not parse the argument. Exception: {0}.", ex.Message);
            }
        }

        private void parseLimitedUIArgs(string arg)
        {
            // Marks the run as launched from a patch and forces the advanced UI, overriding the
            // command-line install type set in the constructor.
            Global.LaunchedFromPatch = true;
            _command = CommandSwitch.LimitedUI;
            Global.ProductConfig.InstallType = SC_Product.INSTALLTYPE.WORKFLOW_LIMITED_UI;
            Global.ProductConfig.UItype = UITYPE.ADVANCED;
            
            string fileName = arg.Substring(arg.IndexOf(":") + 1).Trim();
            // The indexer assigns rather than Adds, so a repeated /lu or /configcomps replaces the
            // earlier list instead of throwing.
            _switches[AdditionalSwitch.Components] = fileName;
            // An argument of "/lu:" leaves an empty list, which turns the command into ShowError.
            if (_switches[AdditionalSwitch.Components] == string.Empty)
            {
                _command = CommandSwitch.ShowError;
                Global.sConsoleText = printCommandLineHelp("No components specified for the /lu command.");
            }
        }

        /// <summary>
        /// Selects exactly the installed components named in the Components switch and clears every
        /// other selection, including installed ones not listed.
        /// </summary>
        private void customConfigure()
        {
            // Splits on commas with no trimming, so "/lu:a, b" yields "a" and " b", and the second
            // entry matches no component type.
            string[] comps = _switches[AdditionalSwitch.Components].Split(new string[] { "," }, StringSplitOptions.None);

            //for all components
            foreach (SC_Component sc in Global.ProductConfig.Components)
            {
                sc.ComponentSelected = false;
                foreach (string c in comps)
                {
                    // Case-insensitive match on component type; a listed component that is not
                    // installed stays unselected.
                    if (sc.ComponentType.ToLower().Equals(c.ToLower()) && sc.ComponentInstalled)
                    {
                        sc.ComponentSelected = true;
                        break;
                    }
                }
            }
        }

        private void parseMachineKeyArgs(string arg)
        {
            // This is the generate machine key command
            _command = CommandSwitch.GenerateMachineKey;
            // Uses Add, so a second /systemkey throws and parseArguments reports ShowError.
            _switches.Add(AdditionalSwitch.Path, "");

            if (arg.IndexOf(":") > 0)
            {
                // Text after the first colon, so "/systemkey:C:\Setup" gives "C:\Setup".
                string directory = arg.Substring(arg.IndexOf(":") + 1).Trim();
                if (directory.EndsWith("\"")) //this is a bug in .net, if the last arg ends with \" it will not exclude it
                    directory = directory.Substring(0, directory.Length - 1);

                // For any licence type other than Standard the Host Server binary folder is
                // appended, so "C:\Setup" becomes "C:\Setup\Host Server\Bin".
                if (!Global.ProductConfig.LicenseType.Equals(LicenseType.Standard.GetStringValue()))
                    directory = directory + "\\Host Server\\Bin";

                _switches[AdditionalSwitch.Path] = directory;
            }

            // Without a colon, or with nothing after it, Path stays empty and the command becomes
            // ShowError.
            if (_switches[AdditionalSwitch.Path] == "")
            {
                // Error
                _command = CommandSwitch.ShowError;
                Global.sConsoleText = printCommandLineHelp("Invalid path specified for the /systemkey /path command.");
            }
        }
		
		private void parseInstallArgs (string[] args)
		{
			// this is the install command
			this._command = CommandSwitch.Install;
			// /install:nsd
			this._switches.Add (AdditionalSwitch.File, "");
			// Defaults are added first so the lookups after the loop always find these keys; the
			// log level defaults to "3".
			this._switches.Add (AdditionalSwitch.LogFile, "");
			this._switches.Add (AdditionalSwitch.LogLevel, "3");

			foreach (string s in args)
			{
				// Arguments without a colon, or starting with one, carry no value and are skipped.
				if (s.IndexOf (":")<1) 
					continue;
                
				if (s.IndexOf (":") > 0)
				{
					string arg = s.Split(':')[0].Trim().ToLower();
					// Everything after the first colon is kept, so drive letters in paths survive:
					// "/logfile:c:\logs\a.txt" gives "c:\logs\a.txt".
					string param = s.Substring(s.IndexOf(":") + 1).Trim();
                    
					switch (arg)
					{
						case @"/install":
							// Extract the filename
							this._switches[AdditionalSwitch.File] = param;
							break;
						case @"/logfile":
							// Extract the filename
							this._switches[AdditionalSwitch.LogFile] = param;
							break;
						case @"/loglevel":
							this._switches[AdditionalSwitch.LogLevel] = param;
							// Convert.ToInt32 throws on non-numeric text, which ends parsing
							// through the catch in parseArguments; the numeric value also sets the
							// global log level before the range check.
							SourceCodeLog.iErrorLevel = System.Convert.ToInt32(param);
							// Only levels 1 to 4 are accepted; 0 or 5 switches the command to
							// ShowError, but the global level keeps the out-of-range value.
							if (SourceCodeLog.iErrorLevel > 4 || SourceCodeLog.iErrorLevel < 1)
							{
								this._command = CommandSwitch.ShowError;
								Global.sConsoleText = printCommandLineHelp("Invalid log level specified for the /install command.");
							}
							break;
					}
				}
			}

			// An empty name and a name that does not exist on disk both end in ShowError, each
			// with its own message.
			if (this._switches[AdditionalSwitch.File] == "")
			{
				// Invalid input file
				this._command = CommandSwitch.ShowError;
				Global.sConsoleText = printCommandLineHelp("Invalid input file specified for the /install command.");
			}
			else
			{
				if (!File.Exists(this._switches[AdditionalSwitch.File]))
				{
					// Invalid input file
					this._command = CommandSwitch.ShowError;
					Global.sConsoleText = printCommandLineHelp("Cannot find file " + this._switches[AdditionalSwitch.File]);
				}
			}
		}
		
		/// <summary>
		/// Same flow as parseInstallArgs, keyed on /upgrade, and it reuses the install-worded error
		/// messages.
		/// </summary>
		private void parseUpgradeArgs (string[] args)
		{
			// this is the upgrade command
			this._command = CommandSwitch.Upgrade;
			this._switches.Add (AdditionalSwitch.File, "");
			this._switches.Add (AdditionalSwitch.LogFile, "");
			// Uses Add, so combining /upgrade with /install on one line throws and parseArguments
			// reports ShowError.
			this._switches.Add (AdditionalSwitch.LogLevel, "3");

			foreach (string s in args)
			{
				if (s.IndexOf (":")<1) 
					continue;
                
				if (s.IndexOf (":") > 0)
				{
                    string arg = s.Split(':')[0].Trim().ToLower();
                    string param = s.Substring(s.IndexOf(":") + 1).Trim();
                    
					switch (arg)
					{
						case @"/upgrade":
							// Extract the filename
							this._switches[AdditionalSwitch.File] = param;
							break;
						case @"/logfile":
							// Extract the filename
							this._switches[AdditionalSwitch.LogFile] = param;
							break;
						case @"/loglevel":
							this._switches[AdditionalSwitch.LogLevel] = param;
							// Same 1 to 4 range rule as for /install, with the same global side
							// effect.
							SourceCodeLog.iErrorLevel = System.Convert.ToInt32(param);
							if (SourceCodeLog.iErrorLevel > 4 || SourceCodeLog.iErrorLevel < 1)
							{
								this._command = CommandSwitch.ShowError;
								Global.sConsoleText = printCommandLineHelp("Invalid log level specified for the /install command.");
							}
							break;
					}
				}
			}

			if (this._switches[AdditionalSwitch.File] == "")
			{
				// Invalid input file
				this._command = CommandSwitch.ShowError;
				Global.sConsoleText = printCommandLineHelp("Invalid input file specified for the /install command.");
			}
			else
			{
				if (!File.Exists(this._switches[AdditionalSwitch.File]))
				{
					// Invalid input file
					this._command = CommandSwitch.ShowError;
					Global.sConsoleText = printCommandLineHelp("Cannot find file " + this._switches[AdditionalSwitch.File]);
				}
			}
		}
		
		private void parseOutputArgs (string arg)
		{
            // Refused while patching, or when the config directory is "Patch"; the early return
            // leaves no File switch, so DataFile stays empty.
            if (Global.Patching || Global.ProductConfig.ConfigDirectory == "Patch")
            {
                _command = CommandSwitch.ShowError;
                Global.sConsoleText = printCommandLineHelp(Global.GetString("COMMANDLINE_PATCHING_INVALIDARGS"));
                return;
            }
			// this is the output command
			this._command = CommandSwitch.GenerateSilentXML;
			// /output: c:\input.xml 
			// First argument - file name
			this._switches.Add (AdditionalSwitch.File, "");

			// Extract the filename
			string fileName = arg.Substring(arg.IndexOf(":") + 1).Trim();
			// A bare name is made absolute against the current directory, so "out.xml" becomes
			// "<current directory>\out.xml"; any name containing a backslash is used as given.
			if(!fileName.Contains("\\"))
			{
				fileName = System.IO.Path.Combine(Environment.CurrentDirectory, fileName);
			}
			this._switches[AdditionalSwitch.File] = fileName;

			string file = this._switches[AdditionalSwitch.File];
			if (file == "")
			{
				// Invalid input file
				this._command = CommandSwitch.ShowError;
				Global.sConsoleText = printCommandLineHelp("Invalid file specified for the /output command.");
			}
			else
			{
				// Only the target folder has to exist, since this file is written, not read.
				if (Directory.Exists (Path.GetDirectoryName(file)))
				{
					// Set the SilentConfigFilePath to make sure the GUI writes the XML to the specified folder
					Global.ProductConfig.SilentConfigFilePath = file;
				}
				else
				{
					// Invalid input file
					this._command = CommandSwitch.ShowError;
					Global.sConsoleText = printCommandLineHelp("Cannot find directory " + Path.GetDirectoryName(file));
				}
			}
		}
		
		private void parseRemoveArgs ()
		{
			this._command = CommandSwitch.Remove;
		}
		
		private void parseConfigureArgs (string arg)
		{
			// Unlike /install, this assigns File through the indexer, so a repeated /config
			// replaces the value instead of throwing.
			this._command = CommandSwitch.Configure;

			// Extract the filename
			string fileName = arg.Substring(arg.IndexOf(":") + 1).Trim();
			// Same current-directory rule as /output, but here the resulting file must already
			// exist.
			if(!fileName.Contains("\\"))
			{
				fileName = System.IO.Path.Combine(Environment.CurrentDirectory, fileName);
			}
			this._switches[AdditionalSwitch.File] = fileName;

			if (this._switches[AdditionalSwitch.File] == "")
			{
				// Invalid input file
				this._command = CommandSwitch.ShowError;
				Global.sConsoleText = printCommandLineHelp("Invalid file specified for the /config command.");
			}
			else
			{
				if(!File.Exists(this._switches[AdditionalSwitch.File]))
				{
					this._command = CommandSwitch.ShowError;
					Global.sConsoleText = printCommandLineHelp("Cannot find file " + this._switches[AdditionalSwitch.File]);
				}
			}
		}

        private void parseComponentConfigureArgs(string arg)
        {
            // Components
            this._command = CommandSwitch.ComponentConfigure;
            // Replaces the install type before the constructor builds dialogs; since Components is
            // set, the dialogs are not created at all.
            Global.ProductConfig.InstallType = SC_Product.INSTALLTYPE.WORKFLOW_CONFIG_COMPONENTS;
            
            string fileName = arg.Substring(arg.IndexOf(":") + 1).Trim();
            _switches[AdditionalSwitch.Components] = fileName;
            // "/configcomps:" with nothing after the colon gives an empty list and ShowError;
            // customConfigure still runs and then deselects every component.
            if (_switches[AdditionalSwitch.Components] == string.Empty)
            {
                _command = CommandSwitch.ShowError;
                Global.sConsoleText = printCommandLineHelp("No components specified for the /configcomps command.");
            }
        }

        #endregion

        #region Setup Console Messages
		/// <summary>
		/// Every console message below starts with the COMMANDLINE_FIRST header formatted with the
		/// VERSION string, then a blank line, then the specific text.
		/// </summary>
		public string printCommandLineMachineKey (string machineKey)
		{
            String reply = string.Empty;
            string version = Global.GetString("VERSION");

            // Format strings come from the localized resources, so each must accept the
            // placeholders passed to it here.
            reply += string.Format(Global.GetString("COMMANDLINE_FIRST"), version) + Environment.NewLine + Environment.NewLine;
            reply += Global.GetString("LIC_MACHINEKEY") + " " + machineKey + Environment.NewLine;

            return reply;
		}
		
		/// <summary>
		/// Message shown when a configuration run starts, with the file path placed into the
		/// template.
		/// </summary>
		public string printCommandLineConfigure (string filepath)
		{
            String reply = string.Empty;
            string version = Global.GetString("VERSION");

            reply += string.Format(Global.GetString("COMMANDLINE_FIRST"), version) + Environment.NewLine + Environment.NewLine;
            reply += string.Format(Global.GetString("COMMANDLINE_CONFIGURESTART"), filepath) + Environment.NewLine + Environment.NewLine;

            return reply;
		}

		/// <summary>
		/// Error counterpart of printCommandLineConfigure, using the same path placeholder.
		/// </summary>
		public string printCommandLineConfigureError (string filepath)
		{
            String reply = string.Empty;
            string version = Global.GetString("VERSION");

            reply += string.Format(Global.GetString("COMMANDLINE_FIRST"), version) + Environment.NewLine + Environment.NewLine;
            reply += string.Format(Global.GetString("COMMANDLINE_CONFIGURESTARTERROR"), filepath) + Environment.NewLine + Environment.NewLine;

            return reply;
		}
		
		/// <summary>
		/// Message shown when an install starts from the given file.
		/// </summary>
		public string printCommandLineInstall (string filepath)
		{
            String reply = string.Empty;
            string version = Global.GetString("VERSION");

            reply += string.Format(Global.GetString("COMMANDLINE_FIRST"), version) + Environment.NewLine + Environment.NewLine;
            reply += string.Format(Global.GetString("COMMANDLINE_INSTALLSTART"), filepath) + Environment.NewLine + Environment.NewLine;

            return reply;
		}
		
		/// <summary>
		/// Message shown when an upgrade starts from the given file.
		/// </summary>
		public string printCommandLineUpgrade (string filepath)
		{
            String reply = string.Empty;
            string version = Global.GetString("VERSION");

            reply += string.Format(Global.GetString("COMMANDLINE_FIRST"), version) + Environment.NewLine + Environment.NewLine;
            reply += string.Format(Global.GetString("COMMANDLINE_UPGRADESTART"), filepath) + Environment.NewLine + Environment.NewLine;

            return reply;
		}

		/// <summary>
		/// Builds a disk-space error whose second figure is available minus needed; with 500 needed
		/// and 300 available the template receives "500" and "-200".
		/// </summary>
		public string printCommandLineInstallDiskSpaceError (string filepath, DiskSpace space)
		{
            String reply = string.Empty;
            string version = Global.GetString("VERSION");
            // Both figures pass through Convert.ToInt32 before becoming strings, so the template
            // gets whole numbers.
            string result = string.Format(
						        Global.Language.GetVariable("CONFIG_NO_SPACE"),
						        Convert.ToInt32(space.SpaceNeeded).ToString(), 
						        Convert.ToInt32(space.AvailableSpace - space.SpaceNeeded).ToString()
						        );

            reply += string.Format(Global.GetString("COMMANDLINE_FIRST"), version) + Environment.NewLine + Environment.NewLine;
            reply += string.Format(Global.GetString("COMMANDLINE_DISKSPACEERROR"), filepath, result) + Environment.NewLine;

            return reply;
		}

		/// <summary>
		/// Error counterpart of printCommandLineInstall.
		/// </summary>
		public string printCommandLineInstallError (string filepath)
		{
            String reply = string.Empty;
            string version = Global.GetString("VERSION");

            reply += string.Format(Global.GetString("COMMANDLINE_FIRST"), version) + Environment.NewLine + Environment.NewLine;
            reply += string.Format(Global.GetString("COMMANDLINE_INSTALLSTARTERROR"), filepath) + Environment.NewLine + Environment.NewLine;

            return reply;
        }

		/// <summary>
		/// The remove messages take no path, so their templates are used without formatting.
		/// </summary>
		public string printCommandLineRemove ()
		{
            String reply = string.Empty;
            string version = Global.GetString("VERSION");

            reply += string.Format(Global.GetString("COMMANDLINE_FIRST"), version) + Environment.NewLine + Environment.NewLine;
            reply += Global.GetString("COMMANDLINE_REMOVESTART") + Environment.NewLine + Environment.NewLine;

            return reply;
		}

		public string printCommandLineRemoveError ()
		{
            String reply = string.Empty;
            string version = Global.GetString("VERSION");

            reply += string.Format(Global.GetString("COMMANDLINE_FIRST"), version) + Environment.NewLine + Environment.NewLine;
            reply += Global.GetString("COMMANDLINE_REMOVESTARTERROR") + Environment.NewLine + Environment.NewLine;

            return reply;
		}

		/// <summary>
		/// Error counterpart of printCommandLineUpgrade.
		/// </summary>
		public string printCommandLineUpgradeError (string filepath)
		{
            String reply = string.Empty;
            string version = Global.GetString("VERSION");

            reply += string.Format(Global.GetString("COMMANDLINE_FIRST"), version) + Environment.NewLine + Environment.NewLine;
            reply += string.Format(Global.GetString("COMMANDLINE_UPGRADESTARTERROR"), filepath) + Environment.NewLine + Environment.NewLine;

            return reply;
		}

		/// <summary>
		/// The template receives the file path and the localized version-conflict text as its two
		/// arguments.
		/// </summary>
		public string printCommandLineUpgradeOldVersionError (string filepath)
		{
            String reply = string.Empty;
            string version = Global.GetString("VERSION");

            reply += string.Format(Global.GetString("COMMANDLINE_FIRST"), version) + Environment.NewLine + Environment.NewLine;
            reply += string.Format(Global.GetString("COMMANDLINE_UPGRADESTARTERROR_OLDVERSION"), filepath, Global.Language.GetVariable("VERSION_CONFLICT_MSG")) + Environment.NewLine + Environment.NewLine;

            return reply;
        }

        /// <summary>
        /// Upgrade error for when the product is not installed, formatted with the file path.
        /// </summary>
        public string printCommandLineNotInstalledError(string filepath)
        {
            String reply = string.Empty;
            string version = Global.GetString("VERSION");

            reply += string.Format(Global.GetString("COMMANDLINE_FIRST"), version) + Environment.NewLine + Environment.NewLine;
            reply += string.Format(Global.GetString("COMMANDLINE_UPGRADESTARTERROR_NOTINSTALLED"), filepath) + Environment.NewLine + Environment.NewLine;

            return reply;
        }

        /// <summary>
        /// Full help text: header, then usage, options, parameters and examples, each followed by a
        /// blank line.
        /// </summary>
        public string printCommandLineHelp()
		{
            String reply = string.Empty;
            string version = Global.GetString("VERSION");

            reply += string.Format(Global.GetString("COMMANDLINE_FIRST"), version) + Environment.NewLine + Environment.NewLine;
            reply += Global.GetString("COMMANDLINE_HELP_USAGE") + Environment.NewLine + Environment.NewLine;
            reply += Global.GetString("COMMANDLINE_HELP_OPTIONS") + Environment.NewLine + Environment.NewLine;
            reply += Global.GetString("COMMANDLINE_HELP_PARAMETERS") + Environment.NewLine + Environment.NewLine;
            reply += Global.GetString("COMMANDLINE_HELP_EXAMPLES") + Environment.NewLine + Environment.NewLine;

            return reply;
		}

		/// <summary>
		/// Puts a non-blank message above the full help; a message that is only whitespace is
		/// dropped, and a null message would throw on Trim.
		/// </summary>
		public string printCommandLineHelp (string message)
		{
            string strReturn = string.Empty;

            if (message.Trim().Length > 0)
                strReturn = message + Environment.NewLine + Environment.NewLine;

            strReturn += printCommandLineHelp();

			return strReturn;
		}
		#endregion
	}
    #endregion
}
