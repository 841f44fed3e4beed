/*
 * Fetches a web's details through the REST OData interface for a terminal plan step. It reads the
 * site URL, the select fields and optional expand fields from the dynamic plan data. It builds the
 * web query with a select option and then an optional expand option. It then sends a GET using the
 * context's timeout and OAuth token, and keeps the raw JSON unparsed.
 */
using SourceCode.Framework;
using SourceCode.SharePoint15.Client.Properties;
using SourceCode.SharePoint15.Client.Shared.REST;
using System;
using System.Collections.Generic;
using System.Security;
using Microsoft.SharePoint.Client;
using System.Text;

namespace SourceCode.SharePoint15.Client.RESTFunctions
{
  public class WebFunctions
  {
    public string GetWebDetails(IClientExecutionPlanContext clientExecutionPlanContext)
    {
      dynamic planData = clientExecutionPlanContext.PlanData;
      ClientExecutionPlanContext executionPlanContext = (ClientExecutionPlanContext) clientExecutionPlanContext;
      // Only a terminal step may run this query, because it produces the final result.
      if (!clientExecutionPlanContext.IsTerminal)
        throw new InvalidOperationException(string.Format(Resources.error_CommandTerminalOperationError, (object) "GetWebLists -  REST"));
      string siteUrl = planData.SiteUrl;
      List<string> webSelectFields = planData.WebSelectFields;
      // Expand fields are optional, so the plan data is checked for them before the dynamic member
      // is read.
      List<string> webExpandFields = executionPlanContext.PropertyExistsInPlanData("WebExpandFields") ? planData.WebExpandFields : null;
      StringBuilder stringBuilder = new StringBuilder();
      ODataOperations odataOperations = new ODataOperations(clientExecutionPlanContext.Context.ServiceTimeOut, siteUrl);
      stringBuilder.Append(odataOperations.PrepareWebBaseQuery(siteUrl));
      // Select is added as the starting query parameter, so expand joins after it as an AND-type
      // parameter.
      stringBuilder.Append(odataOperations.AddSelectQueryOption((IEnumerable<string>) webSelectFields, QueryStringParameterType.StartingType));
      if (webExpandFields != null)
        stringBuilder.Append(odataOperations.AddExpandQueryOption((IEnumerable<string>) webExpandFields, QueryStringParameterType.ANDType));
      string resultTable = odataOperations.ExecuteRESTSingleResultQueryWithoutParsing(stringBuilder.ToString(), HTTPMethodType.GET, clientExecutionPlanContext.Context.OAuthToken);
      // The raw result is stored back on the plan data as well as returned, so later plan steps
      // can read it.
      planData.ListJsonResult = resultTable;
      return resultTable;
    }
  }
}
