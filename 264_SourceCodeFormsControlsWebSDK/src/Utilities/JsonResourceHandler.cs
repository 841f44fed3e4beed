/*
 * Serves the strings of .resx resources to browsers as a JavaScript file. ProcessRequest picks
 * gzip or deflate from Accept-Encoding and looks up a cached HandlerCacheEntry keyed by path,
 * query and encoding. On a miss it calls GetContent, which resolves the resource names, asks
 * GetResourceManager for each one and has GetJsonResources emit one nested object per resource.
 * The compressed bytes get an MD5 ETag and go into the ASP.NET cache under the expiration rules
 * that the static constructor reads once from appSettings. Conditional request headers then choose
 * between a 304 and the stored body.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Resources;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Caching;
using System.Web.UI;
using System.Xml;

using SourceCode.Forms.Controls.Web.SDK.Attributes;

namespace SourceCode.Forms.Controls.Web.SDK.Utilities
{
	public class JsonResourceHandler : IHttpHandler
	{
		/// <summary>
		/// Content holds the body after compression, so each entry serves exactly one encoding.
		/// </summary>
		public class HandlerCacheEntry
		{
			public DateTime LastModified { get; set; }
			public string ETag { get; set; }
			public string Encoding { get; set; }
			public byte[] Content { get; set; }
			public DateTime Expires { get; set; }
		}

		/// <summary>
		/// HashAlgorithm instances are not thread-safe, so ProcessRequest calls ComputeHash on the
		/// shared MD5 instance only inside a lock on this object.
		/// </summary>
		private static object _hasherSync;
		private static HashAlgorithm Hasher;

		static JsonResourceHandler()
		{
			// XmlConvert.ToBoolean accepts only lowercase "true"/"false" or "1"/"0", hence
			// ToLowerInvariant, and a missing key means enabled. A bad value here or in the parses
			// below throws from the static constructor, which leaves the type unusable for the
			// rest of the application domain.
			CacheEnabled = XmlConvert.ToBoolean((ConfigurationManager.AppSettings["Forms.JsonResources.Cache.Enabled"] ?? "true").ToLowerInvariant());
			if (CacheEnabled)
			{
				CacheInitialDuration = Int32.Parse(ConfigurationManager.AppSettings["Forms.JsonResources.Cache.InitialDuration"] ?? "25920000");
				CacheSlidingDuration = Int32.Parse(ConfigurationManager.AppSettings["Forms.JsonResources.Cache.SlidingDuration"] ?? "0");
				CachePriority = (CacheItemPriority)Enum.Parse(typeof(CacheItemPriority), ConfigurationManager.AppSettings["Forms.JsonResources.Cache.Priority"] ?? "High", true);
				CacheCacheability = (HttpCacheability)Enum.Parse(typeof(HttpCacheability), ConfigurationManager.AppSettings["Forms.JsonResources.Cache.Cacheability"] ?? "Public", true);
			}
			else
			{
				CacheCacheability = HttpCacheability.NoCache;
			}

			_hasherSync = new Object();
			Hasher = MD5.Create();
		}

		public static bool CacheEnabled { get; private set; }
		public static int CacheInitialDuration { get; private set; }
		public static int CacheSlidingDuration { get; private set; }
		public static CacheItemPriority CachePriority { get; private set; }
		public static HttpCacheability CacheCacheability { get; private set; }
		/// <summary>
		/// The initial duration wins over the sliding one. With InitialDuration 3600 the entry
		/// expires one hour from now; with 0 and SlidingDuration 600 it expires ten minutes from
		/// now; with both 0 it is DateTime.MaxValue.
		/// </summary>
		public static DateTime CacheAbsoluteExpiration
		{
			get
			{
				if (CacheInitialDuration > 0)
					return DateTime.UtcNow.AddSeconds(CacheInitialDuration);
				else if (CacheSlidingDuration > 0)
					return DateTime.UtcNow.AddSeconds(CacheSlidingDuration);
				else
					return DateTime.MaxValue;
			}
		}

		/// <summary>
		/// Any exception ends in the generic 500 response of the catch block, for example a
		/// malformed If-Modified-Since date or a resource that cannot be loaded.
		/// </summary>
		public void ProcessRequest(HttpContext context)
		{
			try
			{
				HttpRequest request = context.Request;
				HttpResponse response = context.Response;
				Cache cache = context.Cache;

				String encoding = null;
				String acceptEncoding = request.Headers["Accept-Encoding"];
				if (!String.IsNullOrEmpty(acceptEncoding))
				{
					// When the header lists both, gzip is chosen because it is checked first. No
					// recognised token leaves encoding null and the body uncompressed.
					if (acceptEncoding.IndexOf("gzip", StringComparison.OrdinalIgnoreCase) != -1)
						encoding = "gzip";
					else if (acceptEncoding.IndexOf("deflate", StringComparison.OrdinalIgnoreCase) != -1)
						encoding = "deflate";
				}

				// The encoding is part of the key because the stored bytes differ per encoding.
				// For example, "/Res.ashx?scope=global&resource=Strings_gzip" and the matching
				// "_none" key are separate entries.
				String key = request.Url.PathAndQuery + "_" + (encoding ?? "none");

				HandlerCacheEntry cacheEntry = null;
				if (CacheEnabled)
				{
					cacheEntry = cache[key] as HandlerCacheEntry;
				}

				Boolean isContentFresh = false;
				if (cacheEntry != null)
				{
					// An If-None-Match header takes precedence and must equal the stored Base64
					// hash exactly. If-Modified-Since is consulted only when no ETag was sent.
					String etag = request.Headers["If-None-Match"];
					if (!String.IsNullOrEmpty(etag))
					{
						if (cacheEntry.ETag.Equals(etag, StringComparison.Ordinal))
							isContentFresh = true;
					}
					else
					{
						String modified = request.Headers["If-Modified-Since"];
						if (!String.IsNullOrEmpty(modified))
						{
							if (cacheEntry.LastModified <= DateTime.Parse(modified))
								isContentFresh = true;
						}
					}
				}
				else
				{
					// A freshly built entry is never treated as fresh, so a cache miss always
					// returns the full body even when the client sent validators.
					String content = GetContent(context);

					// convert the string to a byte array
					Byte[] contentBytes = Encoding.UTF8.GetBytes(content);

					// compress if required
					if ("gzip".Equals(encoding, StringComparison.OrdinalIgnoreCase))
						contentBytes = GZip(contentBytes, CompressionMode.Compress);
					else if ("deflate".Equals(encoding, StringComparison.OrdinalIgnoreCase))
						contentBytes = Deflate(contentBytes, CompressionMode.Compress);

					// generate a unique (collision free) hash of the bytes to use as a unique etag
					String etag = null;
					lock (_hasherSync)
					{
						// The hash is taken over the compressed bytes, so the gzip, deflate and
						// uncompressed variants of one resource get different ETags.
						etag = Convert.ToBase64String(Hasher.ComputeHash(contentBytes));
					}

					cacheEntry = new HandlerCacheEntry()
					{
						Expires = CacheAbsoluteExpiration,
						Encoding = encoding,
						Content = contentBytes,
						ETag = etag
					};

					if (CacheEnabled)
					{
						// Only one expiration policy is applied. It is an absolute time when
						// InitialDuration is positive, otherwise a sliding window when
						// SlidingDuration is positive, otherwise neither, which leaves removal to
						// the cache's own scavenging by CachePriority.
						cache.Insert(key, cacheEntry, null,
							CacheInitialDuration > 0 ? cacheEntry.Expires : Cache.NoAbsoluteExpiration,
							CacheInitialDuration <= 0 && CacheSlidingDuration > 0 ? TimeSpan.FromSeconds(CacheSlidingDuration) : Cache.NoSlidingExpiration,
							CachePriority, null);
					}
				}

				response.ContentType = "text/javascript";
				if (!String.IsNullOrEmpty(encoding))
					response.Headers.Add("Content-Encoding", encoding);

				if (CacheEnabled)
				{
					response.Cache.SetCacheability(CacheCacheability);

					// a boatload of validation for "last modified"
					if (cacheEntry.LastModified > DateTime.MinValue)
					{
						if (cacheEntry.LastModified.ToUniversalTime() <= DateTime.UtcNow)
						{
							response.Cache.SetLastModified(cacheEntry.LastModified);
						}
					}

					if (!String.IsNullOrEmpty(cacheEntry.ETag))
					{
						response.Cache.SetETag(cacheEntry.ETag);
					}

					// expire details
					if (cacheEntry.Expires != DateTime.MinValue)
					{
						response.Cache.SetExpires(cacheEntry.Expires);
						// Max-age is the time left until Expires, clamped to zero when the entry
						// is already past that point.
						TimeSpan maxAge = cacheEntry.Expires.Subtract(DateTime.UtcNow);
						response.Cache.SetMaxAge(maxAge > TimeSpan.Zero ? maxAge : TimeSpan.Zero);
						response.Cache.SetValidUntilExpires(true);
					}

					// a workaround for Http.sys caching https://blogs.technet.com/b/nettracer/archive/2009/08/17/cache-or-vary-star.aspx
					response.Cache.SetOmitVaryStar(true);
				}
				else
				{
					response.Cache.SetCacheability(HttpCacheability.NoCache);
				}

				if (isContentFresh)
				{
					response.StatusCode = 304;
				}
				else
				{
					response.BinaryWrite(cacheEntry.Content);
				}
			}
			catch (Exception err)
			{
				// Clear discards anything written before the failure, and NoCache keeps the error
				// text from being stored by clients or proxies.
				context.Response.Clear();
				context.Response.StatusCode = 500;
				context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
				context.Response.Cache.SetOmitVaryStar(true);
				context.Response.ContentType = "text/plain";
				context.Response.Write("An error occurred while generating the resources.");
			}
		}

		public bool IsReusable
		{
			get { return true; }
		}

		/// "scope" can be one of;
		/// - "global" to load resources in the App_GlobalResources folder
		/// - "local" to load resources in the App_LocalResources of the folder where 'resourceName' is located
		/// - "control" to load resources in a references assembly by using the fullname of the type
		/// - "assembly" as a synonym for "control"
		/// "culture" is the request culture
		/// "assembly" is the name of the assembly when scope is 'control'
		/// "resources" is a comma delimited list of resource names that you wish to retrieve, e.g. ~/Control1,~/Control2,~/Control3
		///		will retrieve all 3 ResX files into a single JavaScript object
		/// "resource" a singular resource name, e.g. ResourceHandler.ashx?scope=Control&culture=en-US&assembly=SourceCode.Forms.Views&resource=SourceCode.Forms.Controls.Web.Views.WebDialog
		internal static String GetContent(HttpContext context)
		{
			String scope = context.Request.QueryString["scope"] ?? "global";
			String culture = context.Request.QueryString["culture"];
			String assemblyName = context.Request.QueryString["assembly"];
			if (String.IsNullOrEmpty(culture))
			{
				culture = Thread.CurrentThread.CurrentUICulture.Name;
			}

			// which ResX file will we load
			IList<String> resourceNames = new List<String>(0);
			// "resources" wins over "resource" when both are present. Splitting "A,,B" yields A
			// and B, because empty segments are dropped. Names are gathered from the assembly's
			// control types only when neither argument is given.
			String resourceNamesArgument = context.Request.QueryString["resources"] ?? context.Request.QueryString["resource"];
			if (!String.IsNullOrEmpty(resourceNamesArgument))
			{
				foreach (String resourceName in resourceNamesArgument.Split(new char[] { ',' }))
				{
					if (!String.IsNullOrEmpty(resourceName))
					{
						resourceNames.Add(resourceName);
					}
				}
			}
			else
			{
				// if no resources required, iterate through all controls in the assembly
				resourceNames = GetResourceNames(assemblyName);
			}

			StringBuilder sb = new StringBuilder();
			// This set is shared across all resources in one response, so each JavaScript
			// namespace prefix, such as "ControlResources", is declared only once.
			HashSet<String> namespacesChecked = new HashSet<String>(StringComparer.Ordinal);

			// emit the content
			sb.AppendLine("//<![CDATA[");
			sb.AppendLine(String.Format("// Generated on {0}", DateTime.UtcNow.ToString("o")));

			foreach (String resourceName in resourceNames)
			{
				// A null result for an unresolved resource adds only an empty line, so one missing
				// resource does not stop the others.
				sb.AppendLine(GetJsonResources(context, scope, culture, assemblyName, resourceName, namespacesChecked));
			}

			sb.AppendLine("//]]>");

			return sb.ToString();
		}

		private static String GetJsonResources(HttpContext context, String scope, String culture, String assembly, String resourceName, HashSet<String> namespacesChecked)
		{
			ResourceManager resourceManager = GetResourceManager(context, scope, assembly, resourceName);
			if (resourceManager == null)
			{
				return null;
			}

			// With createIfNotExists and tryParents both true, a culture with no satellite
			// assembly falls back through its parents to the neutral resources. An unknown culture
			// name makes GetCultureInfo throw.
			ResourceSet resourceSet = resourceManager.GetResourceSet(CultureInfo.GetCultureInfo(culture), true, true);
			if (resourceSet == null)
			{
				return null;
			}

			StringBuilder sb = new StringBuilder();
			String baseNamespace = null;

			// Determine the correct client resource JS namespace
			if (scope.Equals("global", StringComparison.OrdinalIgnoreCase))
			{
				baseNamespace = "Resources." + resourceName;
			}
			if (scope.Equals("local", StringComparison.OrdinalIgnoreCase))
			{
				baseNamespace = "LocalResources." + resourceName;
			}
			// For resourceName "Views.WebDialog", the control scope gives
			// "ControlResources.Views.WebDialog", global gives "Resources.Views.WebDialog" and
			// local gives "LocalResources.Views.WebDialog".
			if (scope.Equals("control", StringComparison.OrdinalIgnoreCase) || scope.Equals("assembly", StringComparison.OrdinalIgnoreCase))
			{
				baseNamespace = "ControlResources." + resourceName;
			}

			// Create namespace definitions if they don't exist
			int indexOfDot = baseNamespace.IndexOf('.');
			// The loop walks every dot. For "ControlResources.A.B" it guards "ControlResources"
			// and then "ControlResources.A"; the full name itself is assigned below, and only
			// while it is still undefined or null.
			while (indexOfDot > 0)
			{
				String nsssss = baseNamespace.Substring(0, indexOfDot);
				if (!namespacesChecked.Contains(nsssss))
				{
					sb.AppendLine(String.Format(@"if (typeof {0} === ""undefined"" || {0} === null) {0} = {{}};", nsssss));
					namespacesChecked.Add(nsssss);
				}
				indexOfDot = baseNamespace.IndexOf('.', indexOfDot + 1);
			}

			// create resources
			sb.AppendLine(String.Format(@"if (typeof {0} === ""undefined"" || {0} === null)", baseNamespace));
			sb.AppendLine(@"{");
			sb.AppendLine(String.Format("	{0} =", baseNamespace));
			sb.AppendLine("	{");
			IDictionaryEnumerator enumerator = resourceSet.GetEnumerator();
			Boolean headingPrinted = false;
			while (enumerator.MoveNext())
			{
				// A comma is written before every entry but the first, so the literal ends without
				// a trailing comma. An empty resource set yields an empty object.
				if (headingPrinted)
				{
					sb.AppendLine(",");
				}
				else
				{
					headingPrinted = true;
				}
				sb.Append("		");
				sb.Append(ControlHelper.EscapeStringForJsVariable(enumerator.Key.ToString()));
				sb.Append(": \"");
				sb.Append(ControlHelper.EscapeStringForJsVariable(enumerator.Value.ToString()));
				sb.Append(@"""");
			}
			sb.AppendLine();
			sb.AppendLine("	}");
			sb.AppendLine("}");

			return sb.ToString();
		}

		/// <summary>
		/// Collects FullResourceName from either ClientResourcesAttribute on every type whose
		/// interfaces include one named "IControl", compared case-insensitively, and adds each name
		/// once. An empty assembly name returns an empty list, and an assembly that fails to load
		/// throws.
		/// </summary>
		private static IList<String> GetResourceNames(String assemblyName)
		{
			List<String> resourceNames = new List<String>();

			if (!String.IsNullOrEmpty(assemblyName))
			{
				// attempt to get all resources from the assembly
				Assembly assembly = Assembly.Load(assemblyName);
				if (assembly != null)
				{
					foreach (Type type in assembly.GetTypes())
					{
						// find all types that implement IControl
						if (type.GetInterface("IControl", true) != null)
						{
							foreach (Object o in type.GetCustomAttributes(false))
							{
								// get the ClientResources attribute
								SourceCode.Forms.Controls.Web.SDK.Attributes.ClientResourcesAttribute attr = o as SourceCode.Forms.Controls.Web.SDK.Attributes.ClientResourcesAttribute;
								if (attr != null && !resourceNames.Contains(attr.FullResourceName))
								{
									resourceNames.Add(attr.FullResourceName);
								}
								else
								{
									SourceCode.Forms.Controls.Web.Shared.Attributes.ClientResourcesAttribute sharedAttr = o as SourceCode.Forms.Controls.Web.Shared.Attributes.ClientResourcesAttribute;
									if (sharedAttr != null && !resourceNames.Contains(sharedAttr.FullResourceName))
                                    {
										resourceNames.Add(sharedAttr.FullResourceName);
									}
								}
							}
						}
					}
				}
			}

			return resourceNames;
		}

		private static ResourceManager GetResourceManager(HttpContext context, String scope, String assembly, String resourceName)
		{
			ResourceManager resourceManager = null;

			switch (scope.ToUpperInvariant())
			{
				case "GLOBAL":
				default:
				{
					resourceManager = new ResourceManager("Resources." + resourceName, Assembly.Load("App_GlobalResources"));
					break;
				}
				case "LOCAL":
				{
					// The folder part of the name selects the compiled assembly. "Styles/Gantt"
					// gives "App_LocalResources.Styles.*.dll", while a name with no slash, or one
					// that starts with a slash, gives "App_LocalResources.root.*.dll". The search
					// runs four directory levels above the executing assembly.
					String assemblyFilter = String.Format(@"App_LocalResources.{0}.*.dll", resourceName.IndexOf('/') > 0 ? resourceName.Substring(0, resourceName.LastIndexOf("/")) : "root");
					String root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"..\..\..\..\"));
					String[] directoryAssemblies = System.IO.Directory.GetFiles(root, assemblyFilter);
					// When no matching assembly exists yet, compiling the page named by the
					// resource makes ASP.NET build its local resources. Compile errors are ignored
					// and the directory is searched again.
					if (directoryAssemblies.Length == 0)
					{
						try
						{
							String virtualResourcePath = "~/" + resourceName + ".aspx";
							String path = context.Server.MapPath(virtualResourcePath);

							// this will compile the local resources
							PageParser.GetCompiledPageInstance(virtualResourcePath, path, context);
						}
						catch
						{
							// errors here is fine, we just care about compiling
						}

						directoryAssemblies = System.IO.Directory.GetFiles(root, assemblyFilter);
					}

					// App_LocalResources.Controls.ControlPack.Style.Gantt.ControlPack.aspx.ampgzmsj.dll
					// App_GlobalResources.5hsf5ali.dll
					resourceManager = new ResourceManager(Path.GetFileName(resourceName) + ".aspx", Assembly.LoadFrom(directoryAssemblies[0]));
					break;
				}
				case "CONTROL":
				case "ASSEMBLY":
				{
					// The type is looked up in the named assembly first and then through
					// Type.GetType. When neither finds it, the method returns null and that
					// resource is left out of the output.
					Type resourceType = null;
					Assembly resourceTypeAssembly = null;
					if (!String.IsNullOrEmpty(assembly))
					{
						resourceTypeAssembly = Assembly.Load(assembly);
					}
					if (resourceTypeAssembly != null)
					{
						resourceType = resourceTypeAssembly.GetType(resourceName, false, false);
					}
					if (resourceType == null)
					{
						resourceType = Type.GetType(resourceName, false, false);
					}

					if (resourceType != null)
					{
						resourceManager = new ResourceManager(resourceName, resourceType.Assembly);
					}
					break;
				}
			}

			return resourceManager;
		}

		/// <summary>
		/// The compressing stream is disposed before ToArray so that it writes its final block;
		/// GZip follows the same pattern and adds the gzip header and trailer.
		/// </summary>
		public static Byte[] Deflate(Byte[] value, CompressionMode mode)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (DeflateStream deflateStream = new DeflateStream(stream, mode))
				using (MemoryStream ms = new MemoryStream(value))
				{
					ms.WriteTo(deflateStream);
				}
				return stream.ToArray();
			}
		}

		public static Byte[] GZip(Byte[] value, CompressionMode mode)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (GZipStream deflateStream = new GZipStream(stream, mode))
				using (MemoryStream ms = new MemoryStream(value))
				{
					ms.WriteTo(deflateStream);
				}
				return stream.ToArray();
			}
		}
	}
}
