/*
 * Builds the description of a process statistics graph service object. It sets the display
 * metadata, adds one property for each workflow property defined under the processStatisticsGraph
 * key, and registers a single List method. That method's return properties come from the
 * ListProcessStatisticGraph definition, and it takes nine named input parameters. The caller
 * passes in the service object and gets the same instance back, now populated.
 */
using SourceCode.Data.AssemblyDirectory;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Exceptions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects.General;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.WorkflowReporting.SDKDataSets;
using SourceCode.Workflow.Client;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using SourceCode.Workflow.Management.Criteria;
using SourceCode.Workflow.Management;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Data.SQLHelper;
using SourceCode.SmartObjects.Services.ServiceSDK.Enumerations;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    public sealed partial class WorkflowReportingService : ServiceAssemblyBase, IHostableType
    {

        private SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject GetProcStatsGraphObject(SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject soProcStatGraph, ProcessStatistic ps)
        {
            soProcStatGraph.MetaData.DisplayName = "Process Statistics Graph";
            soProcStatGraph.MetaData.Description = "";
            // Each property copies its display name, name and both type values from the shared
            // definition. Every property also gets the same empty string and the "Workflow"
            // argument.
            foreach (WorkflowProperty item in GetProperties("processStatisticsGraph"))
            {
                soProcStatGraph.Properties.Create(GetProperty(item.DisplayName, item.Name, "", item.Type, item.SOType, "Workflow"));
            }

            ReturnProperties rpProcStatGraph = new ReturnProperties();
            rpProcStatGraph = GetReturnProps("ListProcessStatisticGraph");

            // Each input parameter is created with a null second argument, so none of them carries
            // a value here.
            MethodParameters processMethodInputParameters = new MethodParameters();
            processMethodInputParameters.Create("ProcName", null);
            processMethodInputParameters.Create("ProcFolder", null);
            processMethodInputParameters.Create("Period", null);
            processMethodInputParameters.Create("ValueType", null);
            processMethodInputParameters.Create("FromDate", null);
            processMethodInputParameters.Create("ToDate", null);
            processMethodInputParameters.Create("FromMonth", null);
            processMethodInputParameters.Create("FromYear", null);
            processMethodInputParameters.Create("TotalMonths", null);

            // The method's system name is the same string used for the return-property lookup
            // above. GetMethod receives null for the two arguments between the method type and the
            // return properties.
            soProcStatGraph.Methods.Create(GetMethod("List Process Statistic Graph", "ListProcessStatisticGraph", MethodType.List, null, null, rpProcStatGraph, processMethodInputParameters));
            return soProcStatGraph;
        }

    }
}
