namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
	using System;
	using System.Data.SqlClient;
	using SourceCode.Data.SmartObjectsClient;
	using SourceCode.Hosting.Server.Interfaces;
	using SourceCode.SmartObjects.Services.ServiceSDK;
	using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
	using SourceCode.SmartObjects.Services.ServiceSDK.Types;

	public sealed partial class WorkflowReportingService : ServiceAssemblyBase, IHostableType
	{

        /// <summary>
        /// Builds the ActivityStatistics object in its own folder with one List method. Its only
        /// input is IncludeDeletedStatus, when the property set contains it. The returnProps
        /// argument is never read; it is replaced by the set looked up under
        /// ListActivityStatistics.
        /// </summary>
        private ServiceObject DescribeActivityStatisticsSchema(ServiceFolders serviceFolders, ReturnProperties returnProps)
        {
            //Activity Statistics Service Object Called ActivityStatistics

            //Create new Service Object
            ServiceObject activityStatsServObj = new ServiceObject("ActivityStatistics");
            activityStatsServObj.Type = "activityStatistics";
            activityStatsServObj.Active = true;

            //Create a service folder to store the service Object 
            ServiceFolder activityStatsServiceFolder = GetFolder("Activity Statistics", "ActivityStatistics");

            //Add some service object related data
            activityStatsServiceFolder.Add(activityStatsServObj);

            //Create the folder using the method exposed by the serviceFolder object
            serviceFolders.Create(activityStatsServiceFolder);

            activityStatsServObj.MetaData.DisplayName = "Activity Statistics";
            activityStatsServObj.MetaData.Description = "";

            // Stays null when no property is named IncludeDeletedStatus, so the List method is
            // then created with no inputs.
            InputProperties inputProps = null;
            // Loop through properties
            foreach (WorkflowProperty prop in this.GetProperties("activityStatistics"))
            {
                // Create the required meta-data columns representing the SmartObject's properties.
                activityStatsServObj.Properties.Create(GetProperty(prop.DisplayName, prop.Name, "", prop.Type , prop.SOType,"Workflow"));
                // The name must match exactly, including case. If the set held this name more than
                // once, each match starts a new InputProperties, so only the last one would reach
                // the method.
                if(prop.Name.ToString() == "IncludeDeletedStatus")
                {
                    inputProps = new InputProperties();
                    inputProps.Add(GetProperty(prop.DisplayName,prop.Name, "", prop.Type , prop.SOType,"Workflow"));
                }
            }
            //Needs to be initialiazed so that it can contain return properties
            returnProps = new ReturnProperties();

            //Get the list of return props defined in Service Framework
            returnProps = this.GetReturnProps("ListActivityStatistics");
            // No required properties are passed, so callers may run the list without supplying any
            // value.
            activityStatsServObj.Methods.Create(GetMethod("List Activity Statistics", "ListActivityStatistics", MethodType.List, null, inputProps, returnProps));

            return activityStatsServObj;
        }

        /// <summary>
        /// Builds the ActivityStatisticsGraph object. Unlike ActivityStatistics, its List method
        /// gets no input properties; callers pass values through the method parameters looked up
        /// under ListActivityStatisticsGraph.
        /// </summary>
        private ServiceObject DescribeActivityStatisticsGraphSchema(ServiceFolders serviceFolders, ReturnProperties returnProps)
        {
            //Activity Statistics Graph Service Object Called ActivityStatisticsGraph

            //Create new Service Object
            ServiceObject activityStatsGraphServObj = new ServiceObject("ActivityStatisticsGraph");
            activityStatsGraphServObj.Type = "activityStatisticsGraph";
            activityStatsGraphServObj.Active = true;

            //Create a service folder to store the service Object 
            ServiceFolder activityStatsGraphServiceFolder = GetFolder("Activity Statistics Graph", "ActivityStatisticsGraph");

            //Add some service object related data
            activityStatsGraphServiceFolder.Add(activityStatsGraphServObj);

            //Create the folder using the method exposed by the serviceFolder object
            serviceFolders.Create(activityStatsGraphServiceFolder);

            activityStatsGraphServObj.MetaData.DisplayName = "Activity Statistics Graph";
            activityStatsGraphServObj.MetaData.Description = "";

            // Loop through properties
            foreach (WorkflowProperty prop in this.GetProperties("activityStatisticsGraph"))
            {
                // Create the required meta-data columns representing the SmartObject's properties.
                if(prop.Name.ToString() == "IncludeDeletedStatus")
                {
                    // This set is local to the if block, and the method below is created with null
                    // inputs.
                    InputProperties inputProps = new InputProperties();
                    inputProps.Add(GetProperty(prop.DisplayName,prop.Name, "", prop.Type , prop.SOType,"Workflow"));
                }
                activityStatsGraphServObj.Properties.Create(GetProperty(prop.DisplayName,prop.Name, "", prop.Type , prop.SOType,"Workflow"));
            }

            //Needs to be initialiazed so that it can contain return properties
            returnProps = new ReturnProperties();

            //Get the list of return props defined in Service Framework
            returnProps = this.GetReturnProps("ListActivityStatisticsGraph");

            //Method Parameters
            MethodParameters methodParams = this.GetMethodParameters("ListActivityStatisticsGraph");
            // Inputs are null here, so only the method parameters carry caller values.
            activityStatsGraphServObj.Methods.Create(GetMethod("List Activity Statistics Graph", "ListActivityStatisticsGraph", MethodType.List, null,null, returnProps, methodParams));

            return activityStatsGraphServObj;
        }

        /// <summary>
        /// Builds the UserPerformance object the same way as ActivityStatistics: every workflow
        /// property becomes a column, and only IncludeDeletedStatus becomes an input.
        /// </summary>
        private ServiceObject DescribeUserPerformanceSchema(ServiceFolders serviceFolders, ReturnProperties returnProps)
        {
            //User Performance Service Object Called UserPerformance

            //Create new Service Object
            ServiceObject userPerformanceServObj = new ServiceObject("UserPerformance");
            userPerformanceServObj.Type = "userPerformance";
            userPerformanceServObj.Active = true;

            //Create a service folder to store the service Object 
            ServiceFolder userPerformanceServiceFolder = GetFolder("User Performance", "UserPerformance");

            //Add some service object related data
            userPerformanceServiceFolder.Add(userPerformanceServObj);

            //Create the folder using the method exposed by the serviceFolder object
            serviceFolders.Create(userPerformanceServiceFolder);

            userPerformanceServObj.MetaData.DisplayName = "User Performance";
            userPerformanceServObj.MetaData.Description = "";

            // Stays null when no property is named IncludeDeletedStatus, and the method is then
            // created with no inputs.
            InputProperties inputProps = null;
            // Loop through properties
            foreach (WorkflowProperty prop in this.GetProperties("userPerformance"))
            {
                // Create the required meta-data columns representing the SmartObject's properties.
                userPerformanceServObj.Properties.Create(GetProperty(prop.DisplayName, prop.Name, "", prop.Type , prop.SOType,"Workflow"));
                // Exact, case-sensitive comparison. A repeated match replaces the earlier input
                // set rather than adding to it.
                if(prop.Name.ToString() =="IncludeDeletedStatus")
                {
                    inputProps = new InputProperties();
                    inputProps.Add(GetProperty(prop.DisplayName,prop.Name, "", prop.Type , prop.SOType,"Workflow"));
                }
            }
            //Needs to be initialiazed so that it can contain return properties
            returnProps = new ReturnProperties();

            //Get the list of return props defined in Service Framework
            returnProps = this.GetReturnProps("ListUserPerformance");
            userPerformanceServObj.Methods.Create(GetMethod("List User Performance", "ListUserPerformance", MethodType.List, null, inputProps, returnProps));

            return userPerformanceServObj;
        }

        /// <summary>
        /// Builds the UserPerformanceGraph object. Unlike ActivityStatisticsGraph, this graph
        /// passes both the IncludeDeletedStatus input and the method parameters from
        /// ListUserPerformanceGraph.
        /// </summary>
        private ServiceObject DescribeUserPerformanceGraphSchema(ServiceFolders serviceFolders, ReturnProperties returnProps)
        {
            //User Performance Graph Service Object Called UserPerformanceGraph

            //Create new Service Object
            ServiceObject userPerformanceGraphServObj = new ServiceObject("UserPerformanceGraph");
            userPerformanceGraphServObj.Type = "userPerformanceGraph";
            userPerformanceGraphServObj.Active = true;

            //Create a service folder to store the service Object 
            ServiceFolder userPerformanceGraphServiceFolder = GetFolder("User Performance Graph", "UserPerformanceGraph");

            //Add some service object related data
            userPerformanceGraphServiceFolder.Add(userPerformanceGraphServObj);

            //Create the folder using the method exposed by the serviceFolder object
            serviceFolders.Create(userPerformanceGraphServiceFolder);

            userPerformanceGraphServObj.MetaData.DisplayName = "User Performance Graph";
            userPerformanceGraphServObj.MetaData.Description = "";

            // Stays null when the property set has no IncludeDeletedStatus entry.
            InputProperties inputProps = null;
            // Loop through properties
            foreach (WorkflowProperty prop in this.GetProperties("userPerformanceGraph"))
            {
                // Create the required meta-data columns representing the SmartObject's properties.
                userPerformanceGraphServObj.Properties.Create(GetProperty(prop.DisplayName,prop.Name, "", prop.Type , prop.SOType,"Workflow"));
                if(prop.Name.ToString() == "IncludeDeletedStatus")
                {
                    inputProps = new InputProperties();
                    inputProps.Add(GetProperty(prop.DisplayName,prop.Name, "", prop.Type , prop.SOType,"Workflow"));
                }
            }
            //Needs to be initialiazed so that it can contain return properties
            returnProps = new ReturnProperties();

            //Get the list of return props defined in Service Framework
            returnProps = this.GetReturnProps("ListUserPerformanceGraph");

            //Method Parameters
            MethodParameters methodParams = this.GetMethodParameters("ListUserPerformanceGraph");
            // Method parameters are passed in addition to the inputs, so callers can use both.
            userPerformanceGraphServObj.Methods.Create(GetMethod("List User Performance Graph", "ListUserPerformanceGraph", MethodType.List, null, inputProps, returnProps, methodParams));

            return userPerformanceGraphServObj;
        }

        /// <summary>
        /// Builds the ProcessInformation object. Its columns come from a fixed property list rather
        /// than GetProperties, and callers supply values only through the ListProcessInformation
        /// method parameters.
        /// </summary>
        private ServiceObject DescribeProcessInformationSchema(ServiceFolders serviceFolders, ReturnProperties returnProps)
        {
            //Process Information Service Object Called ProcessInformation

            //Create new Service Object
            ServiceObject processInformationServObj = new ServiceObject("ProcessInformation");
            processInformationServObj.Type = "processInformation";
            processInformationServObj.Active = true;

            //Create a service folder to store the service Object 
            ServiceFolder processInformationServiceFolder = GetFolder("Process Information", "ProcessInformation");

            //Add some service object related data
            processInformationServiceFolder.Add(processInformationServObj);

            //Create the folder using the method exposed by the serviceFolder object
            serviceFolders.Create(processInformationServiceFolder);

            processInformationServObj.MetaData.DisplayName = "Process Information";
            processInformationServObj.MetaData.Description = "";

            // Loop through properties
            foreach (WorkflowProperty prop in this.GetWorkflowPropertiesProcessInfo())
            {
                // Create the required meta-data columns representing the SmartObject's properties.
                processInformationServObj.Properties.Create(GetProperty(prop.DisplayName, prop.Name, "", prop.Type , prop.SOType,"Workflow"));
            }
            //Needs to be initialiazed so that it can contain return properties
            returnProps = new ReturnProperties();

            //Get the list of return props defined in Service Framework
            returnProps = this.GetReturnProps("ListProcessInformation");

            //Method Parameters
            MethodParameters methodParams = this.GetMethodParameters("ListProcessInformation");
            // No required or input properties; every filter arrives as a method parameter.
            processInformationServObj.Methods.Create(GetMethod("List Process Information", "ListProcessInformation", MethodType.List, null, null, returnProps, methodParams));

            return processInformationServObj;
        }

        /// <summary>
        /// Builds the ProcessActivityInstances object with a single List method. Columns come from
        /// the dedicated property list, and filters come from the ListProcessActivityInstances
        /// method parameters.
        /// </summary>
        private ServiceObject DescribeProcessActivityInstancesSchema(ServiceFolders serviceFolders, ReturnProperties returnProps)
        {
            //Process Activity Instances Service Object Called ProcessActivityInstances

            //Create new Service Object
            ServiceObject procActInstancesServObj = new ServiceObject("ProcessActivityInstances");
            // Unlike most objects in this file, the Type value starts with a capital letter and
            // matches the object name exactly.
            procActInstancesServObj.Type = "ProcessActivityInstances";
            procActInstancesServObj.Active = true;

            //Create a service folder to store the service Object 
            ServiceFolder procActInstancesServiceFolder = GetFolder("Process Activity Instances", "ProcessActivityInstances");

            //Add some service object related data
            procActInstancesServiceFolder.Add(procActInstancesServObj);

            //Create the folder using the method exposed by the serviceFolder object
            serviceFolders.Create(procActInstancesServiceFolder);

            procActInstancesServObj.MetaData.DisplayName = "Process Activity Instances";
            procActInstancesServObj.MetaData.Description = "";

            // Loop through properties
            foreach (WorkflowProperty prop in this.GetWorkflowPropertiesProcessActivityInstances())
            {
                // Create the required meta-data columns representing the SmartObject's properties.
                procActInstancesServObj.Properties.Create(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType,"Workflow"));
            }

            returnProps = new ReturnProperties();

            //Get the list of return props defined in Service Framework
            returnProps = this.GetReturnProps("ListProcessActivityInstances");

            //Method Parameters
            MethodParameters methodParams = this.GetMethodParameters("ListProcessActivityInstances");
            //Call the list method
            procActInstancesServObj.Methods.Create(GetMethod("List Process Activity Instances", "ListProcessActivityInstances", MethodType.List, null, null, returnProps, methodParams));
            return procActInstancesServObj;

        }

        /// <summary>
        /// Builds the ProcessActivityInstancesAll object with five List methods. They share one
        /// input list that grows between methods, so the order of the Add calls and method
        /// creations below sets the inputs each method is built with.
        /// </summary>
        private ServiceObject DescribeProcessActivityInstancesAllSchema(ServiceFolders serviceFolders, ReturnProperties returnProps)
        {
            //Process Activity Instances All Service Object Called ProcessActivityInstancesAll

            //Create new Service Object
            ServiceObject procActInstancesServObj = new ServiceObject("ProcessActivityInstancesAll");
            procActInstancesServObj.Type = "ProcessActivityInstancesAll";
            procActInstancesServObj.Active = true;

            //Create a service folder to store the service Object 
            ServiceFolder procActInstancesServiceFolder = GetFolder("Process Activity Instances All", "ProcessActivityInstancesAll");

            //Add some service object related data
            procActInstancesServiceFolder.Add(procActInstancesServObj);

            //Create the folder using the method exposed by the serviceFolder object
            serviceFolders.Create(procActInstancesServiceFolder);

            procActInstancesServObj.MetaData.DisplayName = "Process Activity Instances All";
            procActInstancesServObj.MetaData.Description = "";

            // Loop through properties
            foreach (WorkflowProperty prop in this.GetWorkflowPropertiesProcessActivityInstancesAll())
            {
                // Create the required meta-data columns representing the SmartObject's properties.
                procActInstancesServObj.Properties.Create(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType,"Workflow"));
            }

            //Method params for list
            InputProperties inputPropList = new InputProperties();
            // The first three inputs are common to all five methods.
            inputPropList.Add("SelectedUser");
            inputPropList.Add("ParticipateAll");
            inputPropList.Add("ProcessInstanceID");

            returnProps = new ReturnProperties();

            //Get the list of return props defined in Service Framework
            returnProps = this.GetReturnProps("ListProcessActivityInstancesAll");

            // Looked up once and reused for all five methods, so every method gets the
            // ListProcessActivityInstances parameters.
            MethodParameters methodParams;

            //Method Params for list
            methodParams = this.GetMethodParameters("ListProcessActivityInstances");
            // Built with three inputs: SelectedUser, ParticipateAll and ProcessInstanceID. The
            // system method name is ListProcessActivityInstances, while the return fields come
            // from the ListProcessActivityInstancesAll set.
            procActInstancesServObj.Methods.Create(GetMethod("List Process Activity Instances All", "ListProcessActivityInstances", MethodType.List, null, inputPropList, returnProps, methodParams));


            //Graph
            //Add Statuses to input properties
            inputPropList.Add("Statuses");

            returnProps = new ReturnProperties();

            //Get the list of return props defined in Service Framework
            returnProps = this.GetReturnProps("ListProcessActivityInstancesAllGraph");
            // Built after Statuses is added, so it has four inputs.
            procActInstancesServObj.Methods.Create(GetMethod("List Process Activity Instances All Graph", "ListProcessActivityInstancesGraph", MethodType.List, null, inputPropList, returnProps, methodParams));


            //Activity Instances All
            //Add Event Type to input properties
            inputPropList.Add("EventType");

            returnProps = new ReturnProperties();

            //Get the list of return props defined in Service Framework
            returnProps = this.GetReturnProps("ListActivityInstancesAll");
            // Built after EventType is added, so it has five inputs: SelectedUser, ParticipateAll,
            // ProcessInstanceID, Statuses and EventType. The display name ends with a trailing
            // space.
            procActInstancesServObj.Methods.Create(GetMethod("List Activity Instances All ", "ListActivityInstancesAll", MethodType.List, null, inputPropList, returnProps, methodParams));

            returnProps = new ReturnProperties();

            //Get the list of Return props defined in Service Framework
            returnProps = this.GetReturnProps("ListActivityInstancesAllGraph");
            // Uses the same five inputs as the method above, because nothing is added in between.
            procActInstancesServObj.Methods.Create(GetMethod("List Activity Instances All Graph", "ListActivityInstancesAllGraph", MethodType.List, null, inputPropList,returnProps, methodParams));

            //Get Process Activity Instances All Graph Duration
            inputPropList.Add("GroupBy");
            returnProps = new ReturnProperties();

            //Get the list of return props defined in Service Framework
            returnProps = this.GetReturnProps("ListProcessActivityInstancesAllGraphDuration");
            // Built after GroupBy is added, so it has six inputs. Moving any Add call changes
            // which methods are built with that input.
            procActInstancesServObj.Methods.Create(GetMethod("List Process Activity Instances All Graph Duration", "ListProcessActivityInstancesGraphDuration", MethodType.List, null, inputPropList, returnProps, methodParams));

            return procActInstancesServObj;
        }

        /// <summary>
        /// Builds the ProcessGraph object. Its columns come from the process graph property list,
        /// and callers filter only through the ListProcessGraph method parameters.
        /// </summary>
        private ServiceObject DescribeProcessGraphSchema(ServiceFolders serviceFolders, ReturnProperties returnProps)
        {
            //Process Graph Service Object Called ProcessGraph

            //Create new Service Object
            ServiceObject procGraphServObj = new ServiceObject("ProcessGraph");
            procGraphServObj.Type = "ProcessGraph";
            procGraphServObj.Active = true;

            //Create a service folder to store the service Object 
            ServiceFolder procGraphServiceFolder = GetFolder("Process Graph", "ProcessGraph");

            //Add some service object related data
            procGraphServiceFolder.Add(procGraphServObj);

            //Create the folder using the method exposed by the serviceFolder object
            serviceFolders.Create(procGraphServiceFolder);

            procGraphServObj.MetaData.DisplayName = "Process Graph";
            procGraphServObj.MetaData.Description = "";

            // Loop through properties
            foreach (WorkflowProperty prop in this.GetWorkflowPropertiesProcessGraph())
            {
                // Create the required meta-data columns representing the SmartObject's properties.
                procGraphServObj.Properties.Create(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType,"Workflow"));
            }
            returnProps = new ReturnProperties();

            //Get the list of return props defined in Service Framework
            returnProps = this.GetReturnProps("ListProcessGraph");

            //Method Parameters
            MethodParameters methodParams = this.GetMethodParameters("ListProcessGraph");
            procGraphServObj.Methods.Create(GetMethod("List Process Graph", "ListProcessGraph", MethodType.List, null, null, returnProps, methodParams));
            return procGraphServObj;
        }

        /// <summary>
        /// Builds the IntervalGraph object. It has no input or required properties; filters come
        /// from the ListIntervalGraph method parameters.
        /// </summary>
        private ServiceObject DescribeIntervalGraphSchema(ServiceFolders serviceFolders, ReturnProperties returnProps)
        {
            //Interval Graph Service Object Called IntervalGraph

            //Create new Service Object
            ServiceObject intGraphServObj = new ServiceObject("IntervalGraph");
            intGraphServObj.Type = "IntervalGraph";
            intGraphServObj.Active = true;

            //Create a service folder to store the service Object 
            ServiceFolder intGraphServiceFolder = GetFolder("Interval Graph", "IntervalGraph");

            //Add some service object related data
            intGraphServiceFolder.Add(intGraphServObj);

            //Create the folder using the method exposed by the serviceFolder object
            serviceFolders.Create(intGraphServiceFolder);

            intGraphServObj.MetaData.DisplayName = "Interval Graph";
            intGraphServObj.MetaData.Description = "";

            // Loop through properties
            foreach (WorkflowProperty prop in this.GetWorkflowPropertiesIntervalGraph())
            {
                // Create the required meta-data columns representing the SmartObject's properties.
                intGraphServObj.Properties.Create(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType,"Workflow"));
            }
            returnProps = new ReturnProperties();

            //Get the list of return props defined in Service Framework
            returnProps = this.GetReturnProps("ListIntervalGraph");

            //Method Parameters
            MethodParameters methodParams = this.GetMethodParameters("ListIntervalGraph");

            intGraphServObj.Methods.Create(GetMethod("List Interval Graph", "ListIntervalGraph", MethodType.List, null,null, returnProps, methodParams));
            return intGraphServObj;
        }

        /// <summary>
        /// Builds the ActivityGraph object. Its one List method takes only the ListActivityGraph
        /// method parameters.
        /// </summary>
        private ServiceObject DescribeActivityGraphSchema(ServiceFolders serviceFolders, ReturnProperties returnProps)
        {
            //Activity Graph Service Object Called ActivityGraph

            //Create new Service Object
            ServiceObject actGraphServObj = new ServiceObject("ActivityGraph");
            actGraphServObj.Type = "ActivityGraph";
            actGraphServObj.Active = true;

            //Create a service folder to store the service Object 
            ServiceFolder actGraphServiceFolder = GetFolder("Activity Graph", "ActivityGraph");

            //Add some service object related data
            actGraphServiceFolder.Add(actGraphServObj);

            //Create the folder using the method exposed by the serviceFolder object
            serviceFolders.Create(actGraphServiceFolder);

            actGraphServObj.MetaData.DisplayName = "Activity Graph";
            actGraphServObj.MetaData.Description = "";

            // Loop through properties
            foreach (WorkflowProperty prop in this.GetWorkflowPropertiesActivityGraph())
            {
                // Create the required meta-data columns representing the SmartObject's properties.
                actGraphServObj.Properties.Create(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType,"Workflow"));
            }
            returnProps = new ReturnProperties();

            //Get the list of return props defined in Service Framework
            returnProps = this.GetReturnProps("ListActivityGraph");

            //Method Parameters
            MethodParameters methodParams = this.GetMethodParameters("ListActivityGraph");
            actGraphServObj.Methods.Create(GetMethod("List Activity Graph", "ListActivityGraph", MethodType.List, null, null, returnProps, methodParams));
            return actGraphServObj;
        }

        /// <summary>
        /// Builds the ProcessActivities object. ProcID is both required and an input, so the list
        /// cannot run without a process id.
        /// </summary>
        private ServiceObject DescribeProcessActivitiesSchema(ServiceFolders serviceFolders, ReturnProperties returnProps)
        {
            RequiredProperties reqProps = new RequiredProperties();
            InputProperties inputProps = new InputProperties();

            // Create a new service object.
            ServiceObject processActivitiesServObj = new ServiceObject("ProcessActivities");
            processActivitiesServObj.Type = "processActivities";
            processActivitiesServObj.Active = true;

            // Create a service folder to store the service object.
            ServiceFolder processActivitiesServiceFolder = GetFolder("Process Activities", "ProcessActivities");

            // Add some service object related data.
            processActivitiesServiceFolder.Add(processActivitiesServObj);

            // Create the folder using the method exposed by the serviceFolders object.
            serviceFolders.Create(processActivitiesServiceFolder);

            // Add some common properites for the SmartObject.
            processActivitiesServObj.MetaData.DisplayName = "ProcessActivities";
            processActivitiesServObj.MetaData.Description = "";

            // Loop through properties
            foreach (WorkflowProperty prop in this.GetProperties("processActivities"))
            {
                // Exact, case-sensitive match, unlike the case-insensitive check used for
                // ProcSetID below. A property named procid would not be made required.
                if (prop.Name == "ProcID")
                {
                    // The same property goes into both the required and the input sets. If the set
                    // has no ProcID, both stay empty and the method runs unfiltered.
                    reqProps.Add(GetProperty(prop.DisplayName, prop.Name, "", prop.Type , prop.SOType,"Workflow"));
                    inputProps.Add(GetProperty(prop.DisplayName, prop.Name, "", prop.Type , prop.SOType,"Workflow"));
                }
                // Create the required meta-data columns representing the SmartObject's properties.
                processActivitiesServObj.Properties.Create(GetProperty(prop.DisplayName, prop.Name, "", prop.Type , prop.SOType,"Workflow"));
            }

            returnProps = new ReturnProperties();

            //Get the list of return props defined in Service Framework
            returnProps= this.GetReturnProps("ListProcessActivities");
            // Unlike the null sets used elsewhere, the required and input sets here are always
            // non-null, even when empty.
            processActivitiesServObj.Methods.Create(GetMethod("List Process Activities", "ListProcessActivities", MethodType.List, reqProps, inputProps, returnProps));
            return processActivitiesServObj;
        }

        /// <summary>
        /// Builds the ProcessVersionCount object. ProcSetID is required, so a version count is
        /// always asked for one process set.
        /// </summary>
        private ServiceObject DescribeProcessVersionCountSchema(ServiceFolders serviceFolders, ReturnProperties returnProps)
        {
            InputProperties inputProps = new InputProperties();
            RequiredProperties reqProps = new RequiredProperties();

            ServiceObject serviceObject = new ServiceObject("ProcessVersionCount");

            serviceObject.Type = "processVersionCount";
            serviceObject.Active = true;

            ServiceFolder listProcessVersionCountFolder = GetFolder("Process Version Count", "ProcessVersionCount");
            listProcessVersionCountFolder.Add(serviceObject);

            serviceFolders.Create(listProcessVersionCountFolder);

            // Add some common properites for the SmartObject.
            serviceObject.MetaData.DisplayName = "ProcessVersionCount";
            serviceObject.MetaData.Description = "";

            foreach (WorkflowProperty prop in this.GetProperties("processVersionCount"))
            {
                // Compared case-insensitively, so ProcSetID matches in any casing. Every casing
                // that matches is added to both sets.
                if (string.Equals(prop.Name, "ProcSetID", StringComparison.InvariantCultureIgnoreCase))
                {
                    inputProps.Add(GetProperty(prop.DisplayName, prop.Name, "", prop.Type , prop.SOType,"Workflow"));
                    reqProps.Add(GetProperty(prop.DisplayName, prop.Name, "", prop.Type , prop.SOType,"Workflow"));
                }
                serviceObject.Properties.Create(GetProperty(prop.DisplayName, prop.Name, "", prop.Type , prop.SOType,"Workflow"));
            }

            // Whatever is passed in as returnProps is replaced by the ListProcessVersionCount set.
            returnProps = new ReturnProperties();
            returnProps = this.GetReturnProps("ListProcessVersionCount");

            serviceObject.Methods.Create(GetMethod("List Process Version Count", "ListProcessVersionCount", MethodType.List, reqProps, inputProps, returnProps));
            return serviceObject;
        }

        /// <summary>
        /// Builds the UserWorkload object. Its inputs are chosen by AddInputProps from the same
        /// property set that supplies the columns. It has no required properties.
        /// </summary>
        private ServiceObject DescribeUserWorkloadSchema(ServiceFolders serviceFolders, ReturnProperties returnProps)
        {
            //Describe schema
            InputProperties inputProps = new InputProperties();
            // Stays empty, so the List method has no required values.
            RequiredProperties reqProps = new RequiredProperties();
            ServiceObject serviceObject = new ServiceObject("UserWorkload");
            serviceObject.Type = "userWorkload";
            serviceObject.Active = true;

            ServiceFolder listUserWorkloadFolder = GetFolder("User Workload", "UserWorkload");
            listUserWorkloadFolder.Add(serviceObject);
            serviceFolders.Create(listUserWorkloadFolder);

            serviceObject.MetaData.DisplayName = "UserWorkload";
            serviceObject.MetaData.Description = "";

            // Read once and used both for the columns and for choosing inputs, so the two always
            // come from the same property set.
            WorkflowProperties objWFProps = this.GetUserWorkloadProperties("UserWorkload");
            foreach (WorkflowProperty prop in objWFProps)
            {
                serviceObject.Properties.Create(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType,"Workflow"));
            }
            returnProps = new ReturnProperties();
            returnProps = this.GetReturnProps("ListUserWorkload");

            // Replaces the empty set created at the top; the method uses only what AddInputProps
            // returns for ListUserWorkload.
            inputProps = AddInputProps(objWFProps, "ListUserWorkload");

            serviceObject.Methods.Create(GetMethod("List User Workload", "ListUserWorkload", MethodType.List, reqProps, inputProps, returnProps));

            return serviceObject;
        }

		/// <summary>
		/// Builds the UserWorkloadDetail object. It is shaped like UserWorkload but uses its own
		/// property set and method name, and it has no required properties.
		/// </summary>
		private ServiceObject DescribeUserWorkloadDetailSchema(ServiceFolders serviceFolders, ReturnProperties returnProps)
		{
			//Describe schema
			InputProperties inputProps = new InputProperties();
			// Stays empty; unlike UserWorkloadMeasure, no AddReqProps call fills it.
			RequiredProperties reqProps = new RequiredProperties();
			ServiceObject serviceObject = new ServiceObject("UserWorkloadDetail");
			serviceObject.Type = "userWorkloadDetail";
			serviceObject.Active = true;

			ServiceFolder listUserWorkloadDetailFolder = GetFolder("User Workload Detail", "UserWorkloadDetail");
			listUserWorkloadDetailFolder.Add(serviceObject);
			serviceFolders.Create(listUserWorkloadDetailFolder);

			serviceObject.MetaData.DisplayName = "UserWorkloadDetail";
			serviceObject.MetaData.Description = "User Workload Detail";

			WorkflowProperties objWFProps = this.GetUserWorkloadProperties("UserWorkloadDetail");
			foreach (WorkflowProperty prop in objWFProps)
			{
				serviceObject.Properties.Create(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType,"Workflow"));
			}

			returnProps = new ReturnProperties();
			returnProps = this.GetReturnProps("ListUserWorkloadDetail");

			// Replaces the empty set created at the top with the inputs AddInputProps picks for
			// ListUserWorkloadDetail.
			inputProps = AddInputProps(objWFProps, "ListUserWorkloadDetail");

			serviceObject.Methods.Create(GetMethod("List User Workload Detail", "ListUserWorkloadDetail", MethodType.List, reqProps, inputProps, returnProps));

			return serviceObject;
		}

		/// <summary>
		/// Builds the UserWorkloadMeasure object. It is the only user workload object whose
		/// required properties come from AddReqProps, so callers must supply those values.
		/// </summary>
		private ServiceObject DescribeUserWorkloadMeasureSchema(ServiceFolders serviceFolders, ReturnProperties returnProps)
		{
			//Describe schema
			InputProperties inputProps = new InputProperties();
			RequiredProperties reqProps = new RequiredProperties();
			ServiceObject serviceObject = new ServiceObject("UserWorkloadMeasure");
			serviceObject.Type = "userWorkloadMeasure";
			serviceObject.Active = true;

			ServiceFolder listUserWorkloadMeasureFolder = GetFolder("User Workload Measure", "UserWorkloadMeasure");
			listUserWorkloadMeasureFolder.Add(serviceObject);
			serviceFolders.Create(listUserWorkloadMeasureFolder);

			serviceObject.MetaData.DisplayName = "UserWorkloadMeasure";
			serviceObject.MetaData.Description = "User Workload Measure";

			// One property set feeds the columns, the inputs and the required values, so all three
			// always refer to the same names.
			WorkflowProperties objWFProps = this.GetUserWorkloadProperties("UserWorkloadMeasure");
			foreach (WorkflowProperty prop in objWFProps)
			{
				serviceObject.Properties.Create(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType,"Workflow"));
			}

			returnProps = new ReturnProperties();
			returnProps = this.GetReturnProps("ListUserWorkloadMeasure");

			// Both calls replace the empty sets created at the top of the method.
			inputProps = AddInputProps(objWFProps, "ListUserWorkloadMeasure");
			reqProps = AddReqProps(objWFProps, "ListUserWorkloadMeasure");


			serviceObject.Methods.Create(GetMethod("List User Workload Measure", "ListUserWorkloadMeasure", MethodType.List, reqProps, inputProps, returnProps));

			return serviceObject;
        }
    }
}
