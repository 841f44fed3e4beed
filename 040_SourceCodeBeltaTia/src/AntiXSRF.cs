using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.IdentityModel.Services;
using System.Security.Claims;
using System.Security.Cryptography;
using SourceCode.WebDesigner.ServerProvider;
using cfg = System.Configuration.ConfigurationManager;
using System.Web;

namespace SourceCode.BeltaTia
{
    /// <summary>
    /// ValidateAntiXSRFTokenAttribute forces the AntiXSRF verification if the API has this
    /// attribute set.
    /// This should be set on any handler, which uses the AntiXSRF tokens - this means any
    /// handler that is able to change the state.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ValidateAntiXSRFTokenAttribute : Attribute
    {
    }

    /// <summary>
    /// IgnoreAntiXSRFTokenValidationAttribute ignores the AntiXSRF verification if the API has this
    /// attribute set.
    /// Add on handlers where the AntiXSRF token can't be added to the request, such as
    /// java script request or a form.
    /// OR Add on handlers where no state changing operation is being performed
    /// eg. Get operations.
    /// OR Add on handlers where communication happens with an external third party entity
    /// eg. Server to server communication.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IgnoreAntiXSRFTokenValidationAttribute : Attribute
    {
        /// <summary>
        /// Key to the query string.
        /// </summary>
        internal string QueryStringKey;

        /// <summary>
        /// Value to the query string.
        /// </summary>
        internal string QueryStringValue;

        /// <summary>
        /// IgnoreAntiXSRFTokenValidation checks which validations should be ignored.
        /// </summary>
        public IgnoreAntiXSRFTokenValidationAttribute()
        {
        }

        /// <summary>
        /// IgnoreAntiXSRFTokenValidation checks which validations should be ignored.
        /// </summary>
        /// <param name="queryStringKey">The key for the query string to ignore.</param>
        /// <param name="queryStringValue">The value of the query string to ignore.</param>
        internal IgnoreAntiXSRFTokenValidationAttribute(string queryStringKey, string queryStringValue)
        {
            // A null key or value here makes the handler skip validation entirely rather than
            // conditionally, because the module treats any incomplete pair as an unconditional
            // ignore.
            QueryStringKey = queryStringKey;
            // The value is compared to the query string without regard to case.
            QueryStringValue = queryStringValue;
        }
    }

    /// <summary>
    /// GenerateNewAntiXSRFTokenAttribute forces the AntiXSRF tokens to be regenerated if the API
    /// has this attribute set.
    /// Add on handlers where anti xsrf tokens should be regenerated eg. Logon page (to secure
    /// the login process) or on handlers where session extendsion is done.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class GenerateNewAntiXSRFTokenAttribute : Attribute
    {
        /// <summary>
        /// Indicates whether the session is being validated.
        /// </summary>
        internal bool ForSessionExtension;

        /// <summary>
        /// Initializes a new instance of the GenerateNewAntiXSRFTokenAttribute class.
        /// </summary>
        public GenerateNewAntiXSRFTokenAttribute()
        {
        }

        /// <summary>
        /// Initializes a new instance of the GenerateNewAntiXSRFTokenAttribute class.
        /// </summary>
        /// <param name="forSessionExtension">Indicates whether the session is being validated.</param>
        internal GenerateNewAntiXSRFTokenAttribute(bool forSessionExtension)
        {
            // When true, the module regenerates the cookie on every response from this handler,
            // even if the request already carried one.
            ForSessionExtension = forSessionExtension;
        }
    }
}
