using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPFields.Plans
{
    using Common = SourceCode.SmartObjects.Services.SharePoint15.Common;
	/// <summary>
	/// Read field
	/// </summary>
	internal class ReadPlanIndex
  {
    #region Private fields
    private IList<Property> _inputProperties;
    private ClientExecutionPlanContext _clientExecutionPlanContext;
    #endregion
    #region Ctor
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="clientExecutionPlanContext">List plan info - the list must exists on SharePoint</param>
    /// <param name="inputProperties">Input properties</param>
    internal ReadPlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, IList<Property> inputProperties)
    {
      _inputProperties = inputProperties;
      _clientExecutionPlanContext = clientExecutionPlanContext;
    }
    #endregion
    #region Create plan

    /// <summary>
    /// Get the field plan for list field
    /// </summary>
    /// <returns>Execution plan</returns>
    public IExecutionPlan GetListFieldMetadata()
    {
      // The field is looked up by this value, which may match either its title or its internal
      // name.
      string fieldInternalName = _inputProperties.GetPropertyStringValue(Common.Constants.SharePointField.InternalName);
      Guid listId;
      // A list id that is not a valid GUID fails here, before any command is built or sent to
      // SharePoint.
      if (!Guid.TryParse(_inputProperties.GetPropertyStringValue(Common.Constants.SharePointList.Id), out listId))
      {
				throw new ArgumentException(Properties.Resources.error_InvalidIdFormat);
      }

      SPClientCommand getListByIdCommand = ReadCommands.GetListByIdCommand(_clientExecutionPlanContext, listId);

      // --- Get the field list
      // Has to be field choice    : FieldMultiChoice
      // Must contain the fields to be returned : List Choices & DefaultValue  
      _clientExecutionPlanContext.PlanData.ExpectingChoiceField = true;

			// Note : The IsChoice property does not exists in 2013,
			// Note : Problem when casting to FieldMultiChoice
			var choiceFieldRetrievals = new Expression<Func<FieldMultiChoice, object>>[]
      {
        f => f.Choices, 
        f => f.DefaultValue
      };

			// Only the kind and internal name are loaded for every field; choice members are
			// loaded separately because they exist only on FieldMultiChoice.
			var fieldRetrievals = new Expression<Func<Field, object>>[]
      {
        field => field.FieldTypeKind, 
        field => field.InternalName
      };

			_clientExecutionPlanContext.PlanData.FieldRetrievals = fieldRetrievals;
      _clientExecutionPlanContext.PlanData.ChoiceFieldRetrievals = choiceFieldRetrievals;

      SPClientCommand getListFieldByTitleOrInternalNameCommand = 
          ReadCommands.GetListFieldByTitleOrInternalNameCommand(_clientExecutionPlanContext, fieldInternalName, true);

      // Commands run in this order: the list must be resolved first so the field lookup has a list
      // to search.
      var executionPlan = new SPExecutionPlan(_clientExecutionPlanContext) { Commands = { getListByIdCommand, getListFieldByTitleOrInternalNameCommand } };
      return executionPlan;
    }

    #endregion
  }
}
