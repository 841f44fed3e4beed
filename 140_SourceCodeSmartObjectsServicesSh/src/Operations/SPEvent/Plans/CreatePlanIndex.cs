/*
 * Declares a plan index for event operations in the same shape as ReadPlanIndex. It holds private
 * fields for input properties and a client execution plan context, and declares only these two
 * fields.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPEvent.Plans
{
    using System.Collections.Generic;
    using Microsoft.SharePoint.Client;
    using ServiceSDK.Objects;
    using SourceCode.SharePoint15.Client;
    using SmartObjects.Services.SharePoint.Operations.SPList.Plans;
    using SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
    using SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;

    public class CreatePlanIndex
    {
        #region Attributes
        private IList<Property> _inputProperties;
        private ClientExecutionPlanContext _clientExecutionPlanContext;
        #endregion
    }
}
