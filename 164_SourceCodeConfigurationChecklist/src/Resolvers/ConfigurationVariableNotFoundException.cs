using System;
using System.Runtime.Serialization;

namespace SourceCode.Configuration.Checklist.Resolvers
{
	/// <summary>
	/// This exception is to be thrown when a resolver cannot find a given configuration variable.
	/// </summary>
	[Serializable()]
	public class ConfigurationVariableNotFoundException : Exception, ISerializable
	{
		private string _name;
	
		/// <summary>
		/// The name of the configuration variable that was not found.
		/// </summary>
		public string Name
		{
			get{ return _name;}
		}

		/// <summary>
		/// Initializes a new instance of ConfigurationVariableNotFoundException.
		/// </summary>
		public ConfigurationVariableNotFoundException() : base()
		{}

		/// <summary>
		/// Initializes a new instance of ConfigurationVariableNotFoundException.
		/// </summary>
		public ConfigurationVariableNotFoundException(string name) :
            base(string.Format(Properties.Resources.ConfigVariableNotFound,name))
		{
			// Kept apart from the localized message so handlers can read the name without parsing
			// text.
			this._name = name;
		}

		/// <summary>
		/// Initializes a new instance of ConfigurationVariableNotFoundException.
		/// </summary>
		protected ConfigurationVariableNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// Must use the same "name" key that GetObjectData writes, or the name is lost on
			// deserialization.
			this._name = info.GetString("name");
		}

		/// <summary>
		/// Adds the name to the serialized state so it survives serialization along with the base
		/// exception data.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("name",this._name);
		}

	}
}
