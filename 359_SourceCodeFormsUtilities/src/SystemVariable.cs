/*
 * Holds the name, display name and data type of one system variable.
 */
namespace SourceCode.Forms.Utilities
{
	internal class SystemVariable
	{
		internal SystemVariable()
		{
		}

		/// <summary>
		/// Each argument goes through ThrowHelper.CheckNullOrEmpty before any property is set; the
		/// parameterless constructor leaves all three null.
		/// </summary>
		internal SystemVariable( string name, string displayName, string dataType )
		{
			ThrowHelper.CheckNullOrEmpty( "name", name );
			ThrowHelper.CheckNullOrEmpty( "displayName", displayName );
			ThrowHelper.CheckNullOrEmpty( "dataType", dataType );
			Name = name;
			DisplayName = displayName;
			DataType = dataType;
		}

		internal string Name { get; set; }

		internal string DisplayName { get; set; }

		internal string DataType { get; set; }
	}
}
