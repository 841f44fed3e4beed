#region Using Directives

using System;

#endregion

namespace SourceCode.Forms.Client
{
	/// <summary>
	/// Sealed, and its constructors are internal, so only this assembly creates instances.
	/// </summary>
	public sealed class Translation : ITranslation
	{
		/// <summary>
		/// Leaves every property null until the setters or Load fill it.
		/// </summary>
		internal Translation() { }

		internal Translation(string key, string value, string direction, string templateValue, string templateDescription)
		{
			Key = key;
			Value = value;
			Direction = direction;
			TemplateValue = templateValue;
			TemplateDescription = templateDescription;
		}

		public string Key { get; set; }
		public string Value { get; set; }
		public string Direction { get; set; }
		public string TemplateValue { get; set; }
		public string TemplateDescription { get; set; }

		/// <summary>
		/// Reads five strings in a fixed order (Key, Value, Direction, TemplateValue,
		/// TemplateDescription); the archive must hold them in that order, or values end up in the
		/// wrong properties.
		/// </summary>
		internal void Load(SourceCode.Serialization.ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			Key = ax.GetString();
			Value = ax.GetString();
			Direction = ax.GetString();
			TemplateValue = ax.GetString();
			TemplateDescription = ax.GetString();
		}
	}
}
