/*
 * Serves and replaces the file or image content of a single smart object record over HTTP. Both
 * actions validate the route values and load the smart object definition through the lazily
 * resolved server context. They then confirm the named media property exists, set the key value as
 * input on a chosen method and execute it. The read path decodes the returned base64 content into
 * raw bytes sent with the property's MIME type. The write path copies the request body's file name
 * and content onto the property before executing the method named in the query string.
 */
namespace SmartObjectService.Web.Controllers
{
	using System;
	using System.Linq;
	using System.Net;
	using System.Net.Http;
	using System.Web.Http;
	using DataContexts;
	using Exceptions;
	using Extensions;
	using Models;
	using Properties;

    public class MediaResourcesController : ApiController
	{
		// Non media property methods
		private const string MethodToken = "method";

		private ISmartObjectServerContext _smartObjectServerContext;
		/// <summary>
		/// Resolved on first use: the Web API dependency resolver is asked first, and the MVC
		/// resolver only when that yields null or a non-matching type; the result is kept in the
		/// field for the controller's lifetime.
		/// </summary>
		private ISmartObjectServerContext SmartObjectServerContext
		{
			get
			{
				if (_smartObjectServerContext == null)
				{
					_smartObjectServerContext = GlobalConfiguration.Configuration.DependencyResolver.GetService(typeof(ISmartObjectServerContext)) as ISmartObjectServerContext
												?? System.Web.Mvc.DependencyResolverExtensions.GetService<ISmartObjectServerContext>(System.Web.Mvc.DependencyResolver.Current);
				}

				return _smartObjectServerContext;
			}
		}

		/// <summary>
		/// Supplies the context directly, so the resolver lookup in the property is never reached.
		/// </summary>
		internal MediaResourcesController(ISmartObjectServerContext smartObjectServerContext)
		{
			_smartObjectServerContext = smartObjectServerContext;
		}

        public MediaResourcesController()
		{
		}

		/// <summary>
		/// Returns the media content of the record whose key equals keyValue; failures surface as
		/// exceptions built by ExceptionHelper rather than as returned error responses.
		/// </summary>
		public HttpResponseMessage GetMediaResource(string smartObjectName, string keyValue, string mediaPropertyName)
		{
			// parameter validation
			if (string.IsNullOrWhiteSpace(smartObjectName))
			{
				throw ExceptionHelper.BadRequest(string.Format(Resources.Error_Missing_Or_Invalid_Parameter, $"'{nameof(smartObjectName)}'"));
			}

			if (string.IsNullOrWhiteSpace(keyValue))
			{
				throw ExceptionHelper.BadRequest(string.Format(Resources.Error_Missing_Or_Invalid_Parameter, $"'{nameof(keyValue)}'"));
			}

			if (string.IsNullOrWhiteSpace(mediaPropertyName))
			{
				throw ExceptionHelper.BadRequest(string.Format(Resources.Error_Missing_Or_Invalid_Parameter, $"'{nameof(mediaPropertyName)}'"));
			}

			// get smart object to ensue that is exists
			var smartObject = SmartObjectServerContext.GetSmartObject(smartObjectName);
			// throw the error from here; we will need it later
			if (smartObject == null)
			{
				throw ExceptionHelper.SmartObjectNotFound(Request);
			}

			// media property must exist on parent SO
			if (smartObject.Properties.GetIndexbyName(mediaPropertyName) < 0)
			{
				throw ExceptionHelper.PropertyNotFound(mediaPropertyName);
			}

			// get key property
			var keyProperty = smartObject.GetKeyProperty();
			// No check is made that a key property exists; the key value is bound to the default
			// read method's input of that property's name.
			var readSmartMethod = smartObject.GetDefaultReadMethod();

			// no read method; throw error
			if (readSmartMethod == null)
			{
				throw ExceptionHelper.ReadMethodNotFound(smartObjectName);
			}

			smartObject.MethodToExecute = readSmartMethod.Name;
			readSmartMethod.InputProperties[keyProperty.Name].Value = keyValue;

			// Results are taken from the returned object, not from smartObject, so the media
			// property is looked up again on it.
			var returnedSmartObject = SmartObjectServerContext.ExecuteScalar(smartObject);
			var mediaProperty = returnedSmartObject.Properties[mediaPropertyName];

			// An empty or whitespace value is treated like an absent property: the record may
			// exist but holds no media.
			if (mediaProperty == null || string.IsNullOrWhiteSpace(mediaProperty.Value))
			{
				throw ExceptionHelper.MediaResourceNotFound(Request);
			}

			var mimeType = mediaProperty.GetMimeType();
			var content = mediaProperty.GetContent();

			var response = new HttpResponseMessage(HttpStatusCode.OK);
			// The content must be valid base64, otherwise Convert.FromBase64String throws a
			// FormatException, which is not caught here.
			response.Content = new ByteArrayContent(Convert.FromBase64String(content));
			response.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(mimeType);
			// Marks the response cacheable only by the client, not by shared caches.
			response.Headers.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue()
			{
				Private = true
			};

			return response;
		}

		/// <summary>
		/// Updates the media type of the <paramref name="smartObjectName"/> smart object for the <paramref name="keyValue"/> record in the <paramref name="mediaPropertyName"/> property.
		/// </summary>
		[System.Web.Mvc.HttpPut]
		public IHttpActionResult PutMediaResource(string smartObjectName, string keyValue, string mediaPropertyName, [FromBody] MediaResourceModel model)
		{
			// parameter validation
			if (string.IsNullOrWhiteSpace(smartObjectName))
			{
				throw ExceptionHelper.BadRequest(string.Format(Resources.Error_Missing_Or_Invalid_Parameter, $"'{nameof(smartObjectName)}'"));
			}

			if (string.IsNullOrWhiteSpace(keyValue))
			{
				throw ExceptionHelper.BadRequest(string.Format(Resources.Error_Missing_Or_Invalid_Parameter, $"'{nameof(keyValue)}'"));
			}

			if (string.IsNullOrWhiteSpace(mediaPropertyName))
			{
				throw ExceptionHelper.BadRequest(string.Format(Resources.Error_Missing_Or_Invalid_Parameter, $"'{nameof(mediaPropertyName)}'"));
			}

			if (model == null)
			{
				throw ExceptionHelper.BadRequest(string.Format(Resources.Error_Missing_Body));
			}

			// get the update method token
			var method = Request.GetQueryNameValuePairs()
								.Where(nv => nv.Key == MethodToken)
								.Select(nv => nv.Value).FirstOrDefault();
			// With ?method=Update&method=Other only Update is read; a missing or blank value is
			// rejected before the smart object is loaded.
			if (string.IsNullOrWhiteSpace(method))
			{
				throw ExceptionHelper.BadRequest(string.Format(Resources.Error_Missing_Or_Invalid_Parameter, $"'{MethodToken}'"));
			}

			// get smart object to ensue that is exists
			var smartObject = SmartObjectServerContext.GetSmartObject(smartObjectName);
			// throw the error from here; we will need it later
			if (smartObject == null)
			{
				throw ExceptionHelper.SmartObjectNotFound(Request);
			}

			// media property must exist on parent SO
			if (smartObject.Properties.GetIndexbyName(mediaPropertyName) < 0)
			{
				throw ExceptionHelper.PropertyNotFound(mediaPropertyName);
			}

			// get key property
			var keyProperty = smartObject.GetKeyProperty();
			var mediaProperty = smartObject.Properties[mediaPropertyName];

			// set media property values
			switch (mediaProperty.Type)
			{
				// Only image and file properties receive the body's values; any other property
				// type is left unchanged and the method still runs.
				case SourceCode.SmartObjects.Client.PropertyType.Image:
					((SourceCode.SmartObjects.Client.SmartImageProperty)mediaProperty).FileName = model.FileName;
					// Content must be base64
					((SourceCode.SmartObjects.Client.SmartImageProperty)mediaProperty).Content = model.Content;
					break;
				case SourceCode.SmartObjects.Client.PropertyType.File:
					((SourceCode.SmartObjects.Client.SmartFileProperty)mediaProperty).FileName = model.FileName;
					// Content must be base64
					((SourceCode.SmartObjects.Client.SmartFileProperty)mediaProperty).Content = model.Content;
					break;
			}

			// The method is looked up by the query value, and the key value is bound to its input
			// of the key property's name before execution.
			var smartMethod = smartObject.GetSmartMethod(method);
			smartObject.MethodToExecute = smartMethod.Name;
			smartMethod.InputProperties[keyProperty.Name].Value = keyValue;

			// The returned object is discarded; success is reported as 200 with no body.
			SmartObjectServerContext.ExecuteScalar(smartObject);

			return Ok();
		}
	}
}
