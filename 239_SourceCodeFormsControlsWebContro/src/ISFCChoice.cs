namespace SourceCode.Forms.Controls.Web.ControlPack
{
	/// <summary>
	/// Interface shared by all derived Choice types
	/// </summary>
	interface ISFCChoice
	{
		/// <summary>
		/// All Choice types should have the ability to build on this method call
		/// </summary>
		void Generate();
	}
}
