namespace SourceCode.Forms.Utilities
{
	/// <summary>
	/// Extensions for the ViewCreationOption, FormBehaviorOption and FormGenerationOption enums.
	/// </summary>
	public static class Extensions
	{
		/// <summary>
		/// Checks for the existence of a flag in an enum.
		/// </summary>
		/// <param name="collection">The enum to check on for the flag</param>
		/// <param name="check">The flag to check for (can be a combination of flags)</param>
		/// <returns>True: If the enum contains the flag, False: If the enum does not contain the flag</returns>
		public static bool Contains(this SourceCode.Forms.Utilities.ViewCreationOption collection, SourceCode.Forms.Utilities.ViewCreationOption check)
		{
			// True only when every bit of check is set; for example collection 0b0110 and check
			// 0b0010 gives true, check 0b0011 gives false. A zero check always gives true.
			return (collection & check) == check;
		}

		/// <summary>
		/// Checks for the existence of a flag in an enum.
		/// </summary>
		/// <param name="collection">The enum to check on for the flag</param>
		/// <param name="check">The flag to check for (can be a combination of flags)</param>
		/// <returns>True: If the enum contains the flag, False: If the enum does not contain the flag</returns>
		public static bool Contains(this SourceCode.Forms.Utilities.FormBehaviorOption collection, SourceCode.Forms.Utilities.FormBehaviorOption check)
		{
			// True only when every bit in check is also set in collection. A check combining
			// several flags passes only if all of them are present, and a zero check always
			// passes.
			return (collection & check) == check;
		}

		/// <summary>
		/// Checks for the existence of a flag in an enum.
		/// </summary>
		/// <param name="collection">The enum to check on for the flag</param>
		/// <param name="check">The flag to check for (can be a combination of flags)</param>
		/// <returns>True: If the enum contains the flag, False: If the enum does not contain the flag</returns>
		public static bool Contains(this SourceCode.Forms.Utilities.FormGenerationOption collection, SourceCode.Forms.Utilities.FormGenerationOption check)
		{
			// All bits of check must be present in collection, so combined flags need every member
			// set, and a zero check returns true for any value.
			return (collection & check) == check;
		}
	}
}
