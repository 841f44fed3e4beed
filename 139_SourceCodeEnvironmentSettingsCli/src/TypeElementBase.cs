namespace SourceCode.EnvironmentSettings.Client
{
	using System.Configuration;
	using System.IO;
	using System.Reflection;

	/// <summary>
	/// Base class for our named configuration elements that are backed by some class.
	/// </summary>
	public abstract class TypeElementBase : NamedElement
	{
		public TypeElementBase()
		{ }

		public TypeElementBase(string name, string type, string assembly)
			: base(name)
		{
			Type = type;
			Assembly = assembly;
		}

		#region Configuration Attributes
		[ConfigurationProperty("type", IsRequired=true)]
		public string Type
		{
			get
			{
				return (string)base["type"];
			}
			set
			{
				base["type"] = value;
			}
		}

		[ConfigurationProperty("assembly", IsRequired=true)]
		public string Assembly
		{
			get
			{
				return (string)base["assembly"];
			}
			set
			{
				base["assembly"] = value;
			}
		}

		/// <summary>
		/// Creates an instance of the configured type from the configured assembly.
		/// </summary>
		/// <returns></returns>
		public virtual object CreateInstance()
		{
			System.Reflection.Assembly assembly = null;
			object item = null;

			// A rooted path is loaded from that file; anything else is treated as an assembly name
			// and resolved by normal binding. Load failures throw.
			if (Path.IsPathRooted(Assembly))
			{
				assembly = System.Reflection.Assembly.LoadFrom(Assembly);
			}
			else
			{
				assembly = System.Reflection.Assembly.Load(Assembly);
			}

			if (assembly != null)
			{
				// create an object of type item.Type from this assembly
				item = assembly.CreateInstance(Type);
			}
			// Null when the assembly has no type of that name; the type needs a public
			// parameterless constructor.
			return item;
		} 
		#endregion
	}
}
