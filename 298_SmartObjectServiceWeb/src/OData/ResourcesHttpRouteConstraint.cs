/*
 * Route constraint that lets a resource route match only when it names a SmartObject and one of
 * its File or Image properties. The constructor builds a lookup from each SmartObject name to its
 * media property names, with every name upper-cased. Match reads both names from the route values
 * and upper-cases them too, which makes the comparison case-insensitive.
 */
using SourceCode.SmartObjects.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http.Routing;
using SourceCode.Web.Api.Common.Interfaces;
using SmartObjectService.Web.Models;
using System.Globalization;

namespace SmartObjectService.Web.OData
{
    public class ResourcesHttpRouteConstraint : IHttpRouteConstraint
    {
        /// <summary>
        /// Keys are upper-cased SmartObject names, and values are the upper-cased names of that
        /// object's File and Image properties.
        /// </summary>
        private Dictionary<string, List<string>> SmartObjectResourceProperties;

        public ResourcesHttpRouteConstraint(List<ISmartObjectFacade> smartObjectFacades)
        {
            SmartObjectResourceProperties = new Dictionary<string, List<string>>();
            if (smartObjectFacades != null)
            {
                foreach (var sob in smartObjectFacades)
                {
                    // Only facades of the concrete SmartObjectFacade type contribute, and others
                    // are skipped silently.
                    var smartObjectFacade = sob as SmartObjectFacade;
                    if (smartObjectFacade != null)
                    {
                        foreach (var smartPropertyFacade in smartObjectFacade.Properties)
                        {
                            if (smartPropertyFacade.Type == PropertyType.File || smartPropertyFacade.Type == PropertyType.Image)
                            {
                                // An object gets an entry only when it has at least one File or
                                // Image property. For example, "Employee" with an Image property
                                // "Photo" yields the key "EMPLOYEE" mapped to the list "PHOTO".
                                string soName = smartObjectFacade.Name?.ToUpperInvariant();
                                if (!SmartObjectResourceProperties.ContainsKey(soName))
                                {
                                    SmartObjectResourceProperties.Add(soName, new List<string>());
                                }
                                SmartObjectResourceProperties[soName].Add(smartPropertyFacade.Name?.ToUpperInvariant());
                            }
                        }
                    }
                }
            }
        }
        public bool Match(HttpRequestMessage request, IHttpRoute route, string parameterName, IDictionary<string, object> values, HttpRouteDirection routeDirection)
        {
            // Both route values must be present. If either is missing, the route does not match.
            if (values.TryGetValue("smartobjectName", out object smartObjectName) && values.TryGetValue("mediaPropertyName", out object mediaPropertyName))
            {
                string soName = Convert.ToString(smartObjectName, CultureInfo.InvariantCulture)?.ToUpperInvariant();
                string propName = Convert.ToString(mediaPropertyName, CultureInfo.InvariantCulture)?.ToUpperInvariant();

                // Continuing the example, the route values "employee" and "photo" match, but
                // "employee" with "name" does not, because Name is not a media property.
                if (SmartObjectResourceProperties.ContainsKey(soName) && SmartObjectResourceProperties[soName].Contains(propName))
                    return true;
            }

            return false;
        }
    }
}
