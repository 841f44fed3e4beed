namespace SourceCode.Runtime.Services.Workflow
{
	/// <summary>Contains information about an assembly.</summary>
	/// <remarks><note>This type is an internal part of the Runtime.Services.Proc.Autoregistration feature.</note></remarks>
	internal class Assembly : IAssembly
	{
		/// <summary>Creates a new <see cref="T:SourceCode.Runtime.Services.Workflow.Assembly"/> instance.</summary>
		public Assembly() { }
		#region Properties

		/// <summary>Gets the ID of the assembly.</summary>
		/// <value>The ID of the assembly.</value>
		public int Id { get; internal set; }

		/// <summary>Gets the name of the assembly.</summary>
		/// <value>The name of the assembly.</value>
		public string Name { get; internal set; }

		/// <summary>Gets the name of the process that the assembly belongs to.</summary>
		/// <value>The name of the process that the assembly belongs to.</value>
		public string ProcessName { get; internal set; }

		/// <summary>Gets the version of the process that the assembly belongs to.</summary>
		/// <value>The version of the process that the assembly belongs to.</value>
		public int ProcessVersion { get; internal set; }
		#endregion
	} // Assembly
}
