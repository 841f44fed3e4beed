/*
 * Describes one named value an action reads from a target; the InputParameter, Required and
 * Default attributes let TokenPayload build these descriptions from a class's properties.
 */
using System;

namespace SourceCode.Install.Package.Actions
{
	/// <summary>
	/// The TargetParameter specifies parameters that can be passed in to the actions.
	/// </summary>
	public class TargetParameter
	{
		public string Name;
		public object DefaultValue;
		public DesiredValueType DesiredvalueType;
		public bool Required;

		/// <summary>
		/// Required defaults to true here, but TokenPayload overwrites it from the Required
		/// attribute.
		/// </summary>
		public TargetParameter(string name, bool required = true)
		{
			this.Name = name;
			this.Required = required;
		}

		public bool HasDefault => DefaultValue != null;

		public override string ToString()
		{
			return this.Name;
		}
	}

	public class InputParameter : Attribute
	{
		public readonly string Name;

		public InputParameter(string name)
		{
			this.Name = name;
		}
	}

	public class Required : Attribute
	{

	}

	public class Default : Attribute
	{
		public readonly object Value;
		public Default(object value) { this.Value = value; }
	}
}
