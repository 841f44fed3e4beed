namespace SmartObjectService.Web.Extensions
{
	using System;
	using System.Collections.Generic;
	using System.Configuration;
	using System.Linq;
	using SourceCode.SmartObjects.Client;
	using Exceptions;
	using Models;
	using Properties;

	/// <summary>
	/// Extension methods for the <c>SourceCode.SmartObjects.Client.SmartObject</c> class
	/// </summary>
	public static class SmartObjectExtensions
	{
		/// <summary>
		/// Get the list method of a SmartObject.
		/// SPOKE-817: If a method name is provided, find and return an exact match.
		/// SPOKE-828: This will ensure that the SMO has a list method configured and that it can be safely used
		/// by feature methods during build and execution steps.
		/// </summary>
		/// <param name="smartObject">A SmartObject for which to return its list method.</param>
		/// <param name="providedMethodName">If specified, the method name to return.</param>
		/// <returns>The list method associated with this SmartObject.</returns>
		public static SmartListMethod GetListMethod(this SmartObject smartObject, string providedMethodName = null)
		{
			if (smartObject == null)
			{
				throw new ArgumentNullException(nameof(smartObject));
			}

			// Looks in the Web API resolver first and falls back to the MVC resolver. Either may
			// give null, so the settings are only read through a null-conditional below.
			var smartObjectSettingsContext = System.Web.Http.GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(ISmartObjectSettingsContext)) as ISmartObjectSettingsContext ??
			                                 System.Web.Mvc.DependencyResolverExtensions.GetService<ISmartObjectSettingsContext>(System.Web.Mvc.DependencyResolver.Current);

			// SPOKE-817: If a provided method name is provided, function will return either a method with that name or throw.
			// There will be no fallback to the configured methods or to the first method in the SMO collection.
			if (!string.IsNullOrWhiteSpace(providedMethodName))
			{
				var method = smartObject.GetMethod(providedMethodName) as SmartListMethod;
				if (method == null)
					throw new SmartObjectConfigurationException(Resources.exNoValidListMethodFound);

				return method;
			}

			// See if we have a configured default for this SMO. If so, look it up. (SPOKE-828)
			var defaults = smartObjectSettingsContext?.ConfiguredSmartObjectListMethods;
			// A configured default keyed by the object's Guid wins over the object's own defaults.
			// Its lookup result is returned as is and never falls through to the later steps.
			if (defaults != null && defaults.TryGetValue(smartObject.Guid, out var defaultMethod))
				return smartObject.GetMethod(defaultMethod) as SmartListMethod;

			// In addition to the list method setting, is there an explicit default list method? This is original (pre SPOKE-817) behavior.
			if (smartObject.Default.DefaultMethods != null)
			{
				DefaultMethod defaultMethodInstance = null;
				try
				{
					// Cast throws on the first element that is not a DefaultMethod. That is caught
					// and treated as having no default list method.
					defaultMethodInstance = smartObject.Default.DefaultMethods.Cast<DefaultMethod>().FirstOrDefault(m => m.Type == DefaultsMethodType.List);
				}
				catch (InvalidCastException) { /* ignore */ }

				if (defaultMethodInstance != null)
				{
					return defaultMethodInstance.Method as SmartListMethod;
				}
			}

			// If there is no default list method, use the first one in the methods collection.
			if (smartObject.ListMethods != null && smartObject.ListMethods.Count > 0)
			{
				// With no default, the first list method in collection order is used.
				return smartObject.ListMethods[0];
			}

			throw new SmartObjectConfigurationException(Resources.exNoValidListMethodFound);
		}

		/// <summary>
		/// Get the "default" read method - firstly by trying the explicit default read
		/// method, secondly the first method of type "read" in the methods collection.
		/// </summary>
		/// <returns>A SmartMethod object of type "read".</returns>
		/// <param name="smartObject">The SmartObject to be queried.</param>
		/// <param name="providedMethodName">Name of the method to be matched, if any.</param>
		public static SmartMethod GetDefaultReadMethod(this SmartObject smartObject, string providedMethodName = null)
		{
			if (smartObject == null)
			{
				throw new ArgumentNullException(nameof(smartObject));
			}
			
			if (!string.IsNullOrWhiteSpace(providedMethodName))
			{
				var method = smartObject.GetMethod(providedMethodName) as SmartMethod;
				if (method == null)
					throw ExceptionHelper.ReadMethodNotFound(smartObject.Name);

				return method;
			}

			// 1. Check for the explicit default read method.
			if (smartObject.Default.DefaultMethods != null)
			{
				DefaultMethod defaultMethod = null;
				try
				{
					// Cast throws on the first element that is not a DefaultMethod. That is caught
					// and treated as having no default read method.
					defaultMethod = smartObject.Default.DefaultMethods.Cast<DefaultMethod>().FirstOrDefault(m => m.Type == DefaultsMethodType.Read);
				}
				catch (InvalidCastException) { /* ignore */ }

				if (defaultMethod != null)
				{
					return defaultMethod.Method as SmartMethod;
				}
			}

			// 2. Default read method not supplied. Find the first method of type "Read"
			if (smartObject.AllMethods != null)
			{
				if (smartObject.AllMethods.Any(m => m.Type == MethodType.read))
				{
					// Takes the first read method in AllMethods order when several exist.
					return smartObject.AllMethods.First(m => m.Type == MethodType.read) as SmartMethod;
				}
			}

			throw ExceptionHelper.ReadMethodNotFound(smartObject.Name);
		}

		/// <summary>
		/// Get the "default" other SmartMethod by method name
		/// </summary>
		/// <returns>A SmartMethod object that matches the <c>providedMethodName</c></returns>
		/// <param name="smartObject">The SmartObject to be queried.</param>
		/// <param name="providedMethodName">Name of the method to be matched.</param>
		public static SmartMethod GetSmartMethod(this SmartObject smartObject, string providedMethodName)
		{
			if (smartObject == null)
			{
				throw new ArgumentNullException(nameof(smartObject));
			}

			if (string.IsNullOrWhiteSpace(providedMethodName))
			{
				// The exception message is the parameter name itself.
				throw new ArgumentException(nameof(providedMethodName));
			}

			var method = smartObject.GetMethod(providedMethodName) as SmartMethod;
			if (method == null)
				throw ExceptionHelper.MethodNotFound(smartObject.Name);
		  
			return method;
		}

		/// <summary>
		/// Get a list of SmartProperty objects for the SmartObject; preferring list method
		/// return properties where available.
		/// </summary>
		/// <param name="smartObject">The SmartObject to be queried.</param>
		/// <returns>An IEnumerable of SmartPropertyFacade objects containing all of the
		/// SmartObject's properties.</returns>
		public static IList<SmartPropertyFacade> GetProperties(this SmartObject smartObject)
		{
			if (smartObject == null)
				return new List<SmartPropertyFacade>();

			List<SmartProperty> properties;
			List<SmartProperty> extraProperties = new List<SmartProperty>();
			try
			{
				properties = smartObject.Properties.Cast<SmartProperty>().ToList();

				// A set MethodToExecute takes precedence over any list method. Its return
				// properties come first, then its input properties that are not already among
				// them.
				if (!string.IsNullOrEmpty(smartObject.MethodToExecute) && getMethodToExecute(smartObject, out var method))
				{
					var returnProperties = method.InputProperties.Cast<SmartProperty>().ToList();

					extraProperties = method.ReturnProperties.Cast<SmartProperty>().ToList();
					extraProperties.AddRange(returnProperties.Except(extraProperties));
				}
				else if (getDefaultListMethod(smartObject, out var listMethod))
				{
					extraProperties = listMethod.ReturnProperties.Cast<SmartProperty>().ToList();
					// Return properties of the default list method come first. Object properties
					// that method does not return are appended after them, so each property
					// appears once.
					extraProperties.AddRange(properties.Except(extraProperties));
				}
				else if (smartObject.ListMethods.Count > 0)
				{
					var listMethods = smartObject.ListMethods.Cast<SmartListMethod>().ToList();
					// Picks the list method returning the most properties, and the first one on a
					// tie. For example, with methods returning 3, 5 and 5 properties, the first
					// 5-property method wins.
					var index = listMethods.First(f => f.ReturnProperties.Count == listMethods.Max(g => g.ReturnProperties.Count));

					if (index != null)
						extraProperties = index.ReturnProperties.Cast<SmartProperty>().ToList();

					extraProperties.AddRange(properties.Except(extraProperties));
				}
				else
				{
					// Without any list method, the object's own properties are used unchanged.
					extraProperties = properties;
				}
			}
			catch (InvalidCastException)
			{
				// A non-SmartProperty element in any collection above makes the whole result empty
				// rather than partial.
				return new List<SmartPropertyFacade>();
			}

			if (!extraProperties.Any())
				return new List<SmartPropertyFacade>();

			// Names that are not valid OData property names get a prefix derived from the object
			// name.
			return extraProperties.Select(p => SmartPropertyFacade.Create(p.Name.PrefixInvalidODataPropertyName(smartObject.Name), p.Type, p.GetValue(), p.IsUnique)).ToList();
		}

		/// <summary>
		/// Different input properties on different SmartObjects may have different method return properties.
		/// These may be specified by a user-selected list method chosen from the SmartObject list or from
		/// a configured list method (mapped by SmartObject GUID) in the same list.
		/// </summary>
		/// <param name="smartObject">Source SmartObject</param>
		/// <param name="method">The specified list method, if specified in SO configuration.</param>
		private static bool getMethodToExecute(SmartObject smartObject, out SmartMethodBase method)
		{
			method = smartObject.GetMethod(smartObject.MethodToExecute);
			if (method != null && method.ReturnProperties != null && method.ReturnProperties.Count > 0)
			{
				return true;
			}

			return false;
		}

		private static bool getDefaultListMethod(SmartObject smartObject, out SmartMethodBase method)
		{
			// DefaultMethods is enumerated without a null check. A non-DefaultMethod element
			// throws InvalidCastException, which GetProperties catches.
			foreach (DefaultMethod defaultMethod in smartObject.Default.DefaultMethods)
			{
				// Only a default list method that actually returns properties counts. Otherwise
				// GetProperties moves on to pick the widest list method.
				if (defaultMethod.Type == DefaultsMethodType.List && defaultMethod.Method.ReturnProperties != null && defaultMethod.Method.ReturnProperties.Count > 0)
				{
					method = defaultMethod.Method;
					return true;
				}
			}

			method = null;
			return false;
		}

		/// <summary>
		/// Get the list of SmartObject associations in a Facade object.
		/// </summary>
		/// <param name="smartObject">The SmartObject to be queried.</param>
		/// <returns>A list of AssociationFacade objects.</returns>
		public static IList<AssociationFacade> GetAssociations(this SmartObject smartObject)
		{
			if (smartObject == null)
				return new List<AssociationFacade>();

			IEnumerable<Association> associations = null;
			try { associations = smartObject.Associations.Cast<Association>(); }
			catch (InvalidCastException) { /* ignore */}
			if (associations == null)
				return new List<AssociationFacade>();

			return associations.Select(AssociationFacade.Create).ToList();
		}

		public static bool SetInputPropertyValue(this SmartObject smartObject, string propertyName, object value)
		{
			// A null value returns false before the argument checks, so a null object with a null
			// value does not throw.
			if (value == null)
			{
				return false;
			}
			if (smartObject == null)
			{
				throw new ArgumentNullException(nameof(smartObject));
			}
			if (string.IsNullOrEmpty(propertyName))
			{
				throw new ArgumentNullException(nameof(propertyName));
			}
			if (string.IsNullOrEmpty(smartObject.MethodToExecute))
			{
				// Input values can only be set on the method chosen in MethodToExecute, so nothing
				// is set without one.
				return false;
			}

			// it's a valid method
			var method = smartObject.AllMethods.FirstOrDefault(i => i.Name == smartObject.MethodToExecute);
			if (method == null)
			{
				return false;
			}

			var methodProperties = method.InputProperties.OfType<SmartProperty>().ToList();
			// "UseStartsWithInputPropertyNameFallback": With the addition of OData query parameter intercepting in v2/4.0.1.101, the following fallback is in play:
			// when an OData query specifying a filter clause of method "Call" such as the below
			// http://smartobjectservice/Call/fe74aaca-fa1f-4c53-a799-2f92e48fbc1b/eb79da56-7a4b-44a2-9cca-24a55dba7711/C4C9D814-369A-44DA-AE29-4F48B192CD9F?$filter=reportStalePens eq 'true'&filterColumn=createdOnUtc
			// A method input property containing the name reportStalePens will be selected as method input
			// If at some level there was a method with input property reportStalePens2, and another with reportStalePensQuantity
			// no consideration will be given to that method.
			//
			// Setting this flag to "false" will perform exact match on property name only...
			if (bool.Parse(ConfigurationManager.AppSettings["UseStartsWithInputPropertyNameFallback"] ?? "false"))
			{
				// this "fallback method" has been in place since v2; some SO property names are dynamic and get modified over time...
				// enhancing with case insensitive startswith instead of exact match
				if (methodProperties.Any(i => i.Name.StartsWith(propertyName, StringComparison.InvariantCultureIgnoreCase)) == false)
				{
					return false;
				}
				// The first input property, in method order, whose name starts with the given text
				// receives the value. For example, "reportStale" sets "reportStalePens" even if
				// "reportStaleCount" also exists.
				methodProperties.First(i => i.Name.StartsWith(propertyName, StringComparison.InvariantCultureIgnoreCase)).Value = value.ToString();

				// NOTE: this behavior continues to generate the above issue mentioned in comments above in "missing method input properties" for:
				// - the method CALL w/ 'filterColumn' option
				// - method LISTWITHSORT w/ 'sortColumn' option
			}
			// ...vs. exact Equals() string comparison here
			else
			{
				// Matching ignores case but needs the whole name.
				if (methodProperties.Any(i => i.Name.Equals(propertyName, StringComparison.InvariantCultureIgnoreCase)) == false)
				{
					return false;
				}
				// The value is stored as its ToString() text, so a bool true becomes "True".
				methodProperties.First(i => i.Name.Equals(propertyName, StringComparison.InvariantCultureIgnoreCase)).Value = value.ToString();
			}
			return true;
		}

		public static SmartProperty GetKeyProperty(this SmartObject smartObject)
		{
			if (smartObject == null)
			{
				throw new ArgumentNullException(nameof(smartObject));
			}

			if (smartObject.Properties != null)
			{
				// The key is simply the first property in collection order. IsUnique is not
				// consulted.
				var props = smartObject.Properties.OfType<SmartProperty>().FirstOrDefault();

				if (props != null)
				{
					return props;
				}
			}

			// Thrown when Properties is null or holds no SmartProperty.
			throw ExceptionHelper.KeyPropertyNotFound(smartObject.Name);
		}
	}
}
