using System.Collections.Generic;

namespace SourceCode.Forms.AppFramework
{
	/// <summary>
	/// Smart method abstraction.
	/// </summary>
    internal interface ISmartMethodWrapper
    {
		/// <summary>
		/// Gets input properties of each smart method
		/// </summary>
        List<ISmartPropertyWrapper> InputProperties { get; }

		/// <summary>
		/// Gets associated smart methods.
		/// </summary>
		/// <returns>List of Smart Methods.</returns>
		List<ISmartMethodWrapper> GetAssociatedMethods();
    }
}
