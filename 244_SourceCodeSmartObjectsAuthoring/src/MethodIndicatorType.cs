using SourceCode.Framework;

namespace SourceCode.SmartObjects.Authoring
{
	/// <summary>
	/// Represents the type of indicator (e.g. required, input)
	/// </summary>
	public enum MethodIndicatorType
	{
		/// <summary>
		/// Represents a required indicator
		/// </summary>
		Requireds,
		/// <summary>
		/// Represents an input indicator
		/// </summary>
		Inputs,
		/// <summary>
		/// Represents a return indicator
		/// </summary>
		Returns,
		/// <summary>
		/// Represents a parameters indicator
		/// </summary>
		Parameters
	}
}
