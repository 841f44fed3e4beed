using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Actions;
using SourceCode.Install.Package.Actions.Authorization;
using SourceCode.Install.Package.Actions.Flow;
using SourceCode.Install.Package.Targets;

namespace SourceCode.Install.Package.Components
{
	/// <summary>
	/// A part of a package that installs or uninstalls as one: the targets linked to it, in the
	/// order of the package's actions. In package XML a Component element with id, name,
	/// displayName and category, and Dependency elements under Dependencies.
	/// </summary>
	public class Component : IComponent
	{
		public Component()
		{
		}

		public Component(XmlNode node, InstallPackage package)
		{
			Package = package;
			ID = node.Attributes["id"].Value;
			Name = node.Attributes["name"]?.Value ?? ID;
			DisplayName = node.Attributes["displayName"]?.Value ?? Name;
			Parent = node.Attributes["parent"]?.Value;
			ComponentType = node.Attributes["type"]?.Value;
			UpgradeOnlyComponent = bool.TryParse(node.Attributes["upgradeOnlyComponent"]?.Value, out var upgradeOnly) && upgradeOnly;
			if (node.Attributes["category"] != null)
			{
				ComponentCategory = (ComponentCategory)Enum.Parse(typeof(ComponentCategory), node.Attributes["category"].Value, true);
			}
			foreach (XmlNode dependency in node.SelectNodes("Dependencies/Dependency"))
			{
				Dependencies.Add(new ComponentDependency(dependency, package));
			}
		}

		/// <summary>
		/// The install phases in the order they run; the authorization actions need the started
		/// host server.
		/// </summary>
		private static readonly Type[] PhaseOrder =
		{
			typeof(InitializationGroup), typeof(PreserveGroup), typeof(InstallFileGroup), typeof(MainFileGroup), typeof(AfterFileActionsGroup),
			typeof(SqlScriptsGroup), typeof(SqlActionGroup), typeof(DBActionGroup), typeof(AfterScriptsGroup), typeof(BeforeServerStartsGroup),
			typeof(StartServerGroup), typeof(AfterServerStartedGroup), typeof(AuthorizationBase), typeof(AuthorizationGroup),
			typeof(AuthorizationPostDeploymentGroup), typeof(K2SiteConfigGroup), typeof(BeltaTiaConfigGroup), typeof(K2RuntimeConfigGroup),
			typeof(RestoreGroup), typeof(SilentConfigGroup), typeof(ServiceUninstallGroup), typeof(FinalizationGroup)
		};

		public string ID { get; set; }

		public string Name { get; set; }

		public string DisplayName { get; set; }

		public InstallPackage Package { get; set; }

		public TargetList Targets { get; set; } = new TargetList();

		public List<ComponentDependency> Dependencies { get; set; } = new List<ComponentDependency>();

		/// <summary>
		/// Set by the run: Install runs the targets, Uninstall takes them back; None does nothing.
		/// </summary>
		public virtual ComponentAction ComponentAction { get; set; }

		public virtual ComponentCategory ComponentCategory { get; set; } = ComponentCategory.Unknown;

		public virtual bool DependenciesMet => Dependencies.All(d => d.Met());

		/// <summary>
		/// The setup's choices: whether the user selected the component and whether it is present
		/// in the loaded packages; an upgrade-only component is offered only to update an install.
		/// </summary>
		public bool ComponentSelected { get; set; }

		public bool ComponentPresent { get; set; } = true;

		public bool UpgradeOnlyComponent { get; set; }

		/// <summary>
		/// The id of the parent component, whose action its children follow.
		/// </summary>
		public string Parent { get; set; }

		public bool HasParent => !string.IsNullOrEmpty(Parent);

		public List<Component> ChildComponents { get; set; } = new List<Component>();

		/// <summary>
		/// The product.config component type whose dialogs the component shows.
		/// </summary>
		public string ComponentType { get; set; }

		public SourceCode.Install.Common.SetupTypes SetupType { get; set; }

		/// <summary>
		/// The dialogs of the component: the panel type and its levels, as product.config writes them.
		/// </summary>
		public Dictionary<string, string> Dialogs { get; set; } = new Dictionary<string, string>();

		public List<SourceCode.Install.Validation.IValidator> Validators { get; set; } = new List<SourceCode.Install.Validation.IValidator>();

		public bool ComponentInstalled => Installed;

		public List<Component> GetDescendantsNotMeetingDependecies()
		{
			return ChildComponents.SelectMany(c => (c.DependenciesMet ? new List<Component>() : new List<Component> { c }).Concat(c.GetDescendantsNotMeetingDependecies())).ToList();
		}

		public List<ComponentDependency> GetDescendantDependencies(bool unmetOnly)
		{
			return Dependencies.Where(d => !unmetOnly || !d.Met()).Concat(ChildComponents.SelectMany(c => c.GetDescendantDependencies(unmetOnly))).ToList();
		}

		/// <summary>
		/// Installed when each of its targets is.
		/// </summary>
		public bool Installed => Targets.Count > 0 && Targets.All(t => t.Installed());

		/// <summary>
		/// Runs the targets for the component's action, records each in the install repository
		/// and, with stamp, saves the repository. A failed target fails the component, and stops
		/// the install when Settings.BreakOnError is set, or it is critical and
		/// Settings.BreakOnCritical is set.
		/// </summary>
		public virtual bool Execute(bool stamp = true)
		{
			Log.WriteIndent($"Start component: {DisplayName} ({ComponentAction})");
			var repository = SystemMetadata.Repository;
			var success = true;
			try
			{
				if (ComponentAction == ComponentAction.Install || ComponentAction == ComponentAction.Upgrade)
				{
					foreach (var target in Targets)
					{
						if (!ShouldRun(target))
						{
							Log.Write($"Skip target: {target.ID}");
							continue;
						}

						target.ExecutionComplete += repository.TargetCompleted;
						bool result;
						try
						{
							result = target.Execute();
						}
						finally
						{
							target.ExecutionComplete -= repository.TargetCompleted;
						}
						repository.AddOwner(target.ID, Name);

						if (!result)
						{
							success = false;
							Log.WriteError($"Target failed to execute: {target.ID}");
							if (Settings.BreakOnError || (target.Critical && Settings.BreakOnCritical))
							{
								throw new TerminateInstallException(string.Empty, target);
							}
						}
					}
				}
				else if (ComponentAction == ComponentAction.Uninstall || ComponentAction == ComponentAction.Remove)
				{
					foreach (var target in Targets.AsEnumerable().Reverse())
					{
						if (target.Action is IUninstallAble uninstallAble && target.Attribute != TargetAttribute.NeverRemove && repository.CanUninstall(target.ID, Name))
						{
							success &= uninstallAble.Uninstall(target);
						}
					}
				}
			}
			finally
			{
				if (stamp)
				{
					repository.Save();
				}
				Log.WriteUnindent($"End component: {DisplayName}, result: {success}");
			}
			return success;
		}

		/// <summary>
		/// Never and Skip targets do not run; a target run once per id or version does not run
		/// again once the repository holds a successful run, unless it is to always execute.
		/// </summary>
		private static bool ShouldRun(Target target)
		{
			if (target.Action.Run == RunCondition.Never || target.Attribute == TargetAttribute.Skip || target.Attribute == TargetAttribute.Exclude)
			{
				return false;
			}
			if (target.Action.Run == RunCondition.Always || target.Action.Run == RunCondition.DeterminedByAction || target.Attribute == TargetAttribute.AlwaysExecute)
			{
				return true;
			}
			return !SystemMetadata.Repository.TargetHasRun(target.ID, SystemMetadata.Repository.Version);
		}

		/// <summary>
		/// The default sort order of an action type: the place of the type, or of its nearest base
		/// type, among the install phases; 0 (first) for others.
		/// </summary>
		public static int GetDefaultOrderingForType(Type type)
		{
			for (var current = type; current != null; current = current.BaseType)
			{
				var index = Array.IndexOf(PhaseOrder, current);
				if (index >= 0)
				{
					return index * 100;
				}
			}
			return 0;
		}

		public XmlNode Save()
		{
			var doc = new XmlDocument();
			doc.LoadXml("<Component/>");
			var element = doc.DocumentElement;
			element.SetAttribute("id", ID);
			element.SetAttribute("name", Name);
			element.SetAttribute("displayName", DisplayName);
			if (ComponentCategory != ComponentCategory.Unknown)
			{
				element.SetAttribute("category", ComponentCategory.ToString());
			}
			if (Dependencies.Count > 0)
			{
				var dependencies = element.AppendChild(doc.CreateElement("Dependencies"));
				foreach (var dependency in Dependencies)
				{
					dependencies.AppendChild(doc.ImportNode(dependency.Save(), true));
				}
			}
			return element;
		}

		public override string ToString()
		{
			return DisplayName;
		}
	}
}
