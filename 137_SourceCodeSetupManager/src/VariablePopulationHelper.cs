/*
 * Loads install variables into the shared Store from a database connection, XML or JSON files,
 * old-style input files, or "name=value" override strings. The CommandDefinition actions and
 * GoIntoModeForGivenCommand call these methods. Some loaders also change which components are
 * flagged for install. The XML and JSON loaders finish by writing the version system variables.
 */
using SourceCode.Install;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Components;
using SourceCode.Install.VariableStore;
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Install.Runtime;
using SourceCode.SetupManager;

public static class VariablePopulationHelper
{

	/// <summary>
	/// A connection that fails its test is skipped without any message or error.
	/// </summary>
	public static void GetVariablesFromConnection(string value)
	{
		if (SourceCode.Install.Common.DatabaseFunctions.TestConnection(value))
		{
			Log.Write("Input connection supplied, get variables");

			Store.Update(SourceCode.Install.Package.VariableHelper.GetAllVariablesFromDatabase(value));
		}
	}

	/// <summary>
	/// When the discovered connection fails its test, the method throws only if server or web
	/// components are selected; otherwise it returns without loading anything.
	/// </summary>
	public static void GetVariablesFromInstalledConnectionString()
	{
		Log.Write("No additional input supplied, attempt get variables from discovered connection");
		string connString = SourceCode.Install.Windows.DefaultFolderPaths.GetHostServerConnectionString();
		if (SourceCode.Install.Common.DatabaseFunctions.TestConnection(connString))
		{
			Store.Update(SourceCode.Install.Package.VariableHelper.GetAllVariablesFromDatabase(connString));
		}
		else
		{
			if (ComponentManager.ServerComponentsSelected || ComponentManager.WebComponentsSelected)
			{
				throw new Exception(Global.GetString("NO_INSTALL_INPUT_ARG"));
			}
		}
	}

	/// <summary>
	/// Expects "NAME=value" pairs separated by '~', for example "[A]=1~[B]=x=y". Each pair is
	/// stored as a text variable, with the final true argument passed to every SetVariable call.
	/// </summary>
	public static void SetOverrideVariables(string value)
	{
		Log.Write(string.Format("Process var inputs: {0}", value));
		foreach (var vvar in GetVarsFromString(value))
		{
			Store.SetVariable(vvar.Name, vvar.Value, VariableType.Text, true);
			Log.Write(string.Format("Added {0}={1} as an override variable", vvar.Name, vvar.Value));
		}
	}

	public static void UpdateVariablesFromConnection(string value)
	{
		if (string.IsNullOrEmpty(value))
		{
			throw new Exception("No connection string specified for the /connection command. See /? for more info.");
		}
		else
		{
			Store.Update(SourceCode.Install.Package.VariableHelper.GetAllVariablesFromDatabase(value));
		}
	}

	

	/// <summary>
	/// The value may be a path or raw JSON. An existing file is read, and any other text is parsed
	/// directly as JSON.
	/// </summary>
	public static void UpdateVariablesFromJsonFile(string value)
	{
		if (System.IO.File.Exists(value))
		{
			value = System.IO.File.ReadAllText(value);
		}
		Store.Update(VariableCollectionHelper.ParseVariablesFromJson(value));
		SetSystemVariables();
	}

	public static void UpdateVariablesFromXmlFile(string value)
	{
		Store.Update(GetVariablesFromFile(value));
		SetSystemVariables();
	}

	/// <summary>
	/// Runs after each file load, so the version variables are always set from this release's data.
	/// EXECUTION_TYPE is set to "Install" only when it is still empty.
	/// </summary>
	public static void SetSystemVariables()
	{
		Store.SetVariable("[BP_DB_VERSION]", SourceCode.Install.VersionData.ThisRelease.DatabaseVersion, VariableType.Text);
		Store.SetVariable("[SF_DB_VERSION]", SourceCode.Install.VersionData.ThisRelease.DatabaseVersion, VariableType.Text);
		Store.SetVariable("[SP_DB_VERSION]", SourceCode.Install.VersionData.ThisRelease.AppVersion, VariableType.Text);
		Store.SetVariable("[PRODUCTVERSION]", SourceCode.Install.VersionData.ThisRelease.InternalVersion, VariableType.Text);

		Store.SetVariableIfEmtpy("[EXECUTION_TYPE]", "Install", VariableType.Text);
	}

	/// <summary>
	/// Database variables from the file's host connection are applied first and the file's own
	/// variables second; with no connection string, only the file is used.
	/// </summary>
	public static void GetVariablesFromOldInputFile(string value)
	{
		Log.Write("Input file supplied, get variables");
		var hostServerConnectionString = SourceCode.Install.Package.VariableHelper.GetHostServerConnectionStringFromOldInputFile(value);
		if (!string.IsNullOrEmpty(hostServerConnectionString))
		{
			Log.Write("Populate variable store with DB variables.");
			Store.Update(SourceCode.Install.Package.VariableHelper.GetAllVariablesFromDatabase(hostServerConnectionString));
		}
		Store.Update(GetVariablesFromFile(value));
	}

	/// <summary>
	/// The old input-file format is tried first. If it yields no variables, the file is loaded as a
	/// VariableCollection instead. If it yields any, component selection is reset and only the
	/// components listed in the file are flagged for install.
	/// </summary>
	public static VariableCollection GetVariablesFromFile(string filename)
	{
		VariableCollection variables = SourceCode.Install.Package.VariableHelper.GetVariablesFromOldInputFile(filename);
		if (!variables.Any())
		{
			variables = VariableCollection.LoadFile(filename);
		}
		else
		{
			foreach (Component installPackageComponent in ComponentManager.InstallPackageComponents)
			{
				installPackageComponent.ComponentAction = ComponentAction.None;
			}
			foreach (string component in SourceCode.Install.Package.VariableHelper.GetComponentsFromOldInputFile(filename))
			{
				Component comp = ComponentManager.GetComponent(component);
				// A NullComponent is treated as not found, so unknown names in the file are
				// skipped.
				if (((comp is NullComponent) ? null : comp) != null)
				{
					comp.ComponentAction = ComponentAction.Install;
				}
			}
		}
		Log.Write(string.Format("Added {0} variables", variables.Count));
		return variables;
	}

	public static List<Variable> GetVarsFromString(string inputString)
	{
		var vars = new List<Variable>();
		foreach (string pair in inputString.Split('~'))
		{
			// Splitting on the first '=' only keeps later '=' signs in the value, so "[A]=x=y"
			// gives value "x=y". A pair without '=' leaves no parts[1], and indexing it throws
			// IndexOutOfRangeException.
			string[] parts = pair.Split(new[] { '=' }, 2);
			vars.Add(new Variable(parts[0], parts[1], VariableType.Text));
		}
		return vars;
	}
}
