/*
 * Builds HttpResponseException objects for OData and SmartObject failures and returns them for the
 * caller to throw. Each factory method picks a resource message and a status code, then passes
 * them to a private ODataExceptionResponse overload. The overloads without a request join message
 * and data with a space, default to 500, and look in HttpContext.Current for the request message.
 * When it finds one, they use the same request-based path as callers that pass a request. That
 * path builds the body with request.CreateErrorResponse and can append SmartObject broker details.
 * Unhandled tries to replace a missing-required-input error with a message that names the
 * property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security;
using System.Text.RegularExpressions;
using System.Text;
using System.Web;
using System.Web.Http;
using GlobalConfig = System.Web.Http.GlobalConfiguration;
using Microsoft.AspNet.OData.Routing;
using Microsoft.OData;
using Microsoft.OData.Edm;
using SmartObjectService.Web.DataContexts;
using SmartObjectService.Web.Extensions;
using SmartObjectService.Web.Properties;
using SourceCode.Hosting.Exceptions;
using SourceCode.SmartObjects.Client;
using SourceCode.Security.Web;

namespace SmartObjectService.Web.Exceptions
{
	public static class ExceptionHelper
	{
		#region Exceptions

		internal static HttpResponseException SmartObjectNotFound(HttpRequestMessage request)
		{
			return ODataExceptionResponse(request, Resources.exOData_SmartObjectNotFound, HttpStatusCode.NotFound);
		}

		internal static HttpResponseException InvalidCollectionType(HttpRequestMessage request)
		{
			return ODataExceptionResponse(request, Resources.exOdata_UnrecognizedCollection, HttpStatusCode.BadRequest);
		}

		internal static HttpResponseException InvalidFormatType(HttpRequestMessage request)
		{
			return ODataExceptionResponse(request, Resources.exOdata_UnsupportedMediaType, HttpStatusCode.NotAcceptable);
		}

		/// <summary>
		/// A NotImplementedException gets a fixed message. For any other exception, a rewritten
		/// missing-input message is used when one can be built; otherwise the exception's own
		/// message is used.
		/// </summary>
		internal static HttpResponseException Unhandled(HttpRequestMessage request, Exception exception)
		{
			if (exception is NotImplementedException)
				return ODataExceptionResponse(request, Resources.Error_RequestedActionNotImplemented, HttpStatusCode.InternalServerError);

			string message = GetMessageWhenSmartObjectRequiresInput(exception, request.GetEntityName());
			string exceptionMessage = String.IsNullOrWhiteSpace(message) ? exception.Message : message;
			return ODataExceptionResponse(request, exceptionMessage, HttpStatusCode.InternalServerError);
		}

		/// <summary>
		/// Cast is lazy, so an entry of the wrong type only fails when ODataExceptionResponse
		/// enumerates the broker data. That still happens inside this try, so the error falls back
		/// to the plain message without broker details.
		/// </summary>
		internal static HttpResponseException SmartObjectError(HttpRequestMessage request, SmartObjectException exception)
		{
			try
			{
				return ODataExceptionResponse(request, exception.Message, HttpStatusCode.InternalServerError, exception.BrokerData == null ? null : exception.BrokerData.Cast<SmartObjectExceptionData>());
			}
			catch (InvalidCastException)
			{
				return ODataExceptionResponse(request, exception.Message, HttpStatusCode.InternalServerError);
			}
		}

		internal static HttpResponseException UnableToParseNavigationProperty()
		{
			return ODataExceptionResponse(Resources.exOData_UnableToParseNavigationProperty, HttpStatusCode.InternalServerError);
		}

		internal static HttpResponseException ActionNotFound(ODataPath odataPath)
		{
			// The message is the resource text, a space, then the path text, sent as 404.
			return ODataExceptionResponse(Resources.exOData_ActionNotFound, odataPath.ToString(), HttpStatusCode.NotFound);
		}

		internal static HttpResponseException UnrecognizedEntityType(string entityType)
		{
			return ODataExceptionResponse(Resources.exOData_UnrecognizedEntityType, entityType, HttpStatusCode.BadRequest);
		}

		internal static HttpResponseException EntityNotFound(string name)
		{
			return ODataExceptionResponse(Resources.exOData_EntityNotFound, name, HttpStatusCode.NotFound);
		}

		internal static HttpResponseException ReadMethodNotFound(string smartObjectName)
		{
			return ODataExceptionResponse(Resources.exOData_NoReadMethod, smartObjectName, HttpStatusCode.NotFound);
		}

		internal static HttpResponseException MethodNotFound(string smartObjectName)
		{
			return ODataExceptionResponse(Resources.exOData_MethodNotFound, smartObjectName, HttpStatusCode.NotFound);
		}

		internal static HttpResponseException KeyPropertyNotFound(string smartObjectName)
		{
			return ODataExceptionResponse(Resources.exOData_NoKeyProperty, smartObjectName, HttpStatusCode.NotFound);
		}

		internal static HttpResponseException PropertyNotFound(string propertyName)
		{
			return ODataExceptionResponse(Resources.exOData_PropertyNotFound, propertyName, HttpStatusCode.NotFound);
		}

		internal static HttpResponseException MediaResourceNotFound(HttpRequestMessage request)
		{
			return ODataExceptionResponse(request, Resources.exOData_FileNotFound, HttpStatusCode.NotFound);
		}

		internal static HttpResponseException MissingEntityKey(IEdmEntityType entityType)
		{
			return ODataExceptionResponse(Resources.exOData_MissingEntityKey, entityType.FullName(), HttpStatusCode.BadRequest);
		}

		internal static HttpResponseException InvalidODataSchema(string message, string data)
		{
			// With no status given, the two-string overload sends 500.
			return ODataExceptionResponse(message, data);
		}

		internal static HttpResponseException UnableToSetPropertyValue(string propertyName)
		{
			return ODataExceptionResponse(Resources.exOData_UnableToSetPropertyValue, propertyName);
		}

		internal static HttpResponseException UnableToGetPropertyValue(string propertyName)
		{
			return ODataExceptionResponse(Resources.exOData_UnableToGetPropertyValue, propertyName);
		}

		internal static HttpResponseException SmartObjectServiceApi(string message, string smartObjectName)
		{
			return ODataExceptionResponse(message, smartObjectName);
		}

		/// <summary>
		/// The authorization text built below is sent as 500.
		/// </summary>
		internal static HttpResponseException SmartObjectAuthorization(SecurityException exception, SmartObject smartObject, MethodType methodType)
		{
			return ODataExceptionResponse(CreateAuthorizationFailureMessage(exception, smartObject, methodType).ToString(), HttpStatusCode.InternalServerError);
		}

		internal static HttpResponseException SmartObjectAuthorization(SecurityException exception, SmartObject smartObject, MethodType entityMethodType, string associatedSmartObjectName, MethodType assocationMethodType)
		{
			var message = CreateAuthorizationFailureMessage(exception, smartObject, entityMethodType);

			// A line for the associated SmartObject is added only when its name is not blank.
			if (!String.IsNullOrWhiteSpace(associatedSmartObjectName))
			{
				message.AppendLine();
				message.AppendAuthorizationFailedDetail(associatedSmartObjectName, assocationMethodType);
			}

			return ODataExceptionResponse(message.ToString(), HttpStatusCode.InternalServerError);
		}

		internal static HttpResponseException ODataAuthException(HttpRequestMessage request, AuthenticationException exception)
		{
			// Identity is null when any link is missing or the identity is not a
			// K2AuthenticationIdentity. In that case the user id formats as an empty string.
			var identity = request?.GetRequestContext()?.Principal?.Identity as K2AuthenticationIdentity;

			switch (exception.ExceptionCode)
			{
				case AuthExceptionCode.SSOCredentialsNotFound:
					return ODataExceptionResponse(
						request,
						String.Format(
							Resources.ex_SSOAuthFailed,
							identity?.K2UserID,
							exception.ProviderFriendlyName),
						HttpStatusCode.InternalServerError);

				case AuthExceptionCode.OAuthScopeValidationFailed:
					// The text starts with two line breaks, then the heading, then two numbered,
					// tab-indented items: the details with CustomData, then the retry advice.
					return ODataExceptionResponse(
						request,
						String.Format("{0}{1}{2}{3}", Environment.NewLine, Environment.NewLine, Resources.ex_OAuthAuthFailed, Environment.NewLine) +
						String.Format("1)\t{0}{1}\t{2} {3}", Resources.ex_OauthAuthFailedDetails, Environment.NewLine, exception.CustomData, Environment.NewLine) +
						String.Format("2)\t{0}{1}{2}", Resources.ex_OAuthAuthFailedRetry, Environment.NewLine, Environment.NewLine),
						HttpStatusCode.InternalServerError);

				// Other authentication codes are handled like any other exception, including the
				// missing-input rewrite in Unhandled.
				default:
					return Unhandled(request, exception);
			}
		}

		internal static HttpResponseException BadRequest(string message, HttpRequestMessage request)
		{
			return ODataExceptionResponse(request, message, HttpStatusCode.BadRequest);
		}

		public static HttpResponseException BadRequest(string message)
		{
			// With no request passed, the response is shaped by whatever request HttpContext
			// holds, if any.
			return ODataExceptionResponse(message, HttpStatusCode.BadRequest);
		}
		
		internal static HttpResponseException PrimaryKeyMismatchInputProperty()
		{
			return ODataExceptionResponse(Resources.exOData_PrimaryKeyMismatchInputProperty, HttpStatusCode.BadRequest);
		}

		#endregion Exceptions

		#region Helpers

		private static HttpResponseException ODataExceptionResponse(string message, string data)
		{
			return ODataExceptionResponse(message, data, HttpStatusCode.InternalServerError);
		}

		/// <summary>
		/// For example, message "Not found" and data "Orders" become "Not found Orders". A null
		/// data value leaves a trailing space.
		/// </summary>
		private static HttpResponseException ODataExceptionResponse(string message, string data, HttpStatusCode statusCode)
		{
			return ODataExceptionResponse($"{message} {data}", statusCode);
		}

		/// <summary>
		/// The request is looked up under the key that Web API uses to store it in
		/// HttpContext.Items. If there is no context, no items or no request there, the message
		/// goes only into the ReasonPhrase of a bare response with no body.
		/// </summary>
		private static HttpResponseException ODataExceptionResponse(string message, HttpStatusCode httpStatusCode)
		{
			if (HttpContext.Current != null)
			{
				if (HttpContext.Current.Items.Keys.Count > 0)
				{
					if (HttpContext.Current.Items["MS_HttpRequestMessage"] is HttpRequestMessage request)
					{
						return ODataExceptionResponse(request, message, httpStatusCode);
					}
				}
			}

			return new HttpResponseException(new HttpResponseMessage { ReasonPhrase = message, StatusCode = httpStatusCode });
		}

		/// <summary>
		/// With broker data, the message becomes the original line followed by each entry's
		/// message. A non-blank inner message is added in parentheses and ends the line. For
		/// example, "Failed" with entries ("A","B") and ("C", null) gives "Failed", "A (B)" and "C"
		/// on separate lines.
		/// </summary>
		private static HttpResponseException ODataExceptionResponse(HttpRequestMessage request, string message, HttpStatusCode statusCode, IEnumerable<SmartObjectExceptionData> exceptionData = null)
		{
			var errorData = new ODataError
			{
				Message = message,
				ErrorCode = ((int)statusCode).ToString()
			};

			if (exceptionData != null)
			{
				var sb = new StringBuilder();
				sb.AppendLine(errorData.Message);

				foreach (var exData in exceptionData)
				{
					sb.Append(exData.Message);
					if (!String.IsNullOrWhiteSpace(exData.InnerExceptionMessage))
					{
						sb.Append(" (").Append(exData.InnerExceptionMessage).AppendLine(")");
					}
				}
				errorData.Message = sb.ToString();
			}

			return new HttpResponseException(request.CreateErrorResponse(statusCode, errorData.Message));
		}

		/// <summary>
		/// When the exception has a message, it is put in front of the resource text. For example,
		/// "Denied" gives "Denied : " followed by the resource text. A line break and the detail
		/// for the SmartObject, its method type and the method to execute follow.
		/// </summary>
		private static StringBuilder CreateAuthorizationFailureMessage(SecurityException exception, SmartObject smartObject, MethodType entityMethodType)
		{
			var message = new StringBuilder(Resources.exSmartObjectAuthorizationFailed);

			if (!String.IsNullOrWhiteSpace(exception?.Message))
			{
				message.Insert(0, " : ").Insert(0, exception.Message);
			}

			message.AppendLine();
			message.AppendAuthorizationFailedDetail(smartObject?.Name, entityMethodType, smartObject?.MethodToExecute);

			return message;
		}

		/// <summary>
		/// Returns null unless the exception is present, the name is not blank, the message matches
		/// the first pattern, and the second pattern's first group captures a non-blank property
		/// name.
		/// </summary>
		private static string GetMessageWhenSmartObjectRequiresInput(Exception exception, string smartObjectName)
		{
			if (exception == null || String.IsNullOrWhiteSpace(smartObjectName))
				return null;

			var containsMissingRequiredInput = new Regex(Resources.Regex_SmartObjectInputPropertyRequired_ErrorMessage, RegexOptions.Compiled);
			if (!containsMissingRequiredInput.IsMatch(exception.Message))
				return null;

			var getRequiredParameterFromMessage = new Regex(Resources.Regex_GetMissingRequiredInputProperties_FromErrorMessage, RegexOptions.Compiled);
			string propertyName = getRequiredParameterFromMessage.Match(exception.Message).Groups[1].Value;

			if (String.IsNullOrWhiteSpace(propertyName))
				return null;

			// The Web API dependency resolver is tried first; if it gives no context, the MVC
			// resolver is used.
			var serverContext = GlobalConfig.Configuration.DependencyResolver.GetService(typeof(ISmartObjectServerContext)) as ISmartObjectServerContext
			             ?? System.Web.Mvc.DependencyResolverExtensions.GetService<ISmartObjectServerContext>(System.Web.Mvc.DependencyResolver.Current);

			bool itHasProperty = serverContext.SmartObjectHasProperty(smartObjectName, propertyName);

			// The message depends on whether the SmartObject defines the property. If it does, the
			// method requires it as input; if not, that kind of method parameter is not supported.
			return itHasProperty
				? String.Format(Resources.exOData_SmoMethodRequiresProperty, smartObjectName, propertyName)
				: String.Format(Resources.exOData_SmoMethodParametersNotSupported, smartObjectName, propertyName);
		}

		#endregion Helpers
	}
}
