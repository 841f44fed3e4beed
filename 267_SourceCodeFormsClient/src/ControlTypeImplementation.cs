using System;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client
{
	/// <summary>
	/// The class that implements a control type on one platform.
	/// </summary>
	internal sealed class ControlTypeImplementation
	{
		internal Guid Guid { get; private set; }
		internal string Platform { get; private set; }
		internal string FullName { get; private set; }
		internal bool IsSystem { get; private set; }

		internal void Load(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			Guid = ax.GetGuid();
			Platform = ax.GetString();
			FullName = ax.GetString();
			IsSystem = ax.GetBool();

			// The files follow, each its Guid, its order and the file's Guid; the client renders
			// none of them, so they are read past.
			if (ax.GetBool())
			{
				for (int count = ax.GetInt32(); count > 0; count--)
				{
					ax.GetGuid();
					ax.GetInt32();
					ax.GetGuid();
				}
			}
		}
	}
}
