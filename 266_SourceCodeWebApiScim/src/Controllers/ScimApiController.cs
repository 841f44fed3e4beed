/*
 * Base Web API controller for SCIM endpoints, whose checks either pass or hand back a ready SCIM
 * error result through an out parameter. ValidateUser asks the injected data context, through a
 * callback, whether the caller is allowed in. The longer Validate overload checks one required
 * value, then reads filter, startIndex and count from the query string. It parses the filter into
 * query options and the paging values into paging options, then rejects a group-membership filter
 * combined with required paging. Each step stops at its first failure and returns false, and the
 * caller is expected to return the out result as the response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using SourceCode.Models.Scim;
using SourceCode.Models.Scim.Interfaces;
using SourceCode.Models.Scim.Querying;
using SourceCode.Models.Scim.Enums;
using SourceCode.Models.Scim.Paging;
using static SourceCode.Web.Api.Common.Logging.DevLog;
using SourceCode.Web.Api.Scim.DataContext;
using SourceCode.Web.Api.Scim.Models;

namespace SourceCode.Web.Api.Scim.Controllers
{
    /// <summary>
    /// An implementation of the <see cref="ApiController"/> with helper methods around error handling, and validation.
    /// </summary>
    public abstract class ScimApiController : ApiController
    {
        /// <summary>
        /// Data access used by ValidateUser; the constructor sets it, and the internal setter lets
        /// code in this assembly replace it afterwards.
        /// </summary>
        internal protected IScimDataContext DataContext { get; internal set; }

        protected ScimApiController(IScimDataContext dataContext)
        {
            DataContext = dataContext;
        }

        internal bool ValidateUser(out IHttpActionResult invalidUserObjectResult)
        {
            invalidUserObjectResult = null;
            var isValidCheck = false;
            var errorMessage = string.Empty;
            var httpStatusCode = HttpStatusCode.Unauthorized;
            // The locals are read right after this call returns, so only a callback invoked before
            // the return counts; if it is never invoked, the check fails with Unauthorized and an
            // empty message.
            DataContext.ValidateUser((isValid, error, hsc) => { isValidCheck = isValid; errorMessage = error; httpStatusCode = hsc; });
            if (!isValidCheck)
            {
                Error(errorMessage);
                // The response carries the status the data context reported, and the message is
                // passed through ErrorResponse before it goes into the ScimError body.
                invalidUserObjectResult = Content(httpStatusCode, new ScimError(httpStatusCode, new ErrorResponse(errorMessage: errorMessage).Message));
                return false;
            }
            return true;
        }

        internal bool Validate(string value, string valueName, out IHttpActionResult badRequestObjectResult)
        {
            badRequestObjectResult = null;
            // Only the exact empty string fails here: null and whitespace such as " " pass this
            // check.
            if (value == string.Empty)
            {
                var errorMessage = $"Invalid {valueName}.";
                Error(errorMessage);
                badRequestObjectResult = Content(HttpStatusCode.BadRequest, new ScimError(HttpStatusCode.BadRequest, new ErrorResponse(errorMessage: errorMessage).Message));
                return false;
            }
            return true;
        }
        /// <summary>
        /// queryOptions stays null when no filter is given and pagingOptions stays null when
        /// neither startIndex nor count is given, so downstream code must treat null as "not
        /// requested".
        /// </summary>
        internal bool Validate(string value, string valueName, out IHttpActionResult badRequestObjectResult, out List<ScimQueryOption> queryOptions, out ScimPagingRequestOptions pagingOptions)
        {
            queryOptions = null;
            pagingOptions = null;
            // check parameters
            if (!Validate(value, valueName, out badRequestObjectResult))
            {
                // an error response has been set
                return false;
            }

            // check for optional filter and paging parameter
            var keyValues =
                Request?.GetQueryNameValuePairs() ?? Enumerable.Empty<KeyValuePair<string, string>>();
            // Keys are matched ignoring case and the first match wins; a missing key gives the
            // default pair, whose Value is null.
            var filter = keyValues.FirstOrDefault(kv => kv.Key.Equals("filter", StringComparison.OrdinalIgnoreCase))
                .Value;
            var startIndex = keyValues.FirstOrDefault(kv => kv.Key.Equals("startIndex", StringComparison.OrdinalIgnoreCase))
                .Value;
            var count = keyValues.FirstOrDefault(kv => kv.Key.Equals("count", StringComparison.OrdinalIgnoreCase))
                .Value;

            // attempt to parse filter, validate supported attributes
            if (!string.IsNullOrWhiteSpace(filter) && !TryParseFilter(filter, out queryOptions, out var queryOptionsError))
            {
                // an invalid filter. filter execution context error response
                badRequestObjectResult = Content(HttpStatusCode.BadRequest, new ScimError(HttpStatusCode.BadRequest, queryOptionsError));
                return false;
            }

            // attempt to parse paging options, validate they are supported
            if (!TryParsePagingOptions(startIndex, count, out var parsePagingError, out pagingOptions))
            {
                // an invalid values for paging options. filter execution context error response
                badRequestObjectResult = Content(HttpStatusCode.BadRequest, new ScimError(HttpStatusCode.BadRequest, parsePagingError));
                return false;
            }

            // validate the combination of filter and paging options is supported
            if (!ValidateInvalidFilterPagingOptions(queryOptions, pagingOptions, out var invalidFilterPagingOptions))
            {
                // an invalid filter and paging options combination. filter execution context error response
                badRequestObjectResult = Content(HttpStatusCode.BadRequest, new ScimError(HttpStatusCode.BadRequest, invalidFilterPagingOptions));
                return false;
            }

            // All three checks passed; badRequestObjectResult is still null from the first
            // Validate call.
            return true;
        }
        /// <summary>
        /// Produces one ScimQueryOption per parsed top-level filter, or false with an error
        /// message; the array form is rewritten to ordinary filter syntax before parsing.
        /// </summary>
        internal bool TryParseFilter(string queryFilter, out List<ScimQueryOption> queryOptions, out string error)
        {
            queryOptions = null;
            error = string.Empty;

            // check for identity name array, substitute with filter value
            if (ScimQueryOption.TryParseArrayFilter(queryFilter, out var queryFilterSub))
            {
                queryFilter = queryFilterSub;
            }

            // parse execution context filter query
            IReadOnlyCollection<IFilter> filters;
            // Every parsed filter must map to a supported attribute; the first unsupported one
            // aborts with queryOptions left holding only the options added before it.
            if (Filter.TryParse(queryFilter, out filters, out var exception))
            {
                queryOptions = new List<ScimQueryOption>();
                foreach (var filter in filters)
                {
                    if (ValidateFilterAttribute(filter, out var queryOption, out error))
                    {
                        queryOptions.Add(queryOption);
                    }
                    else
                    {
                        return false;
                    }
                }
                return true;
            }

            // On a syntax failure queryOptions stays null and the parser's exception message
            // becomes the error text.
            error = exception.Message;
            return false;
        }
        internal static bool TryParsePagingOptions(string startIndex, string itemsPerPage, out string errorMessage, out ScimPagingRequestOptions pagingOptions)
        {
            pagingOptions = null;
            errorMessage = string.Empty;

            // check expected values
            if (string.IsNullOrEmpty(startIndex) && string.IsNullOrEmpty(itemsPerPage))
            {
                // With neither value present no paging object is created, which the caller treats
                // as no paging.
                return true;
            }

            // check for start index value
            var startIndexInt = 1;
            // startIndex defaults to 1 when absent; a non-integer such as "abc" fails rather than
            // falling back to the default.
            if (!string.IsNullOrEmpty(startIndex) && !int.TryParse(startIndex, out startIndexInt))
            {
                errorMessage = "Invalid 'startIndex' parameter value";
                return false;
            }

            // check for page size value value
            var pageSizeInt = 0;
            if (!string.IsNullOrEmpty(itemsPerPage) && !int.TryParse(itemsPerPage, out pageSizeInt))
            {
                errorMessage = "Invalid 'count' parameter value";
                return false;
            }

            pagingOptions = new ScimPagingRequestOptions();
            // Example: startIndex "5" with no count gives PageSize MaxListResultsCount and
            // StartIndex 5; count "10" with no startIndex gives PageSize 10 and StartIndex 1.
            if (string.IsNullOrEmpty(itemsPerPage))
            {
                // paging is not defined, default max count
                pageSizeInt = ScimApiConstants.MaxListResultsCount;
            }

            // Out-of-range values are clamped, not rejected: count "-5" becomes 0 and startIndex
            // "0" or "-3" becomes 1.
            pagingOptions.PageSize = pageSizeInt < 0 ? 0 : pageSizeInt;
            pagingOptions.StartIndex = startIndexInt < 1 ? 1 : startIndexInt;

            return true;
        }
        internal bool ValidateInvalidFilterPagingOptions(List<ScimQueryOption> queryOptions, ScimPagingRequestOptions pagingOptions, out string errorMessage)
        {
            errorMessage = string.Empty;
            // undefined combination of filter on group membership attributes AND paging options
            if (HasMemberFilter(queryOptions) && pagingOptions != null && pagingOptions.PagingRequired)
            {
                errorMessage = "Unable to filter on group membership and paging options combination";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Maps one filter, and recursively its AdditionalFilter chain, onto a ScimQueryOption,
        /// failing on the first attribute name that is not a ScimQueryAttribute member.
        /// </summary>
        private bool ValidateFilterAttribute(IFilter filter, out ScimQueryOption queryOption, out string validationError)
        {
            var fa = filter.AttributePath;
            // A URN attribute path is replaced by its equivalent attribute name before the enum
            // lookup.
            if (ScimQueryOption.TrySubstitueUrnScimQueryAttribute(filter.AttributePath, out var substituedUrn))
            {
                // substitue equivalent attribute if attribute path is a urn
                fa = substituedUrn;
            }
            validationError = string.Empty;
            queryOption = new ScimQueryOption();
            // enum name to enum value
            if (!Enum.TryParse<ScimQueryAttribute>(fa, true, out var attribute))
            {
                validationError = $"{fa} is not supported by the ScimQueryAttribute enum.";
                return false;
            }
            if (filter.AdditionalFilter != null)
            {
                // A failure deeper in the chain returns its own validationError unchanged up
                // through every level.
                if (ValidateFilterAttribute(filter.AdditionalFilter, out var adittionalQueryOption, out validationError))
                {
                    queryOption.AdditionalOption = adittionalQueryOption;
                }
                else
                {
                    return false;
                }
            }
            // These are set only after the whole nested chain has validated, so a false return
            // leaves them unset.
            queryOption.Attribute = attribute;
            queryOption.Operator = filter.FilterOperator;
            queryOption.Value = filter.ComparisonValue;
            return true;
        }
        /// <summary>
        /// Returns true when any option, or any option nested below it, filters on MembersDisplay
        /// or MembersValue.
        /// </summary>
        private bool HasMemberFilter(List<ScimQueryOption> options)
        {
            if (options == null)
            {
                return false;
            }

            var membersAttributes = new List<ScimQueryAttribute>
            {
                ScimQueryAttribute.MembersDisplay,
                ScimQueryAttribute.MembersValue
            };

            foreach (var option in options)
            {
                if (HasAttribute(option, membersAttributes))
                {
                    return true;
                }
            }
            return false;
        }
        private bool HasAttribute(ScimQueryOption option, List<ScimQueryAttribute> attributes)
        {
            if (option == null)
            {
                return false;
            }
            if (attributes.Contains(option.Attribute))
            {
                return true;
            }
            // Walks down AdditionalOption until a null link ends the chain.
            return HasAttribute(option.AdditionalOption, attributes);
        }
    }
}
