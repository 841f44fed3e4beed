using SourceCode.SharePoint15.Client;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using Microsoft.SharePoint.Client.Taxonomy;
using Field = Microsoft.SharePoint.Client.Field;
using Microsoft.SharePoint.Client;
using SPList = Microsoft.SharePoint.Client.List;
using System.Data.SqlClient;
using Microsoft.SharePoint.Client.Utilities;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans
{
    /// <summary>
    /// Adds no behaviour of its own. It exists only so the create plan has its own type, and all
    /// its work is done by SPListItemPlanBase.
    /// </summary>
    public class CreatePlanIndex : SPListItemPlanBase
    {
        /// <summary>
        /// Arguments are passed unchanged to the base constructor.
        /// </summary>
        public CreatePlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, Service serviceProperties, IList<Property> inputProperties, IList<MethodParameter> parameters) : base(clientExecutionPlanContext, serviceProperties, inputProperties, parameters) { }
    }
}
