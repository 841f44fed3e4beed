/*
 * Defines the methods exposed by the user/group field service object. Create returns a list with
 * one List-type method named "Search". Search takes the user's name, display name and email as
 * inputs and returns those three plus a string id.
 */
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPUserGroupField.Builders
{
    class UserGroupFieldServiceObjectMethodBuilder : IServiceObjectMethodBuilder<IList<Method>>
    {
        public IList<Method> Create()
        {
            return new List<Method>
            {
                CreateSearchMethod()
            };
        }

        #region Helper Methods

        internal Method CreateSearchMethod()
        {
            // MethodType.List marks Search as returning a list of rows rather than a single row.
            var method = new Method("Search")
            {
                Type = MethodType.List,
                MetaData =
                {
                    DisplayName = "Search"
                }
            };

            // Only the three descriptive user properties are inputs. StringId is returned but is
            // not an input, so a search cannot filter on it.
            method.AddInputProperty(PropertyDefinitions.K2InternalUserName);
            method.AddInputProperty(PropertyDefinitions.K2InternalUserDisplayName);
            method.AddInputProperty(PropertyDefinitions.K2InternalUserEmail);

            method.AddReturnProperty(PropertyDefinitions.StringId);
            method.AddReturnProperty(PropertyDefinitions.K2InternalUserName);
            method.AddReturnProperty(PropertyDefinitions.K2InternalUserDisplayName);
            method.AddReturnProperty(PropertyDefinitions.K2InternalUserEmail);

            return method;
        }

        #endregion
    }
}
