/*
 * Exposes mailbox tasks as a SmartObject with seven methods, each run against either EWS or
 * Microsoft Graph depending on ServiceSettings.IsMSGraph. DescribeSchema declares the properties
 * and each method's inputs and returns. On the first Execute, InjectPropertyMap fills two property
 * maps, one for EWS items and one for Graph objects. The maps pair SmartObject property names with
 * item fields, convert Graph values, and supply the search filters used by List. Execute then
 * dispatches on ExecutingMethod to a handler that reads inputs from ExecutingServiceObject and
 * calls the matching client. For Create, List and Load, the handler also writes rows into the
 * table that base.Execute returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;
using SourceCode.SmartObjects.Services.Common;
using SourceCode.SmartObjects.Services.Common.Extensions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using ServiceObject = SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using Graph = Microsoft.Graph;
using TaskStatus = Microsoft.Exchange.WebServices.Data.TaskStatus;

namespace SourceCode.SmartObjects.Services.Exchange.ServiceObjects
{
    internal partial class TaskServiceObject : ExchangeServiceObject<TaskServiceObject.TaskMethod>
    {
        #region Method
        /// <summary>
        /// Each value is the key of a method registered in DescribeSchema and also a case in the
        /// Execute switch, so a new value needs both a CreateMethod call and a case. A value with
        /// no case matches nothing in the switch, and Execute returns only the table from
        /// base.Execute.
        /// </summary>
        internal enum TaskMethod
        {
            Create,
            Load,
            List,
            Delete,
            Update,
            Move,
            Complete,
        }
        #endregion

        #region Constructors
        public TaskServiceObject(ExchangeServiceSettings serviceSettings) : base(serviceSettings) { }
        #endregion

        #region Properties
        /// <summary>
        /// Static, so it is shared by every instance. It is set only as the last step of
        /// InjectPropertyMap, so an exception partway through leaves it false and the next Execute
        /// fills the maps again.
        /// </summary>
        private static bool _isMapPopulated = false;
        /// <summary>
        /// Each map key is this prefix followed by a property name; for example, the subject entry
        /// is stored under "Task" joined to Constants.ServiceProps.PropSubject.
        /// </summary>
        private const string MapperPrefix = "Task";
        #endregion

        /// <summary>
        /// Registers the task object with its full property list and then creates its methods;
        /// every name passed to AddInput or AddReturn below is one of the properties added here.
        /// OnBehalfOf comes from Constants.Parameters rather than ServiceProps, yet it is added the
        /// same way, which is what lets Create list it as an input.
        /// </summary>
        public override void DescribeSchema(ServiceInstance serviceInstance)
        {
            var so = SoFactory.CreateServiceObject(Constants.ServiceProps.ServiceObjectTask, Resources.CommonNameOf.ServiceObjectTask, true)
                .AddProperty(Constants.ServiceProps.PropId, Resources.CommonNameOf.PropId, SoType.Text)
                .AddProperty(Constants.ServiceProps.PropSubject, Resources.CommonNameOf.PropSubject, SoType.Memo)
                .AddProperty(Constants.ServiceProps.PropBody, Resources.CommonNameOf.PropBody, SoType.Memo)
                .AddProperty(Constants.ServiceProps.PropIsBodyHTML, Resources.CommonNameOf.PropIsBodyHTML, SoType.YesNo)
                .AddProperty(Constants.ServiceProps.PropStartDate, Resources.CommonNameOf.PropStartDate, SoType.DateTime)
                .AddProperty(Constants.ServiceProps.PropDueDate, Resources.CommonNameOf.PropDueDate, SoType.DateTime)
                .AddProperty(Constants.ServiceProps.PropTimeZone, Resources.CommonNameOf.PropTimeZone, SoType.Text)
                .AddProperty(Constants.ServiceProps.PropTimeZoneDisplayName, Resources.CommonNameOf.PropTimeZoneDisplayName, SoType.Text)
                .AddProperty(Constants.ServiceProps.PropCompletedDate, Resources.CommonNameOf.PropCompletedDate, SoType.DateTime)
                .AddProperty(Constants.ServiceProps.PropIsReminderSet, Resources.CommonNameOf.PropIsReminderSet, SoType.YesNo)
                .AddProperty(Constants.ServiceProps.PropReminderDate, Resources.CommonNameOf.PropReminderDate, SoType.DateTime)
                .AddProperty(Constants.ServiceProps.PropContacts, Resources.CommonNameOf.PropContacts, SoType.Memo)
                .AddProperty(Constants.ServiceProps.PropPreview, Resources.CommonNameOf.PropPreview, SoType.Memo)
                .AddProperty(Constants.ServiceProps.PropHasAttachments, Resources.CommonNameOf.PropHasAttachments, SoType.YesNo)
                .AddProperty(Constants.ServiceProps.PropSensitivity, Resources.CommonNameOf.PropSensitivity, SoType.Text)
                .AddProperty(Constants.ServiceProps.PropSensitivityDisplayName, Resources.CommonNameOf.PropSensitivityDisplayName, SoType.Text)
                .AddProperty(Constants.ServiceProps.PropTaskStatus, Resources.CommonNameOf.PropTaskStatus, SoType.Text)
                .AddProperty(Constants.ServiceProps.PropTaskStatusDisplayName, Resources.CommonNameOf.PropTaskStatusDisplayName, SoType.Text)
                .AddProperty(Constants.ServiceProps.PropPercentageComplete, Resources.CommonNameOf.PropPercentageComplete, SoType.Number)
                .AddProperty(Constants.ServiceProps.PropIsComplete, Resources.CommonNameOf.PropIsComplete, SoType.Text)
                .AddProperty(Constants.ServiceProps.PropTotalWorkMinutes, Resources.CommonNameOf.PropTotalWorkMinutes, SoType.Number)
                .AddProperty(Constants.ServiceProps.PropActualWorkMinutes, Resources.CommonNameOf.PropActualWorkMinutes, SoType.Number)
                .AddProperty(Constants.ServiceProps.PropMileage, Resources.CommonNameOf.PropMileage, SoType.Text)
                .AddProperty(Constants.ServiceProps.PropBilling, Resources.CommonNameOf.PropBilling, SoType.Text)
                .AddProperty(Constants.ServiceProps.PropCompanies, Resources.CommonNameOf.PropCompanies, SoType.Memo)
                .AddProperty(Constants.ServiceProps.PropParentFolderId, Resources.CommonNameOf.PropParentFolderId, SoType.Text)
                .AddProperty(Constants.Parameters.OnBehalfOf, Resources.CommonNameOf.PropOnBehalfOf, SoType.Text);

            so.MetaData.SetValue(Constants.Attributes.ExecutionType, typeof(TaskServiceObject).FullName);

            #region Methods
            // Complete is registered as an Update-type method and needs only the task id, which
            // CompleteTask reads with the required flag set.
            var method = SoFactory.CreateMethod(TaskMethod.Complete, Resources.CommonNameOf.MethodComplete, MethodType.Update);
            so.Methods.Create(method);
            method.AddInput(Constants.ServiceProps.PropId);

            // Subject is the only Create input added without the false flag, which matches
            // CreateTask reading Subject with the required flag. Create returns the new id through
            // the single row CreateTask adds.
            method = SoFactory.CreateMethod(TaskMethod.Create, Resources.CommonNameOf.MethodCreate, MethodType.Create);
            so.Methods.Create(method);
            method.AddInput(Constants.ServiceProps.PropParentFolderId, false)
                .AddInput(Constants.ServiceProps.PropSubject)
                .AddInput(Constants.ServiceProps.PropBody, false)
                .AddInput(Constants.ServiceProps.PropIsBodyHTML, false)
                .AddInput(Constants.ServiceProps.PropStartDate, false)
                .AddInput(Constants.ServiceProps.PropDueDate, false)
                .AddInput(Constants.ServiceProps.PropTimeZone, false)
                .AddInput(Constants.ServiceProps.PropReminderDate, false)
                .AddInput(Constants.ServiceProps.PropContacts, false)
                .AddInput(Constants.ServiceProps.PropSensitivity, false)
                .AddInput(Constants.ServiceProps.PropTaskStatus, false)
                .AddInput(Constants.ServiceProps.PropPercentageComplete, false)
                .AddInput(Constants.ServiceProps.PropTotalWorkMinutes, false)
                .AddInput(Constants.ServiceProps.PropActualWorkMinutes, false)
                .AddInput(Constants.ServiceProps.PropMileage, false)
                .AddInput(Constants.ServiceProps.PropBilling, false)
                .AddInput(Constants.ServiceProps.PropCompanies, false)
                .AddInput(Constants.Parameters.OnBehalfOf, false)
                .AddReturn(Constants.ServiceProps.PropId);

            method = SoFactory.CreateMethod(TaskMethod.Delete, Resources.CommonNameOf.MethodDelete, MethodType.Delete);
            so.Methods.Create(method);
            method.AddInput(Constants.ServiceProps.PropId);

            // Every List input is optional. ListTasks turns the supplied inputs into search
            // filters through the mapper, and ParentFolderId also chooses the folder to search.
            // Body, Contacts and Companies are not among List's returns, while Load returns all
            // three.
            method = SoFactory.CreateMethod(TaskMethod.List, Resources.CommonNameOf.MethodList, MethodType.List);
            so.Methods.Create(method);
            method.AddReturn(Constants.ServiceProps.PropId)
                .AddReturn(Constants.ServiceProps.PropSubject)
                .AddReturn(Constants.ServiceProps.PropPreview)
                .AddReturn(Constants.ServiceProps.PropStartDate)
                .AddReturn(Constants.ServiceProps.PropDueDate)
                .AddReturn(Constants.ServiceProps.PropCompletedDate)
                .AddReturn(Constants.ServiceProps.PropIsReminderSet)
                .AddReturn(Constants.ServiceProps.PropReminderDate)
                .AddReturn(Constants.ServiceProps.PropHasAttachments)
                .AddReturn(Constants.ServiceProps.PropSensitivity)
                .AddReturn(Constants.ServiceProps.PropSensitivityDisplayName)
                .AddReturn(Constants.ServiceProps.PropTaskStatus)
                .AddReturn(Constants.ServiceProps.PropTaskStatusDisplayName)
                .AddReturn(Constants.ServiceProps.PropPercentageComplete)
                .AddReturn(Constants.ServiceProps.PropIsComplete)
                .AddReturn(Constants.ServiceProps.PropTotalWorkMinutes)
                .AddReturn(Constants.ServiceProps.PropActualWorkMinutes)
                .AddReturn(Constants.ServiceProps.PropMileage)
                .AddReturn(Constants.ServiceProps.PropBilling)
                .AddInput(Constants.ServiceProps.PropParentFolderId, false)
                .AddInput(Constants.ServiceProps.PropSubject, false)
                .AddInput(Constants.ServiceProps.PropBody, false)
                .AddInput(Constants.ServiceProps.PropStartDate, false)
                .AddInput(Constants.ServiceProps.PropDueDate, false)
                .AddInput(Constants.ServiceProps.PropCompletedDate, false)
                .AddInput(Constants.ServiceProps.PropReminderDate, false)
                .AddInput(Constants.ServiceProps.PropHasAttachments, false)
                .AddInput(Constants.ServiceProps.PropSensitivity, false)
                .AddInput(Constants.ServiceProps.PropTaskStatus, false)
                .AddInput(Constants.ServiceProps.PropPercentageComplete, false)
                .AddInput(Constants.ServiceProps.PropIsComplete, false)
                .AddInput(Constants.ServiceProps.PropTotalWorkMinutes, false)
                .AddInput(Constants.ServiceProps.PropActualWorkMinutes, false)
                .AddInput(Constants.ServiceProps.PropMileage, false)
                .AddInput(Constants.ServiceProps.PropBilling, false);

            // Load's returns are List's returns plus Body, Contacts and Companies. In the Graph
            // path, Body and Preview come from the Content of a Graph ItemBody through the
            // converters in InjectPropertyMap.
            method = SoFactory.CreateMethod(TaskMethod.Load, Resources.CommonNameOf.MethodLoad, MethodType.Read);
            so.Methods.Create(method);
            method.AddInput(Constants.ServiceProps.PropId)
                .AddReturn(Constants.ServiceProps.PropId)
                .AddReturn(Constants.ServiceProps.PropSubject)
                .AddReturn(Constants.ServiceProps.PropBody)
                .AddReturn(Constants.ServiceProps.PropStartDate)
                .AddReturn(Constants.ServiceProps.PropDueDate)
                .AddReturn(Constants.ServiceProps.PropCompletedDate)
                .AddReturn(Constants.ServiceProps.PropIsReminderSet)
                .AddReturn(Constants.ServiceProps.PropReminderDate)
                .AddReturn(Constants.ServiceProps.PropContacts)
                .AddReturn(Constants.ServiceProps.PropPreview)
                .AddReturn(Constants.ServiceProps.PropHasAttachments)
                .AddReturn(Constants.ServiceProps.PropSensitivity)
                .AddReturn(Constants.ServiceProps.PropSensitivityDisplayName)
                .AddReturn(Constants.ServiceProps.PropTaskStatus)
                .AddReturn(Constants.ServiceProps.PropTaskStatusDisplayName)
                .AddReturn(Constants.ServiceProps.PropPercentageComplete)
                .AddReturn(Constants.ServiceProps.PropIsComplete)
                .AddReturn(Constants.ServiceProps.PropTotalWorkMinutes)
                .AddReturn(Constants.ServiceProps.PropActualWorkMinutes)
                .AddReturn(Constants.ServiceProps.PropMileage)
                .AddReturn(Constants.ServiceProps.PropBilling)
                .AddReturn(Constants.ServiceProps.PropCompanies);
                
            // Move, like Complete, is registered as MethodType.Update, and MoveTask reads both of
            // its inputs with the required flag.
            method = SoFactory.CreateMethod(TaskMethod.Move, Resources.CommonNameOf.MethodMove, MethodType.Update);
            so.Methods.Create(method);
            method.AddInput(Constants.ServiceProps.PropId)
                .AddInput(Constants.ServiceProps.PropParentFolderId);

            // Update is a Patch method: UpdateTask reads only Id as required, and every other
            // input is optional. Unlike Create, it accepts CompletedDate and has no ParentFolderId
            // or OnBehalfOf input.
            method = SoFactory.CreateMethod(TaskMethod.Update, Resources.CommonNameOf.MethodUpdate, MethodType.Patch);
            so.Methods.Create(method);
            method.AddInput(Constants.ServiceProps.PropId)
                .AddInput(Constants.ServiceProps.PropSubject, false)
                .AddInput(Constants.ServiceProps.PropBody, false)
                .AddInput(Constants.ServiceProps.PropIsBodyHTML, false)
                .AddInput(Constants.ServiceProps.PropStartDate, false)
                .AddInput(Constants.ServiceProps.PropDueDate, false)
                .AddInput(Constants.ServiceProps.PropTimeZone, false)
                .AddInput(Constants.ServiceProps.PropReminderDate, false)
                .AddInput(Constants.ServiceProps.PropCompletedDate, false)
                .AddInput(Constants.ServiceProps.PropContacts, false)
                .AddInput(Constants.ServiceProps.PropSensitivity, false)
                .AddInput(Constants.ServiceProps.PropTaskStatus, false)
                .AddInput(Constants.ServiceProps.PropPercentageComplete, false)
                .AddInput(Constants.ServiceProps.PropTotalWorkMinutes, false)
                .AddInput(Constants.ServiceProps.PropActualWorkMinutes, false)
                .AddInput(Constants.ServiceProps.PropMileage, false)
                .AddInput(Constants.ServiceProps.PropBilling, false)
                .AddInput(Constants.ServiceProps.PropCompanies, false);
            #endregion

            // The object is added to the service instance only after all of its methods have been
            // created on it.
            serviceInstance.ServiceObjects.Create(so);
        }

        /// <summary>
        /// Fills two maps keyed by the same prefixed names. The Exchange side pairs each key with
        /// an EWS schema definition and, for Sensitivity and TaskStatus, a function that builds a
        /// search filter from the input text. The Graph side reuses the same EWS definitions, but
        /// where a Graph object's shape differs from a plain value, it adds a converter typed to
        /// that Graph value. Execute calls this under the lock, guarded by _isMapPopulated.
        /// </summary>
        private void InjectPropertyMap()
        {
            #region Exchange
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropId, PropertyMapInfo.Create(ItemSchema.Id));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropSubject, PropertyMapInfo.Create(ItemSchema.Subject));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropBody, PropertyMapInfo.Create(ItemSchema.Body));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropStartDate, PropertyMapInfo.Create(TaskSchema.StartDate));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropDueDate, PropertyMapInfo.Create(TaskSchema.DueDate ));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropIsComplete, PropertyMapInfo.Create(TaskSchema.IsComplete));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropCompletedDate, PropertyMapInfo.Create(TaskSchema.CompleteDate));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropIsReminderSet, PropertyMapInfo.Create(ItemSchema.IsReminderSet));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropReminderDate, PropertyMapInfo.Create(ItemSchema.ReminderDueBy));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropPreview, PropertyMapInfo.Create(ItemSchema.Preview));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropHasAttachments, PropertyMapInfo.Create(ItemSchema.HasAttachments));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropMileage, PropertyMapInfo.Create(TaskSchema.Mileage));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropPercentageComplete, PropertyMapInfo.Create(TaskSchema.PercentComplete));
            // The input text is parsed case-insensitively into the EWS Sensitivity enum; for
            // example, "private" yields IsEqualTo(ItemSchema.Sensitivity, Private). Text that does
            // not parse yields null instead of a filter.
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropSensitivity, PropertyMapInfo.Create(ItemSchema.Sensitivity, f => EnumHelper<Sensitivity>.TryParse((string)f, true, out var value) ? 
                new Microsoft.Exchange.WebServices.Data.SearchFilter.IsEqualTo(ItemSchema.Sensitivity, value) : null));
            // The status text is parsed case-insensitively, and the match is compared by its
            // integer value; for example, "completed" yields IsEqualTo(TaskSchema.Status,
            // (int)TaskStatus.Completed). Text that does not parse still yields a filter,
            // comparing the status with -1, rather than the null the Sensitivity entry gives.
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropTaskStatus, PropertyMapInfo.Create(TaskSchema.Status, f => EnumHelper<TaskStatus>.TryParse((string)f, true, out var status) ? 
                new Microsoft.Exchange.WebServices.Data.SearchFilter.IsEqualTo(TaskSchema.Status, (int)status) :
                new Microsoft.Exchange.WebServices.Data.SearchFilter.IsEqualTo(TaskSchema.Status, -1)));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropTotalWorkMinutes, PropertyMapInfo.Create(TaskSchema.TotalWork));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropActualWorkMinutes, PropertyMapInfo.Create(TaskSchema.ActualWork));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropBilling, PropertyMapInfo.Create(TaskSchema.BillingInformation));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropCompanies, PropertyMapInfo.Create(TaskSchema.Companies));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropContacts, PropertyMapInfo.Create(TaskSchema.Contacts));
            _mapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropParentFolderId, PropertyMapInfo.Create(ItemSchema.ParentFolderId));
            #endregion

            #region Microsoft Graph
            // The generic Create overloads below pair a definition with a function over the Graph
            // value's type. For example, the Body entry takes a Graph ItemBody and yields its
            // Content, or null when the body is null.
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropId, PropertyMapInfo.Create(ItemSchema.Id));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropSubject, PropertyMapInfo.Create(ItemSchema.Subject));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropBody, PropertyMapInfo.Create<Graph.ItemBody>(ItemSchema.Body, body => body?.Content));
            // The start date is read from the additional-data dictionary through GetStartDate. The
            // due and completed dates arrive directly as DateTimeTimeZone values and go straight
            // to GetLocalDTFromDTTZ.
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropStartDate, PropertyMapInfo.Create<Dictionary<string, object>>(TaskSchema.StartDate, GetStartDate));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropDueDate, PropertyMapInfo.Create<Graph.DateTimeTimeZone>(TaskSchema.DueDate, GetLocalDTFromDTTZ));
            // Derived from the task status rather than read from a field. The result is true only
            // when the status has a value equal to Completed, so a null status gives false.
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropIsComplete, PropertyMapInfo.Create<Graph.TaskStatus?>(TaskSchema.IsComplete, ts => ts.HasValue && ts.Value == Graph.TaskStatus.Completed));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropCompletedDate, PropertyMapInfo.Create<Graph.DateTimeTimeZone>(TaskSchema.CompleteDate, GetLocalDTFromDTTZ));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropIsReminderSet, PropertyMapInfo.Create(ItemSchema.IsReminderSet));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropReminderDate, PropertyMapInfo.Create<Graph.DateTimeTimeZone>(ItemSchema.ReminderDueBy, GetLocalDTFromDTTZ));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropPreview, PropertyMapInfo.Create<Graph.ItemBody>(ItemSchema.Preview, body => body?.Content));
            // Also read from additional data, through GetHasAttachments, which gives false when
            // the key is absent.
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropHasAttachments, PropertyMapInfo.Create<Dictionary<string, object>>(ItemSchema.HasAttachments, GetHasAttachments));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropMileage, PropertyMapInfo.Create(TaskSchema.Mileage));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropPercentageComplete, PropertyMapInfo.Create(TaskSchema.PercentComplete));
            // Sensitivity and TaskStatus carry no filter function on this side. ListTasks builds
            // its input filters from _mapper even in the Graph path, so the Exchange filter
            // functions above are the ones applied there.
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropSensitivity, PropertyMapInfo.Create(ItemSchema.Sensitivity));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropTaskStatus, PropertyMapInfo.Create(TaskSchema.Status));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropTotalWorkMinutes, PropertyMapInfo.Create(TaskSchema.TotalWork));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropActualWorkMinutes, PropertyMapInfo.Create(TaskSchema.ActualWork));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropBilling, PropertyMapInfo.Create(TaskSchema.BillingInformation));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropCompanies, PropertyMapInfo.Create(TaskSchema.Companies));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropContacts, PropertyMapInfo.Create(TaskSchema.Contacts));
            _mgmapper.PropertyMap.Add(MapperPrefix + Constants.ServiceProps.PropParentFolderId, PropertyMapInfo.Create(ItemSchema.ParentFolderId));
            #endregion

            _isMapPopulated = true;
        }
        /// <summary>
        /// Turns a Graph date paired with a zone id into a DateTime in this machine's local zone.
        /// TimeZone must be an id known to this machine, or FindSystemTimeZoneById throws and the
        /// conversion fails.
        /// </summary>
        private static object GetLocalDTFromDTTZ(Graph.DateTimeTimeZone dateTZ)
        {
            // get time zone info based on the Windows time zone id
            var timeZone = TimeZoneInfo.FindSystemTimeZoneById(dateTZ.TimeZone);
            // Only the wall-clock reading is used: dto.DateTime drops any offset the string
            // carried, so the reading is always interpreted in dateTZ.TimeZone.
            var dto = DateTimeOffset.Parse(dateTZ.DateTime);
            // find the offset+datetime for these timezones at that point in time
            var utcOffset = timeZone.GetUtcOffset(dto.DateTime);
            // For example, a reading of 09:00 in a zone whose offset is +02:00 at that moment
            // becomes 09:00+02:00, which is 07:00 UTC. LocalDateTime then shifts that instant into
            // the server's zone, so it gives 07:00 on a server set to UTC.
            var workingEnd = new DateTimeOffset(dto.DateTime, utcOffset);
            //Get Local DT
            return workingEnd.LocalDateTime;
        }
        /// <summary>
        /// Returns the stored "hasAttachments" value unchanged, in whatever type deserialization
        /// produced, and false when the key is missing.
        /// </summary>
        private static object GetHasAttachments(Dictionary<string, object> additionalData)
        {
            if (additionalData.TryGetValue("hasAttachments", out var ha))
                return ha;

            return false;
        }

        /// <summary>
        /// Graph returns the start date only in the additional data, as a date and time zone. A
        /// task without one has no start date.
        /// </summary>
        private static object GetStartDate(Dictionary<string, object> additionalData)
        {
            // The start date is stored as a JSON object, so it is turned into a DateTimeTimeZone
            // and then into local time. A key whose value is present but is not a JObject also
            // gives null.
            if (additionalData.TryGetValue("startDateTime", out var start) && start is Newtonsoft.Json.Linq.JObject dateTZ)
                return GetLocalDTFromDTTZ(dateTZ.ToObject<Graph.DateTimeTimeZone>());

            return null;
        }

        #region Methods
        /// <summary>
        /// base.Execute runs first, and the table it returns is both what the handlers fill and
        /// what this method returns. Create, List and Load add rows to it, while the other handlers
        /// leave it as base produced it.
        /// </summary>
        public override System.Data.DataTable Execute(ServiceObject serviceObject)
        {
            var resultTable = base.Execute(serviceObject);
            // Double-checked: the outer test skips the lock once the maps are filled. The inner
            // test stops a thread that waited on the lock from running InjectPropertyMap again
            // after another thread has already filled the maps.
            if (!_isMapPopulated)
            {
                lock (_lock)
                {
                    if (!_isMapPopulated)
                    {
                        InjectPropertyMap();
                    }
                }
            }

            // Execute Methods
            switch (ExecutingMethod)
            {
                case TaskMethod.Complete:
                    CompleteTask();
                    break;
                case TaskMethod.Create:
                    CreateTask(resultTable);
                    break;
                case TaskMethod.Delete:
                    DeleteTask();
                    break;
                case TaskMethod.List:
                    ListTasks(resultTable);
                    break;
                case TaskMethod.Load:
                    LoadTask(resultTable);
                    break;
                case TaskMethod.Move:
                    MoveTask();
                    break;
                case TaskMethod.Update:
                    UpdateTask();
                    break;
            }

            return resultTable;
        }

        private void CompleteTask()
        {
            // The id is read with the required flag. As in every handler here, the choice between
            // Graph and EWS is made per call from ServiceSettings.IsMSGraph.
            var id = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropId, true);

            if (ServiceSettings.IsMSGraph)
            {
                MSGraphClient.CompleteTask(id);
            }
            else
            {
                ExchangeClient.CompleteTask(id);
            }
        }
        /// <summary>
        /// Reads every Create input and passes them, in one fixed order, to whichever client is
        /// active. Both calls share the same argument list, so adding an input means changing both
        /// calls.
        /// </summary>
        private void CreateTask(DataTable resultTable)
        {
            var subject = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropSubject, true);
            var isBodyHTML = ExecutingServiceObject.GetBool(Constants.ServiceProps.PropIsBodyHTML);
            var body = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropBody);
            var reminderDate = ExecutingServiceObject.GetDateTime(Constants.ServiceProps.PropReminderDate);
            var startDate = ExecutingServiceObject.GetDateTime(Constants.ServiceProps.PropStartDate);
            var dueDate = ExecutingServiceObject.GetDateTime(Constants.ServiceProps.PropDueDate);
            var timezone = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropTimeZone);
            var sensitivity = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropSensitivity);
            var taskStatus = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropTaskStatus);
            var percentageComplete = ExecutingServiceObject.GetNullable<double>(Constants.ServiceProps.PropPercentageComplete);
            var contacts = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropContacts);
            var companies = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropCompanies);
            var totalWorkMinutes = ExecutingServiceObject.GetInt32(Constants.ServiceProps.PropTotalWorkMinutes);
            var actualWorkMinutes = ExecutingServiceObject.GetInt32(Constants.ServiceProps.PropActualWorkMinutes);
            var mileage = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropMileage);
            var billing = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropBilling);
            var parentFolderId = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropParentFolderId);
            var onBehalfOf = ExecutingServiceObject.GetValue<string>(Constants.Parameters.OnBehalfOf);
            string taskId;
            if (ServiceSettings.IsMSGraph)
            {
                taskId = MSGraphClient.CreateTask(subject, isBodyHTML, body, reminderDate, startDate, dueDate, timezone, sensitivity, taskStatus, percentageComplete, 
                    contacts, companies, totalWorkMinutes, actualWorkMinutes, mileage, billing, parentFolderId, onBehalfOf);
            }
            else
            {
                taskId = ExchangeClient.CreateTask(subject, isBodyHTML, body, reminderDate, startDate, dueDate, timezone, sensitivity, taskStatus, percentageComplete, 
                    contacts, companies, totalWorkMinutes, actualWorkMinutes, mileage, billing, parentFolderId, onBehalfOf);
            }

            // The result row holds only the new id, which matches the single return declared for
            // Create.
            var row = resultTable.NewRow();
            row.SetValue(Constants.ServiceProps.PropId, taskId);
            resultTable.Rows.Add(row);
        }
        private void DeleteTask()
        {
            var id = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropId, true);

            if (ServiceSettings.IsMSGraph)
            {
                MSGraphClient.DeleteTask(id);
            }
            else
            {
                ExchangeClient.DeleteTask(id);
            }
        }
        /// <summary>
        /// Methods[0] is used as the running method in this handler and in LoadTask, both for
        /// choosing return properties and for reading input filters.
        /// </summary>
        private void ListTasks(DataTable resultTable)
        {
            // The page size sets how many items EWS returns for the call, and the property set
            // limits the loaded fields to those the mapper links to the method's returns. This
            // view is used only in the Exchange branch.
            var view = new ItemView(ServiceSettings.PageSize) 
            { 
                PropertySet = new PropertySet(_mapper.GetReturnPropertyDefinitions(ExecutingServiceObject.Methods[0]))
            };
            var folderId = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropParentFolderId);
            // In both branches, filters come from _mapper and are combined with And, so an item
            // must satisfy every supplied input.
            var inputFilters = _mapper.GetInputFilters(ExecutingServiceObject.Methods[0]);
            var filter = new SearchFilter.SearchFilterCollection(LogicalOperator.And);

            if (ServiceSettings.IsMSGraph)
            {
                // Keeps only equality filters and drops the one on ParentFolderId, because the
                // folder is passed to GetTasks as its own argument. For example, with Subject and
                // ParentFolderId supplied, only the Subject test goes into the collection, and the
                // folder id becomes the first argument.
                if (inputFilters != null && inputFilters.Any())
                    foreach (var i in inputFilters)
                        if (i is Microsoft.Exchange.WebServices.Data.SearchFilter.IsEqualTo ieq && (ieq.PropertyDefinition as PropertyDefinition).Name != "ParentFolderId")
                            filter.Add(i);

                var osItems = MSGraphClient.GetTasks(folderId, filter);

                // Graph items are bound through _mgmapper, so the Graph converters from
                // InjectPropertyMap shape each returned value.
                _mgmapper.BindObjectsToReturns(resultTable, ExecutingServiceObject.Methods[0], osItems, true);
            }
            else
            {
                // Every filter the mapper produced is added here, with no exclusion by type or
                // property.
                if (inputFilters != null && inputFilters.Any())
                    foreach (var i in inputFilters)
                        filter.Add(i);

                // A blank or whitespace folder id uses the overload with no folder argument; any
                // other value searches that folder.
                var osItems = string.IsNullOrWhiteSpace(folderId) ?
                    ExchangeClient.GetTasks(filter, view) :
                    ExchangeClient.GetTasks(folderId, filter, view);

                _mapper.BindObjectsToReturns(resultTable, ExecutingServiceObject.Methods[0], osItems);
            }
        }
        /// <summary>
        /// Unlike Complete, Delete, Move and Update, this handler reads the id without the required
        /// flag.
        /// </summary>
        private void LoadTask(DataTable resultTable)
        {
            var id = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropId);

            if (ServiceSettings.IsMSGraph)
            {
                // The single Graph task is bound through _mgmapper, so Graph values such as the
                // start date pass through their converters first.
                var os = MSGraphClient.GetTask(id);

                _mgmapper.BindObjectToReturns(resultTable, ExecutingServiceObject.Methods[0], os, true);
            }
            else
            {
                var os = ExchangeClient.GetTask(id);

                _mapper.BindObjectToReturns(resultTable, ExecutingServiceObject.Methods[0], os);
            }
        }
        /// <summary>
        /// Both the task id and the destination folder id are read with the required flag before
        /// either client is called.
        /// </summary>
        private void MoveTask()
        {
            var id = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropId, true);
            var parentFolderId = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropParentFolderId, true);

            if (ServiceSettings.IsMSGraph)
            {
                MSGraphClient.MoveTask(id, parentFolderId);
            }
            else
            {
                ExchangeClient.MoveTask(id, parentFolderId);
            }
        }
        /// <summary>
        /// Only Id is required. Every other input is read and passed even when it was not supplied,
        /// leaving the client to decide what an absent value means for the existing task.
        /// </summary>
        private void UpdateTask()
        {
            var id = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropId, true);
            var subject = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropSubject);
            var isBodyHTML = ExecutingServiceObject.GetBool(Constants.ServiceProps.PropIsBodyHTML);
            var body = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropBody);
            var reminderDate = ExecutingServiceObject.GetDateTime(Constants.ServiceProps.PropReminderDate);
            var startDate = ExecutingServiceObject.GetDateTime(Constants.ServiceProps.PropStartDate);
            var dueDate = ExecutingServiceObject.GetDateTime(Constants.ServiceProps.PropDueDate);
            var timezone = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropTimeZone);
            var sensitivity = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropSensitivity);
            var taskStatus = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropTaskStatus);
            var percentageComplete = ExecutingServiceObject.GetNullable<double>(Constants.ServiceProps.PropPercentageComplete);
            var completedDate = ExecutingServiceObject.GetDateTime(Constants.ServiceProps.PropCompletedDate);
            var contacts = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropContacts);
            var companies = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropCompanies);
            var totalWorkMinutes = ExecutingServiceObject.GetInt32(Constants.ServiceProps.PropTotalWorkMinutes);
            var actualWorkMinutes = ExecutingServiceObject.GetInt32(Constants.ServiceProps.PropActualWorkMinutes);
            var mileage = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropMileage);
            var billing = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropBilling);

            if (ServiceSettings.IsMSGraph)
            {
                // Both clients take the same argument list, including completedDate, which Create
                // does not pass; adding an input means changing both calls.
                MSGraphClient.UpdateTask(id, subject, isBodyHTML, body, reminderDate, startDate, dueDate, timezone, sensitivity, taskStatus, percentageComplete, completedDate,
                    contacts, companies, totalWorkMinutes, actualWorkMinutes, mileage, billing);
            }
            else
            {
                ExchangeClient.UpdateTask(id, subject, isBodyHTML, body, reminderDate, startDate, dueDate, timezone, sensitivity, taskStatus, percentageComplete, completedDate,
                    contacts, companies, totalWorkMinutes, actualWorkMinutes, mileage, billing);
            }
        }
        #endregion
    }
}
