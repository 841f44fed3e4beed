/*
 * Serves localized strings to browser script as a generated JavaScript response. ProcessRequest
 * parses the requested resource names and builds one script block for each name, in one of three
 * shapes: a nested object literal, loc-prefixed variables or name-prefixed variables. It caches
 * the text per culture and resource list and sets HTTP caching from configuration. Every shape
 * gets its ResourceManager from GetResourceManager, which resolves global, local-page or control
 * resources by scope. Keys are then enumerated from the neutral-language set and each value is
 * looked up in the requested culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.UI;

using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Caching;
using SourceCode.Framework;

namespace SourceCode.Forms.Utilities
{
	public class ResourceJson : BaseHandler
	{
		/// <summary>
		/// Both locks are static, so every request shares them; one guards the lazy
		/// neutral-language read, the other serializes resource-set retrieval.
		/// </summary>
		private static object getGetNeutralLanguageLock = new object();
		private static object getGetDefaultCultureResourceSetLock = new object();
		/// <summary>
		/// Null means the attribute has not been read yet; once assigned the value never changes.
		/// </summary>
		private static string neutralLanguageCached = null;

		protected override void ProcessRequest(HttpContext context, HandlerCacheEntry entry)
		{
			entry.ContentType = "text/javascript";

			// Scope defaults to global; culture falls back to the current thread's UI culture when
			// it is absent or empty.
			string scope = context.Request.QueryString["scope"] ?? "global";
			string culture = context.Request.QueryString["culture"];
			string assembly = context.Request.QueryString["assembly"];
			if (string.IsNullOrEmpty(culture)) { culture = Thread.CurrentThread.CurrentUICulture.Name; }
			List<string> resources = new List<string>(0);
			// The 'resources' parameter takes precedence over 'resource'. The value is a
			// comma-separated list, and empty entries such as the middle one in 'a,,b' are
			// dropped.
			string resourceString = context.Request.QueryString["resources"] ?? context.Request.QueryString["resource"];
			if (!string.IsNullOrEmpty(resourceString))
			{
				foreach (var r in resourceString.Split(','))
				{
					if (!string.IsNullOrEmpty(r))
					{
						resources.Add(r);
					}
				}
			}

			// The cache key is the culture plus the raw resource string, so a hit skips generation
			// entirely; scope and assembly are not part of the key.
			string content = SourceCode.Forms.Caching.Cache.GetJsonResources(culture, resourceString);
			if (string.IsNullOrEmpty(content))
			{
				StringBuilder sb = new StringBuilder();
				sb.AppendLine("//<![CDATA[");
				sb.AppendLine(string.Format("// Generated on {0}", System.DateTime.UtcNow.ToString("o")));
				// Shared by every resource in this request so each namespace guard is written
				// once, e.g. 'Resources' only before the first global block.
				HashSet<string> namespacesChecked = new HashSet<string>(StringComparer.Ordinal);
				foreach (var resource in resources)
				{
					// An entry splits at the first '--': 'Forms/Edit--loc' gives name 'Forms/Edit'
					// and type 'loc'. Without '--' the type is empty and the object-literal shape
					// is used.
					int sep = resource.IndexOf("--");
					string resourceType;
					string resourceName;
					if (sep < 0)
					{
						resourceType = string.Empty;
						resourceName = resource;
					}
					else
					{
						resourceType = resource.Substring(sep + 2);
						resourceName = resource.Substring(0, sep);
					}
					// Invalid names are skipped silently because the name is written verbatim into
					// the script and also used for type and file lookups.
					if (!IsScriptName(resourceName))
					{
						continue;
					}
					// Matching is case-insensitive; any other type, including empty, produces the
					// object literal.
					switch (resourceType.ToUpperInvariant())
					{
						case "LOC":
							sb.AppendLine(GetLocVariablesResources(context, scope, culture, assembly, resourceName));
							break;
						case "JSVAR":
							sb.AppendLine(GetJSVariableResources(context, scope, culture, assembly, resourceName));
							break;
						default:
							sb.AppendLine(GetJsonResources(context, scope, culture, assembly, resourceName, namespacesChecked));
							break;
					}
				}
				sb.AppendLine("//]]>");
				content = sb.ToString();
				SourceCode.Forms.Caching.Cache.SetJsonResources(culture, resourceString, content);
			}

			// When JSON resource caching is disabled the response is marked NoCache and no expiry
			// is set.
			if (SourceCode.Forms.Caching.Cache.JsonResourcesConfiguration.Enabled)
			{
				entry.Expires = SourceCode.Forms.Caching.Cache.JsonResourcesConfiguration.AbsoluteExpiration;
				entry.Cacheability = SourceCode.Forms.Caching.Cache.JsonResourcesConfiguration.Cacheability;
			}
			else
			{
				entry.Cacheability = HttpCacheability.NoCache;
			}

			entry.Content = Encoding.UTF8.GetBytes(content);
		}

		/// <summary>
		/// Accepts only letters, digits, '_', '$', '.' and '/'; an empty name returns true because
		/// there is nothing to reject.
		/// </summary>
		private static bool IsScriptName(string name)
		{
			foreach (char c in name)
			{
				if (!char.IsLetterOrDigit(c) && c != '_' && c != '$' && c != '.' && c != '/')
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Emits one line per key in the form var Name_Key='value', e.g. resource 'Common' with key
		/// 'Save' gives var Common_Save. Values pass through BasePage.EscapeStringForJsVariable.
		/// When no manager or set is found, only the header comment line is written.
		/// </summary>
		private string GetJSVariableResources(HttpContext context, string scope, string culture, string assembly, string resourceName)
		{
			StringBuilder sb = new StringBuilder();
			ResourceManager manager = GetResourceManager(context, scope, assembly, resourceName);
			sb.AppendLine(string.Format("// Localization variables for {0}", resourceName));
			if (manager != null)
			{
				ResourceSet resourceSet = GetDefaultCultureResourceSet(manager);
				if (resourceSet != null)
				{
					var culturedContext = CultureInfo.GetCultureInfo(culture);
					var resourceEnumerator = resourceSet.GetEnumerator();
					while (resourceEnumerator.MoveNext())
					{
						sb.AppendLine(string.Format("var {0}_{1}='{2}';", resourceName, resourceEnumerator.Key.ToString(), BasePage.EscapeStringForJsVariable(manager.GetString(resourceEnumerator.Key.ToString(), culturedContext))));
					}
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Like GetJSVariableResources, but each variable is named 'loc' plus the key without the
		/// resource name. As a result, the same key in two resources requested together produces
		/// one variable, and the later assignment wins.
		/// </summary>
		private string GetLocVariablesResources(HttpContext context, string scope, string culture, string assembly, string resourceName)
		{
			StringBuilder sb = new StringBuilder();
			ResourceManager manager = GetResourceManager(context, scope, assembly, resourceName);
			sb.AppendLine(string.Format("// Localization variables for {0}", resourceName));
			if (manager != null)
			{
				ResourceSet resourceSet = GetDefaultCultureResourceSet(manager);
                
				if (resourceSet != null)
				{
					var resourceEnumerator = resourceSet.GetEnumerator();
					var culturedContext = CultureInfo.GetCultureInfo(culture);
					while (resourceEnumerator.MoveNext())
					{
						sb.AppendLine(string.Format("var loc{0} = '{1}';", resourceEnumerator.Key.ToString(), BasePage.EscapeStringForJsVariable(manager.GetString(resourceEnumerator.Key.ToString(), culturedContext))));
					}
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Wraps the values in a typeof guard, so an object already defined on the page is left
		/// untouched. Global 'Common' becomes Resources.Common = { key: "value", ... } inside that
		/// guard.
		/// </summary>
		private static string GetJsonResources(HttpContext context, string scope, string culture, string assembly, string resourceName, HashSet<string> namespacesChecked)
		{
			StringBuilder sb = new StringBuilder();

			string resourceVarName = null;
			
			if (scope.Equals("global", StringComparison.OrdinalIgnoreCase))
			{
				resourceVarName = "Resources." + resourceName;
			}
			
			if (scope.Equals("local", StringComparison.OrdinalIgnoreCase))
			{
				resourceVarName = "LocalResources." + resourceName;
			}

			if (scope.Equals("control", StringComparison.OrdinalIgnoreCase))
			{
				resourceVarName = "ControlResources." + resourceName;
			}

			// Guards every prefix ending before a '.': 'Resources.a.b' creates 'Resources' and
			// then 'Resources.a' as empty objects when missing, so the final assignment has a
			// parent.
			int namespaceIndex = resourceVarName.IndexOf('.');
			while (namespaceIndex > 0)
			{
				var ns = resourceVarName.Substring(0, namespaceIndex);
				if (!namespacesChecked.Contains(ns))
				{
					sb.AppendLine(string.Format("if (typeof {0} === \"undefined\" || {0} === null) {0} = {{}};", ns));
					namespacesChecked.Add(ns);
				}
				namespaceIndex = resourceVarName.IndexOf('.', namespaceIndex + 1);
			}

			sb.AppendLine(string.Format("if (typeof {0} === \"undefined\" || {0} === null)", resourceVarName));
			sb.AppendLine("{");
			sb.AppendLine(string.Format("\t{0} =", resourceVarName));
			sb.AppendLine("\t{");
			ResourceManager manager = GetResourceManager(context, scope, assembly, resourceName);
			if (manager != null)
			{
				ResourceSet resourceSet = GetDefaultCultureResourceSet(manager);
				if (resourceSet != null)
				{
					var resourceEnumerator = resourceSet.GetEnumerator();
					var culturedContext = CultureInfo.GetCultureInfo(culture);
					// A comma is written before every entry except the first, so the literal never
					// ends with a trailing comma.
					bool first = true;

					while (resourceEnumerator.MoveNext())
					{
						if (first)
						{
							first = false;
						}
						else
						{
							sb.AppendLine(",");
						}

						sb.Append("\t\t");
						sb.Append(BasePage.EscapeStringForJsVariable(resourceEnumerator.Key.ToString()));
						sb.Append(": \"");
						sb.Append(BasePage.EscapeStringForJsVariable(manager.GetString(resourceEnumerator.Key.ToString(), culturedContext)));
						sb.Append("\"");
					}
				}
			}
			// Ends the last entry's line; an empty or missing resource set still yields an empty
			// object.
			sb.AppendLine();
			sb.AppendLine("\t}");
			sb.AppendLine("}");

			return sb.ToString();
		}

		/// <summary>
		/// Always loads the neutral-language set, creating it if needed and trying parents, so the
		/// key list is identical for every requested culture. Callers then look each key up in the
		/// target culture through the manager.
		/// </summary>
		public static ResourceSet GetDefaultCultureResourceSet(ResourceManager manager)
		{
			lock (getGetDefaultCultureResourceSetLock)
			{
				var culture = GetNeutralLanguage();
				return manager.GetResourceSet(CultureInfo.GetCultureInfo(culture), true, true);
			}
		}

		/// <summary>
		/// Reads the first NeutralResourcesLanguageAttribute on this assembly on the first call. If
		/// none exists, the cached value becomes an empty string, which still marks it as read.
		/// </summary>
		private static string GetNeutralLanguage()
		{
			lock (getGetNeutralLanguageLock)
			{
				if (neutralLanguageCached == null)
				{
					Assembly currentAssembly = typeof(ResourceJson).Assembly;
					string cultureToLoad = "";

					foreach (NeutralResourcesLanguageAttribute attribute in Attribute.GetCustomAttributes(currentAssembly, typeof(NeutralResourcesLanguageAttribute)))
					{
						if (attribute != null)
						{
							cultureToLoad = attribute.CultureName;
							break;
						}
					}

					neutralLanguageCached = cultureToLoad;
				}

				return neutralLanguageCached;
			}
		}

		/// <summary>
		/// Scope is matched case-insensitively, and any unrecognised scope is handled like GLOBAL.
		/// </summary>
		public static ResourceManager GetResourceManager(HttpContext context, string scope, string assembly, string resourceName)
		{
			ResourceManager resourceManager = null;

			switch (scope.ToUpperInvariant())
			{
				case "GLOBAL":
				default:
					// Global resources use the base name 'Resources.' plus the name, inside the
					// App_GlobalResources assembly.
					resourceManager = new ResourceManager("Resources." + resourceName, Assembly.Load("App_GlobalResources"));
					break;

				case "LOCAL":
					// The filter uses the folder part of the name: 'Forms/Edit' gives
					// 'App_LocalResources.Forms.*.dll'. A name with no slash, or one starting with
					// '/', gives 'App_LocalResources.root.*.dll'.
					string resourceFilter = string.Format("App_LocalResources.{0}.*.dll", resourceName.IndexOf('/') > 0 ? resourceName.Substring(0, resourceName.LastIndexOf("/")) : "root");

					// Get the BIN folder first so we can move up 4 parents to get to where we need to look
					// for the App_LocalResources folder
					string binLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
					string baseDir = Path.GetFullPath(Path.Combine(binLocation, @"..\..\..\..\"));

					// Here we serarch our App_LocalResources folder for a matching resx compiled dll
					string[] resourceDllFiles = Directory.GetFiles(baseDir, resourceFilter);

					// If the resource dll doesn't exist yet then it hasn't been requested yet
					// and needs to be compiled on demand
					if (resourceDllFiles.Length == 0)
					{
						// Any compilation failure is swallowed, so its outcome is only visible in
						// the second directory search.
						try
						{
							// Our virtual path to the aspx resource page
							string pageVirtualPath = "~/" + resourceName + ".aspx";

							// Physical path to it
							string pagePhysicalPath = context.Server.MapPath(pageVirtualPath);

							// This call will compile the resource dll for others to use
							PageParser.GetCompiledPageInstance(pageVirtualPath, pagePhysicalPath, context);
						}
						catch
						{ }

						// At this point the resource dll should exist, so we reget it from disk.
						resourceDllFiles = Directory.GetFiles(baseDir, resourceFilter);
					}

					// Uses the first matching file; the base name is the last path segment plus
					// '.aspx', so 'Forms/Edit' gives 'Edit.aspx'.
					resourceManager = new ResourceManager(Path.GetFileName(resourceName) + ".aspx", Assembly.LoadFrom(resourceDllFiles[0]));

					break;

				case "CONTROL":
					Type resourceType = null;
					Assembly resourceAssembly = null;

					// Try and load the parent assemby if mentioned
					if (!string.IsNullOrEmpty(assembly))
					{
						// If the named assembly cannot be loaded, Assembly.Load throws instead of
						// falling through to the wider search below.
						resourceAssembly = Assembly.Load(assembly);
					}

					// Look for the type in the parent assembly
					if (resourceAssembly != null)
					{
						resourceType = resourceAssembly.GetType(resourceName, false, false);
					}

					// No assembly or type not found try to find a resource anywhere (i.e. another formbuilder control)
					if (resourceType == null)
					{
						// Type.GetType finds an unqualified name only in the calling assembly or
						// mscorlib; an assembly-qualified name reaches any loadable assembly.
						resourceType = Type.GetType(resourceName, false, false);
					}

					// If we found the resource load it's manager
					if (resourceType != null)
					{
						// The base name is the resource name as given, resolved in the assembly
						// that defines the type. With no type found the manager stays null, and
						// callers write only headers or an empty object.
						resourceManager = new ResourceManager(resourceName, resourceType.Assembly);
					}
					break;
			}

			return resourceManager;
		}
	}
}
