/*
 * Serves AJAX calls over HTTP by dispatching to a public static method, marked with
 * AjaxMethodAttribute, whose type and name come from the __targetType and __targetMethod query
 * values. BeginProcessRequest runs ProcessRequest on a delegate worker, EndInvoke records the
 * outcome in an AsyncOperation, and EndProcessRequest rethrows any captured exception.
 * ProcessRequest picks an incoming format from the POST Content-Type and an outgoing one from the
 * Accept list. FindMethod then returns a compiled delegate that reads the body, calls the method
 * and writes the response. These delegates, including ones that only report a failed lookup, are
 * cached in a static dictionary shared by all requests under a lock, and every failure is written
 * into the body with status 200.
 */
namespace SourceCode.Forms.Utilities
{
	#region Namespaces

	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq.Expressions;
	using System.Net;
	using System.Reflection;
	using System.Text;
	using System.Threading;
	using System.Web;
	using System.Web.Script.Serialization;
	using System.Web.UI;
	using System.Xml;
	using System.Xml.Serialization;
	using SourceCode.Forms.AppFramework;
	using SourceCode.Forms.Controls.Web.Framework;

	#endregion

	public class FrameworkCall : IHttpAsyncHandler
	{
		/// <summary>
		/// Smallest callable target: a GET, which has no body, with an XML Accept type matches the
		/// (HttpRequest, XmlWriter) shape that MatchMethod requires, and the element written here
		/// is the whole response document.
		/// </summary>
		[AjaxMethod]
		public static void Ping(HttpRequest request, XmlWriter writer)
		{
			writer.WriteStartElement("pong");

			// Just close the doc and let the stream exit normally
			writer.WriteEndDocument();
		}

		/// <summary>
		/// The handler keeps no per-request instance state. Everything shared lives in the static
		/// method cache, which is guarded by a lock, so one instance can serve overlapping
		/// requests.
		/// </summary>
		public bool IsReusable => true;

		public IAsyncResult BeginProcessRequest(HttpContext context, AsyncCallback cb, object extraData)
		{
			// The AsyncOperation carries the caller's callback and state. It is passed as the
			// BeginInvoke state so EndInvoke can find it again from the delegate's own
			// IAsyncResult.
			var result = new AsyncOperation(ProcessRequest, cb, extraData);
			result.Method.BeginInvoke(context, EndInvoke, result);
			return result;
		}

		private void EndInvoke(IAsyncResult result)
		{
			// AsyncState here is the AsyncOperation handed to BeginInvoke, not the caller's
			// extraData; AsyncOperation exposes extraData as its own AsyncState.
			var innerResult = (AsyncOperation)result.AsyncState;
			try
			{
				innerResult.Method.EndInvoke(result);
			}
			catch (Exception ex)
			{
				// Preserve the exception to be thrown in EndProcessRequest on the request thread
				innerResult.Exception = ex;
			}

			// Completion is flagged before the callback runs, so a callback that calls
			// EndProcessRequest sees a finished operation.
			innerResult.IsCompleted = true;
			innerResult.Callback?.Invoke(innerResult);
		}

		public void EndProcessRequest(IAsyncResult result)
		{
			// ProcessRequest writes its own errors, so an exception stored here is one that
			// escaped that handling, such as a failure while writing the error itself.
			var innerResult = (AsyncOperation)result;
			if (innerResult.Exception != null)
			{
				throw innerResult.Exception;
			}
		}

		public void ProcessRequest(HttpContext context)
		{
			// Need to set this so that things that rely on it don't break
			HttpContext.Current = context;

			// Make sure requests aren't cached.
			context.Response.Cache.SetExpires(DateTime.UtcNow.AddMinutes(-1));  // to be able to set the no cache
			context.Response.Cache.SetCacheability(HttpCacheability.NoCache);
			context.Response.Cache.SetNoStore();

			// Everything from the header checks to the method call sits in one try, so any failure
			// ends up as an error body written by WriteException. This includes an unknown type
			// name, because Type.GetType is called with throwOnError set.
			try
			{
				// Check HTTP headers
				var incomingCt = ContentType.None;
				// Only POST bodies are classified. Any other verb leaves incomingCt as None, so
				// the target method receives the HttpRequest rather than a deserialized body.
				if (context.Request.HttpMethod == "POST")
				{
					var contentType = context.Request.ContentType;
					if (!string.IsNullOrEmpty(contentType))
					{
						// Parameters after the media type are dropped, so "application/json;
						// charset=utf-8" becomes "application/json" and maps to Json.
						var stop = contentType.IndexOf(';');
						if (stop != -1)
							contentType = contentType.Substring(0, stop);
					}
					switch (contentType)
					{
						case "text/xml":
						case "application/xml":
							incomingCt = ContentType.Xml;
							break;
						case "text/json":
						case "application/json":
							incomingCt = ContentType.Json;
							break;
						case "application/x-www-form-urlencoded":
							incomingCt = ContentType.UrlEncoded;
							break;
						case null:
						case "":
							incomingCt = ContentType.None;
							break;
						default:
							// Any other media type, for example multipart/form-data, is rejected
							// with NotImplemented before a method is looked up.
							throw new AjaxException(HttpStatusCode.NotImplemented, string.Format(FrameworkCallErrors.ContentTypeNotSupported, contentType));
					}
				}

				var outgoingCt = ContentType.Xml;
				var outgoingCtFound = false;
				// AcceptTypes may be null when the header is absent; the empty array then takes
				// the XML default below.
				var acceptTypes = context.Request.AcceptTypes ?? new string[0];
				if (acceptTypes.Length == 0)
				{
					// No accept types was sent, we just return xml as it's the easiest to understand
					outgoingCtFound = true;
				}

				// Entries are checked in header order and compared whole. "application/json,
				// text/xml" selects Json, while an entry carrying a parameter such as a quality
				// value matches none of the cases.
				foreach (var contentType in acceptTypes)
				{
					switch (contentType)
					{
						// Internet Explorer 11 typically sends "*/*"
						case "*/*":
						case "text/xml":
						case "application/xml":
							outgoingCt = ContentType.Xml;
							outgoingCtFound = true;
							break;
						case "text/html":
							// Some browsers want to request html without accepting xhtml
							outgoingCt = ContentType.Html;
							outgoingCtFound = true;
							break;
						case "text/json":
						case "application/json":
							outgoingCt = ContentType.Json;
							outgoingCtFound = true;
							break;
					}
					if (outgoingCtFound)
					{
						// First one wins
						break;
					}
				}

				// Check content type
				if (!outgoingCtFound)
				{
					// Reached only when the header listed types and none of them matched, for
					// example just "image/png".
					throw new AjaxException(HttpStatusCode.NotAcceptable, FrameworkCallErrors.AcceptTypesNotSupported);
				}

				// Get the target, this can be anything
				var targetTypeName = context.Request.QueryString["__targetType"];
				var targetMethodName = context.Request.QueryString["__targetMethod"];
				if (string.IsNullOrEmpty(targetTypeName) || string.IsNullOrEmpty(targetMethodName))
				{
					// Forgot to send the parameters
					throw new AjaxException(HttpStatusCode.BadRequest, FrameworkCallErrors.MissingParameters);
				}

				// Try find the method to call
				var targetType = Type.GetType(targetTypeName, true);
				// The chosen incoming and outgoing formats are part of the lookup, so the same
				// method name can resolve to different overloads, or fail, depending on the
				// headers.
				var process = FindMethod(context, targetType, targetMethodName, incomingCt, outgoingCt);

				// Errors are also sent back with a 200 OK and the error information in the body,
				// so responses and errors look consistent
				context.Response.StatusCode = 200;
				context.Response.StatusDescription = "OK";

				// Call the method, it should take care of everything from here on
				process(context);
			}
			catch (Exception ex)
			{
				WriteException(context, ex);
			}
			finally
			{
				// The context was assigned on this worker thread, so it is cleared before the
				// thread returns to the pool.
				HttpContext.Current = null;
			}
		}

		/// <summary>
		/// Writes the text from ExceptionHandler.BuildError straight into the response with status
		/// 200. The real status name travels only in StatusDescription: the AjaxException's own
		/// code, such as NotImplemented, or InternalServerError for anything else.
		/// </summary>
		private static void WriteException(HttpContext context, Exception ex)
		{
			if (ex is AjaxException knownError)
			{
				context.Response.StatusCode = 200;
				context.Response.StatusDescription = knownError.StatusCode.ToString();

				using (var stream = new StreamWriter(context.Response.OutputStream, context.Response.ContentEncoding))
				{
					// If we have an AjaxException don't lose the wrapping Exception
					if (knownError.InnerException != null)
					{
						stream.Write(ExceptionHandler.BuildError(knownError.InnerException, knownError.FriendlyMessage));
					}
					else
					{
						stream.Write(ExceptionHandler.BuildError(knownError, knownError.FriendlyMessage));
					}
				}
			}
			else
			{
				context.Response.StatusCode = 200;
				context.Response.StatusDescription = HttpStatusCode.InternalServerError.ToString();

				using (var stream = new StreamWriter(context.Response.OutputStream, context.Response.ContentEncoding))
				{
					stream.Write(ExceptionHandler.BuildError(ex));
				}
			}
		}

		/// <summary>
		/// Formats a request body or a response can take. UrlEncoded is only ever assigned as an
		/// incoming format and Html only as an outgoing one.
		/// </summary>
		private enum ContentType
		{
			None,
			Xml,
			Html,
			UrlEncoded,
			Json
		}

		#region Method Invocation Cached

		// This is handcrafted, for performance reasons.
		private static readonly Dictionary<string, Action<HttpContext>> _methodCache = new Dictionary<string, Action<HttpContext>>();
		/// <summary>
		/// Set once by the static constructor and shared by every JSON deserializer that
		/// CreateJsonDeserializer builds.
		/// </summary>
		private static readonly MethodInfo _jsDeserialize;

		static FrameworkCall()
		{
			// The first public instance method named Deserialize is kept; CreateJsonDeserializer
			// later closes it over a concrete type with MakeGenericMethod.
			foreach (MethodInfo method in typeof(JavaScriptSerializer).GetMethods(BindingFlags.Instance | BindingFlags.Public))
			{
				if (method.Name == "Deserialize")
				{
					_jsDeserialize = method;
					break;
				}
			}
		}

		private static Action<HttpContext> FindMethod(HttpContext context, Type targetType, string targetMethodName, ContentType incomingCt, ContentType outgoingCt)
		{
			// The method name is upper-cased to match the case-insensitive name search below, so
			// "ping" and "PING" share one entry. The content types are part of the key because
			// they decide which overload and which writer path is compiled.
			var key = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}, method={1}, incoming={2}, outgoing={3}", targetType.AssemblyQualifiedName, targetMethodName.ToUpperInvariant(), incomingCt, outgoingCt);

			Action<HttpContext> cachedMethod;
			// The lock covers only the lookup. The search and compilation below run unlocked, so
			// two threads may build the same delegate at once.
			lock (_methodCache)
			{
				if (_methodCache.TryGetValue(key, out cachedMethod))
				{
					return cachedMethod;
				}
			}

			// Cached method does not exists, we need to find the actual method and cache it
			// First search for the mathod and see if it's a method we can call with this content type
			Type incomingType = null;
			var incomingIndex = 0;
			Type outgoingType = null;
			MethodInfo foundMethod = null;

			var matchingMethod = false;
			var flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy;
			// Public static methods, including inherited ones, are scanned. Overloads are tried in
			// reflection order, and the first one MatchMethod accepts wins.
			foreach (var method in targetType.GetMethods(flags))
			{
				if (String.Compare(method.Name, targetMethodName, StringComparison.InvariantCultureIgnoreCase) == 0)
				{
					var ajaxAttributes = method.GetCustomAttributes(typeof(AjaxMethodAttribute), false);
					if (ajaxAttributes != null && ajaxAttributes.Length > 0)
					{
						matchingMethod = true;
						foundMethod = MatchMethod(method, incomingCt, outgoingCt, out incomingType, out incomingIndex, out outgoingType);
						if (foundMethod != null)
						{
							break;
						}
					}
				}
			}

			// matchingMethod separates two cases: a name that exists with the attribute but has no
			// overload fitting the content types, and a name that does not exist at all. Both are
			// cached as delegates that throw, so repeated bad calls skip the reflection.
			if (foundMethod == null)
			{
				if (matchingMethod)
				{
					cachedMethod = delegate
					{
						throw new AjaxException(HttpStatusCode.NotImplemented, FrameworkCallErrors.NotMethodForContentTypes);
					};
				}
				else
				{
					cachedMethod = delegate
					{
						throw new AjaxException(HttpStatusCode.NotImplemented, string.Format(FrameworkCallErrors.MethodNotFound, targetMethodName));
					};
				}
			}
			else
			{
				// We have the method we want, prepare the delegate to call this instead of doing reflection around every time
				// We want to create code like
				// .... it does the readers and shizza, 
				// return delegate { var req = DelSerialize(reader); var res = instance.Method(req, writer.Settings); }; 
				if (incomingIndex != -1)
				{
					// MatchMethod only reported object or HttpRequest, so the declared parameter
					// type replaces it and deserialization and the compiled cast target the real
					// type. For UrlEncoded the index stays -1 and incomingType stays null, meaning
					// the method takes no request argument.
					incomingType = foundMethod.GetParameters()[incomingIndex].ParameterType;
				}

				// Json output is the only path where the method returns its result; Xml and Html
				// output hand the method a writer instead.
				if (outgoingCt == ContentType.Json)
				{
					cachedMethod = CompileWithReturnType(incomingCt, outgoingCt, cachedMethod, foundMethod, incomingType, outgoingType);
				}
				else
				{
					cachedMethod = CompileWithoutReturnType(incomingCt, outgoingCt, cachedMethod, foundMethod, incomingType, outgoingType);
				}
			}

			lock (_methodCache)
			{
				// If another thread cached the same key first, its entry is kept, and this thread
				// still returns its own equivalent delegate.
				if (!_methodCache.ContainsKey(key))
				{
					_methodCache.Add(key, cachedMethod);
				}
			}

			return cachedMethod;
		}

		/// <summary>
		/// Checks one candidate against the parameter shape the content types demand: an optional
		/// request parameter first, then an optional writer, and nothing else. None in and Xml out
		/// needs (HttpRequest or a subclass, XmlWriter or a subclass); Json in and Json out needs
		/// exactly one parameter of any type and a non-void return. Returns null on a mismatch, and
		/// leaves incomingIndex at -1 when no request parameter is expected.
		/// </summary>
		private static MethodInfo MatchMethod(MethodInfo foundMethod, ContentType incomingCt, ContentType outgoingCt, out Type incomingType, out int incomingIndex, out Type outgoingType)
		{
			var methodParameters = foundMethod.GetParameters();
			var totalParameters = 0;

			// Check incoming type and prepare the delegate conversion
			incomingType = typeof(object);
			incomingIndex = -1;
			switch (incomingCt)
			{
				case ContentType.None:
					// A request without a body hands the method the request itself
					incomingType = typeof(HttpRequest);
					totalParameters++;
					incomingIndex = 0;
					break;
				case ContentType.UrlEncoded:
					// A form body is not handed over at all, so the method takes no request
					// parameter.
					incomingType = null;
					break;
				case ContentType.Xml:
				case ContentType.Json:
					incomingType = typeof(object);
					totalParameters++;
					incomingIndex = 0;
					break;
			}

			// Check outgoing type...
			outgoingType = typeof(object);
			var outgoingIndex = -1;
			switch (outgoingCt)
			{
				case ContentType.Html:
					outgoingType = typeof(HtmlTextWriter);
					// The writer follows the request parameter: it sits at index 1, or at index 0
					// when there is no request parameter (-1 + 1).
					outgoingIndex = incomingIndex + 1;
					totalParameters++;
					break;
				case ContentType.Xml:
					// Xml is written to the XmlWriter the call hands the method
					outgoingType = typeof(XmlWriter);
					outgoingIndex = incomingIndex + 1;
					totalParameters++;
					break;
				case ContentType.Json:
					outgoingType = typeof(object); // Any (void or something specific)
					break;
			}

			// Counting first rejects extra or missing parameters before any type is compared.
			if (methodParameters.Length != totalParameters)
			{
				return null;
			}

			if (incomingIndex != -1 && !incomingType.IsAssignableFrom(methodParameters[incomingIndex].ParameterType) ||
				outgoingIndex != -1 && !outgoingType.IsAssignableFrom(methodParameters[outgoingIndex].ParameterType))
			{
				return null;
			}

			// ... methods without an output writer cannot return void
			if (outgoingIndex == -1 && foundMethod.ReturnType == typeof(void))
			{
				return null;
			}

			return foundMethod;
		}

		/// <summary>
		/// Builds the Json-output handler. A compiled lambda calls the static method with the
		/// request cast to its parameter type, or with no argument when incomingType is null, and
		/// returns the result as object. The returned delegate deserializes the body, invokes the
		/// method, serializes the result with JavaScriptSerializer and writes it.
		/// </summary>
		private static Action<HttpContext> CompileWithReturnType(ContentType incomingCt, ContentType outgoingCt, Action<HttpContext> value, MethodInfo foundMethod, Type incomingType, Type outgoingType)
		{
			var targetObject = Expression.Parameter(typeof(object), "request");
			Expression body;

			if (incomingType == null)
			{
				body = Expression.Call(null, foundMethod);
			}
			else
			{
				body = Expression.Call(null, foundMethod, Expression.Convert(targetObject, incomingType));
			}

			var del = Expression.Lambda<Func<object, object>>(body, targetObject);
			var delegateMethod = del.Compile();

			// These serializers are created once per compiled method, not per request; the
			// JavaScriptSerializer is created inside each call.
			var deserializeJson = incomingCt == ContentType.Json ? CreateJsonDeserializer(incomingType) : null;
			var xmlSerializer = incomingCt == ContentType.Xml ? new XmlSerializer(incomingType) : null;
			value = delegate (HttpContext ctx)
			{
				var json = new JavaScriptSerializer();

				object requestObject = null;
				object responseObject = null;

				// Set before any output, so both the result and an error from WriteException are
				// encoded as UTF-8.
				ctx.Response.ContentEncoding = Encoding.UTF8;

				try
				{
					// Parse the input request stream
					switch (incomingCt)
					{
						case ContentType.None:
							requestObject = ctx.Request;
							break;
						case ContentType.Xml:
							using (var requestStream = ctx.Request.InputStream)
							{
								using (var xmlReader = XmlHelper.CreateXmlReader(requestStream))
								{
									requestObject = xmlSerializer.Deserialize(xmlReader);
								}
							}
							break;
						case ContentType.Json:
							using (var requestStream = new StreamReader(ctx.Request.InputStream))
							{
								var jsonLiteral = requestStream.ReadToEnd();
								requestObject = deserializeJson(json, jsonLiteral);
							}
							break;
					}

					// Do the actual method invocation, produces a ref result
					responseObject = delegateMethod(requestObject);

					string strResponse = null;
					switch (outgoingCt)
					{
						case ContentType.Xml:
							using (var tw = new StringWriter())
							{
								using (var xmlWriter = XmlHelper.CreateXmlWriter(tw))
								{
									xmlSerializer.Serialize(xmlWriter, responseObject);
								}
								strResponse = tw.ToString();
							}
							break;
						case ContentType.Json:
							strResponse = json.Serialize(responseObject);
							break;
					}

					// Nothing reaches the response until the result has been fully serialized, so
					// a failing method or serializer leaves only the error body from
					// WriteException.
					using (var responseStream = new StreamWriter(ctx.Response.OutputStream, ctx.Response.ContentEncoding))
					{
						responseStream.Write(strResponse);
					}
				}
				catch (Exception ex)
				{
					WriteException(ctx, ex);
				}
				finally
				{
					var req = requestObject as IDisposable;
					var res = responseObject as IDisposable;
					if (req != null)
					{
						req.Dispose();
					}
					else if (res != null)
					{
						res.Dispose();
					}
				}
			};
			return value;
		}

		/// <summary>
		/// Builds the Xml and Html output handler. The compiled lambda passes the request, cast to
		/// its parameter type unless incomingType is null, and a writer cast to outgoingType, and
		/// it drops any return value. The method writes into a StringWriter, which is copied to the
		/// response only after the call succeeds, so a failure leaves just the error from
		/// WriteException.
		/// </summary>
		private static Action<HttpContext> CompileWithoutReturnType(ContentType incomingCt, ContentType outgoingCt, Action<HttpContext> value, MethodInfo foundMethod, Type incomingType, Type outgoingType)
		{
			var targetObject = Expression.Parameter(typeof(object), "request");
			var referenceObject = Expression.Parameter(typeof(object), "response");

			Expression body;
			if (incomingType == null)
			{
				body = Expression.Call(null, foundMethod, Expression.Convert(referenceObject, outgoingType));
			}
			else
			{
				body = Expression.Call(null, foundMethod, Expression.Convert(targetObject, incomingType), Expression.Convert(referenceObject, outgoingType));
			}

			var del = Expression.Lambda<Action<object, object>>(body, targetObject, referenceObject);
			var delegateMethod = del.Compile();

			var deserializeJson = incomingCt == ContentType.Json ? CreateJsonDeserializer(incomingType) : null;
			var xmlSerializer = incomingCt == ContentType.Xml ? new XmlSerializer(incomingType) : null;
			value = delegate (HttpContext ctx)
			{
				object requestObject = null;
				object writerObject = null;
				ctx.Response.ContentEncoding = Encoding.UTF8;

				try
				{
					// Always put the final result in a StringWriter
					using (var tw = new StringWriter())
					{
						switch (incomingCt)
						{
							case ContentType.None:
								requestObject = ctx.Request;
								break;
							case ContentType.Xml:
								using (var requestStream = ctx.Request.InputStream)
								{
									using (var xmlReader = XmlHelper.CreateXmlReader(requestStream))
									{
										requestObject = xmlSerializer.Deserialize(xmlReader);
									}
								}
								break;
							case ContentType.Json:
								using (var requestStream = new StreamReader(ctx.Request.InputStream))
								{
									var jsonLiteral = requestStream.ReadToEnd();
									// A serializer is created here only when a JSON body is
									// present.
									requestObject = deserializeJson(new JavaScriptSerializer(), jsonLiteral);
								}
								break;
						}

						// Anything other than Xml here is Html, because FindMethod sends Json
						// output to CompileWithReturnType.
						if (outgoingCt == ContentType.Xml)
						{
							ctx.Response.ContentType = "text/xml";
							// The methods write an XML document (the settings are a copy, so they are set before the writer takes them)
							var settings = XmlHelper.DocumentWriterSettings;
							settings.CloseOutput = true;
							writerObject = XmlHelper.CreateXmlWriter(tw, settings);
						}
						else
						{
							ctx.Response.ContentType = "text/html";
							// Indented with two spaces; its output lands in tw, the same buffer
							// the XML writer uses.
							writerObject = new HtmlTextWriter(tw, "  ");
						}

						delegateMethod(requestObject, writerObject);
						// The document is closed here, so the writer has nothing left to write when it is disposed
						(writerObject as XmlWriter)?.Close();

						using (var respStream = new StreamWriter(ctx.Response.OutputStream, ctx.Response.ContentEncoding))
						{
							respStream.Write(tw.ToString());
						}
					}
				}
				catch (Exception ex)
				{
					WriteException(ctx, ex);
				}
				finally
				{
					var req = requestObject as IDisposable;
					var res = writerObject as IDisposable;
					if (req != null)
					{
						req.Dispose();
					}
					else if (res != null)
					{
						res.Dispose();
					}
				}
			};
			return value;
		}

		/// <summary>
		/// Produces a delegate that calls serializer.Deserialize&lt;T&gt;(value) with T fixed to
		/// parameterType and returns the result as object. It is compiled once per method, so
		/// requests pay no reflection cost.
		/// </summary>
		private static Func<JavaScriptSerializer, string, object> CreateJsonDeserializer(Type parameterType)
		{
			// Need to call, serializer.Deserialize<T>(string)
			// All inputs are objects so we need to use reflection to call this
			var deserialize = _jsDeserialize.MakeGenericMethod(parameterType);
			var serExpr = Expression.Parameter(typeof(JavaScriptSerializer), "serializer");
			var strExpr = Expression.Parameter(typeof(string), "value");

			var del = Expression.Lambda<Func<JavaScriptSerializer, string, object>>(Expression.Call(serExpr, deserialize, strExpr), serExpr, strExpr);
			return del.Compile();
		}

		/// <summary>
		/// The IAsyncResult handed back to ASP.NET. It offers no wait handle and always reports
		/// asynchronous completion. EndInvoke sets IsCompleted, and Exception holds the failure
		/// that EndProcessRequest rethrows.
		/// </summary>
		private class AsyncOperation : IAsyncResult
		{
			public Action<HttpContext> Method;
			public Exception Exception;
			public AsyncCallback Callback;

			public object AsyncState { get; private set; }
			public WaitHandle AsyncWaitHandle => null;
			public bool CompletedSynchronously => false;
			public bool IsCompleted { get; set; }

			public AsyncOperation(Action<HttpContext> method, AsyncCallback callback, object userState)
			{
				AsyncState = userState;
				Method = method;
				Callback = callback;
			}
		}

		#endregion
	}
}
