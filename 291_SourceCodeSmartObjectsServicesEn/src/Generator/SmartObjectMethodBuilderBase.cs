using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Exceptions;
using SourceCode.SmartObjects.Services.Endpoints.Rest.Extensions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Generator
{
	/// <summary>
	/// Fluent builder that turns a .NET method into a service method; each step returns the builder
	/// so calls can be chained.
	/// </summary>
	internal abstract class SmartObjectMethodBuilderBase
	{
		private readonly MethodInfo _dotNetMethod;
		private readonly Method _method;
		private readonly RestMethodAttribute _restMethodAttribute;
		private readonly IEndpointFormatter _endpointFormatter;

		public abstract SmartObjectMethodBuilderBase AddReturnProperties();

		protected SmartObjectMethodBuilderBase(MethodInfo methodInfo, IEndpointFormatter endpointFormatter)
		{
			if (methodInfo == null)
			{
				throw new ArgumentNullException(nameof(methodInfo));
			}

			if (endpointFormatter == null)
			{
				throw new ArgumentNullException(nameof(endpointFormatter));
			}

			_dotNetMethod = methodInfo;
			_endpointFormatter = endpointFormatter;
			_method = new Method();
			// Records the source method on the service method so it can be resolved later.
			Method.AddResolvedMethod(methodInfo);
			// Without the attribute an empty one is used, so MethodName is null and the .NET
			// method name drives naming.
			_restMethodAttribute = DotNetMethod.TryGetAttribute<RestMethodAttribute>(out var attribute) ? attribute : new RestMethodAttribute();
		}

		protected RestMethodAttribute RestMethodAttribute => _restMethodAttribute;

		/// <summary>
		/// The .NET method that <see cref="Method" /> will be built from.
		/// </summary>
		protected MethodInfo DotNetMethod => _dotNetMethod;

		/// <summary>
		/// The service method being built.
		/// </summary>
		protected Method Method => _method;

		/// <summary>
		/// Formatter used to serialize and deserialize complex types.
		/// </summary>
		protected IEndpointFormatter EndpointFormatter => _endpointFormatter;

		protected void AddReturnProperty()
		{
			if (DotNetMethod.ReturnParameter == null)
			{
				throw new RestBrokerException(Resources.Exception_UnableToDetermineReturnParameter);
			}

			try
			{
				// File return types are added as a file property and skip the generic return
				// property path.
				if (DotNetMethod.ReturnParameter.IsReturnProperty() && DotNetMethod.ReturnType.IsFileType())
				{
					Method.AddReturnFileProperty(EndpointFormatter, DotNetMethod.ReturnParameter);
					return;
				}
			}
			catch (NotImplementedException e)
			{
				throw new RestBrokerException(Resources.Exception_UnableToDetermineReturnParameter, e);
			}

			AddReturnProperty(GetDotNetType());
		}

		/// <summary>
		/// Adds a return property to the <see cref="Method"/> .
		/// </summary>
		/// <param name="propertyInfo">Information about the property to add.</param>
		/// <returns>The return property or <c>null</c>.</returns>
		protected Property AddReturnProperty(PropertyInfo propertyInfo)
		{
			// Write-only or missing properties are skipped and yield null.
			if (propertyInfo == null || !propertyInfo.CanRead)
			{
				return null;
			}

			var serviceInstance = Method.GetServiceInstance();
			var propertyDisplayName = serviceInstance.GetPropertyDisplayName(propertyInfo.Name, propertyInfo.PropertyType);
			var property = AddReturnProperty(propertyInfo.PropertyType, propertyInfo.Name, propertyDisplayName);
			property.AddPropertyInfoName(propertyInfo);
			return property;
		}

		/// <summary>
		/// Adds the single return <see cref="Property"/> for the return type of the .NET method.
		/// </summary>
		/// <param name="propertyName">The name of the return property.</param>
		/// <param name="displayName">The display name of the return property.</param>
		protected void AddReturnProperty(string propertyName, string displayName)
		{
			AddReturnProperty(GetDotNetType(), propertyName, displayName);
		}

		#region AddReturnProperties overloads

		protected void AddReturnProperty(Type type)
		{
			var returnPropertyName = Method.GetReturnPropertyName(type);
			AddReturnProperty(type, returnPropertyName, Method.GetServiceInstance().GetPropertyDisplayName(returnPropertyName, type));
		}

		protected void AddReturnProperties(Type type)
		{
			if (type.IsSimpleType() || type.IsEnum)
			{
				AddReturnProperty(type);
				return;
			}

			// Stops at the first property that cannot be added, leaving later properties out.
			foreach (var propertyInfo in type.GetComplexType().GetValidProperties(EndpointFormatter))
			{
				if (AddReturnProperty(propertyInfo) == null)
				{
					return;
				}
			}
		}

		private Property AddReturnProperty(Type type, string propertyName, string displayName)
		{
			var serviceObject = Method.GetServiceObject();
			if (serviceObject == null)
			{
				throw new NullReferenceException(nameof(serviceObject));
			}

			// Reserved prefixes are trimmed before the property is created, so names never keep
			// them.
			TypeNameGenerator.TrimIdentifierPrefix(ref propertyName);
			TypeNameGenerator.TrimIdentifier(ref displayName);
			var returnProperty = serviceObject.AddProperty(EndpointFormatter, type, propertyName, displayName);

			// Skips a return property whose name is already listed, so repeated calls do not
			// duplicate it.
			if (returnProperty != null && !Method.ReturnProperties.Contains(returnProperty.Name))
			{
				Method.ReturnProperties.Add(returnProperty);
			}

			return returnProperty;
		}

		#endregion AddReturnProperties overloads

		/// <summary>
		/// Sets the internal and display name.
		/// </summary>
		/// <param name="name">Name to set, in the form of "[baseName]_[restName]".</param>
		/// <param name="displayName">DisplayName to set, in the form of "[OperationType] ([restName])".</param>
		/// <param name="methodType">Type of method.</param>
		/// <returns>Itself.</returns>
		protected SmartObjectMethodBuilderBase SetFrameworkName(string name, string displayName, MethodType methodType)
		{
			Method.Type = methodType;
			Method.Name = GetMethodInternalName(name, DotNetMethod.Name);
			// Example: display "Read Item" with no attribute on type Read gives "Read Item
			// (Read)".
			Method.MetaData.DisplayName = displayName + Constants.DisplayWordSeparator + "(" + GetDisplayName(methodType) + ")";
			return this;
		}

		/// <summary>
		/// Sets the internal and display name.
		/// </summary>
		/// <param name="methodType">Type of method.</param>
		/// <returns>Itself.</returns>
		public SmartObjectMethodBuilderBase SetName(MethodType methodType)
		{
			return SetName(methodType, GetDisplayName(methodType));
		}

		/// <summary>
		/// Sets the internal and display name.
		/// </summary>
		/// <param name="methodType">Type of method.</param>
		/// <param name="displayName">Display name</param>
		/// <returns>Itself.</returns>
		public SmartObjectMethodBuilderBase SetName(MethodType methodType, string displayName)
		{
			return SetName(methodType.ToString("G"), displayName, methodType);
		}

		/// <summary>
		/// Sets the internal and display name.
		/// </summary>
		/// <param name="name">Name to set.</param>
		/// <param name="displayName">Parameter to set method display name.</param>
		/// <param name="methodType">Type of method.</param>
		/// <returns>Itself.</returns>
		private SmartObjectMethodBuilderBase SetName(string name, string displayName, MethodType methodType)
		{
			Method.Type = methodType;

			// No attribute. Maintain current name.
			if (string.IsNullOrWhiteSpace(RestMethodAttribute.MethodName))
			{
				Method.Name = GetMethodInternalName(name, DotNetMethod.Name);
				var endPointHttpMethodName = DotNetMethod.Name.LeftOf(Constants.InternalWordSeparator).ToUpper(CultureInfo.CurrentCulture);
				Method.MetaData.DisplayName = (displayName ?? Common.Properties.Resources.Execute_Method_DisplayName) + Constants.DisplayWordSeparator + "(" + endPointHttpMethodName + ")";
			}
			else // Attribute found.
			{
				Method.Name = GetMethodInternalName(name, RestMethodAttribute.MethodName);
				// When the display name contains the serialize text, the attribute name is
				// appended in brackets; otherwise the attribute name alone is shown.
				Method.MetaData.DisplayName = displayName.IndexOf(Common.Properties.Resources.Serialize_Method_DisplayName, StringComparison.OrdinalIgnoreCase) < 0
					? RestMethodAttribute.MethodName
					: displayName + Constants.DisplayWordSeparator + "(" + RestMethodAttribute.MethodName + ")";
			}

			return this;
		}

		public SmartObjectMethodBuilderBase AddParameters(ServiceObject serviceObject)
		{
			foreach (var parameterInfo in DotNetMethod.GetParameters().Where(p => !p.IsReturnProperty()))
			{
				// File property is different from the generic ones.
				// Must be before the generic properties so that serialization can take place.
				if (parameterInfo.ParameterType.IsFileType())
				{
					// Remove reserved name e.g. 'idx_'
					var propertyName = parameterInfo.Name;
					TypeNameGenerator.TrimIdentifierPrefix(ref propertyName);

					var fileProperty = new FileProperty { Name = propertyName, MetaData = { DisplayName = propertyName }, SoType = SoType.File };
					// Keeps the untrimmed parameter name so the value can be matched back to the
					// .NET parameter.
					fileProperty.MetaData.ServiceProperties["parameterInfoName"] = parameterInfo.Name;
					fileProperty.AddResolvedType(EndpointFormatter, parameterInfo.ParameterType);
					serviceObject.Properties.Create(fileProperty);
					Method.InputProperties.Add(fileProperty);
					continue;
				}

				AddParameter(parameterInfo);
			}

			return this;
		}

		/// <summary>
		/// Adds the method to the service object.
		/// </summary>
		/// <param name="serviceObject">The service object to add the method to.</param>
		public SmartObjectMethodBuilderBase AddToServiceObject(ServiceObject serviceObject)
		{
			AddToServiceObject(serviceObject, MethodPosition.Last);
			return this;
		}

		/// <summary>
		/// Adds the method to the service object at the specified position.
		/// </summary>
		/// <param name="serviceObject">The service object to add the method to.</param>
		/// <param name="position">Indicates where to insert the method.</param>
		public SmartObjectMethodBuilderBase AddToServiceObject(ServiceObject serviceObject, MethodPosition position)
		{
			switch (position)
			{
				case MethodPosition.BeforeSerializeMethod:
				case MethodPosition.AfterSerializeMethods:
					var methodIndex = serviceObject.GetSerializeMethodIndex();
					// For BeforeSerializeMethod the index is one less than the serialize method's,
					// floored at 0; for AfterSerializeMethods it is that index itself.
					var insertIndex = position == MethodPosition.BeforeSerializeMethod
						? methodIndex > 0 ? methodIndex - 1 : 0
						: methodIndex;
					serviceObject.Methods.Insert(insertIndex, Method);
					break;

				case MethodPosition.Last:
					_ = serviceObject.Methods.Create(Method);
					break;

				case MethodPosition.First:
					serviceObject.Methods.Insert(0, Method);
					break;

				default:
					break;
			}

			return this;
		}

		protected static string GetUniqueParameterName(Method method, string parameterName)
		{
			// Suffixing the method name keeps parameter names distinct across methods, e.g. "id"
			// in "Read_x" becomes "id_Read_x" before uniqueness checks.
			return method.GetUniquePropertyName(parameterName + Constants.InternalWordSeparator + method.Name);
		}

		/// <summary>
		/// Adds parameter to <see cref="Method"/>.
		/// </summary>
		/// <param name="parameterName">Name of parameter to add.</param>
		/// <param name="type">Type of parameter to add.</param>
		/// <param name="required">Whether or not to make parameter required.</param>
		/// <returns>The parameter.</returns>
		protected MethodParameter AddParameter(string parameterName, Type type, bool required)
		{
			var parameter = AddParameter(parameterName, type);
			parameter.IsRequired = required;
			return parameter;
		}

		/// <summary>
		/// Adds parameter to <see cref="Method"/>.
		/// </summary>
		/// <param name="parameterName">Name of parameter to add.</param>
		/// <param name="type">Type of parameter to add.</param>
		/// <returns>The parameter.</returns>
		protected MethodParameter AddParameter(string parameterName, Type type)
		{
			var displayName = Method.GetServiceInstance().GetPropertyDisplayName(parameterName, type);
			// Display names are made unique within the method before trimming.
			var uniqueDisplayName = Method.GetUniqueParameterDisplayName(displayName);
			var systemName = GetUniqueParameterName(Method, FormatText.SystemName(parameterName));
			TypeNameGenerator.TrimIdentifierPrefix(ref systemName);
			TypeNameGenerator.TrimIdentifier(ref uniqueDisplayName);
			return Method.AddParameter(EndpointFormatter, systemName, uniqueDisplayName, type);
		}

		protected void AddCommonReturnProperties()
		{
			// List methods get no HttpResponseCode return property.
			if (Method.Type != MethodType.List)
			{
				Method.AddReturnProperty(EndpointFormatter, Constants.HttpResponseCode, typeof(int));
			}
		}

		protected void AddParameter(ParameterInfo parameterInfo)
		{
			if (parameterInfo == null)
			{
				throw new ArgumentNullException(nameof(parameterInfo));
			}

			var parameterType = parameterInfo.ParameterType;
			if (parameterType == typeof(void))
			{
				return;
			}

			var methodParameter = AddParameter(parameterInfo.Name, parameterType);
			methodParameter.AddParameterInfoName(parameterInfo);
			// Optional .NET parameters become non-required service parameters.
			methodParameter.IsRequired = !parameterInfo.IsOptional;
		}

		protected static string GetMethodInternalName(string methodName, string actualName)
		{
			if (string.IsNullOrWhiteSpace(methodName))
			{
				throw new ArgumentNullException(nameof(methodName));
			}

			if (string.IsNullOrWhiteSpace(actualName))
			{
				// Blank names reduce to "", giving "name_" as the result.
				actualName = string.Empty;
			}

			if (Constants.InternalIllegalCharacters.IsMatch(actualName))
			{
				// Example: "Get Items" becomes "Get_Items", so "Read" plus it yields
				// "Read_Get_Items".
				actualName = Constants.InternalIllegalCharacters.Replace(actualName, Constants.InternalWordSeparator);
			}

			return methodName + Constants.InternalWordSeparator + actualName;
		}

		public SmartObjectMethodBuilderBase SetEndpointType(RestEndpointMethodType endpointMethodType)
		{
			// Uses Add, so calling this twice on one builder throws on the duplicate key.
			_method.MetaData.ServiceProperties.Add("endpointMethodType", endpointMethodType.ToString());
			return this;
		}

		private Type GetDotNetType()
		{
			// Read methods expose the underlying type; other method types expose the complex type.
			return Method.Type == MethodType.Read
				? DotNetMethod.ReturnType.GetUnderlyingType()
				: DotNetMethod.ReturnType.GetComplexType();
		}

		private string GetDisplayName(MethodType methodType)
		{
			return string.IsNullOrWhiteSpace(RestMethodAttribute.MethodName)
				? methodType.ToString("G")
				: RestMethodAttribute.MethodName;
		}
	}
}
