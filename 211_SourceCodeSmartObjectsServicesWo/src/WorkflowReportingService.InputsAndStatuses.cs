/*
 * Builds the describe-time metadata for the reporting service's worklist-statistics and
 * workflow-status service objects. AddReqProps and AddInputProps take a workflow property list and
 * a method name, and pick out by name the properties that method requires or accepts. Each
 * Describe method creates a service object, registers it in a new folder in the passed collection,
 * creates one service-object property per workflow property, then attaches a single List method.
 * That method's return properties come from GetReturnProps. Its inputs and required properties
 * come from the two filters, or from a fixed GroupName input with no required properties. The only
 * state these methods change is the folder collection they are given.
 */
using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    public sealed partial class WorkflowReportingService : ServiceAssemblyBase, SourceCode.Hosting.Server.Interfaces.IHostableType
    {
        #region Inputs / Outputs

        #region Add Required Properties
        /// <summary>
        /// Chooses, for one reporting method, which workflow properties callers must supply. It
        /// does this by matching each property's Name against a fixed list for that method. It
        /// returns null for any method name without a case here. For a known name it returns a
        /// collection that is empty when none of the supplied properties match. Callers therefore
        /// have to tell "unknown method" (null) apart from "nothing required" (empty).
        /// </summary>
        private RequiredProperties AddReqProps(WorkflowProperties wfProps, string method)
        {
            // Built up only by the matching case below; an unrecognised method skips it entirely
            // and null is returned instead.
            var required = new RequiredProperties();

            // A C# string switch compares ordinally and case-sensitively, so
            // "listworkliststatistics" falls to default. A null method name also lands in default.
            switch (method)
            {
                #region List Process Performance Day On Day

                case "ListProcessPerformanceDayOnDay":
                    // Properties are added in the order wfProps yields them. Two entries whose
                    // names differ only in letter case would both match and both be added.
                    foreach (WorkflowProperty prop in wfProps)
                    {
                        // Names are compared ignoring case, so a property named "YEAR" or "year"
                        // matches here. Day on day requires Year, Month and Week together.
                        if (string.Equals(prop.Name, "Year", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Month", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Week", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Every match in both filters builds its property with the same
                            // arguments: the workflow property's DisplayName, Name, an empty
                            // string, Type, SOType and the literal "Workflow".
                            required.Add(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
                        }
                    }
                    break;

                #endregion List Process Performance Day On Day

                #region List Process Performance Week On Week

                // Week on week requires only Year and Month. For example, with properties Year,
                // Month, Week and Folder supplied, only Year and Month end up in the result.
                case "ListProcessPerformanceWeekOnWeek":
                    foreach (WorkflowProperty prop in wfProps)
                    {
                        if (string.Equals(prop.Name, "Year", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Month", StringComparison.InvariantCultureIgnoreCase))
                        {
                            required.Add(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
                        }
                    }
                    break;

                #endregion List Process Performance Week On Week

                #region List Process Performance Month On Month

                // Month on month requires only Year.
                case "ListProcessPerformanceMonthOnMonth":
                    foreach (WorkflowProperty prop in wfProps)
                    {
                        if (string.Equals(prop.Name, "Year", StringComparison.InvariantCultureIgnoreCase))
                        {
                            required.Add(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
                        }
                    }
                    break;

                #endregion List Process Performance Month On Month

                #region List Process Performance Day On Day Activity

                // Activity day on day requires Day where the non-activity day-on-day case requires
                // Week; Year and Month are required in both.
                case "ListProcessPerformanceDayOnDayActivity":
                    foreach (WorkflowProperty prop in wfProps)
                    {
                        if (string.Equals(prop.Name, "Year", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Month", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Day", StringComparison.InvariantCultureIgnoreCase))
                        {
                            required.Add(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
                        }
                    }
                    break;

                #endregion List Process Performance Day On Day Activity

                #region List Process Performance Week On Week Activity

                // Activity week on week requires Year, Month and Week, the same trio as the
                // non-activity day-on-day case above.
                case "ListProcessPerformanceWeekOnWeekActivity":
                    foreach (WorkflowProperty prop in wfProps)
                    {
                        if (string.Equals(prop.Name, "Year", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Month", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Week", StringComparison.InvariantCultureIgnoreCase))
                        {
                            required.Add(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
                        }
                    }
                    break;

                #endregion List Process Performance Week On Week Activity

                #region List Process Performance Month On Month Activity

                // Activity month on month requires Year and Month.
                case "ListProcessPerformanceMonthOnMonthActivity":
                    foreach (WorkflowProperty prop in wfProps)
                    {
                        if (string.Equals(prop.Name, "Year", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Month", StringComparison.InvariantCultureIgnoreCase))
                        {
                            required.Add(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
                        }
                    }
                    break;

                #endregion List Process Performance Month On Month Activity

                #region List Process Performance Year On Year Activity

                // Activity year on year requires Year alone. There is no non-activity year-on-year
                // case here, so that method name gets null from this switch even though
                // AddInputProps handles it.
                case "ListProcessPerformanceYearOnYearActivity":
                    foreach (WorkflowProperty prop in wfProps)
                    {
                        if (string.Equals(prop.Name, "Year", StringComparison.InvariantCultureIgnoreCase))
                        {
                            required.Add(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
                        }
                    }
                    break;

                #endregion List Process Performance Year On Year Activity

                #region List Worklist Statistics

                // Worklist statistics requires Compare, GroupBy and Measure. AddInputProps lists
                // these three plus Count and Folder for the same method, so every required name is
                // also an input.
                case "ListWorklistStatistics":
                    foreach (WorkflowProperty prop in wfProps)
                    {
                        if (string.Equals(prop.Name, "Compare", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "GroupBy", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Measure", StringComparison.InvariantCultureIgnoreCase))
                        {
                            required.Add(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
                        }
                    }
                    break;

                #endregion List Worklist Statistics

                #region List Worklist Statistics Items

                // Worklist statistics items requires Compare, GroupBy, Param1 and Param2.
                // AddInputProps uses exactly the same four names for this method, so required and
                // input sets match.
                case "ListWorklistStatisticsItems":
                    foreach (WorkflowProperty prop in wfProps)
                    {
                        if (string.Equals(prop.Name, "Compare", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "GroupBy", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Param1", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Param2", StringComparison.InvariantCultureIgnoreCase))
                        {
                            required.Add(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
                        }
                    }
                    break;

                #endregion List Worklist Statistics Items

                #region List User Workload Measure

                // User workload measure requires ActInstID only; Direction is accepted as input
                // but left optional.
                case "ListUserWorkloadMeasure":
                    foreach (WorkflowProperty prop in wfProps)
                    {
                        if (string.Equals(prop.Name, "ActInstID", StringComparison.InvariantCultureIgnoreCase))
                        {
                            required.Add(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
                        }
                    }
                    break;

                #endregion List User Workload Measure

                // Every other name returns null. That includes ListProcessPerformanceYearOnYear,
                // the three Detail methods, ListUserWorkload and ListUserWorkloadDetail, which all
                // have cases in AddInputProps.
                default:
                    return null;
            }

            return required;
        }
        #endregion Add Required Properties

        #region Add Input Properties
        /// <summary>
        /// Chooses, for one reporting method, which workflow properties callers may pass as inputs.
        /// It uses the same name-matching scheme as AddReqProps but with wider lists. Each list
        /// generally contains that method's required names plus optional filters such as Folder and
        /// DataLevel. It returns null for a method name without a case, and an empty collection
        /// when none of the supplied properties match.
        /// </summary>
        private InputProperties AddInputProps(WorkflowProperties wfProps, string method)
        {
            // Populated only inside a matching case; unrecognised method names skip it and return
            // null.
            var input = new InputProperties();

            // Matching on the method name is exact and case-sensitive; the property names inside
            // each case are matched ignoring case.
            switch (method)
            {
                #region List Process Performance Day On Day

                // Day on day accepts ProcSetID, Folder and DataLevel besides its required Year,
                // Month and Week. Six names can match, so at most six properties are added unless
                // wfProps repeats a name.
                case "ListProcessPerformanceDayOnDay":
                    foreach (WorkflowProperty prop in wfProps)
                    {
                        if (string.Equals(prop.Name, "ProcSetID", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Folder", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Year", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Month", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Week", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "DataLevel", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Properties are added in wfProps order, not in the order the names
                            // are listed in the condition.
                            input.Add(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
                        }
                    }
                    break;

                #endregion List Process Performance Day On Day

                #region List Process Performance Week On Week

                // Week on week lists Proc where the day-on-day and month-on-month cases list
                // ProcSetID, and it has no Week entry. Supplying only ProcSetID, Year and Month
                // therefore yields Year and Month.
                case "ListProcessPerformanceWeekOnWeek":
                    foreach (WorkflowProperty prop in wfProps)
                    {
                        if (string.Equals(prop.Name, "Proc", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Folder", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Year", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Month", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "DataLevel", StringComparison.InvariantCultureIgnoreCase))
                        {
                            input.Add(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
                        }
                    }
                    break;

                #endregion List Process Performance Week On Week

                #region List Process Performance Month On Month

                // Month on month accepts both ProcSetID and Proc, plus ProcessName, alongside
                // Folder, Year and DataLevel.
                case "ListProcessPerformanceMonthOnMonth":
                    foreach (WorkflowProperty prop in wfProps)
                    {
                        if (string.Equals(prop.Name, "ProcSetID", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Folder", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Year", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "DataLevel", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Proc", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "ProcessName", StringComparison.InvariantCultureIgnoreCase))
                        {
                            input.Add(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
                        }
                    }
                    break;

                #endregion List Process Performance Month On Month

                #region List Process Performance Year On Year

                // Year on year is filtered by StartDate, FinishDate, Status, Proc, ProcessName and
                // Folder instead of Year. It has no counterpart in AddReqProps, so its required
                // set is null.
                case "ListProcessPerformanceYearOnYear":
                    foreach (WorkflowProperty prop in wfProps)
                    {
                        if (string.Equals(prop.Name, "StartDate", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Folder", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "FinishDate", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Status", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Proc", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "ProcessName", StringComparison.InvariantCultureIgnoreCase))
                        {
                            input.Add(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
                        }
                    }
                    break;

                #endregion List Process Performance Year On Year

                #region List Process Performance Day On Day Activity

                // Activity day on day accepts ProcSetID, Folder and DataLevel on top of its
                // required Year, Month and Day.
                case "ListProcessPerformanceDayOnDayActivity":
                    foreach (WorkflowProperty prop in wfProps)
                    {
                        if (string.Equals(prop.Name, "ProcSetID", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Folder", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Year", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Month", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Day", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "DataLevel", StringComparison.InvariantCultureIgnoreCase))
                        {
                            input.Add(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
                        }
                    }
                    break;

                #endregion List Process Performance Day On Day Activity

                #region List Process Performance Week On Week Activity

                // Activity week on week accepts ProcSetID, Folder and DataLevel plus its required
                // Year, Month and Week.
                case "ListProcessPerformanceWeekOnWeekActivity":
                    foreach (WorkflowProperty prop in wfProps)
                    {
                        if (string.Equals(prop.Name, "ProcSetID", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Folder", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Year", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Month", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Week", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "DataLevel", StringComparison.InvariantCultureIgnoreCase))
                        {
                            input.Add(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
                        }
                    }
                    break;

                #endregion List Process Performance Week On Week Activity

                #region List Process Performance Month On Month Activity

                // Activity month on month accepts ProcSetID, Folder and DataLevel plus its
                // required Year and Month.
                case "ListProcessPerformanceMonthOnMonthActivity":
                    foreach (WorkflowProperty prop in wfProps)
                    {
                        if (string.Equals(prop.Name, "ProcSetID", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Folder", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Year", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Month", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "DataLevel", StringComparison.InvariantCultureIgnoreCase))
                        {
                            input.Add(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
                        }
                    }
                    break;

                #endregion List Process Performance Month On Month Activity

                #region List Process Performance Year On Year Activity

                // Activity year on year accepts ProcSetID, Folder and DataLevel plus its required
                // Year.
                case "ListProcessPerformanceYearOnYearActivity":
                    foreach (WorkflowProperty prop in wfProps)
                    {
                        if (string.Equals(prop.Name, "ProcSetID", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Folder", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Year", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "DataLevel", StringComparison.InvariantCultureIgnoreCase))
                        {
                            input.Add(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
                        }
                    }
                    break;

                #endregion List Process Performance Year On Year Activity

                #region List Process Performance Day On Day Detail

                // The Detail cases exist only in this filter, so AddReqProps returns null for
                // them. Day-on-day detail is filtered by ProcSetID, ActID, ActInstDestUser and
                // StartDate rather than by Year, Month or Day.
                case "ListProcessPerformanceDayOnDayDetail":
                    foreach (WorkflowProperty prop in wfProps)
                    {
                        if (string.Equals(prop.Name, "ProcSetID", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "ActID", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "ActInstDestUser", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "StartDate", StringComparison.InvariantCultureIgnoreCase))
                        {
                            input.Add(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
                        }
                    }
                    break;

                #endregion List Process Performance Day On Day Detail

                #region List Process Performance Week On Week Detail

                // Week-on-week detail accepts ProcSetID, ActID, Year, Month, Week and
                // ActInstDestUser.
                case "ListProcessPerformanceWeekOnWeekDetail":
                    foreach (WorkflowProperty prop in wfProps)
                    {
                        if (string.Equals(prop.Name, "ProcSetID", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "ActID", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Year", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Month", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Week", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "ActInstDestUser", StringComparison.InvariantCultureIgnoreCase))
                        {
                            input.Add(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
                        }
                    }
                    break;

                #endregion List Process Performance Week On Week Detail

                #region List Process Performance Month On Month Detail

                // Month-on-month detail uses Destination where the other detail cases use
                // ActInstDestUser, together with ProcSetID, ActID, Year and Month.
                case "ListProcessPerformanceMonthOnMonthDetail":
                    foreach (WorkflowProperty prop in wfProps)
                    {
                        if (string.Equals(prop.Name, "ProcSetID", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "ActID", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Year", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Month", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Destination", StringComparison.InvariantCultureIgnoreCase))
                        {
                            input.Add(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
                        }
                    }
                    break;

                #endregion List Process Performance Month On Month Detail

                #region List Process Performance Year On Year Detail

                // Year-on-year detail accepts both destination forms, ActInstDestID and
                // ActInstDestUser, plus Destination, ProcSetID, ActID and Year.
                case "ListProcessPerformanceYearOnYearDetail":
                    foreach (WorkflowProperty prop in wfProps)
                    {
                        if (string.Equals(prop.Name, "ProcSetID", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "ActID", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "ActInstDestID", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "ActInstDestUser", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Destination", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Year", StringComparison.InvariantCultureIgnoreCase))
                        {
                            input.Add(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
                        }
                    }
                    break;

                #endregion List Process Performance Year On Year Detail

                #region List User Workload

                // User workload accepts only Folder and has no required-property case.
                case "ListUserWorkload":
                    foreach (WorkflowProperty prop in wfProps)
                    {
                        if (string.Equals(prop.Name, "Folder", StringComparison.InvariantCultureIgnoreCase))
                        {
                            input.Add(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
                        }
                    }
                    break;

                #endregion List User Workload

                #region List User Workload Detail

                // User workload detail accepts only ActID and has no required-property case.
                case "ListUserWorkloadDetail":
                    foreach (WorkflowProperty prop in wfProps)
                    {
                        if (string.Equals(prop.Name, "ActID", StringComparison.InvariantCultureIgnoreCase))
                        {
                            input.Add(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
                        }
                    }
                    break;

                #endregion List User Workload Detail

                #region List User Workload Measure

                // ActInstID appears both here and in the required set for this method. Direction
                // is the only optional input.
                case "ListUserWorkloadMeasure":
                    foreach (WorkflowProperty prop in wfProps)
                    {
                        if (string.Equals(prop.Name, "ActInstID", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Direction", StringComparison.InvariantCultureIgnoreCase))
                        {
                            input.Add(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
                        }
                    }
                    break;

                #endregion List User Workload Measure

                #region List Worklist Statistics

                // Count and Folder are the optional extras beyond the three required names
                // Compare, GroupBy and Measure.
                case "ListWorklistStatistics":
                    foreach (WorkflowProperty prop in wfProps)
                    {
                        if (string.Equals(prop.Name, "Compare", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "GroupBy", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Measure", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Count", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Folder", StringComparison.InvariantCultureIgnoreCase))
                        {
                            input.Add(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
                        }
                    }
                    break;

                #endregion List Worklist Statistics

                #region List Worklist Statistics Items

                // Same four names as the required list for this method, so no input is optional.
                case "ListWorklistStatisticsItems":
                    foreach (WorkflowProperty prop in wfProps)
                    {
                        if (string.Equals(prop.Name, "Compare", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "GroupBy", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Param1", StringComparison.InvariantCultureIgnoreCase) ||
                            string.Equals(prop.Name, "Param2", StringComparison.InvariantCultureIgnoreCase))
                        {
                            input.Add(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
                        }
                    }
                    break;

                #endregion List Worklist Statistics Items

                // Any method name without a case, such as ListWorkflowStatus, gets null. The
                // status Describe methods below build their inputs by hand instead of calling this
                // filter.
                default:
                    return null;
            }

            return input;
        }
        #endregion Add Input Properties
        #endregion Inputs / Outputs

        #region DescribeWorklistStatistics

        /// <summary>
        /// Describes the WorklistStatistics service object. It registers a folder for it, creates
        /// one property per worklist-statistics workflow property, and adds one List method. That
        /// method's inputs and required properties come from the two filters above, both keyed by
        /// "ListWorklistStatistics".
        /// </summary>
        private ServiceObject DescribeWorklistStatistics(ServiceFolders serviceFolders, ReturnProperties returnProps)
        {
            // Both collections are replaced below by the filter results.
            var inputProps = new InputProperties();
            var requiredProps = new RequiredProperties();
            var serviceObject = new ServiceObject("WorklistStatistics");
            serviceObject.Type = "worklistStatistics";
            serviceObject.Active = true;

            // The folder is created and registered in serviceFolders before the object's metadata
            // and properties are filled in. Each call adds one more folder to the passed
            // collection.
            var serviceFolder = GetFolder("Worklist Statistics", "WorklistStatistics");
            serviceFolder.Add(serviceObject);
            serviceFolders.Create(serviceFolder);

            serviceObject.MetaData.DisplayName = "WorklistStatistics";
            serviceObject.MetaData.Description = "";

            // The property list comes from the worklist-statistics lookup, not the general
            // workflow one the status methods use.
            var wfProps = GetWorklistStatisticsProperties("WorklistStatistics");
            foreach (WorkflowProperty prop in wfProps)
            {
                // Every property from the list becomes a service-object property. The method's
                // inputs and required properties are only subsets of these.
                serviceObject.Properties.Create(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
            }

            // Outputs
            returnProps = new ReturnProperties();
            // Return properties are looked up by the same method name passed to the filters and to
            // GetMethod below.
            returnProps = GetReturnProps("ListWorklistStatistics");

            // The key must match a case label exactly, including letter case; a mismatch would
            // return null from both filters. Here it yields Compare, GroupBy, Measure, Count and
            // Folder as inputs, in wfProps order.
            inputProps = AddInputProps(wfProps, "ListWorklistStatistics");
            // Yields Compare, GroupBy and Measure as required, provided the property list contains
            // them.
            requiredProps = AddReqProps(wfProps, "ListWorklistStatistics");

            // The method is registered as a List method under the system name
            // "ListWorklistStatistics" and the display name "List Worklist Statistics".
            serviceObject.Methods.Create(GetMethod("List Worklist Statistics", "ListWorklistStatistics", MethodType.List, requiredProps, inputProps, returnProps));

            // The returned object has already been added to its folder, and that folder has been
            // created in serviceFolders.
            return serviceObject;
        }

        #endregion DescribeWorklistStatistics

        #region DescribeWorklistStatisticsItems

        /// <summary>
        /// Describes the WorklistStatisticsItems service object with the same steps as
        /// DescribeWorklistStatistics, keyed by "WorklistStatisticsItems" and
        /// "ListWorklistStatisticsItems".
        /// </summary>
        private ServiceObject DescribeWorklistStatisticsItems(ServiceFolders serviceFolders, ReturnProperties returnProps)
        {
            var inputProps = new InputProperties();
            var requiredProps = new RequiredProperties();
            var serviceObject = new ServiceObject("WorklistStatisticsItems");
            serviceObject.Type = "worklistStatisticsItems";
            serviceObject.Active = true;

            // Registers a separate folder for this object in the passed collection.
            var serviceFolder = GetFolder("Worklist Statistics Items", "WorklistStatisticsItems");
            serviceFolder.Add(serviceObject);
            serviceFolders.Create(serviceFolder);

            serviceObject.MetaData.DisplayName = "WorklistStatisticsItems";
            serviceObject.MetaData.Description = "";

            // Fetches the property list for the items variant from the same worklist-statistics
            // lookup.
            var wfProps = GetWorklistStatisticsProperties("WorklistStatisticsItems");
            foreach (WorkflowProperty prop in wfProps)
            {
                serviceObject.Properties.Create(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
            }

            // Outputs
            returnProps = new ReturnProperties();
            returnProps = GetReturnProps("ListWorklistStatisticsItems");

            // Gives Compare, GroupBy, Param1 and Param2 as inputs; the next call gives the same
            // four as required, so the method has no optional inputs.
            inputProps = AddInputProps(wfProps, "ListWorklistStatisticsItems");
            requiredProps = AddReqProps(wfProps, "ListWorklistStatisticsItems");

            // Registered as a List method with the system name "ListWorklistStatisticsItems".
            serviceObject.Methods.Create(GetMethod("List Worklist Statistics Items", "ListWorklistStatisticsItems", MethodType.List, requiredProps, inputProps, returnProps));

            return serviceObject;
        }

        #endregion DescribeWorklistStatisticsItems

        #region DescribeWorkflowStatus

        /// <summary>
        /// Describes the WorkflowStatus service object. Its properties come from the general
        /// workflow property lookup. Its single List method takes one hand-built GroupName input
        /// and no required properties, so the two filters above are not used.
        /// </summary>
        private ServiceObject DescribeWorkflowStatus(ServiceFolders serviceFolders, ReturnProperties returnProps)
        {
            var inputProps = new InputProperties();
            var requiredProps = new RequiredProperties();
            var serviceObject = new ServiceObject("WorkflowStatus");
            serviceObject.Type = "workflowStatus";
            serviceObject.Active = true;

            var serviceFolder = GetFolder("Workflow Status", "WorkflowStatus");
            serviceFolder.Add(serviceObject);
            serviceFolders.Create(serviceFolder);

            serviceObject.MetaData.DisplayName = "WorkflowStatus";
            serviceObject.MetaData.Description = "";

            // Keyed by "WorkflowStatus"; the three status variants below use this same key.
            var wfProps = GetWorkflowProperties("WorkflowStatus");
            foreach (WorkflowProperty prop in wfProps)
            {
                serviceObject.Properties.Create(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
            }

            // Outputs
            returnProps = new ReturnProperties();
            // Return properties are looked up under "ListWorkflowStatus", the same key the three
            // status variants below use.
            returnProps = GetReturnProps("ListWorkflowStatus");

            // Inputs
            inputProps.Add(new Property("GroupName", "System.String", SoType.Memo, new MetaData("GroupName", "GroupName")));
            // No required properties: null is passed to GetMethod instead of an empty collection,
            // which is the same value AddReqProps returns for an unknown method.
            requiredProps = null;

            // The only input is GroupName, a System.String property of SoType.Memo with display
            // name and description both "GroupName".
            serviceObject.Methods.Create(GetMethod("List Workflow Status", "ListWorkflowStatus", MethodType.List, requiredProps, inputProps, returnProps));

            return serviceObject;
        }

        #endregion DescribeWorkflowStatus

        #region DescribeWorkflowProcessStatus

        /// <summary>
        /// Describes the WorkflowProcessStatus service object. It uses the same property list,
        /// return properties and GroupName input as WorkflowStatus. Only the object name, type,
        /// folder, and method display and system names differ.
        /// </summary>
        private ServiceObject DescribeWorkflowProcessStatus(ServiceFolders serviceFolders, ReturnProperties returnProps)
        {
            var inputProps = new InputProperties();
            var requiredProps = new RequiredProperties();
            var serviceObject = new ServiceObject("WorkflowProcessStatus");
            serviceObject.Type = "workflowProcessStatus";
            serviceObject.Active = true;

            var serviceFolder = GetFolder("Workflow Process Status", "WorkflowProcessStatus");
            serviceFolder.Add(serviceObject);
            serviceFolders.Create(serviceFolder);

            serviceObject.MetaData.DisplayName = "WorkflowProcessStatus";
            serviceObject.MetaData.Description = "";

            // Uses the "WorkflowStatus" property key, so this object gets exactly the same
            // properties as WorkflowStatus.
            var wfProps = GetWorkflowProperties("WorkflowStatus");

            foreach (WorkflowProperty prop in wfProps)
            {
                serviceObject.Properties.Create(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
            }

            // Outputs
            returnProps = new ReturnProperties();
            // Return properties are looked up under "ListWorkflowStatus", while the method below
            // is registered as "ListWorkflowProcessStatus".
            returnProps = GetReturnProps("ListWorkflowStatus");

            // Inputs
            inputProps.Add(new Property("GroupName", "System.String", SoType.Memo, new MetaData("GroupName", "GroupName")));
            // No required properties; GroupName is the only, optional, input.
            requiredProps = null;

            // Registers the List method under the system name "ListWorkflowProcessStatus".
            serviceObject.Methods.Create(GetMethod("List Workflow Process Status", "ListWorkflowProcessStatus", MethodType.List, requiredProps, inputProps, returnProps));

            return serviceObject;
        }
        #endregion DescribeWorkflowProcessStatus

        #region DescribeWorkflowDestinationStatus

        /// <summary>
        /// Describes the WorkflowDestinationStatus service object. It follows the same pattern and
        /// uses the same shared WorkflowStatus properties and ListWorkflowStatus return properties
        /// as the other status objects.
        /// </summary>
        private ServiceObject DescribeWorkflowDestinationStatus(ServiceFolders serviceFolders, ReturnProperties returnProps)
        {
            var inputProps = new InputProperties();
            var requiredProps = new RequiredProperties();
            var serviceObject = new ServiceObject("WorkflowDestinationStatus");
            serviceObject.Type = "workflowDestinationStatus";
            serviceObject.Active = true;

            var serviceFolder = GetFolder("Workflow Destination Status", "WorkflowDestinationStatus");
            serviceFolder.Add(serviceObject);
            serviceFolders.Create(serviceFolder);

            serviceObject.MetaData.DisplayName = "WorkflowDestinationStatus";
            serviceObject.MetaData.Description = "";

            // Same "WorkflowStatus" property key as the other status objects.
            var wfProps = GetWorkflowProperties("WorkflowStatus");

            foreach (WorkflowProperty prop in wfProps)
            {
                serviceObject.Properties.Create(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
            }

            // Outputs
            returnProps = new ReturnProperties();
            // Shares the "ListWorkflowStatus" return-property key with the other status methods.
            returnProps = GetReturnProps("ListWorkflowStatus");

            // Inputs
            inputProps.Add(new Property("GroupName", "System.String", SoType.Memo, new MetaData("GroupName", "GroupName")));
            // No required properties; only GroupName is accepted.
            requiredProps = null;

            // Registers the List method under the system name "ListWorkflowDestinationStatus".
            serviceObject.Methods.Create(GetMethod("List Workflow Destination Status", "ListWorkflowDestinationStatus", MethodType.List, requiredProps, inputProps, returnProps));

            return serviceObject;
        }
        #endregion DescribeWorkflowDestinationStatus

        #region DescribeWorkflowActivityStatus

        /// <summary>
        /// Describes the WorkflowActivityStatus service object with the same shared status
        /// properties, return properties and GroupName input. It differs from the other status
        /// objects only by its names and its folder.
        /// </summary>
        private ServiceObject DescribeWorkflowActivityStatus(ServiceFolders serviceFolders, ReturnProperties returnProps)
        {
            var inputProps = new InputProperties();
            var requiredProps = new RequiredProperties();
            var serviceObject = new ServiceObject("WorkflowActivityStatus");
            serviceObject.Type = "workflowActivityStatus";
            serviceObject.Active = true;

            var serviceFolder = GetFolder("Workflow Activity Status", "WorkflowActivityStatus");
            serviceFolder.Add(serviceObject);
            serviceFolders.Create(serviceFolder);

            serviceObject.MetaData.DisplayName = "WorkflowActivityStatus";
            serviceObject.MetaData.Description = "";

            // Same "WorkflowStatus" property key, so all four status objects expose identical
            // properties.
            var wfProps = GetWorkflowProperties("WorkflowStatus");

            foreach (WorkflowProperty prop in wfProps)
            {
                serviceObject.Properties.Create(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
            }

            // Outputs
            returnProps = new ReturnProperties();
            // Shares the "ListWorkflowStatus" return-property key with the other three status
            // objects.
            returnProps = GetReturnProps("ListWorkflowStatus");

            // Inputs
            inputProps.Add(new Property("GroupName", "System.String", SoType.Memo, new MetaData("GroupName", "GroupName")));
            // No required properties; GroupName is the only input.
            requiredProps = null;

            // Registers the List method under the system name "ListWorkflowActivityStatus".
            serviceObject.Methods.Create(GetMethod("List Workflow Activity Status", "ListWorkflowActivityStatus", MethodType.List, requiredProps, inputProps, returnProps));

            return serviceObject;
        }
        #endregion DescribeWorkflowActivityStatus
    }
}
