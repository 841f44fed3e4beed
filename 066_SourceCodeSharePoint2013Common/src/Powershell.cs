/*
 * Runs PowerShell commands and script files for the installer. RunCommand reuses one lazily
 * created runspace with the SharePoint snap-in added, so cmdlets such as Get-SPWebApplication work
 * across calls. Runscript opens a new runspace for each script and returns its error stream
 * separately.
 */
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;

namespace SourceCode.SharePoint2013.Common
{
	public class Powershell
	{
		#region Fields

		static Runspace _runspace;

		#endregion

		#region Properties

		/// <summary>
		/// Created and opened on first access, then reused by every later call and also set as the
		/// default runspace.
		/// </summary>
		static Runspace Runspace
		{
			get
			{

				if (_runspace == null)
				{
					// Create the initial session state for the runspace not using the default.
					RunspaceConfiguration runspaceConfig = RunspaceConfiguration.Create();

					// For SharePoint powershell cmdlets to work, the Microsoft.SharePoint.PowerShell snap-in must be added.
					PSSnapInException snapInException = null;
					runspaceConfig.AddPSSnapIn("Microsoft.SharePoint.PowerShell", out snapInException);

					_runspace = RunspaceFactory.CreateRunspace(runspaceConfig);
					_runspace.Open();
					// Set it to the default runspace so sync pipeline hosting works to the same session.
					System.Management.Automation.Runspaces.Runspace.DefaultRunspace = _runspace;

				}
				return _runspace;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Builds a new PowerShell instance on the shared runspace for each call, adds the
		/// parameters by name and value, and returns the output objects from Invoke.
		/// </summary>
		public static Collection<PSObject> RunCommand(string command, params CommandParameter[] commandParemeters)
		{
			PowerShell ps = PowerShell.Create();

			ps.Runspace = Runspace;
			ps.Commands.AddCommand(command);
			foreach (CommandParameter commandParam in commandParemeters)
			{
				ps.AddParameter(commandParam.Name, commandParam.Value);
			}
			Collection<PSObject> results = ps.Invoke();

			return results;

		}

		/// <summary>
		/// errors is null when the script wrote nothing to its error stream. Otherwise it holds
		/// every object read until the stream ends, so callers must check for null before checking
		/// the count.
		/// </summary>
		public static Collection<PSObject> Runscript(string scriptfile, out Collection<PSObject> errors, params CommandParameter[] commandParemeters)
		{
			Runspace runspace = RunspaceFactory.CreateRunspace(RunspaceConfiguration.Create());
			runspace.Open();

			RunspaceInvoke scriptInvoker = new RunspaceInvoke(runspace);
			Pipeline pipeline = runspace.CreatePipeline();
			Command scriptCommand = new Command(scriptfile);

			foreach (CommandParameter commandParam in commandParemeters)
			{
				scriptCommand.Parameters.Add(commandParam);
			}
			pipeline.Commands.Add(scriptCommand);
			Collection<PSObject> results = new Collection<PSObject>();

			errors = new Collection<PSObject>();

			results = pipeline.Invoke();

			if (pipeline.Error.Count > 0)
			{
				while (!pipeline.Error.EndOfPipeline)
				{
					var value = pipeline.Error.Read() as PSObject;
					if (value != null)
					{
						errors.Add(value);
					}
				}
			}
			else
				errors = null;

			return results;
		}
		#endregion
	}
}
