using System;
using System.Linq;
using System.Xml;
using SourceCode.Install.Package.Actions;

namespace SourceCode.Install.Package.Factories
{
	/// <summary>
	/// Creates single install actions by name, as the PowerShell cmdlets do to run or save one alone.
	/// </summary>
	public static class ActionFactory
	{
		/// <summary>
		/// The action type a name gives: its type relative to the actions namespace (as a package
		/// element names it, e.g. "CreateDirectory" or "IIS.CreateSite"), or its simple class name.
		/// </summary>
		public static Type GetActionType(string name)
		{
			var types = typeof(ActionBase).Assembly.GetTypes().Where(t => typeof(ActionBase).IsAssignableFrom(t) && !t.IsAbstract).ToList();
			var type = types.FirstOrDefault(t => PackageFactory.GetActionElementName(t).Equals(name, StringComparison.OrdinalIgnoreCase))
				?? types.FirstOrDefault(t => t.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
			if (type == null)
				throw new ArgumentException($"Unknown install action: {name}", nameof(name));
			return type;
		}

		public static IInstallAction GetActionFromType(Type type)
		{
			return (IInstallAction)Activator.CreateInstance(type);
		}

		public static XmlNode SaveActionToXml(IInstallAction action)
		{
			return ((ActionBase)action).Save();
		}
	}
}
