using System;

namespace SourceCode.Configuration.Checklist.Resolvers
{
	/// <summary>
	/// Summary description for ProgramFiles.
	/// </summary>
	public class ProgramFiles : Resolver
	{
		#region Properties and Accessors
		/// <summary>
		/// Returns an unexpanded %...% reference, not a path, so the caller must expand it.
		/// IntPtr.Size is 8 only in a 64-bit process.
		/// </summary>
		protected override string GetValue()
		{
            string Platform = base.GetValue();

            // A missing or empty argument is treated as "64".
            if (string.IsNullOrEmpty(Platform))
            {
                Platform = "64";
            }
            if (IntPtr.Size == 8)
            {//we are running 64 bit OS
                if (Platform == "32")
                {//we want the 32 bit directory
                    return "%PROGRAMFILES(X86)%";
                }
                else
                {//we want the 64 bit directory, which automatically maps to "Program Files"
                    return "%PROGRAMFILES%";
                }
            }
            else
            {// we are running 32 bit.
                return "%PROGRAMFILES%";
            }
		}
		#endregion
	}
}
