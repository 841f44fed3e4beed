/*
 * Maps a generated flag and a user-modified flag to a CreationMethod.
 */
namespace SourceCode.Forms.Client
{
	#region CreationMethodHelper

	internal sealed class Global
	{
		internal static CreationMethod GetCreationMethod(bool isGenerated, bool isUserModified)
		{
			CreationMethod result;
			// User modification wins: (true, true) gives UserModified, and only (false, false)
			// gives Unknown.
			if (isGenerated && !isUserModified) result = CreationMethod.Generated;
			else if (!isGenerated & isUserModified) result = CreationMethod.UserModified;
			else if (isUserModified) result = CreationMethod.UserModified;
			else result = CreationMethod.Unknown;
			return result;
		}
	}

	#endregion
}
