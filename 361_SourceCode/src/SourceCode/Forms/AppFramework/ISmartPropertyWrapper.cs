using System;

namespace SourceCode.Forms.AppFramework
{
	/// <summary>
	/// Smart Property wrapper.
	/// </summary>
    internal interface ISmartPropertyWrapper
    {
		/// <summary>
		/// Gets display name.
		/// </summary>
		string DisplayName { get; }

		/// <summary>
		/// Gets or sets value.
		/// </summary>
		string Value { get; set; }

		/// <summary>
		/// Gets index by name.
		/// </summary>
		/// <param name="name">Name of the property.</param>
		/// <returns>Property index</returns>
		int GetIndexByName(string name);

		/// <summary>
		/// Gets value by index.
		/// </summary>
		/// <param name="index">Index of the property.</param>
		/// <returns>Value.</returns>
		string GetValueByIndex(int index);
    }
}
