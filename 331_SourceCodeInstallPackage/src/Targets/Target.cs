using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using SourceCode.Install.IO;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Actions;
using SourceCode.Install.Package.Preservation;
using SourceCode.Install.VariableStore;

namespace SourceCode.Install.Package.Targets
{
	/// <summary>
	/// One run of an action: its id, condition and the parameter values the action reads through
	/// GetValue. In package XML a target is a Target element; its reserved attributes are listed in
	/// ReservedAttributes and every other attribute is a parameter.
	/// </summary>
	public class Target : ITarget
	{
		private static readonly string[] ReservedAttributes = { "id", "condition", "attribute", "critical", "static", "logWarning", "logError", "components" };

		private readonly List<string> _linkedComponentIds = new List<string>();

		public Target()
		{
		}

		public Target(string id, string destination = null)
		{
			ID = id;
			if (destination != null)
			{
				Destination = destination;
			}
		}

		public Target(string id, IEnumerable<KeyValuePair<string, string>> parameters)
		{
			ID = id;
			foreach (var parameter in parameters)
			{
				UpdateParameter(parameter);
			}
		}

		public Target(XmlNode node, IInstallAction action)
		{
			Action = action;
			ID = node.Attributes["id"].Value;
			Condition = node.Attributes["condition"]?.Value;
			if (node.Attributes["attribute"] != null)
			{
				Attribute = (TargetAttribute)Enum.Parse(typeof(TargetAttribute), node.Attributes["attribute"].Value, true);
			}
			Critical = bool.Parse(node.Attributes["critical"]?.Value ?? "false");
			Static = bool.Parse(node.Attributes["static"]?.Value ?? "false");
			LogWarning = bool.Parse(node.Attributes["logWarning"]?.Value ?? "true");
			LogError = bool.Parse(node.Attributes["logError"]?.Value ?? "true");
			foreach (var componentId in (node.Attributes["components"]?.Value ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				EnsureLink(componentId.Trim());
			}

			foreach (XmlAttribute attribute in node.Attributes)
			{
				if (!ReservedAttributes.Contains(attribute.Name))
				{
					UpdateParameter(new KeyValuePair<string, string>(attribute.Name, attribute.Value));
				}
			}
		}

		public event EventHandler ExecutionComplete;

		public string ID { get; set; }

		public IInstallAction Action { get; set; }

		public bool Static { get; set; }

		public string Condition { get; set; }

		public bool LogWarning { get; set; } = true;

		public bool LogError { get; set; } = true;

		/// <summary>
		/// A failed critical target stops the install when Settings.BreakOnCritical is set.
		/// </summary>
		public bool Critical { get; set; }

		public TargetAttribute Attribute { get; set; }

		public PreservationDataCollection PreservationData { get; set; } = new PreservationDataCollection();

		public Dictionary<string, string> Parameters { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public string[] LinkedComponentIds => _linkedComponentIds.ToArray();

		/// <summary>
		/// The name of the first parameter, for actions that take one setting as name and value.
		/// </summary>
		public string FirstKey => Parameters.Keys.FirstOrDefault();

		public string FirstValue => Parameters.Values.FirstOrDefault();

		/// <summary>
		/// The Destination parameter, its variables resolved: a folder for the file actions, the
		/// service name for the service actions.
		/// </summary>
		public string Destination
		{
			get => Parameters.TryGetValue("Destination", out var destination) ? SmartVariables.GetSmartVariable(destination) : null;
			set => UpdateParameter(new KeyValuePair<string, string>("Destination", value));
		}

		public void EnsureLink(string componentId)
		{
			if (!_linkedComponentIds.Contains(componentId, StringComparer.OrdinalIgnoreCase))
			{
				_linkedComponentIds.Add(componentId);
			}
		}

		public void UpdateParameter(KeyValuePair<string, string> parameter)
		{
			Parameters[parameter.Key] = parameter.Value;
		}

		/// <summary>
		/// The target's own value, else the parameter's default. A missing value of a required
		/// parameter throws; of an optional one without default it is null. Variables are then
		/// replaced, with smart variables too unless replaceSmartVariable is false.
		/// </summary>
		public string GetValue(TargetParameter targetParameter, bool replaceSmartVariable = true)
		{
			if (targetParameter == null)
			{
				throw new ArgumentNullException(nameof(targetParameter), $"The action of target {ID} declares no such parameter.");
			}

			if (!Parameters.TryGetValue(targetParameter.Name, out var value))
			{
				if (!targetParameter.HasDefault)
				{
					if (targetParameter.Required)
					{
						throw new KeyNotFoundException($"Target {ID} has no value for required parameter {targetParameter.Name}.");
					}
					return null;
				}
				value = Convert.ToString(targetParameter.DefaultValue);
			}

			return replaceSmartVariable ? SmartVariables.GetSmartVariable(value) : Store.Variables.ReplaceVariables(value, false);
		}

		/// <summary>
		/// Hands this target's parameters to the given target where it sets none of its own.
		/// </summary>
		public void ExposeProperties(ITarget target)
		{
			foreach (var parameter in Parameters.Where(p => !target.Parameters.ContainsKey(p.Key)).ToList())
			{
				target.UpdateParameter(parameter);
			}
		}

		/// <summary>
		/// A file target is installed when the file at its destination has the packed CRC; other
		/// targets leave nothing to compare and count as installed.
		/// </summary>
		public bool Installed()
		{
			if (Action is InstallFile installFile && !string.IsNullOrEmpty(Destination))
			{
				return installFile.Crc == IOHelper.GetCrcFromFile(Path.Combine(InstallFile.FixPathVariables(Destination), installFile.Name)).ToString();
			}
			return true;
		}

		/// <summary>
		/// Runs the action on this target when the condition holds; a target whose condition does
		/// not hold is skipped and counts as a success.
		/// </summary>
		public bool Execute()
		{
			var result = true;
			Log.Write("Process target: {0}", ID);
			ProgressCounter.CurrentTarget = this;
			ProgressCounter.EntryStarted(ID);
			if (string.IsNullOrEmpty(Condition) || PackageHelper.ConditionValid(Condition))
			{
				result = Action.Execute(this);
			}
			else
			{
				Log.Write("Condition is not valid, skip execution of target: {0}", Condition);
			}
			ProgressCounter.EntryProcessed(ID);
			Complete(result);
			return result;
		}

		/// <summary>
		/// Records the target as processed and tells the listeners, the install repository among
		/// them, how it went.
		/// </summary>
		public void Complete(bool result)
		{
			ProgressCounter.EntryCompleted(this);
			ExecutionComplete?.Invoke(this, new TargetCompletedEventArgs(this, result));
		}

		public List<string> GetVariables()
		{
			var variables = new List<string>();
			variables.AddRange(VariableCollection.ParseRequiredVariables(Condition));
			foreach (var value in Parameters.Values)
			{
				variables.AddRange(VariableCollection.ParseRequiredVariables(value));
			}
			return variables;
		}

		public void UpdateVariables(VariableCollection variables)
		{
			Condition = variables.ReplaceVariables(Condition, false);
			foreach (var key in Parameters.Keys.ToList())
			{
				Parameters[key] = variables.ReplaceVariables(Parameters[key], false);
			}
		}

		public XmlNode Save()
		{
			var doc = new XmlDocument();
			doc.LoadXml("<Target/>");
			var element = doc.DocumentElement;
			element.SetAttribute("id", ID);
			if (!string.IsNullOrEmpty(Condition))
			{
				element.SetAttribute("condition", Condition);
			}
			if (Attribute != TargetAttribute.None)
			{
				element.SetAttribute("attribute", Attribute.ToString());
			}
			if (Critical)
			{
				element.SetAttribute("critical", "true");
			}
			if (Static)
			{
				element.SetAttribute("static", "true");
			}
			if (!LogWarning)
			{
				element.SetAttribute("logWarning", "false");
			}
			if (!LogError)
			{
				element.SetAttribute("logError", "false");
			}
			if (_linkedComponentIds.Count > 0)
			{
				element.SetAttribute("components", string.Join(";", _linkedComponentIds));
			}
			foreach (var parameter in Parameters)
			{
				element.SetAttribute(parameter.Key, parameter.Value);
			}
			return element;
		}

		public override string ToString()
		{
			return ID;
		}
	}
}
