using System;
using SourceCode.Runtime.Services.Workflow;
using SourceCode.Framework.Configuration;
using SourceCode.Data;

namespace SourceCode.Runtime.Services.Workflow
{
	/// <summary>Represents an assembly in the system.</summary>
	/// <remarks><note>This type is an internal part of the Runtime.Services.Proc.Autoregistration feature.</note></remarks>
	[Serializable]
	public class AssemblyReferenceInfo
	{
		/// <summary>The path of the original reference to the current process.</summary>
		public string OriginalPath;

		/// <summary>The contents of the reference.</summary>
		public Byte[] Source;
	} // AssemblyReferenceInfo
}
