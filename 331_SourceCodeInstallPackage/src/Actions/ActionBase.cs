using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Factories;
using SourceCode.Install.Package.Notes;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.VariableStore;

namespace SourceCode.Install.Package.Actions
{
	/// <summary>
	/// Base of every install action. In package XML an action is an element named after its type
	/// (relative to this namespace, e.g. IO.CreateDirectory); its properties marked ActionProperty
	/// are attributes, its targets Target elements under Targets, and a group's actions elements
	/// under SubActions.
	/// </summary>
	public abstract class ActionBase : IInstallAction
	{
		/// <summary>
		/// The variables the actions resolve their values from: the variable store.
		/// </summary>
		public static VariableCollection ActionVariables => Store.Variables;

		[ActionProperty(false, DefaultValue = RunCondition.Always)]
		public virtual RunCondition Run { get; set; }

		[ActionProperty(true)]
		public string Name { get; set; }

		[ActionProperty(false)]
		public string Condition { get; set; }

		[ActionProperty(false)]
		public int SortOrder { get; set; }

		[ActionProperty(false)]
		public bool BuildGenerated { get; set; }

		public List<Target> Targets { get; set; } = new List<Target>();

		public virtual TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection();

		public List<Note> ActionNotes { get; set; } = new List<Note>();

		/// <summary>
		/// Actions written against ITarget override the other overload; this one hands the target to it.
		/// </summary>
		public virtual bool Execute(Target target)
		{
			return Execute((ITarget)target);
		}

		public virtual bool Execute(ITarget target)
		{
			if (target is Target t)
			{
				return Execute(t);
			}
			throw new NotSupportedException($"{GetType().Name} cannot run target {target.ID}: it is no Target.");
		}

		/// <summary>
		/// Logs a failed run as an error, or as a warning or plain line when the target asks so;
		/// the result is passed on unchanged.
		/// </summary>
		public bool LogWarningsErrors(bool success, Target target)
		{
			if (!success)
			{
				var message = $"{Name ?? GetType().Name} failed on target {target.ID}";
				if (target.LogError)
				{
					Log.WriteError(message);
				}
				else if (target.LogWarning)
				{
					Log.WriteWarning(message);
				}
				else
				{
					Log.Write(message);
				}
			}
			return success;
		}

		/// <summary>
		/// Takes the action's own values from the target where it sets them, then resolves their
		/// variables.
		/// </summary>
		protected void InitializeParameters(ITarget target)
		{
			foreach (var property in ActionProperties(GetType()).Where(p => p.PropertyType == typeof(string)))
			{
				var value = target.Parameters.TryGetValue(property.Name, out var own) ? own : (string)property.GetValue(this);
				property.SetValue(this, SmartVariables.GetSmartVariable(value));
			}
		}

		/// <summary>
		/// The variables the action's own values refer to; actions add those of their targets.
		/// </summary>
		public virtual List<string> GetVariables()
		{
			return ActionProperties(GetType()).Where(p => p.PropertyType == typeof(string))
				.SelectMany(p => VariableCollection.ParseRequiredVariables((string)p.GetValue(this))).ToList();
		}

		public virtual void UpdateVariables(VariableCollection variables)
		{
			foreach (var property in ActionProperties(GetType()).Where(p => p.PropertyType == typeof(string)))
			{
				property.SetValue(this, variables.ReplaceVariables((string)property.GetValue(this), false));
			}
		}

		public virtual void Load(XmlNode node)
		{
			var properties = ActionProperties(GetType());
			foreach (var property in properties)
			{
				var attribute = node.Attributes.Cast<XmlAttribute>().FirstOrDefault(a => a.Name.Equals(property.Name, StringComparison.OrdinalIgnoreCase));
				var actionProperty = property.GetCustomAttribute<ActionProperty>(true);
				if (attribute != null)
				{
					property.SetValue(this, Reflection.TypeConverter.ChangeType(property.PropertyType, attribute.Value));
				}
				else if (actionProperty.HasDefault)
				{
					property.SetValue(this, actionProperty.DefaultValue);
				}
				else if (actionProperty.Required)
				{
					throw new InvalidOperationException($"Action {node.Name} needs the attribute {property.Name}.");
				}
			}

			Targets = new List<Target>();
			foreach (XmlNode targetNode in node.SelectNodes("Targets/Target"))
			{
				Targets.Add(new Target(targetNode, this));
			}

			ActionNotes = Note.LoadNote(node);

			if (this is IInstallActionGroup group)
			{
				group.SubActions = new List<IInstallAction>();
				foreach (XmlNode subActionNode in node.SelectNodes("SubActions/*"))
				{
					group.SubActions.Add(PackageFactory.LoadAction(subActionNode));
				}
			}
		}

		public virtual XmlNode Save()
		{
			var doc = new XmlDocument();
			doc.LoadXml($"<{PackageFactory.GetActionElementName(GetType())}/>");
			var element = doc.DocumentElement;
			foreach (var property in ActionProperties(GetType()))
			{
				var value = property.GetValue(this);
				var actionProperty = property.GetCustomAttribute<ActionProperty>(true);
				if (value != null && !(actionProperty.HasDefault && actionProperty.DefaultValue.Equals(value)) && !value.Equals(DefaultOf(property.PropertyType)))
				{
					element.SetAttribute(char.ToLowerInvariant(property.Name[0]) + property.Name.Substring(1), value.ToString());
				}
			}

			var targets = element.AppendChild(doc.CreateElement("Targets"));
			foreach (var target in Targets)
			{
				targets.AppendChild(doc.ImportNode(target.Save(), true));
			}

			if (this is IInstallActionGroup group)
			{
				var subActions = element.AppendChild(doc.CreateElement("SubActions"));
				foreach (var subAction in group.SubActions.OfType<ActionBase>())
				{
					subActions.AppendChild(doc.ImportNode(subAction.Save(), true));
				}
			}

			if (ActionNotes.Count > 0)
			{
				var notes = element.AppendChild(doc.CreateElement("Notes"));
				foreach (var note in ActionNotes)
				{
					notes.AppendChild(doc.ImportNode(Note.Save(note), true));
				}
			}

			return element;
		}

		public override string ToString()
		{
			return Name ?? GetType().Name;
		}

		private static IEnumerable<PropertyInfo> ActionProperties(Type type)
		{
			return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.Where(p => p.CanWrite && p.GetIndexParameters().Length == 0 && p.GetCustomAttribute<ActionProperty>(true) != null);
		}

		private static object DefaultOf(Type type)
		{
			return type.IsValueType ? Activator.CreateInstance(type) : string.Empty;
		}
	}
}
