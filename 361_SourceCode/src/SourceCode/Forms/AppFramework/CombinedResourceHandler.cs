using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Web;
using System.Xml;
using SourceCode.Forms.Utilities;
using SourceCode.Forms.Caching;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Web.UI;
using Minifier = Microsoft.Ajax.Utilities.Minifier;

namespace SourceCode.Forms.AppFramework
{
	using System.Linq;
	using System.Web.UI.WebControls;
	using Microsoft.Ajax.Utilities;
	using SourceCode.Forms.Controls.Web;

	/// <summary>
	/// CombinedResourceHandler
	/// </summary>
	public class CombinedResourceHandler : IHttpHandler
	{
		/// <summary>
		/// Determines whether [is reusable].
		/// </summary>
		/// <value><c>true</c> if [is reusable]; otherwise, <c>false</c>.</value>
		public bool IsReusable
		{
			// The handler keeps no per-request instance state. All shared data is static and
			// locked.
			get { return true; }
		}
		/// <summary>
		/// Hasher
		/// </summary>
		protected static HashAlgorithm Hasher { get; private set; }

		/// <summary>
		/// Initializes the <see cref="CombinedResourceHandler"/> class.
		/// </summary>
		static CombinedResourceHandler()
		{
			Hasher = MD5.Create();

			// Capture the entire url including quotes
			CssUrlRegex = new Regex(@"url\(\s*['""]?(?!data:)([^\'"")]*)['""]?\s*\)", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

			// Capture the entire import statment including quotes
			CssImportRegex = new Regex(@"\@import url\(\s*['""]?([^\'"")]*)['""]?\s*\)([^;]*)[;]?", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

			/// Capture all the media query beginnings
			CssMediaQueryRegex = new Regex(@"\@media ([^{]*){", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

			/// Capture empty media queries
			CssEmptyMediaQueryRegex = new Regex(@"\@media ([^{]*){\s*}", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

			/// Capture the individual parameter sets of the media queries
			CssMediaQueryParametersRegex = new Regex(@"\(([^:]*):\s*([0-9]*)([a-zA-Z%-]*)\s*\)", RegexOptions.Compiled | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
		}

		private static object _hasherSync = new object();
		/// <summary>
		/// Cache entry lock
		/// </summary>
		private static readonly object _sync = new object();
		/// <summary>
		/// Cache entry locks
		/// </summary>
		private static readonly Dictionary<string, object> _syncs = new Dictionary<string, object>(StringComparer.Ordinal);

		/// <summary>
		/// Processes the request.
		/// </summary>
		/// <param name="context">The context.</param>
		public void ProcessRequest(HttpContext context)
		{
			try
			{
				HttpRequest request = context.Request;
				HttpResponse response = context.Response;
				System.Web.Caching.Cache itemCache = context.Cache;

				// We need to care about the encoding
				string requestContentEncoding = null;
				string requestedEncoding = request.Headers["Accept-Encoding"];
				if(!string.IsNullOrEmpty(requestedEncoding))
				{
					// Any substring match counts, and gzip wins over deflate when both are
					// offered.
					if(requestedEncoding.IndexOf("gzip", StringComparison.OrdinalIgnoreCase) != -1)
					{
						requestContentEncoding = "gzip";
					}
					else if(requestedEncoding.IndexOf("deflate", StringComparison.OrdinalIgnoreCase) != -1)
					{
						requestContentEncoding = "deflate";
					}
				}

				// The encoding is part of the key, so gzip, deflate and plain bodies are cached
				// separately. For example, d=abc with gzip gives "CR_abc_gzip", and with no
				// encoding it gives "CR_abc_none".
				string cacheKey = GetCacheKey(context, requestContentEncoding);

				CacheEntry entry = context.Cache[cacheKey] as CacheEntry;
				var requiresHttpBodySent = false;

				// Lock objects are only kept in the synchronization dictionary while an entry is
				// being built, and are removed again once that work is done.
				if(entry != null && entry.Status != 500)
				{
					// we have an entry, yo

					string ifNoneMatch = request.Headers["If-None-Match"];
					if(!string.IsNullOrEmpty(ifNoneMatch))
					{
						// The ETag is compared ordinally against the raw header. A match answers
						// 304 without a body.
						if(entry.ETag.Equals(ifNoneMatch, StringComparison.Ordinal))
						{
							requiresHttpBodySent = true;
						}
					}
					else
					{
						string currentTimestamp = request.Headers["If-Modified-Since"];
						// Only consulted when no If-None-Match header is sent. A header that
						// cannot be parsed as a date throws here and ends up in the 500 handler
						// below.
						if(!string.IsNullOrEmpty(currentTimestamp) && entry.LastModified <= DateTime.Parse(currentTimestamp).ToUniversalTime())
						{
							requiresHttpBodySent = true;
						}
					}
				}
				else
				{
					object sync;
					lock(_sync)
					{
						// Per-key lock objects are created under the global lock, so all
						// concurrent builders of one key share a single object.
						if(!_syncs.TryGetValue(cacheKey, out sync))
						{
							sync = new object();
							_syncs.Add(cacheKey, sync);
						}
					}

					try
					{
					lock(sync)
					{
						// Re-read after taking the per-key lock. A request that waited on the same
						// lock may find the entry already built, and then skips a second build.
						entry = HttpRuntime.Cache[cacheKey] as CacheEntry;

						if(entry == null || entry.Status == 500)
						{
							entry = new CacheEntry {Status = 200};

							this.ProcessRequest(context, entry);

							// Compression happens once, before caching, and the ETag is then
							// computed over the compressed bytes. Each encoding therefore has its
							// own ETag.
							byte[] content = entry.Content;

							if("gzip".Equals(requestContentEncoding, StringComparison.OrdinalIgnoreCase))
							{
								content = CompressionUtility.GZip(content, CompressionMode.Compress);
							}
							else if("deflate".Equals(requestContentEncoding, StringComparison.OrdinalIgnoreCase))
							{
								content = CompressionUtility.Deflate(content, CompressionMode.Compress);
							}

							// Replace with optimized content
							entry.Content = content;

							// The shared HashAlgorithm instance is not safe for concurrent use, so
							// every ComputeHash call on it goes through this lock.
							lock(_hasherSync)
							{
								entry.ETag = Convert.ToBase64String(Hasher.ComputeHash(content));
							}

							// NOTE: This makes sure that our response matches what would have
							// been sent on the wire.
							if(entry.LastModified != DateTime.MinValue)
							{
								// HTTP dates carry whole seconds only. Dropping sub-second ticks
								// lets a later If-Modified-Since comparison match the value sent.
								// For example, 12:00:05.7 UTC is stored as 12:00:05.
								long remainder = (entry.LastModified = entry.LastModified.ToUniversalTime()).Ticks;
								entry.LastModified = new DateTime(remainder - remainder % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
							}

							// NOTE: This makes sure that our response matches what would have
							// been sent on the wire.
							if(entry.Expires != DateTime.MinValue)
							{
								// Truncated to whole seconds for the same reason, so Expires and
								// max-age match the value that went on the wire.
								long remainder = (entry.Expires = entry.Expires.ToUniversalTime()).Ticks;
								entry.Expires = new DateTime(remainder - remainder % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
							}

							// NoCache entries are never stored, so they are rebuilt on every
							// request.
							if(entry.Cacheability != HttpCacheability.NoCache)
							{
								itemCache.Add(cacheKey, entry, null, entry.Expires, TimeSpan.Zero, System.Web.Caching.CacheItemPriority.Normal, null);
							}
						}
					}
					}
					finally
					{
						lock(_sync)
						{
							object current;
							// Removes the lock only if it is still the one this request used, so a
							// newer lock registered for the same key is left in place.
							if(_syncs.TryGetValue(cacheKey, out current) && ReferenceEquals(current, sync))
							{
								_syncs.Remove(cacheKey);
							}
						}
					}
				}

				response.ContentType = entry.ContentType;
				response.Cache.SetCacheability(entry.Cacheability);

				if(!string.IsNullOrEmpty(requestContentEncoding))
				{
					response.Headers.Add("Content-Encoding", requestContentEncoding);
				}

				// Last-Modified is only set when it is not in the future.
				if(entry.LastModified > DateTime.MinValue && entry.LastModified.ToUniversalTime() <= DateTime.UtcNow)
				{
					response.Cache.SetLastModified(entry.LastModified);
				}

				if(!string.IsNullOrEmpty(entry.ETag))
				{
					response.Cache.SetETag(entry.ETag);
				}

				if(entry.Expires > DateTime.MinValue)
				{
					response.Cache.SetExpires(entry.Expires);
					// Max-age is the time remaining until the absolute expiry, measured at send
					// time.
					response.Cache.SetMaxAge(entry.Expires.Subtract(DateTime.UtcNow));
					response.Cache.SetValidUntilExpires(true);
				}

				response.Cache.SetOmitVaryStar(true);

				if(requiresHttpBodySent)
				{
					response.StatusCode = 304;
				}
				else
				{
					// Forcing 200 here as otherwise we can upset browsers
					// Because of the broken cachekey usage we might seem to get varying status.
					// This forces a 200 always for the first try to ignore errors option.
					string ignoreErrors = request.QueryString["_IgnoreErrors"] ?? CombinedResourceUtility.IgnoreLoadErrors.ToString();
					// XmlConvert accepts only lowercase "true"/"false" (or "1"/"0"), while
					// bool.ToString yields "True", so the value is lowered first.
					bool ignore = XmlConvert.ToBoolean(ignoreErrors.ToLower());

					// When errors are ignored the client always sees 200, even if a part failed
					// and the entry holds 500.
					response.StatusCode = ignore ? 200 : entry.Status;

					response.BinaryWrite(entry.Content);
				}
			}
			catch(Exception ex)
			{
				// Clears whatever was partly written so the error text is the whole body and is
				// not cached.
				context.Response.ClearContent();
				context.Response.ClearHeaders();
				context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
				context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
				context.Response.ContentType = "text/plain";
				Logging.Instance.LogException(ex, "Failed to process combined resource request", false, true);
				context.Response.Write("An error occurred while processing the request.");
			}
		}

		internal string GetCacheKey(HttpContext context, string contentEncoding)
		{
			return GetCacheKey(context.Request.QueryString["d"], contentEncoding);
		}

		internal static string GetCacheKey(string d, string contentEncoding)
		{
			return "CR_" + d + "_" + (contentEncoding ?? "none");
		}

		internal void ProcessRequest(HttpContext context, CacheEntry entry)
		{
			string authority = context.Request.Url.GetLeftPart(UriPartial.Authority);
			string key = context.Request["d"];
			string type = context.Request["c"];
			// A previously combined string is reused directly. Only the content type is set again
			// in the else branch.
			string combinedContent = Cache.GetCombinedResource(key);

			if(string.IsNullOrEmpty(combinedContent))
			{
				string[] resources = CombinedResourceUtility.GetIndividualResourceUrls(key);

				// Combined result http status
				int status = 200;

				// Combined result content
				StringBuilder content = new StringBuilder();

				// Start all the requests for the sub resources
				AsyncResult<string>[] results = CombinedResourceUtility.RetrieveResources(authority, resources);

				// Ensure the type is upper-case
				type = type.ToUpperInvariant();

				switch(type)
				{
					// Stylesheet
					case "C":
						entry.ContentType = "text/css";

						content.AppendFormat("/* Generated {0:o} */", DateTime.UtcNow);
						content.AppendLine();

						for(int i = 0; i < resources.Length; i++)
						{
							string resource = resources[i];

							content.AppendFormat("/* Source: {0} */", resource);
							content.AppendLine();

							string resourceContent;

							try
							{
								resourceContent = results[i].EndRequest();

								// Imports are inlined before URLs are fixed, so URLs pulled in by
								// imports are rewritten relative to this request too.
								resourceContent = DoCssImports(context.Request.Url, resource, resourceContent, ref status);

								resourceContent = FixCssUrls(context.Request.Url, resource, resourceContent);

								if(BasePage.UseMinifiedFiles)
								{
									var minifier = new Minifier();

									// I had the feeling that minification would speed up the rendering of pages
									// but it doesn't (at least in my local test).
									resourceContent = minifier.MinifyStyleSheet(resourceContent, BundlingUtility.MinimisationCssSettings);
								}
							}
							catch(Exception ex)
							{
								// A failing part is replaced by a comment and the rest still
								// combine. Status becomes 500 only when load errors are not
								// ignored.
								Logging.Instance.LogException(ex, $"Failed to get resource: {resource}", false, true);
								Logging.Instance.WriteToLog(LoggingCategoryType.ExceptionOccurred, $"Failed to get reference (compacted={CombinedResourceUtility.GetCompactedReference(resource)}, reference={resource})", LogType.Error);
								resourceContent = $"/* Failed to get resource: {resource} */";

								if(!CombinedResourceUtility.IgnoreLoadErrors)
								{
									status = 500;
								}
							}

							content.AppendLine(resourceContent);
						}

						content.AppendLine();
						break;

					// Javascript
					case "J":
						entry.ContentType = "text/javascript";

						content.AppendFormat("// Generated {0:o}", DateTime.UtcNow);
						content.AppendLine();

						for(int i = 0; i < resources.Length; i++)
						{
							string resource = resources[i];

							// The leading semicolon ends a previous script that lacks a trailing
							// one, so concatenation does not join two statements.
							content.AppendFormat(";/* Source: {0} */", resource);
							content.AppendLine();

							string resourceContent;

							try
							{
								resourceContent = results[i].EndRequest();

								if(BasePage.UseMinifiedFiles)
								{
									var minifier = new Minifier();

									// I had the feeling that minification would speed up the rendering of pages
									// but it doesn't (at least in my local test). Actually this is a bad thing
									// because jQuery has missing headers on most javascript files (code) which
									// breaks the page.
									// Update 2012-10-10: var declaration is now handled.  It fixed the missing
									// header.
									resourceContent = minifier.MinifyJavaScript(resourceContent, BundlingUtility.MinimisationCodeSettings);
								}
							}
							catch(Exception ex)
							{
								Logging.Instance.LogException(ex, $"Failed to get resource: {resource}", false, true);
								Logging.Instance.WriteToLog(LoggingCategoryType.ExceptionOccurred, $"Failed to get reference (compacted={CombinedResourceUtility.GetCompactedReference(resource)}, reference={resource})", LogType.Error);
								resourceContent = $"/* Failed to get resource: {resource} */";

								if(!CombinedResourceUtility.IgnoreLoadErrors)
								{
									status = 500;
								}
							}

							content.AppendLine(resourceContent);
						}

						content.AppendLine();
						break;
				}

				combinedContent = content.ToString();

				entry.Status = status;

				// Only a fully successful result is kept in the combined-resource cache, so failed
				// parts are fetched again next time.
				if(entry.Status == 200)
				{
					Cache.SetCombinedResource(key, combinedContent);
				}
			}
			else
			{
				// Ensure the type is upper-case
				type = type.ToUpperInvariant();

				switch(type)
				{
					// Stylesheet
					case "C":
						entry.ContentType = "text/css";
						break;

					// Javascript
					case "J":
						entry.ContentType = "text/javascript";
						break;
				}
			}

			// Caching headers come from configuration only on success. Anything else is sent as
			// NoCache.
			if(entry.Status == 200 && Cache.CombinedResourceConfiguration.Enabled)
			{
				entry.Expires = Cache.CombinedResourceConfiguration.AbsoluteExpiration;
				entry.Cacheability = Cache.CombinedResourceConfiguration.Cacheability;
			}
			else
			{
				entry.Cacheability = HttpCacheability.NoCache;
			}

			// The body is always UTF-8 bytes, before any compression.
			entry.Content = Encoding.UTF8.GetBytes(combinedContent);
		}

		/// <summary>
		/// Merges the (feature: value) pairs of a segment into the dictionary. On a repeated key,
		/// max-* keeps the smaller value and min-* the larger, and this is reversed for
		/// not-queries. For example, max-width 800px then 600px keeps 600px. Values that Unit.Parse
		/// rejects are not compared, and the last one wins.
		/// </summary>
		private static void AddMediaSegmentParametersToDictionary(Dictionary<string, string> combinedDictionary, string mediaQuerySegement, bool mediaIsNotQuery)
		{
			foreach (Match matchingMediaQueryParameter in CssMediaQueryParametersRegex.Matches(mediaQuerySegement))
			{
				string parameter = matchingMediaQueryParameter.Groups[1].Value.Trim();
				string parameterWithValue = matchingMediaQueryParameter.Groups[2].Value + matchingMediaQueryParameter.Groups[3].Value.Trim();

				if (combinedDictionary.ContainsKey(parameter))
				{
					try
					{
						var existingMeasurement = Unit.Parse(combinedDictionary[parameter]).Value;
						var newMeasurement = Unit.Parse(parameterWithValue).Value;
						if (parameter.IndexOf("max", StringComparison.InvariantCultureIgnoreCase) > -1)
						{
							if (!mediaIsNotQuery && existingMeasurement < newMeasurement || mediaIsNotQuery && existingMeasurement > newMeasurement)
							{
								parameterWithValue = combinedDictionary[parameter];
							}
						}
						else if (parameter.IndexOf("min", StringComparison.InvariantCultureIgnoreCase) > -1)
						{
							if (!mediaIsNotQuery && existingMeasurement > newMeasurement || mediaIsNotQuery && existingMeasurement < newMeasurement)
							{
								parameterWithValue = combinedDictionary[parameter];
							}
						}
					}
					catch
					{
						// Unable to do conflict resolution if the media query is not in the form of <ValueUnitType.Pixel>
					}
				}
				combinedDictionary[parameter] = parameterWithValue;
			}
		}

		/// <summary>
		/// Swaps min/max features and flips orientation, then prefixes "only all" for a not-query
		/// or "not all" otherwise. For example, "(max-width: 600px)" with isNotQuery gives "only
		/// all (min-width:600px)". Features other than these are dropped.
		/// </summary>
		private static string InvertMediaQuerySegment(string mediaSegment, bool isNotQuery)
		{
			string invertedFeature = null;
			StringBuilder invertedMediaSegment = new StringBuilder("all" + " ");
			Dictionary<string, string> combinedDictionary = new Dictionary<string, string>();

			AddMediaSegmentParametersToDictionary(combinedDictionary, mediaSegment, isNotQuery);

			foreach(var parameter in combinedDictionary.Keys.ToList())
			{
				if (parameter.Contains("max"))
				{
					invertedFeature = parameter.Replace("max", "min");
				}
				else if (parameter.Contains("min"))
				{
					invertedFeature = parameter.Replace("min", "max");
				}
				else if (parameter == "orientation")
				{
					invertedFeature = "orientation";
					if (combinedDictionary["orientation"] == "portrait")
					{
						combinedDictionary["orientation"] = "landscape";
					}
					else
					{
						combinedDictionary["orientation"] = "portrait";
					}
				}
				else
				{
					continue;
				}
				invertedMediaSegment.Append(string.Format("({0}:{1}),", invertedFeature, combinedDictionary[parameter]));
			}

			if(isNotQuery)
			{
				invertedFeature = "only " + invertedMediaSegment.ToString().TrimEnd(',');
			}
			else
			{
				invertedFeature = "not " + invertedMediaSegment.ToString().TrimEnd(',');
			}

			return invertedFeature;
		}

		/// <summary>
		/// Returns null when the two media types differ and neither is "all". Such a combination
		/// can never match, and callers drop it.
		/// </summary>
		private static string CombineMediaQuerySegment(string mediaQuerySegment1, string mediaType1, bool mediaContainsOnly1, string mediaQuerySegment2, string mediaType2, bool mediaContainsOnly2, bool isDoubleNotQuery)
		{
			var mediaType = mediaType1;
			if (mediaType1 != mediaType2)
			{
				if (isDoubleNotQuery)
				{
					mediaType = "all";
				}
				else if(mediaType1 == "all")
				{
					mediaType = mediaType2;
				}
				else if (mediaType2 == "all")
				{
					mediaType = mediaType1;
				}
				else // The media types are different and neither are "all"
				{
					return null;
				}
			}

			Dictionary<string, string> combinedDictionary = new Dictionary<string, string>();

			AddMediaSegmentParametersToDictionary(combinedDictionary, mediaQuerySegment1, isDoubleNotQuery);
			AddMediaSegmentParametersToDictionary(combinedDictionary, mediaQuerySegment2, isDoubleNotQuery);

			StringBuilder combinedMediaQuerySegment = new StringBuilder();
			// Each merged feature becomes " and (name: value)", appended after the media type.
			foreach(var parameter in combinedDictionary.Keys)
			{
				combinedMediaQuerySegment.Append(string.Format(" and ({0}: {1})", parameter, combinedDictionary[parameter]));
			}

			if (isDoubleNotQuery)
			{
				mediaType = "not " + mediaType;
			}
			else if (mediaContainsOnly1 | mediaContainsOnly2)
			{
				mediaType = mediaType ?? "";
			}

			return mediaType + combinedMediaQuerySegment.ToString();
		}

		// Update any media types
		private static string UpdateMediaQuery(string mediaQuery, string currentNestedMediaDefinition)
		{
			// Produces the @media prelude for a block nested inside currentNestedMediaDefinition.
			// Every comma-separated part of the outer query is combined with every part of the
			// inner one. Null means no combination can match.
			ThrowHelper.CheckNullOrEmpty(mediaQuery, mediaQuery);

			if (string.IsNullOrEmpty(currentNestedMediaDefinition))
			{
				return "@media " + mediaQuery;
			}

			var combinedMediaQuerySegmentList = new List<string>();
			bool isCurrentNestedMediaDefinitionMediaNotQuery;
			bool isCurrentNestedMediaDefinitionMediaContainsOnly;
			bool isMediaQueryMediaNotQuery;
			bool isMediaQueryMediaContainsOnly;
			string currentNestedMediaDefinitionMediaType;
			string mediaQueryMediaType;
			string mediaQuerySegement;
			string currentNestedMediaDefinitionSegement;
			StringBuilder combinedMediaQuery;

			foreach (var currentNestedMediaDefinitionSegementSplit in currentNestedMediaDefinition.Split(','))
			{
				currentNestedMediaDefinitionMediaType = GetMediaInfo(currentNestedMediaDefinitionSegementSplit, out isCurrentNestedMediaDefinitionMediaContainsOnly, out isCurrentNestedMediaDefinitionMediaNotQuery);
				foreach (var mediaQuerySegementSplit in mediaQuery.Split(','))
				{
					mediaQueryMediaType = GetMediaInfo(mediaQuerySegementSplit, out isMediaQueryMediaContainsOnly, out isMediaQueryMediaNotQuery);

					// When exactly one side is a not-query, the not side is inverted into a
					// positive form before combining.
					if (isCurrentNestedMediaDefinitionMediaNotQuery != isMediaQueryMediaNotQuery)
					{
						if (!isCurrentNestedMediaDefinitionMediaNotQuery)
						{
							currentNestedMediaDefinitionSegement = currentNestedMediaDefinitionSegementSplit;
							mediaQuerySegement = mediaQuerySegementSplit;
							mediaQueryMediaType = currentNestedMediaDefinitionMediaType;
						}
						else
						{
							currentNestedMediaDefinitionSegement = mediaQuerySegementSplit;
							mediaQuerySegement = currentNestedMediaDefinitionSegementSplit;
						}

						foreach (var invertedSegementSplit in InvertMediaQuerySegment(mediaQuerySegement, true).Split(','))
						{
							bool isInvertedMediaQueryMediaContainsOnly;
							bool isInvertedMediaQueryMediaNotQuery;
							string invertedMediaQueryMediaType = GetMediaInfo(invertedSegementSplit, out isInvertedMediaQueryMediaContainsOnly, out isInvertedMediaQueryMediaNotQuery);
							var combineMediaQuerySegment = CombineMediaQuerySegment(
																currentNestedMediaDefinitionSegement,
																mediaQueryMediaType,
																true,
																invertedSegementSplit,
																invertedMediaQueryMediaType,
																isInvertedMediaQueryMediaContainsOnly,
																false);
							if (!string.IsNullOrEmpty(combineMediaQuerySegment))
							{
								combinedMediaQuerySegmentList.Add(combineMediaQuerySegment);
							}
						}
					}
					else
					{
						var combineMediaQuerySegment = CombineMediaQuerySegment(
																currentNestedMediaDefinitionSegementSplit,
																currentNestedMediaDefinitionMediaType,
																isCurrentNestedMediaDefinitionMediaContainsOnly,
																mediaQuerySegementSplit,
																mediaQueryMediaType,
																isMediaQueryMediaContainsOnly,
																isCurrentNestedMediaDefinitionMediaNotQuery);

						if (!string.IsNullOrEmpty(combineMediaQuerySegment))
						{
							combinedMediaQuerySegmentList.Add(combineMediaQuerySegment);
						}
					}

				}
			}

			// Null tells callers to replace the block with a removal comment.
			if (combinedMediaQuerySegmentList.Count == 0 || combinedMediaQuerySegmentList.Count == 1 && string.IsNullOrEmpty(combinedMediaQuerySegmentList[0]))
			{
				return null;
			}

			combinedMediaQuery = new StringBuilder("@media");
			foreach (var mediaQuerySegment in combinedMediaQuerySegmentList)
			{
				combinedMediaQuery.Append(" " + mediaQuerySegment + ",");
			}

			return combinedMediaQuery.ToString().TrimEnd(',');
		}

		// Return media type part
		private static string GetMediaInfo(string mediaParameters, out bool containsOnly, out bool containsNot)
		{
			var mediaType = "all";
			containsOnly = false;
			containsNot = false;

			ThrowHelper.CheckNullOrEmpty(mediaParameters, "mediaParameters");
			mediaParameters = mediaParameters.ToLowerInvariant();

			if (mediaParameters.Contains("@media"))
			{
				mediaParameters = mediaParameters.Replace("@media", "");
			}

			mediaParameters = mediaParameters.Trim();

			string mediaTypePart = null;

			if (mediaParameters.IndexOf('(') >= 0)
			{
				mediaTypePart = mediaParameters.Substring(0, mediaParameters.IndexOf('('));
			}
			else
			{
				mediaTypePart = mediaParameters;
			}

			if (!string.IsNullOrEmpty(mediaTypePart))
			{
				if (mediaTypePart.Contains("only"))
				{
					containsOnly = true;
					mediaTypePart = mediaTypePart.Replace("only", "");
				}
				if (mediaTypePart.Contains("not"))
				{
					containsNot = true;
					mediaTypePart = mediaTypePart.Replace("not", "");
				}

				mediaTypePart = mediaTypePart.Trim();

				if (mediaTypePart.IndexOf(' ') > 0)
				{
					mediaType = mediaTypePart.Substring(0, mediaTypePart.IndexOf(' '));
				}
				else if (mediaTypePart.Length > 0)
				{
					mediaType = mediaTypePart;
				}
			}
			return mediaType;
		}

		internal static string DoCssImports(Uri currentUri, string targetPath, string contents, ref int status, string currentNestedMediaDefinition = null)
		{
			if(contents.IndexOf("@import url", StringComparison.OrdinalIgnoreCase) == -1)
			{
				return contents;
			}

			Uri targetUri = new Uri(targetPath, UriKind.RelativeOrAbsolute);
			// we don't need to import absolute uris the traditional way: internet exploder and firefox fire off parallel requests for CSS files so we
			// don't need to "save" http requests by including them in our "combined" resources. For our friends at opera, it seems they don't have the same
			// capabilities therefore we insert the references in-line to conserve http requests.  We should do this no matter what BTW, but until we have
			// some sort of override for this type of behaviour, we'll keep the http requests like this because apparently we're consistent when we're wrong.
			if(targetUri.IsAbsoluteUri)
			{
				return contents;
			}
			string root = CombinedResourceUtility.RelativeRootOverride ?? currentUri.GetLeftPart(UriPartial.Authority);
			string current = currentUri.LocalPath;
			// Base for resolving imports: the folder of the target file under root, which is
			// either the configured override or the request authority.
			Uri prefixUri = new Uri(root + targetPath.Substring(0, targetPath.LastIndexOf('/') + 1), UriKind.Absolute);
			Uri currentPrefixUri = new Uri(root + current.Substring(0, current.LastIndexOf('/') + 1), UriKind.Absolute);

			HashSet<string> importedFiles = new HashSet<string>();

			foreach(Match match in CssImportRegex.Matches(contents))
			{
				string file = match.Groups[1].Value;
				Uri fileUri = null;
				// Each file is inlined once per call. The key is the path relative to the current
				// request folder.
				if(!importedFiles.Contains(file))
				{
					fileUri = new Uri(file, UriKind.RelativeOrAbsolute);
					if(!fileUri.IsAbsoluteUri)
					{
						fileUri = new Uri(prefixUri, file);
						file = currentPrefixUri.MakeRelativeUri(fileUri).ToString();
						importedFiles.Add(file);

						var hasMediaQuery = false;
						var combindMedia = currentNestedMediaDefinition;
						if (!string.IsNullOrWhiteSpace(match.Groups[2].Value.Trim()))
						{
							hasMediaQuery = true;
							combindMedia = UpdateMediaQuery(match.Groups[2].Value, currentNestedMediaDefinition);
							if (string.IsNullOrEmpty(combindMedia))
							{
								// An import whose media can never match is replaced by a comment,
								// but its content is still fetched below.
								contents = contents.Replace(match.Value, "/*!Removing: " + match.Groups[2].Value + "as can never be accessed due to nested media types */");
							}
						}

						string fileContent = "";
						try
						{
							fileContent = CombinedResourceUtility.RetrieveResource(fileUri.ToString());
						}
						catch(Exception ex)
						{
							Logging.Instance.LogException(ex, $"Failed to get resource: {file}", false, true);
							Logging.Instance.WriteToLog(LoggingCategoryType.ExceptionOccurred, $"Failed to get reference (compacted={CombinedResourceUtility.GetCompactedReference(file)}, reference={file})", LogType.Error);
							fileContent = "/*! Failed to get resource: " + file + " */";
							if(!CombinedResourceUtility.IgnoreLoadErrors)
							{
								status = 500;
							}
						}

						if (!string.IsNullOrEmpty(combindMedia))
						{
							// Check the imported content for media queries and update them as well as the contained class definitions
							foreach (Match innerMatchMediaQuery in CssMediaQueryRegex.Matches(fileContent))
							{
								// Scans forward from the opening brace, counting nested braces, to
								// find the end of the media block. The block must be closed in
								// fileContent.
								var positionStart = fileContent.IndexOf(innerMatchMediaQuery.Value);
								var brackCount = 1;
								var positionEnd = positionStart + innerMatchMediaQuery.Value.Length;
								while (brackCount > 0)
								{
									var nextCharacter = fileContent[positionEnd];
									if (nextCharacter == '{')
									{
										brackCount++;
									}
									else if (nextCharacter == '}')
									{
										brackCount--;
									}
									positionEnd++;
								}
								var innerMediaQuery = fileContent.Substring(positionStart, positionEnd - positionStart);

								var updateMediaQueryWithCombinedMediaQuery = UpdateMediaQuery(innerMatchMediaQuery.Groups[1].Value, combindMedia);
								if (!string.IsNullOrEmpty(updateMediaQueryWithCombinedMediaQuery))
								{
									var newInnerMediaQuery = innerMediaQuery.Replace(innerMatchMediaQuery.Value, updateMediaQueryWithCombinedMediaQuery + "{");
									// Closes the surrounding combined-media wrapper, emits the
									// merged inner block, then reopens the wrapper for the content
									// that follows.
									newInnerMediaQuery = string.Format("}} {0} {1} {{", newInnerMediaQuery, combindMedia);
									fileContent = fileContent.Replace(innerMediaQuery, newInnerMediaQuery);
								}
								else
								{
									fileContent = fileContent.Replace(innerMediaQuery, "/*!Removing: @media " + innerMatchMediaQuery.Groups[1].Value + "as can never be accessed due to nested media types */");
								}
							}
						}

						// Nested imports resolve from the importing file's folder, passed down
						// together with the combined media.
						var innerUri = new Uri(new Uri(root), targetPath);
						fileContent = DoCssImports(innerUri, fileUri.LocalPath, fileContent, ref status, combindMedia);

						if (hasMediaQuery)
						{
							if (!string.IsNullOrEmpty(currentNestedMediaDefinition))
							{
								// When already inside a media block, that block is closed first
								// and reopened after the imported content, because @media blocks
								// are not nested here.
								fileContent = "}" + Environment.NewLine + "/*! Start imports :" + fileUri.ToString() + "*/" + Environment.NewLine + combindMedia + "{" + Environment.NewLine + fileContent + "}" + Environment.NewLine + "/*! End Imports */" + Environment.NewLine + currentNestedMediaDefinition + "{" + Environment.NewLine;
							}
							else
							{
								fileContent = "/*! Start imports :" + fileUri.ToString() + "*/" + Environment.NewLine + combindMedia + "{" + Environment.NewLine + fileContent + "}" + Environment.NewLine + "/*! End Imports */" + Environment.NewLine;
							}

							// Remove empty media queries.
							foreach (Match matchEmptyMediaQuery in CssEmptyMediaQueryRegex.Matches(fileContent))
							{
								fileContent = fileContent.Replace(matchEmptyMediaQuery.Value, "");
							}
						}
						else
						{
							fileContent = string.Format("/*! Start imports : {0} */{1}{2}{1}/*! End Imports */{1}", fileUri.ToString(), Environment.NewLine, fileContent);
						}

						// URLs in the imported text are rewritten relative to its own location.
						fileContent = FixCssUrls(innerUri, fileUri.LocalPath, fileContent);

						// Replace the full import statement with the new thingy
						contents = contents.Replace(match.Value, fileContent);
					}
				}
			}
			return contents;
		}

		/// <summary>
		/// Rewrites relative url(...) references so they stay valid from the request's folder. For
		/// example, "img.png" in /a/b/x.css served at /x/y gives "../a/b/img.png". Absolute URLs
		/// and data: URLs are kept as they are.
		/// </summary>
		internal static string FixCssUrls(Uri currentUri, string targetPath, string contents)
		{
			if(contents.IndexOf("url(", StringComparison.OrdinalIgnoreCase) == -1)
			{
				return contents;
			}

			string root = currentUri.GetLeftPart(UriPartial.Authority);
			string current = currentUri.LocalPath;
			// Create the target/"from" prefix for new urls (relative to the specified targetPath)
			Uri prefixUri = new Uri(root + targetPath.Substring(0, targetPath.LastIndexOf('/') + 1), UriKind.Absolute);
			// Create the current/"to" prefix for new urls (relative to the current request path)
			Uri currentPrefixUri = new Uri(root + current.Substring(0, current.LastIndexOf('/') + 1), UriKind.Absolute);
			// Keeping the new urls in a set means we only alloc memory for the new url once (not per item matched)
			Dictionary<string, string> newUrls = new Dictionary<string, string>();

			MatchCollection matches = CssUrlRegex.Matches(contents);
			if(matches.Count > 0)
			{
				// Replacements are keyed by match position and applied in ascending order, so only
				// the matched spots change, not other copies of the same text. Each match adds a
				// distinct position.
				SortedDictionary<int, KeyValuePair<int, string>> updates = new SortedDictionary<int, KeyValuePair<int, string>>();

				foreach(Match match in matches)
				{
					// The captured url within the url() statement, not including the url().
					string url = match.Groups[1].Value;

					// Cache the new urls a simple search/replace is quicker than creating new Uri()'s every action.
					string newUrl;
					if(!newUrls.TryGetValue(url, out newUrl))
					{
						Uri urlUri = new Uri(url, UriKind.RelativeOrAbsolute);
						if(urlUri.IsAbsoluteUri)
						{
							newUrl = url;    // Url is already absolute dont touch it
						}
						else
						{
							urlUri = new Uri(prefixUri, url);
							newUrl = currentPrefixUri.MakeRelativeUri(urlUri).ToString();
						}
						newUrls.Add(url, newUrl);
					}

					// A matching url statement may have sub-captures
					foreach(Capture capture in match.Groups[1].Captures)
					{
						updates.Add(
							capture.Index,
							new KeyValuePair<int, string>(capture.Length, newUrl)
						);
					}
				}

				// Create a new character buffer (only large enough for the new content...i think, might be too big)
				char[] content = contents.ToCharArray();
				// Only an initial capacity. The builder grows if rewritten URLs are longer.
				StringBuilder builder = new StringBuilder(contents.Length * 2);

				// Track the index in the original content to copy
				int previousIndex = 0;

				// Begin processing the items to update
				foreach(KeyValuePair<int, KeyValuePair<int, string>> item in updates)
				{
					// Copy everything from the [content] between [previousIndex] and [item.Key], then add the url
					builder.Append(content, previousIndex, item.Key - previousIndex);
					builder.Append(item.Value.Value);

					// Keep track of what we already consumed...so we can do the above again
					previousIndex = item.Key + item.Value.Key;
				}

				// Copy what was left at the end of the content
				if(previousIndex < content.Length)
				{
					builder.Append(content, previousIndex, content.Length - previousIndex);
				}

				contents = builder.ToString();
			}

			return contents;
		}

		protected static Regex CssUrlRegex { get; set; }
		protected static Regex CssImportRegex { get; set; }
		protected static Regex CssMediaQueryRegex { get; set; }
		protected static Regex CssEmptyMediaQueryRegex { get; set; }
		protected static Regex CssMediaQueryParametersRegex { get; set; }
	}
}
