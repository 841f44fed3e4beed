/*
 * Builds the schemas for twelve process performance service objects, one for each pairing of a
 * period (day, week, month or year on the same period) with a variant (plain, Activity or Detail).
 * Each builder creates a ServiceObject, puts it in a folder of its own, and registers that folder
 * in the ServiceFolders passed in. It then fills the object's properties from the set that
 * GetProcessPerformanceProperties returns for the variant's key, and attaches one List method.
 * That method's return, input and required lists come from helpers keyed on the method's system
 * name. The variants differ in their property-set key and in how required properties reach
 * GetMethod: the plain day, week and month objects and all Activity objects call AddReqProps,
 * every Detail object passes an empty RequiredProperties, and the plain year object passes null.
 * Each builder returns the object it built, and the caller decides what to do with it.
 */
using System;
using System.Collections.Generic;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using Method = SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method;
using ExceptionHelper = SourceCode.SmartObjects.Services.WorkflowReporting.Exceptions.ExceptionHelper;
using SourceCode.Data.SmartObjectClientServer;
using ServicePackage = SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServicePackage;
using ServiceInstance = SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceInstance;
using System.IO.Compression;
using System.IO;
using SourceCode.Workflow.Client;

namespace SourceCode.SmartObjects.Services.WorkflowReporting
{
    public sealed partial class WorkflowReportingService : ServiceAssemblyBase, SourceCode.Hosting.Server.Interfaces.IHostableType
    {
        #region Describe Schemas


        #region Process Performance Objects
        /// <summary>
        /// ProcessPerformanceDayOnDay Schema
        /// </summary>
        /// <param name="serviceFolders">Service folder</param>
        /// <param name="returnProps">Return properties</param>
        private ServiceObject DescribeProcessPerformanceDayOnDaySchema(ServiceFolders serviceFolders, ReturnProperties returnProps)
        {
            // Both collections start empty and are replaced further down by the results of
            // AddInputProps and AddReqProps, which are built from the property set loaded below.
            InputProperties inputProps = new InputProperties();
            RequiredProperties requiredProps = new RequiredProperties();

            // The constructor name and the Type string differ only in the case of the first
            // letter; every builder in this file follows that pattern, so keep the two in step
            // when adding a new object.
            ServiceObject processPerformanceDayOnDayServiceObject = new ServiceObject("ProcessPerformanceDayOnDay");
            processPerformanceDayOnDayServiceObject.Type = "processPerformanceDayOnDay";

            processPerformanceDayOnDayServiceObject.Active = true;

            // GetFolder gets a spaced display name and a system name equal to the object name, so
            // each report object sits in a folder of its own rather than sharing one.
            ServiceFolder processPerformanceDayOnDayServiceFolder = GetFolder("Process Performance Day on Day", "ProcessPerformanceDayOnDay");

            // The object is placed in the folder before any properties or methods are added to it,
            // and the folder is registered right after; the rest of the method only adds to the
            // object.
            processPerformanceDayOnDayServiceFolder.Add(processPerformanceDayOnDayServiceObject);

            // The folder is created in the caller's collection at this point, so a builder that
            // throws further down has already left its folder registered.
            serviceFolders.Create(processPerformanceDayOnDayServiceFolder);

            // ---- Main Object (Type: Object)
            processPerformanceDayOnDayServiceObject.MetaData.DisplayName = "ProcessPerformanceDayOnDay";
            processPerformanceDayOnDayServiceObject.MetaData.Description = "Process Performance DayOnDay";

            // The "ProcessPerformance" key selects the property set shared by all four plain
            // period objects; this one collection also feeds AddInputProps and AddReqProps, so
            // only properties listed here can become inputs or required inputs.
            WorkflowProperties props = GetProcessPerformanceProperties("ProcessPerformance");
            foreach (var prop in props)
            {
                // Each property keeps the display name, name, type and SO type from the set; the
                // third argument is always empty and the last is always "Workflow" for every
                // property in this file.
                processPerformanceDayOnDayServiceObject.Properties.Create(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
            }

            returnProps = new ReturnProperties();
            // Return properties are looked up by the method's system name through GetReturnProps,
            // separately from the property loop above, so which columns the list returns is
            // decided there, not by props.
            returnProps = GetReturnProps("ListProcessPerformanceDayOnDay");

            // AddInputProps chooses from props the properties that the day-on-day list method
            // accepts as inputs, using the same method key as the return lookup.
            inputProps = AddInputProps(props, "ListProcessPerformanceDayOnDay");

            // Required properties are drawn from the same props collection with the same key, so a
            // required property is taken from the object's own property set.
            requiredProps = AddReqProps(props, "ListProcessPerformanceDayOnDay");

            // The key "ListProcessPerformanceDayOnDay" is repeated in GetReturnProps,
            // AddInputProps, AddReqProps and as the GetMethod system name; keep all four
            // identical, or the method would be paired with lists built for a different key.
            processPerformanceDayOnDayServiceObject.Methods.Create(GetMethod("List Process Performance Day On Day", "ListProcessPerformanceDayOnDay", MethodType.List, requiredProps, inputProps, returnProps));

            return processPerformanceDayOnDayServiceObject;
        }

        /// <summary>
        /// ProcessPerformanceWeekOnWeek Schema
        /// </summary>
        /// <param name="serviceFolders">Service folder</param>
        /// <param name="returnProps">Return properties</param>
        private ServiceObject DescribeProcessPerformanceWeekOnWeekSchema(ServiceFolders serviceFolders, ReturnProperties returnProps)
        {
            // Same shape as the day-on-day builder; only the object name, the folder and the
            // method key change.
            InputProperties inputProps = new InputProperties();
            RequiredProperties requiredProps = new RequiredProperties();

            ServiceObject processPerformanceWeekOnWeekServiceObject = new ServiceObject("ProcessPerformanceWeekOnWeek");
            processPerformanceWeekOnWeekServiceObject.Type = "processPerformanceWeekOnWeek";

            processPerformanceWeekOnWeekServiceObject.Active = true;

            ServiceFolder processPerformanceWeekOnWeekServiceFolder = GetFolder("Process Performance Week on Week", "ProcessPerformanceWeekOnWeek");

            processPerformanceWeekOnWeekServiceFolder.Add(processPerformanceWeekOnWeekServiceObject);

            // As in every builder here, the folder is registered before the object has properties
            // or a method.
            serviceFolders.Create(processPerformanceWeekOnWeekServiceFolder);

            // ---- Main Object (Type: Object)
            processPerformanceWeekOnWeekServiceObject.MetaData.DisplayName = "ProcessPerformanceWeekOnWeek";
            processPerformanceWeekOnWeekServiceObject.MetaData.Description = "Process Performance WeekOnWeek";

            // Uses the same "ProcessPerformance" key as the day, month and year objects, so all
            // four plain objects expose identical properties and differ only in name and method
            // key.
            WorkflowProperties props = GetProcessPerformanceProperties("ProcessPerformance");
            foreach (var prop in props)
            {
                processPerformanceWeekOnWeekServiceObject.Properties.Create(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
            }

            returnProps = new ReturnProperties();
            // The week-on-week return list is resolved by its own key, so it can differ from the
            // day-on-day return list even though the property sets match.
            returnProps = GetReturnProps("ListProcessPerformanceWeekOnWeek");

            inputProps = AddInputProps(props, "ListProcessPerformanceWeekOnWeek");

            // Like day and month, the week object gets its required list from AddReqProps.
            requiredProps = AddReqProps(props, "ListProcessPerformanceWeekOnWeek");

            // The display name uses spaced words while the system name is the joined key that the
            // three helper calls above received.
            processPerformanceWeekOnWeekServiceObject.Methods.Create(GetMethod("List Process Performance Week On Week", "ListProcessPerformanceWeekOnWeek", MethodType.List, requiredProps, inputProps, returnProps));

            return processPerformanceWeekOnWeekServiceObject;
        }

        /// <summary>
        /// ProcessPerformanceMonthOnMonth Schema
        /// </summary>
        /// <param name="serviceFolders">Service folder</param>
        /// <param name="returnProps">Return properties</param>
        private ServiceObject DescribeProcessPerformanceMonthOnMonthSchema(ServiceFolders serviceFolders, ReturnProperties returnProps)
        {
            // Builds the month-on-month object with the same steps and the same property set as
            // the day and week objects.
            InputProperties inputProps = new InputProperties();
            RequiredProperties requiredProps = new RequiredProperties();

            ServiceObject processPerformanceMonthOnMonthServiceObject = new ServiceObject("ProcessPerformanceMonthOnMonth");
            processPerformanceMonthOnMonthServiceObject.Type = "processPerformanceMonthOnMonth";

            processPerformanceMonthOnMonthServiceObject.Active = true;

            // The folder display name spells the period with spaces ("Month on Month"), matching
            // the day and week folders but not the year folder.
            ServiceFolder processPerformanceMonthOnMonthServiceFolder = GetFolder("Process Performance Month on Month", "ProcessPerformanceMonthOnMonth");

            processPerformanceMonthOnMonthServiceFolder.Add(processPerformanceMonthOnMonthServiceObject);

            serviceFolders.Create(processPerformanceMonthOnMonthServiceFolder);

            // ---- Main Object (Type: Object)
            processPerformanceMonthOnMonthServiceObject.MetaData.DisplayName = "ProcessPerformanceMonthOnMonth";
            processPerformanceMonthOnMonthServiceObject.MetaData.Description = "Process Performance Month on Month";

            // Shares the plain "ProcessPerformance" property set, so a property added to that set
            // appears on all four plain period objects at once.
            WorkflowProperties props = GetProcessPerformanceProperties("ProcessPerformance");
            foreach (var prop in props)
            {
                processPerformanceMonthOnMonthServiceObject.Properties.Create(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
            }

            returnProps = new ReturnProperties();
            // Return properties are keyed on "ListProcessPerformanceMonthOnMonth", the same key
            // used for inputs, required properties and the method system name below.
            returnProps = GetReturnProps("ListProcessPerformanceMonthOnMonth");

            inputProps = AddInputProps(props, "ListProcessPerformanceMonthOnMonth");

            // Month is the last plain period object that obtains required properties from
            // AddReqProps; the year builder takes another route.
            requiredProps = AddReqProps(props, "ListProcessPerformanceMonthOnMonth");

            // Registers the single List method; no other method type is defined on these report
            // objects.
            processPerformanceMonthOnMonthServiceObject.Methods.Create(GetMethod("List Process Performance Month On Month", "ListProcessPerformanceMonthOnMonth", MethodType.List, requiredProps, inputProps, returnProps));

            return processPerformanceMonthOnMonthServiceObject;
        }

        /// <summary>
        /// ProcessPerformanceYearOnYear Schema
        /// </summary>
        /// <param name="serviceFolders">Service folder</param>
        /// <param name="returnProps">Return properties</param>
        private ServiceObject DescribeProcessPerformanceYearOnYearSchema(ServiceFolders serviceFolders, ReturnProperties returnProps)
        {
            // Only an input collection is declared here; this builder has no RequiredProperties
            // local because its method gets null in that slot.
            InputProperties inputProps = new InputProperties();

            ServiceObject processPerformanceYearOnYearServiceObject = new ServiceObject("ProcessPerformanceYearOnYear");
            processPerformanceYearOnYearServiceObject.Type = "processPerformanceYearOnYear";

            processPerformanceYearOnYearServiceObject.Active = true;

            // Folder display name is "Process Performance YearOnYear", written without the spaces
            // the day, week and month folders use.
            ServiceFolder processPerformanceYearOnYearServiceFolder = GetFolder("Process Performance YearOnYear", "ProcessPerformanceYearOnYear");

            processPerformanceYearOnYearServiceFolder.Add(processPerformanceYearOnYearServiceObject);

            serviceFolders.Create(processPerformanceYearOnYearServiceFolder);

            // ---- Main Object (Type: Object)
            processPerformanceYearOnYearServiceObject.MetaData.DisplayName = "ProcessPerformanceYearOnYear";
            processPerformanceYearOnYearServiceObject.MetaData.Description = "Process Performance YearOnYear";

            // Same "ProcessPerformance" property set as the other three plain objects.
            WorkflowProperties props = GetProcessPerformanceProperties("ProcessPerformance");
            foreach (var prop in props)
            {
                processPerformanceYearOnYearServiceObject.Properties.Create(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
            }

            returnProps = new ReturnProperties();
            // GetReturnProps is keyed on the year-on-year method name, like the other builders.
            returnProps = GetReturnProps("ListProcessPerformanceYearOnYear");

            // Inputs are chosen from props by key as elsewhere; no AddReqProps call follows for
            // this object.
            inputProps = AddInputProps(props, "ListProcessPerformanceYearOnYear");

            // Passes null as the required-properties argument instead of an AddReqProps result;
            // whatever GetMethod does with null decides which inputs, if any, this method
            // requires.
            processPerformanceYearOnYearServiceObject.Methods.Create(GetMethod("List Process Performance Year On Year", "ListProcessPerformanceYearOnYear", MethodType.List, null, inputProps, returnProps));

            return processPerformanceYearOnYearServiceObject;
        }

        #endregion

        #region Process Performance Activity Objects
        /// <summary>
        /// ProcessPerformanceDayOnDayActivity Schema
        /// </summary>
        /// <param name="serviceFolders">Service folder</param>
        /// <param name="returnProps">Return properties</param>
        private ServiceObject DescribeProcessPerformanceDayOnDayActivitySchema(ServiceFolders serviceFolders, ReturnProperties returnProps)
        {
            // The Activity builders follow the plain pattern but load a different property set and
            // use Activity-suffixed names and keys throughout.
            InputProperties inputProps = new InputProperties();
            RequiredProperties requiredProps = new RequiredProperties();

            ServiceObject processPerformanceDayOnDayActivityServiceObject = new ServiceObject("ProcessPerformanceDayOnDayActivity");
            processPerformanceDayOnDayActivityServiceObject.Type = "processPerformanceDayOnDayActivity";

            processPerformanceDayOnDayActivityServiceObject.Active = true;

            // Activity folders write the period as one word ("DayOnDay") followed by " Activity"
            // in the display name.
            ServiceFolder processPerformanceDayOnDayActivityServiceFolder = GetFolder("Process Performance DayOnDay Activity", "ProcessPerformanceDayOnDayActivity");

            processPerformanceDayOnDayActivityServiceFolder.Add(processPerformanceDayOnDayActivityServiceObject);

            serviceFolders.Create(processPerformanceDayOnDayActivityServiceFolder);

            // ---- Main Object (Type: Object)
            processPerformanceDayOnDayActivityServiceObject.MetaData.DisplayName = "ProcessPerformanceDayOnDayActivity";
            processPerformanceDayOnDayActivityServiceObject.MetaData.Description = "Process Performance DayOnDay Activity";

            // The "ProcessPerformanceActivity" key returns the property set shared by all four
            // Activity objects, which can differ from the plain set; inputs and required
            // properties are drawn from this set.
            WorkflowProperties props = GetProcessPerformanceProperties("ProcessPerformanceActivity");
            foreach (var prop in props)
            {
                processPerformanceDayOnDayActivityServiceObject.Properties.Create(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
            }

            returnProps = new ReturnProperties();
            // Return properties for the Activity list are keyed on
            // "ListProcessPerformanceDayOnDayActivity", separate from the plain day-on-day key.
            returnProps = GetReturnProps("ListProcessPerformanceDayOnDayActivity");

            inputProps = AddInputProps(props, "ListProcessPerformanceDayOnDayActivity");

            // Each Activity builder calls AddReqProps, so unlike the Detail objects their methods
            // get a required list derived from props.
            requiredProps = AddReqProps(props, "ListProcessPerformanceDayOnDayActivity");

            // The method key passed here has to match the three helper keys above for the lists to
            // line up with this method.
            processPerformanceDayOnDayActivityServiceObject.Methods.Create(GetMethod("List Process Performance Day On Day Activity", "ListProcessPerformanceDayOnDayActivity", MethodType.List, requiredProps, inputProps, returnProps));

            return processPerformanceDayOnDayActivityServiceObject;
        }

        /// <summary>
        /// ProcessPerformanceWeekOnWeekActivity Schema
        /// </summary>
        /// <param name="serviceFolders">Service folder</param>
        /// <param name="returnProps">Return properties</param>
        private ServiceObject DescribeProcessPerformanceWeekOnWeekActivitySchema(ServiceFolders serviceFolders, ReturnProperties returnProps)
        {
            // Week-on-week Activity object, built with the same steps as the day-on-day Activity
            // object.
            InputProperties inputProps = new InputProperties();
            RequiredProperties requiredProps = new RequiredProperties();

            ServiceObject processPerformanceWeekOnWeekActivityServiceObject = new ServiceObject("ProcessPerformanceWeekOnWeekActivity");
            processPerformanceWeekOnWeekActivityServiceObject.Type = "processPerformanceWeekOnWeekActivity";

            processPerformanceWeekOnWeekActivityServiceObject.Active = true;

            ServiceFolder processPerformanceWeekOnWeekActivityServiceFolder = GetFolder("Process Performance WeekOnWeek Activity", "ProcessPerformanceWeekOnWeekActivity");

            processPerformanceWeekOnWeekActivityServiceFolder.Add(processPerformanceWeekOnWeekActivityServiceObject);

            serviceFolders.Create(processPerformanceWeekOnWeekActivityServiceFolder);

            // ---- Main Object (Type: Object)
            processPerformanceWeekOnWeekActivityServiceObject.MetaData.DisplayName = "ProcessPerformanceWeekOnWeekActivity";
            processPerformanceWeekOnWeekActivityServiceObject.MetaData.Description = "Process Performance WeekOnWeek Activity";

            // Same Activity property set as the day, month and year Activity objects.
            WorkflowProperties props = GetProcessPerformanceProperties("ProcessPerformanceActivity");
            foreach (var prop in props)
            {
                processPerformanceWeekOnWeekActivityServiceObject.Properties.Create(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
            }

            returnProps = new ReturnProperties();
            // Return lookup keyed on the week Activity method name.
            returnProps = GetReturnProps("ListProcessPerformanceWeekOnWeekActivity");

            inputProps = AddInputProps(props, "ListProcessPerformanceWeekOnWeekActivity");

            // Required properties come from AddReqProps over the Activity property set.
            requiredProps = AddReqProps(props, "ListProcessPerformanceWeekOnWeekActivity");

            // Registers the list method under "ListProcessPerformanceWeekOnWeekActivity", the key
            // used by the three helper calls above.
            processPerformanceWeekOnWeekActivityServiceObject.Methods.Create(GetMethod("List Process Performance Week On Week Activity", "ListProcessPerformanceWeekOnWeekActivity", MethodType.List, requiredProps, inputProps, returnProps));

            return processPerformanceWeekOnWeekActivityServiceObject;
        }

        /// <summary>
        /// ProcessPerformanceMonthOnMonthActivity Schema
        /// </summary>
        /// <param name="serviceFolders">Service folder</param>
        /// <param name="returnProps">Return properties</param>
        private ServiceObject DescribeProcessPerformanceMonthOnMonthActivitySchema(ServiceFolders serviceFolders, ReturnProperties returnProps)
        {
            // Month-on-month Activity object; only names and keys differ from the other Activity
            // builders.
            InputProperties inputProps = new InputProperties();
            RequiredProperties requiredProps = new RequiredProperties();

            ServiceObject processPerformanceMonthOnMonthActivityServiceObject = new ServiceObject("ProcessPerformanceMonthOnMonthActivity");
            processPerformanceMonthOnMonthActivityServiceObject.Type = "processPerformanceMonthOnMonthActivity";

            processPerformanceMonthOnMonthActivityServiceObject.Active = true;

            ServiceFolder processPerformanceMonthOnMonthActivityServiceFolder = GetFolder("Process Performance MonthOnMonth Activity", "ProcessPerformanceMonthOnMonthActivity");

            processPerformanceMonthOnMonthActivityServiceFolder.Add(processPerformanceMonthOnMonthActivityServiceObject);

            serviceFolders.Create(processPerformanceMonthOnMonthActivityServiceFolder);

            // ---- Main Object (Type: Object)
            processPerformanceMonthOnMonthActivityServiceObject.MetaData.DisplayName = "ProcessPerformanceMonthOnMonthActivity";
            processPerformanceMonthOnMonthActivityServiceObject.MetaData.Description = "Process Performance MonthOnMonth Activity";

            // Loads the shared Activity property set; its order decides the order the properties
            // are created in the loop below.
            WorkflowProperties props = GetProcessPerformanceProperties("ProcessPerformanceActivity");
            foreach (var prop in props)
            {
                processPerformanceMonthOnMonthActivityServiceObject.Properties.Create(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
            }

            returnProps = new ReturnProperties();
            // Return lookup keyed on the month Activity method name.
            returnProps = GetReturnProps("ListProcessPerformanceMonthOnMonthActivity");

            inputProps = AddInputProps(props, "ListProcessPerformanceMonthOnMonthActivity");

            // Required list from AddReqProps, as for every Activity object.
            requiredProps = AddReqProps(props, "ListProcessPerformanceMonthOnMonthActivity");

            // The spaced display name and the joined system name refer to the same month Activity
            // list method.
            processPerformanceMonthOnMonthActivityServiceObject.Methods.Create(GetMethod("List Process Performance Month On Month Activity", "ListProcessPerformanceMonthOnMonthActivity", MethodType.List, requiredProps, inputProps, returnProps));

            return processPerformanceMonthOnMonthActivityServiceObject;
        }

        /// <summary>
        /// ProcessPerformanceYearOnYearActivity Schema
        /// </summary>
        /// <param name="serviceFolders">Service folder</param>
        /// <param name="returnProps">Return properties</param>
        private ServiceObject DescribeProcessPerformanceYearOnYearActivitySchema(ServiceFolders serviceFolders, ReturnProperties returnProps)
        {
            // Year-on-year Activity object; unlike the plain year builder it declares and fills a
            // required list.
            InputProperties inputProps = new InputProperties();
            RequiredProperties requiredProps = new RequiredProperties();

            ServiceObject processPerformanceYearOnYearActivityServiceObject = new ServiceObject("ProcessPerformanceYearOnYearActivity");
            processPerformanceYearOnYearActivityServiceObject.Type = "processPerformanceYearOnYearActivity";

            processPerformanceYearOnYearActivityServiceObject.Active = true;

            // Folder named with the same pattern as the other Activity folders.
            ServiceFolder processPerformanceYearOnYearActivityServiceFolder = GetFolder("Process Performance YearOnYear Activity", "ProcessPerformanceYearOnYearActivity");

            processPerformanceYearOnYearActivityServiceFolder.Add(processPerformanceYearOnYearActivityServiceObject);

            serviceFolders.Create(processPerformanceYearOnYearActivityServiceFolder);

            // ---- Main Object (Type: Object)
            processPerformanceYearOnYearActivityServiceObject.MetaData.DisplayName = "ProcessPerformanceYearOnYearActivity";
            processPerformanceYearOnYearActivityServiceObject.MetaData.Description = "Process Performance YearOnYear Activity";

            // Same Activity property set as the other three Activity builders.
            WorkflowProperties props = GetProcessPerformanceProperties("ProcessPerformanceActivity");
            foreach (var prop in props)
            {
                processPerformanceYearOnYearActivityServiceObject.Properties.Create(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
            }

            returnProps = new ReturnProperties();
            // Return lookup keyed on the year Activity method name.
            returnProps = GetReturnProps("ListProcessPerformanceYearOnYearActivity");

            inputProps = AddInputProps(props, "ListProcessPerformanceYearOnYearActivity");

            // Unlike the plain year object, the year Activity object gets its required properties
            // from AddReqProps rather than null.
            requiredProps = AddReqProps(props, "ListProcessPerformanceYearOnYearActivity");

            // Registers the single List method for the year Activity object.
            processPerformanceYearOnYearActivityServiceObject.Methods.Create(GetMethod("List Process Performance Year On Year Activity", "ListProcessPerformanceYearOnYearActivity", MethodType.List, requiredProps, inputProps, returnProps));

            return processPerformanceYearOnYearActivityServiceObject;
        }

        #endregion                        
        #region Process Instance Count Process Performance Detail objects

        /// <summary>
        /// ProcessPerformanceDayOnDayDetail Schema
        /// </summary>
        /// <param name="serviceFolders">Service folder</param>
        /// <param name="returnProps">Return properties</param>
        private ServiceObject DescribeProcessPerformanceDayOnDayDetailSchema(ServiceFolders serviceFolders, ReturnProperties returnProps)
        {
            InputProperties inputProps = new InputProperties();
            // This RequiredProperties is never filled: no AddReqProps call follows in the Detail
            // builders, so GetMethod receives it exactly as constructed here.
            RequiredProperties requiredProps = new RequiredProperties();

            ServiceObject processPerformanceDayOnDayDetailServiceObject = new ServiceObject("ProcessPerformanceDayOnDayDetail");
            processPerformanceDayOnDayDetailServiceObject.Type = "processPerformanceDayOnDayDetail";

            processPerformanceDayOnDayDetailServiceObject.Active = true;

            // Detail folders follow the Activity naming pattern, with " Detail" after the joined
            // period name.
            ServiceFolder processPerformanceDayOnDayDetailServiceFolder = GetFolder("Process Performance DayOnDay Detail", "ProcessPerformanceDayOnDayDetail");

            processPerformanceDayOnDayDetailServiceFolder.Add(processPerformanceDayOnDayDetailServiceObject);

            serviceFolders.Create(processPerformanceDayOnDayDetailServiceFolder);

            // ---- Main Object (Type: Object)
            processPerformanceDayOnDayDetailServiceObject.MetaData.DisplayName = "ProcessPerformanceDayOnDayDetail";
            processPerformanceDayOnDayDetailServiceObject.MetaData.Description = "Process Performance DayOnDay Detail";

            // The "ProcessPerformanceDetail" key selects the property set shared by all four
            // Detail objects.
            WorkflowProperties props = GetProcessPerformanceProperties("ProcessPerformanceDetail");
            foreach (var prop in props)
            {
                processPerformanceDayOnDayDetailServiceObject.Properties.Create(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
            }

            returnProps = new ReturnProperties();
            // Return properties for the Detail list are keyed on
            // "ListProcessPerformanceDayOnDayDetail".
            returnProps = GetReturnProps("ListProcessPerformanceDayOnDayDetail");

            // Inputs are drawn from the Detail property set; this is the only list derived from
            // props for Detail methods.
            inputProps = AddInputProps(props, "ListProcessPerformanceDayOnDayDetail");

            // Passes the empty requiredProps from the top of the method, not null, so this method
            // is built with a required list that has no entries.
            processPerformanceDayOnDayDetailServiceObject.Methods.Create(GetMethod("List Process Performance Day On Day Detail", "ListProcessPerformanceDayOnDayDetail", MethodType.List, requiredProps, inputProps, returnProps));

            return processPerformanceDayOnDayDetailServiceObject;
        }

        /// <summary>
        /// ProcessPerformanceWeekOnWeekDetail Schema
        /// </summary>
        /// <param name="serviceFolders">Service folder</param>
        /// <param name="returnProps">Return properties</param>
        private ServiceObject DescribeProcessPerformanceWeekOnWeekDetailSchema(ServiceFolders serviceFolders, ReturnProperties returnProps)
        {
            // Week-on-week Detail object; like every Detail builder it constructs a required list
            // but adds nothing to it.
            InputProperties inputProps = new InputProperties();
            RequiredProperties requiredProps = new RequiredProperties();

            ServiceObject processPerformanceWeekOnWeekDetailServiceObject = new ServiceObject("ProcessPerformanceWeekOnWeekDetail");
            processPerformanceWeekOnWeekDetailServiceObject.Type = "processPerformanceWeekOnWeekDetail";

            processPerformanceWeekOnWeekDetailServiceObject.Active = true;

            ServiceFolder processPerformanceWeekOnWeekDetailServiceFolder = GetFolder("Process Performance WeekOnWeek Detail", "ProcessPerformanceWeekOnWeekDetail");

            processPerformanceWeekOnWeekDetailServiceFolder.Add(processPerformanceWeekOnWeekDetailServiceObject);

            serviceFolders.Create(processPerformanceWeekOnWeekDetailServiceFolder);

            // ---- Main Object (Type: Object)
            processPerformanceWeekOnWeekDetailServiceObject.MetaData.DisplayName = "ProcessPerformanceWeekOnWeekDetail";
            processPerformanceWeekOnWeekDetailServiceObject.MetaData.Description = "Process Performance WeekOnWeek Detail";

            // Same Detail property set as the day, month and year Detail objects.
            WorkflowProperties props = GetProcessPerformanceProperties("ProcessPerformanceDetail");
            foreach (var prop in props)
            {
                processPerformanceWeekOnWeekDetailServiceObject.Properties.Create(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
            }

            returnProps = new ReturnProperties();
            // Return lookup keyed on the week Detail method name.
            returnProps = GetReturnProps("ListProcessPerformanceWeekOnWeekDetail");

            inputProps = AddInputProps(props, "ListProcessPerformanceWeekOnWeekDetail");

            // The empty required list goes to GetMethod together with the key-derived inputs and
            // returns.
            processPerformanceWeekOnWeekDetailServiceObject.Methods.Create(GetMethod("List Process Performance Week On Week Detail", "ListProcessPerformanceWeekOnWeekDetail", MethodType.List, requiredProps, inputProps, returnProps));

            return processPerformanceWeekOnWeekDetailServiceObject;
        }

        /// <summary>
        /// ProcessPerformanceMonthOnMonthDetail Schema
        /// </summary>
        /// <param name="serviceFolders">Service folder</param>
        /// <param name="returnProps">Return properties</param>
        private ServiceObject DescribeProcessPerformanceMonthOnMonthDetailSchema(ServiceFolders serviceFolders, ReturnProperties returnProps)
        {
            // Month-on-month Detail object, built with the same steps as the other Detail objects.
            InputProperties inputProps = new InputProperties();
            RequiredProperties requiredProps = new RequiredProperties();

            ServiceObject processPerformanceMonthOnMonthDetailServiceObject = new ServiceObject("ProcessPerformanceMonthOnMonthDetail");
            processPerformanceMonthOnMonthDetailServiceObject.Type = "processPerformanceMonthOnMonthDetail";

            processPerformanceMonthOnMonthDetailServiceObject.Active = true;

            ServiceFolder processPerformanceMonthOnMonthDetailServiceFolder = GetFolder("Process Performance MonthOnMonth Detail", "ProcessPerformanceMonthOnMonthDetail");

            processPerformanceMonthOnMonthDetailServiceFolder.Add(processPerformanceMonthOnMonthDetailServiceObject);

            serviceFolders.Create(processPerformanceMonthOnMonthDetailServiceFolder);

            // ---- Main Object (Type: Object)
            processPerformanceMonthOnMonthDetailServiceObject.MetaData.DisplayName = "ProcessPerformanceMonthOnMonthDetail";
            processPerformanceMonthOnMonthDetailServiceObject.MetaData.Description = "Process Performance MonthOnMonth Detail";

            // Loads the shared Detail property set.
            WorkflowProperties props = GetProcessPerformanceProperties("ProcessPerformanceDetail");
            foreach (var prop in props)
            {
                processPerformanceMonthOnMonthDetailServiceObject.Properties.Create(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
            }

            returnProps = new ReturnProperties();
            // Return lookup keyed on the month Detail method name.
            returnProps = GetReturnProps("ListProcessPerformanceMonthOnMonthDetail");

            inputProps = AddInputProps(props, "ListProcessPerformanceMonthOnMonthDetail");

            // As in the other Detail builders, requiredProps is still the empty collection created
            // at the start of the method.
            processPerformanceMonthOnMonthDetailServiceObject.Methods.Create(GetMethod("List Process Performance Month On Month Detail", "ListProcessPerformanceMonthOnMonthDetail", MethodType.List, requiredProps, inputProps, returnProps));

            return processPerformanceMonthOnMonthDetailServiceObject;
        }

        /// <summary>
        /// ProcessPerformanceYearOnYearDetail Schema
        /// </summary>
        /// <param name="serviceFolders">Service folder</param>
        /// <param name="returnProps">Return properties</param>
        private ServiceObject DescribeProcessPerformanceYearOnYearDetailSchema(ServiceFolders serviceFolders, ReturnProperties returnProps)
        {
            // Year-on-year Detail object; it differs from the plain year builder by passing an
            // empty collection, not null, for required properties.
            InputProperties inputProps = new InputProperties();
            RequiredProperties requiredProps = new RequiredProperties();

            ServiceObject processPerformanceYearOnYearDetailServiceObject = new ServiceObject("ProcessPerformanceYearOnYearDetail");
            processPerformanceYearOnYearDetailServiceObject.Type = "processPerformanceYearOnYearDetail";

            processPerformanceYearOnYearDetailServiceObject.Active = true;

            ServiceFolder processPerformanceYearOnYearDetailServiceFolder = GetFolder("Process Performance YearOnYear Detail", "ProcessPerformanceYearOnYearDetail");

            processPerformanceYearOnYearDetailServiceFolder.Add(processPerformanceYearOnYearDetailServiceObject);

            serviceFolders.Create(processPerformanceYearOnYearDetailServiceFolder);

            // ---- Main Object (Type: Object)
            processPerformanceYearOnYearDetailServiceObject.MetaData.DisplayName = "ProcessPerformanceYearOnYearDetail";
            processPerformanceYearOnYearDetailServiceObject.MetaData.Description = "Process Performance YearOnYear Detail";

            // Loads the shared Detail property set for the last of the four Detail objects.
            WorkflowProperties props = GetProcessPerformanceProperties("ProcessPerformanceDetail");
            foreach (var prop in props)
            {
                processPerformanceYearOnYearDetailServiceObject.Properties.Create(GetProperty(prop.DisplayName, prop.Name, "", prop.Type, prop.SOType, "Workflow"));
            }

            returnProps = new ReturnProperties();
            // Return lookup keyed on the year Detail method name.
            returnProps = GetReturnProps("ListProcessPerformanceYearOnYearDetail");

            inputProps = AddInputProps(props, "ListProcessPerformanceYearOnYearDetail");

            // Uses the same method key as the two helper calls above; the required argument is the
            // unfilled collection from the top.
            processPerformanceYearOnYearDetailServiceObject.Methods.Create(GetMethod("List Process Performance Year On Year Detail", "ListProcessPerformanceYearOnYearDetail", MethodType.List, requiredProps, inputProps, returnProps));

            return processPerformanceYearOnYearDetailServiceObject;
        }

        #endregion
        #endregion
    }
}
