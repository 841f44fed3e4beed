using System.Collections.Generic;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Builders

{
	#region Class

	/// <summary>
	///     List Item Executable Object Builder
	/// </summary>
	internal class ListItemExecutableObjectBuilder
		: ExecutableObjectBuilderBase, IExecutableObjectBuilder<IExecutableObject>
	{
		#region Properties

		/// <summary>
		///     Result
		/// </summary>
		public IList<IExecutableObject> Result { get; private set; }

		#endregion Properties

		#region Constructors

		///  <summary>
		///     Initializes a new instance of the <see cref="ListItemExecutableObjectBuilder"/> class.
		///  </summary>
		///  <param name="executionInfo">Operation context</param>
		public ListItemExecutableObjectBuilder(IOperationContext executionInfo)
			: base(executionInfo)
		{
		}
		#endregion Constructors

		#region Methods

		/// <summary>
		///     Create Executable Core Object
		/// </summary>
		/// <returns>Instance of <see cref="IExecutableObject" />.</returns>
		public IExecutableObject Create()
		{
			// Each call creates a new executable object around the same operation context and
			// replaces Result with a one-item list holding it.
			var coreObject = new ListItemExecutableObject(OperationContext);

			Result = new List<IExecutableObject>
			{
				coreObject
			};

			// The returned object is the same instance stored in Result.
			return coreObject;
		}

		#endregion Methods
	}

	#endregion Class
}
