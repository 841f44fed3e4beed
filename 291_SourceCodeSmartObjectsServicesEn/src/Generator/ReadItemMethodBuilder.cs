using System;
using System.Linq;
using System.Reflection;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Exceptions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator
{
	/// <summary>
	/// Builds a Read method that returns one element of an array result, picked by an "Index"
	/// parameter.
	/// </summary>
	internal class ReadItemMethodBuilder : SmartObjectMethodBuilderBase
	{
		private ReadItemMethodBuilder(MethodInfo methodInfo, IEndpointFormatter endpointFormatter)
			: base(methodInfo, endpointFormatter) { }

		/// <inheritdoc/>
		public override SmartObjectMethodBuilderBase AddReturnProperties()
		{
			// Index is optional so a caller may omit it.
			AddParameter("Index", typeof(long), false);

			// For arrays of simple types the element type becomes the single return property;
			// otherwise the complex type is used.
			var returnType = DotNetMethod.ReturnType.IsSimpleType()
				? DotNetMethod.ReturnType.GetElementType()
				: DotNetMethod.ReturnType.GetComplexType();
			AddReturnProperty(returnType);

			AddCommonReturnProperties();
			return this;
		}

		/// <summary>
		/// Creates a <see cref="ReadItemMethodBuilder"/>.
		/// </summary>
		/// <param name="methodInfo">The .NET method to create the method from.</param>
		/// <param name="endpointFormatter">The <see cref="IEndpointFormatter"/> used to serialize and deserialize complex types.</param>
		/// <returns>A new read item method builder.</returns>
		/// <exception cref="RestBrokerException">The return type must be an array.</exception>
		public static ReadItemMethodBuilder Create(MethodInfo methodInfo, IEndpointFormatter endpointFormatter)
		{
			// Only array-returning methods qualify, since an item is selected by index.
			if (!methodInfo.ReturnType.IsArray)
			{
				throw new RestBrokerException(Resources.Error_ReadItemMethodRestrictions);
			}

			var methodBuilder = new ReadItemMethodBuilder(methodInfo, endpointFormatter);
			methodBuilder.SetFrameworkName(Constants.ReadItemMethodNamePrefix, Resources.ReadItem_Method_DisplayName, MethodType.Read)
				.SetEndpointType(RestEndpointMethodType.ReadItem);
			return methodBuilder;
		}
	}
}
