/*
 * Limits a media-resource route to SmartObject and property pairs where the property holds an
 * image or media list. The constructor builds the lookup once, upper-casing both names with
 * invariant rules, and Match upper-cases the route's values the same way, so the comparison
 * ignores case. After construction the map is only read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Web.Http.Routing;
using SourceCode.Web.Api.Common.Interfaces;
using SourceCode.SmartObjects.Client;
using SmartObjectService.Web.Models;

namespace SmartObjectService.Web.OData
{
    /// <summary>
    /// Http route constraint for Media link entries.
    /// </summary>
    public class ResourcesHttpRouteConstraint : IHttpRouteConstraint
    {
        #region Members

        /// <summary>
        /// Keys are upper-cased SmartObject names, and each list holds that SmartObject's
        /// upper-cased image-list or media-list property names.
        /// </summary>
        private Dictionary<string, List<string>> SmartObjectResourceProperties;
        #endregion Members

        #region Constructor

        /// <summary>
        /// Constructor without caching
        /// </summary>
        /// <param name="smartObjectFacades"></param>
        public ResourcesHttpRouteConstraint(List<ISmartObjectFacade> smartObjectFacades)
        {
            this.SmartObjectResourceProperties = new Dictionary<string, List<string>>();
            if (smartObjectFacades != null)
            {
                foreach (ISmartObjectFacade facade in smartObjectFacades)
                {
                    // Facades of any other ISmartObjectFacade type are skipped, so none of their
                    // properties can match.
                    SmartObjectFacade sofacade = facade as SmartObjectFacade;
                    if (sofacade != null)
                    {
                        foreach (SmartPropertyFacade sopfacade in sofacade.Properties)
                        {
                            if (sopfacade.Type == PropertyType.List_Image ||
                                sopfacade.Type == PropertyType.List_Media)
                            {
                                // For example, "Employee" with property "photo" is stored as
                                // "EMPLOYEE" and "PHOTO", so a request for "employee"/"Photo"
                                // matches.
                                string soName = sofacade.Name?.ToUpperInvariant();
                                // The first qualifying property creates the SmartObject's list,
                                // and later ones are appended to it.
                                if (!this.SmartObjectResourceProperties.ContainsKey(soName))
                                {
                                    this.SmartObjectResourceProperties.Add(soName, new List<string>());
                                }
                                this.SmartObjectResourceProperties[soName].Add(sopfacade.Name?.ToUpperInvariant());
                            }
                        }
                    }
                }
            }
        }
        #endregion Constructor

        #region IHttpRouteConstraint Members

        /// <summary>
        /// Constraint callback
        /// </summary>
        /// <param name="request"></param>
        /// <param name="route"></param>
        /// <param name="parameterName"></param>
        /// <param name="values"></param>
        /// <param name="routeDirection"></param>
        /// <returns></returns>
        public bool Match(HttpRequestMessage request, IHttpRoute route, string parameterName, IDictionary<string, object> values, HttpRouteDirection routeDirection)
        {
            // Both route values must be present, or the route is rejected, whatever the
            // parameterName or routeDirection.
            if (values.TryGetValue("smartobjectName", out object soObject) && values.TryGetValue("mediaPropertyName", out object propertyObject))
            {
                string soName = Convert.ToString(soObject, CultureInfo.InvariantCulture)?.ToUpperInvariant();
                string propertyName = Convert.ToString(propertyObject, CultureInfo.InvariantCulture)?.ToUpperInvariant();

                // An unknown SmartObject fails at the key check before the property list is
                // searched.
                if (this.SmartObjectResourceProperties.ContainsKey(soName) 
                    && this.SmartObjectResourceProperties[soName].Contains(propertyName))
                {
                    return true;
                }
            }

            return false;
        }
        #endregion IHttpRouteConstraint Members
    }
}
