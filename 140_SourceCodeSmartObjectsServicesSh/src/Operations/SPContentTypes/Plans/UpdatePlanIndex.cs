/*
 * Holds an execution plan context and a list of input properties, both given at construction.
 * Neither value is used by any member of the class.
 */
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.SharePoint.OM;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.ChoiceExtensions;
using System.Collections;
using System.Collections.Generic;
using CSOMListItemPlans = SourceCode.SmartObjects.Services.SharePoint.Operations.Client.SPListItems.Plans.UpdatePlans;
using CSOMListPlans = SourceCode.SmartObjects.Services.SharePoint.Operations.Client.SPLists.Plans.UpdatePlans;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SmartObjects.Services.SharePoint.Properties.Parsers;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using Microsoft.SharePoint.Client;
using System.Security.Cryptography;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint.Properties.Parsers.SharePoint.Decorator;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPContentTypes.Plans
{
    public class UpdatePlanIndex
    {
        IList<Property> _inputProperties;
        ClientExecutionPlanContext _clientExecutionPlanContext;

        public UpdatePlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, IList<Property> inputProperties)
        {
            // Both references are stored as given. The input property list is not copied, so later
            // changes the caller makes to that list are visible through this object.
            _clientExecutionPlanContext = clientExecutionPlanContext;
            _inputProperties = inputProperties;
        }

        
    }
}
