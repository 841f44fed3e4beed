/*
 * Builds a service object description through chained calls. The constructor creates the
 * ServiceObject with derived metadata. The With* methods add a folder, properties, methods and
 * parameters. The nested PropertyBuilder, MethodBuilder and ParameterBuilder each add their item
 * to the parent collection as soon as they are constructed, and their End* methods hand control
 * back to the enclosing builder. Methods can only use properties already added to the service, and
 * names passed to MethodBuilder.WithParameter(bool, names) must first be registered with
 * WithParameterDefinition. The service-level WithInput and WithReturn act on the method last begun
 * by WithMethodBuilder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{
	/// <summary>
	/// The generic constraint cannot require an enum, so the constructor checks that at runtime.
	/// Each member's name becomes a method name.
	/// </summary>
	public sealed class ServiceObjectBuilder<M> where M : struct, IComparable, IFormattable, IConvertible
	{
		/// <summary>
		/// Parameter definitions are keyed by name, ignoring case under the current culture. They
		/// are only templates: MethodBuilder.WithParameter copies one into a method.
		/// </summary>
		readonly Dictionary<string, MethodParameter> _paramDefinitions = new Dictionary<string, MethodParameter>(StringComparer.CurrentCultureIgnoreCase);

		/// <summary>
		/// The object under construction. Every nested builder writes into its Properties and
		/// Methods collections.
		/// </summary>
		public readonly ServiceObject Service;
    
		public ServiceFolder Folder { get; private set; }

		public ServiceObjectBuilder(string name, string displayName = null, string description = null)
		{
			if (String.IsNullOrEmpty(name))
			{
				throw new ArgumentException("Name is required", "name");
			}

			if (!typeof(M).IsEnum)
			{
				throw new ArgumentException("Generic type M must be an Enum");
			}

			Service = new ServiceObject(name)
			{
				Active = true,
				MetaData = BuildMetadata(name, displayName, description)
			};
		}

		public ServiceObjectBuilder<M> WithServiceType(string type)
		{
			if (String.IsNullOrEmpty(type))
			{
				throw new ArgumentException("Type is required", "type");
			}

			Service.Type = type;
			return this;
		}

		public ServiceObjectBuilder<M> WithFolder(string name, string displayName = null, string description = null)
		{
			if (String.IsNullOrEmpty(name))
				throw new ArgumentException("Name is required", "name");

			// Each call replaces the folder, so only the folder from the last call is kept.
			Folder = new ServiceFolder(name);

			Folder.MetaData = BuildMetadata(name, displayName, description);

			return this;
		}

		public ServiceObjectBuilder<M> WithParameterDefinition(string name, SoType soType = SoType.Text, string displayName = null, string description = null)
		{
			if (String.IsNullOrEmpty(name))
				throw new ArgumentException("Name is required", "name");

			var parameter = ParameterBuilder.Create(name, soType, false, displayName, description);
			// Assigning through the indexer overwrites a definition with the same name, so "Id"
			// and "ID" end up as one entry.
			_paramDefinitions[name] = parameter;

			return this;
		}

		public ServiceObjectBuilder<M> WithProperty(string name, SoType soType, Type dotNetType, string displayName = null, string description = null)
		{
			if (String.IsNullOrEmpty(name))
				throw new ArgumentException("Name is required", "name");

			// The PropertyBuilder constructor adds the property to Service.Properties itself, so
			// the instance can be discarded. It throws if the name is already there.
			new PropertyBuilder(this, name, soType, dotNetType, displayName, description);

			return this;
		}

		public ServiceObjectBuilder<M> WithProperty(string name, SoType soType = SoType.Text, string displayName = null, string description = null)
		{
			return WithProperty(name, soType, null, displayName, description);
		}

		public PropertyBuilder WithPropertyBuilder(string name, SoType soType, string displayName = null, string description = null)
		{
			if (String.IsNullOrEmpty(name))
				throw new ArgumentException("Name is required", "name");

			return new PropertyBuilder(this, name, soType, displayName, description);
		}

		public ServiceObjectBuilder<M> WithMethod(M method, MethodType methodType, string displayName = null, string description = null)
		{
			// Unlike WithMethodBuilder, this does not set _method, so a later service-level
			// WithInput or WithReturn still targets the previously begun method.
			new MethodBuilder(this, method, methodType, displayName, description);
			return this;
		}

		public MethodBuilder WithMethodBuilder(M method, MethodType methodType, string displayName = null, string description = null)
		{
			// Remembers the new method so that the service-level WithInput and WithReturn can
			// reach it.
			return _method = new MethodBuilder(this, method, methodType, displayName, description);
		}

		/// <summary>
		/// The method WithMethodBuilder last began: callers that keep the service object builder
		/// add its inputs and returns here, and end it with EndMethod.
		/// </summary>
		MethodBuilder _method;

		public ServiceObjectBuilder<M> WithInput(bool required, params string[] properties)
		{
			// Requires a method begun by WithMethodBuilder and not yet ended by EndMethod.
			// Otherwise _method is null.
			_method.WithInput(required, properties);
			return this;
		}

		public ServiceObjectBuilder<M> WithReturn(params string[] properties)
		{
			_method.WithReturn(properties);
			return this;
		}

		public ServiceObjectBuilder<M> EndMethod()
		{
			// After this, WithInput and WithReturn on this builder have no method to act on until
			// WithMethodBuilder is called again.
			_method = null;
			return this;
		}

		/// <summary>
		/// Blank or missing text falls back step by step. For example, name "CustomerName" with no
		/// display name or description gives display name "Customer Name", and the description
		/// copies it.
		/// </summary>
		static MetaData BuildMetadata(string name, string displayName = null, string description = null)
		{
			if (String.IsNullOrEmpty(name))
				throw new ArgumentException("Name is required", "name");

			if (!String.IsNullOrEmpty(displayName))
				displayName = displayName.Trim();

			if (String.IsNullOrEmpty(displayName))
				displayName = SplitCamelCase(name);

			if (!String.IsNullOrEmpty(description))
				description = description.Trim();

			if (String.IsNullOrEmpty(description))
				description = displayName;

			return new MetaData(displayName, description);
		}

		/// <summary>
		/// Matches the character after each word boundary without consuming the one before it. For
		/// "getHTMLPage", 'H' matches (after lower 't') and 'P' matches (a capital after 'L' and
		/// before lower 'a'). For "Line2Item", '2' follows 'e' and 'I' follows '2'.
		/// </summary>
		static readonly Regex _regexCamelCase = new Regex(@"
            (   (?<=[a-z])[A-Z0-9] (?# lower-to-other boundaries) |
                (?<=[0-9])[a-zA-Z] (?# number-to-other boundaries) |
                (?<=[A-Z])[0-9] (?# cap-to-number boundaries; handles a specific issue with the next condition) |
                (?<=[A-Z])[A-Z](?=[a-z]) (?# handles longer strings of caps like ID or CMS by splitting off the last capital)
            )", RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);

		static string SplitCamelCase(string input)
		{
			if (input == null)
				return null;

			var replace = input.Trim();

			if (string.IsNullOrEmpty(replace))
				return string.Empty;

			replace = _regexCamelCase.Replace(replace, " $1").Trim();

			if (string.IsNullOrEmpty(replace))
				return string.Empty;

			var first = replace[0];
			// Only a lower-case first letter is changed, so "get HTML Page" ends as "Get HTML
			// Page".
			if (char.IsLower(first))
				replace = char.ToUpper(first) + replace.Substring(1);

			return replace;
		}


		/// <summary>
		/// Exists only for a property already added to the service, because the constructor
		/// registers it. Later calls change that same Property instance.
		/// </summary>
		public sealed class PropertyBuilder
		{
			readonly ServiceObjectBuilder<M> _serviceObjectBuilder;

			public readonly Property Property;

			internal PropertyBuilder(ServiceObjectBuilder<M> serviceObjectBuilder, string name, SoType soType, string displayName = null, string description = null)
				: this(serviceObjectBuilder, name, soType, null, displayName, description)
			{ }

			internal PropertyBuilder(ServiceObjectBuilder<M> serviceObjectBuilder, string name, SoType soType, Type dotNetType, string displayName = null, string description = null)
			{
				if (String.IsNullOrEmpty(name))
					throw new ArgumentException("Name is required", "name");

				_serviceObjectBuilder = serviceObjectBuilder;

				var serviceProperties = serviceObjectBuilder.Service.Properties;

				// Names are checked against the service's existing properties, so each property
				// can be declared once per service.
				if (serviceProperties.Contains(name))
					throw new ArgumentException(String.Format("Property '{0}' already exists on Service '{1}'", name, serviceObjectBuilder.Service.Name), "name");

				// Stores only the full name of the .NET type, or null when none is given.
				Property = new Property(name)
				{
					Name = name,
					MetaData = BuildMetadata(name, displayName, description),
					SoType = soType,
					Type = dotNetType != null ? dotNetType.FullName : null
				};

				serviceProperties.Create(Property);
			}

			public PropertyBuilder WithExtendType(string extend)
			{
				Property.ExtendType = extend;
				return this;
			}

			public PropertyBuilder WithServiceProperties(Service service)
			{
				// Writes into the metadata created by BuildMetadata in the constructor.
				Property.MetaData.ServiceProperties = service;
				return this;
			}

			public ServiceObjectBuilder<M> EndProperty()
			{
				return _serviceObjectBuilder;
			}
		}

		/// <summary>
		/// Adds its Method to the service on construction. Inputs, returns and parameters are then
		/// attached to that Method.
		/// </summary>
		public sealed class MethodBuilder
		{
			readonly ServiceObjectBuilder<M> _serviceObjectBuilder;

			public readonly Method Method;

			internal MethodBuilder(ServiceObjectBuilder<M> serviceObjectBuilder, M method, MethodType methodType, string displayName = null, string description = null)
			{
				_serviceObjectBuilder = serviceObjectBuilder;

				// The method name is the enum member's text. It is used both as the key in
				// Service.Methods and as the source of the display name.
				var m = method.ToString();

				if (String.IsNullOrEmpty(displayName))
				{
					// When no display name is given, a DescriptionAttribute on the enum field
					// supplies it. Without one, BuildMetadata splits the member name instead.
					var customAttributes = typeof(M).GetField(m).GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
					if (customAttributes != null && customAttributes.Length > 0)
						displayName = ((System.ComponentModel.DescriptionAttribute)customAttributes[0]).Description;
				}

				var methods = _serviceObjectBuilder.Service.Methods;

				if (methods.Contains(m))
					throw new ArgumentException(String.Format("Method '{0}' already exists on Service '{1}'", m, serviceObjectBuilder.Service.Name), "method");

				Method = new Method(m)
				{
					MetaData = BuildMetadata(m, displayName, description),
					Type = methodType
				};

				methods.Create(Method);
			}

			public MethodBuilder WithInput(bool required, params string[] properties)
			{
				if (properties == null || properties.Length == 0)
					return this;

				foreach (var name in properties)
				{
					if (String.IsNullOrEmpty(name))
						continue;

					// Blank names are skipped. Each other name becomes an input, and also a
					// required property when required is true.
					AddMethodProperty(Method, name, true, required, false);
				}

				return this;
			}

			public MethodBuilder WithOrderBy(string name)
			{
				if (String.IsNullOrEmpty(name))
					return this;

				// Adds the property only as a return, inserted at position 0 rather than appended,
				// and never as an input.
				AddMethodProperty(Method, name, false, false, true, true);

				return this;
			}

			public MethodBuilder WithReturn(params string[] names)
			{
				if (names == null || names.Length == 0)
					return this;

				foreach (var name in names)
				{
					if (String.IsNullOrEmpty(name))
						continue;

					AddMethodProperty(Method, name, false, false, true);
				}

				return this;
			}

			public MethodBuilder WithParameter(bool isRequired, params string[] names)
			{
				if (names == null || names.Length == 0)
					return this;

				foreach (var name in names)
				{
					if (String.IsNullOrEmpty(name))
						continue;

					// Copies from the definitions cache kept by the service builder, so the name
					// must have been registered first with WithParameterDefinition.
					AddMethodParameter(_serviceObjectBuilder._paramDefinitions, Method, name, isRequired);
				}

				return this;
			}

			public MethodBuilder WithParameter(string name, SoType soType, bool isRequired = false, string displayName = null, string description = null)
			{
				new ParameterBuilder(this, name, soType, isRequired, displayName, description);
				return this;
			}

			public ParameterBuilder WithParameterBuilder(string name, SoType soType, bool isRequired = false, string displayName = null, string description = null)
			{
				return new ParameterBuilder(this, name, soType, isRequired, displayName, description);
			}

			public MethodBuilder WithParameters(params MethodParameter[] parameters)
			{
				if (parameters == null || parameters.Length == 0)
					return this;

				foreach (var parameter in parameters)
				{
					if (parameter == null)
						continue;

					// Adds the given instances as they are and skips null entries.
					Method.MethodParameters.Create(parameter);
				}

				return this;
			}

			public ServiceObjectBuilder<M> EndMethod()
			{
				return _serviceObjectBuilder;
			}

			/// <summary>
			/// Method.Parent.Parent is the service, so only names among the service's properties
			/// are accepted. The same Property object is then shared by the input, required and
			/// return lists.
			/// </summary>
			static Property AddMethodProperty(Method method, string name, bool isInput, bool isRequired, bool isReturn, bool isDefaultOrderBy = false)
			{
				//Is the mother property part of the service properties?
				var serviceProperties = method.Parent.Parent.Properties;
				if (!serviceProperties.Contains(name))
					throw new ArgumentException(String.Format("Property '{0}' not found on Method '{1}'", name, method.Name), "name");

				var property = serviceProperties[name];

				if (isInput)
				{
					if (method.InputProperties.Contains(name))
						throw new ArgumentException(String.Format("Input Property '{0}' already exists on Method '{1}'", name, method.Name), "name");

					method.InputProperties.Add(property);

					if (isRequired)
					{
						// Runs only after the property has been added as an input. A throw here
						// leaves that input in place.
						if (method.Validation.RequiredProperties.Contains(name))
							throw new ArgumentException(String.Format("Required Property '{0} 'already exists on Method '{1}'", name, method.Name), "name");

						method.Validation.RequiredProperties.Add(property);
					}
				}

				if (isReturn)
				{
					if (method.ReturnProperties.Contains(name))
						throw new ArgumentException(String.Format("Return Property '{0}' already exists on Method '{1}'", name, method.Name), "name");

					// A default order-by property is placed first among the return properties.
					if (isDefaultOrderBy)
						method.ReturnProperties.Insert(0, property);
					else
						method.ReturnProperties.Add(property);
				}

				return property;
			}

			static MethodParameter AddMethodParameter(Dictionary<string, MethodParameter> definitions, Method method, string name, bool isRequired)
			{
				MethodParameter definition;
				if (!definitions.TryGetValue(name, out definition))
					throw new ArgumentException(String.Format("Parameter '{0}' not defined in Parameter Definition Cache in Service '{1}'", name, method.Parent.Parent.Name), "name");

				if (method.MethodParameters.Contains(name))
					throw new ArgumentException(String.Format("Parameter '{0}' already exists on Method '{1}'", name, method.Name), "name");

				// Each method gets its own MethodParameter built from the definition's name, type
				// and metadata text, with this method's required flag.
				var parameter = ParameterBuilder.Create(definition.Name, definition.SoType, isRequired, definition.MetaData.DisplayName, definition.MetaData.Description);
				method.MethodParameters.Create(parameter);
				return parameter;
			}
		}

		/// <summary>
		/// Adds its parameter to the method on construction. EndParameter returns to the
		/// MethodBuilder that made it.
		/// </summary>
		public sealed class ParameterBuilder
		{
			readonly MethodBuilder _methodBuilder;

			public readonly MethodParameter Parameter;

			internal ParameterBuilder(MethodBuilder methodBuilder, string name, SoType soType, bool isRequired = false, string displayName = null, string description = null)
			{
				if (String.IsNullOrEmpty(name))
					throw new ArgumentException("Name is required", "name");

				_methodBuilder = methodBuilder;

				var methodParameters = methodBuilder.Method.MethodParameters;

				if (methodParameters.Contains(name))
					throw new ArgumentException(String.Format("Parameter '{0}' already exists on Method '{1}'", name, methodBuilder.Method.Name), "name");

				Parameter = Create(name, soType, isRequired, displayName, description);

				methodParameters.Create(Parameter);
			}

			/// <summary>
			/// Shared by the definitions cache and the direct parameter builders, so both derive
			/// metadata the same way.
			/// </summary>
			internal static MethodParameter Create(string name, SoType soType, bool isRequired = false, string displayName = null, string description = null)
			{
				if (String.IsNullOrEmpty(name))
					throw new ArgumentException("Name is required", "name");

				return new MethodParameter(name)
				{
					MetaData = BuildMetadata(name, displayName, description),
					SoType = soType,
					IsRequired = isRequired
				};
			}

			public ParameterBuilder WithType(string type)
			{
				Parameter.Type = type;
				return this;
			}

			public ParameterBuilder WithValue(object value)
			{
				Parameter.Value = value;
				return this;
			}

			public ParameterBuilder WithServiceProperties(Service service)
			{
				Parameter.MetaData.ServiceProperties = service;
				return this;
			}

			public MethodBuilder EndParameter()
			{
				return _methodBuilder;
			}
		}
	}
}
