/*
 * Exposes the comments on a workflow process instance as a service object with AddComment and
 * GetList methods, working through the workflow client Connection. DescribeSchema registers the
 * object's properties and method signatures. At run time, Execute parses the method name, records
 * the caller's FQN and dispatches to a handler. Each handler reads input values from the broker's
 * service object and replaces the "scnull" marker with null or a default. It then calls AddComment
 * or GetWorkflowCommentList and sets a seven-column DataTable as the broker's result table. Those
 * two methods open a new connection on every call and impersonate the recorded FQN when it differs
 * from the connection's own user.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.Workflow.Client;
using WF = SourceCode.Workflow.Client;

namespace SourceCode.SmartObjects.Services.Workflow
{
    public class WorkflowComments : IWorkflowCommentMethods
    {
        #region WorkflowComment

        /// <summary>
        /// Member names are used as method names in two places: Execute parses incoming names
        /// against them, and DescribeSchema registers methods with them.
        /// </summary>
        internal enum WorkflowCommentServiceObjectMethods
        {
            AddComment,
            GetList,
            Reply
        }

        public const string Name = "WorkflowComment";

        /// <summary>
        /// These strings are the service object property names; CreateWorkflowCommentReturnTable
        /// and WorkflowCommentReturnProperties repeat the same literals as column names.
        /// </summary>
        private static class PropertyNames
        {
            public const string Id = "ID";

            public const string FQN = "CreatedByFQN";

            public const string CreatedBy = "CreatedBy";

            public const string Comment = "Comment";

            public const string CreatedDate = "CreatedDate";

            public const string ProcInstId = "ProcessInstanceID";

            public const string ParentId = "ParentID";
        }

        #endregion

        private ConnectionSetup _connectionSetup;

        /// <summary>
        /// Shared between calls: Execute sets this field, and AddComment and GetWorkflowCommentList
        /// read it. Until Execute runs it holds an empty string.
        /// </summary>
        private string _impersonatedUserFQN = string.Empty;

        public WorkflowComments(ConnectionSetup connectionSetup)
        {
            _connectionSetup = connectionSetup;
        }

        #region Implementation of IWorkflowCommentMethods

        /// <summary>
        /// Adds a comment
        /// </summary>
        public IWorkflowComment AddComment(int piid, string message)
        {
            IWorkflowComment comment;

            // Process instance IDs of zero or less, such as 0 or -5, are rejected before any
            // connection is opened.
            if (piid <= 0)
            {
                throw new Exception(string.Format(Resources.exInvalidProcInstId, piid));
            }

            if (string.IsNullOrEmpty(_connectionSetup.ConnectionString))
            {
                throw new Exception("workflowServer connectionstring not set.");
            }

            using (var connection = new Connection())
            {
                connection.Open(_connectionSetup);

                // The comparison ignores case, so impersonation happens only when the connection's
                // user is a different account from the recorded caller.
                if (!connection.User.FQN.Equals(_impersonatedUserFQN, StringComparison.CurrentCultureIgnoreCase))
                {
                    connection.ImpersonateUser(_impersonatedUserFQN);
                }

                comment = connection.AddComment(piid, message);

                // If AddComment throws, RevertUser is not reached, but the using block still
                // disposes the connection.
                connection.RevertUser();
            }

            return comment;
        }

        public IEnumerable<IWorkflowComment> GetWorkflowCommentList(int piid,
                                                    int id, string fqn, string createdBy,
                                                    string comment, DateTime createdDate)
        {
            if (piid <= 0)
            {
                throw new Exception(string.Format(Resources.exInvalidProcInstId, piid));
            }

            if (string.IsNullOrEmpty(_connectionSetup.ConnectionString))
            {
                throw new Exception("workflowServer connectionstring not set.");
            }

            using (var connection = new Connection())
            {
                connection.Open(_connectionSetup);

                if (!connection.User.FQN.Equals(_impersonatedUserFQN, StringComparison.CurrentCultureIgnoreCase))
                {
                    connection.ImpersonateUser(_impersonatedUserFQN);
                }

                // GetComments runs immediately, but Where is deferred: the filter runs only when
                // the caller enumerates, which is after the connection has been disposed. An id of
                // 0, a null or empty string, or DateTime.MinValue switches that filter off. Dates
                // are matched to the whole second, so a filter of 10:00:05.000 matches a comment
                // created at 10:00:05.700.
                return connection.GetComments(piid).Where(
                    x =>
                    ((id == 0 || x.Id == id) &&
                     (string.IsNullOrEmpty(fqn) || x.FQN == fqn) &&
                     (string.IsNullOrEmpty(comment) || x.Message == comment) &&
                     (createdDate == DateTime.MinValue || HelperFunctions.CompareDateTimeToNearestSecond(x.CreatedDate, createdDate)) &&
                     (string.IsNullOrEmpty(createdBy) || x.CreatedBy == createdBy)));
            }
        }

        public IWorkflowComment ReplyComment(int replyOnId, string message, string fqn, string createdBy)
        {
            return null;
        }

        /// <summary>
        /// Columns are added in a different order from their declarations; the added order (ID,
        /// ProcessInstanceID, ParentID, Comment, CreatedBy, CreatedByFQN, CreatedDate) is the one
        /// PopulateWorkflowCommentRow's indexes depend on.
        /// </summary>
        private DataTable CreateWorkflowCommentReturnTable()
        {
            DataTable dt = new DataTable(Name);
            DataColumn dtc_CommentID = new DataColumn("ID", typeof(int));
            DataColumn dtc_PIID = new DataColumn("ProcessInstanceID", typeof(int));
            DataColumn dtc_CreatedByFQN = new DataColumn("CreatedByFQN", typeof(string));
            DataColumn dtc_CreatedBy = new DataColumn("CreatedBy", typeof(string));
            DataColumn dtc_CreatedDate = new DataColumn("CreatedDate", typeof(DateTime));
            DataColumn dtc_Comment = new DataColumn("Comment", typeof(string));
            DataColumn dtc_parentId = new DataColumn("ParentID", typeof(int));

            dt.Columns.Add(dtc_CommentID);
            dt.Columns.Add(dtc_PIID);
            dt.Columns.Add(dtc_parentId);
            dt.Columns.Add(dtc_Comment);
            dt.Columns.Add(dtc_CreatedBy);
            dt.Columns.Add(dtc_CreatedByFQN);
            dt.Columns.Add(dtc_CreatedDate);
            return dt;
        }

        /// <summary>
        /// Lists the return properties in the same order as the result table's columns.
        /// </summary>
        private static string[] WorkflowCommentReturnProperties()
        {
            return (new[] { "ID", "ProcessInstanceID", "ParentID", "Comment", "CreatedBy", "CreatedByFQN", "CreatedDate" });
        }
        #endregion

        #region Execute
        /// <summary>
        /// Execute
        /// </summary>
        /// <param name="broker">The broker the method is being executed from</param>
        public void Execute(ServiceAssemblyBase broker, Hosting.Server.Interfaces.ICachedIdentity cachedIdentity, string methodName)
        {
            WorkflowCommentServiceObjectMethods methodType;

            // Parsing ignores case, so "getlist" selects GetList, and Enum.TryParse also accepts a
            // numeric string such as "1".
            if (!Enum.TryParse(methodName, true, out methodType))
            {
                //We don't know what to do with the this method we have been asked to run
                throw new InvalidOperationException(string.Format("Method not supported {0}.{1}", Name, methodName));
            }

            // Set before dispatching so that the handlers' calls impersonate the identity of this
            // request.
            _impersonatedUserFQN = cachedIdentity.FullyQualifiedName.FQN;

            //execute based on method type
            switch (methodType)
            {
                case WorkflowCommentServiceObjectMethods.AddComment:
                    ExecuteAddComment(broker);
                    break;
                case WorkflowCommentServiceObjectMethods.GetList:
                    ExecuteGetWorkflowCommentList(broker);
                    break;
            }
        }

        private void ExecuteReply(ServiceAssemblyBase broker, Hosting.Server.Interfaces.ICachedIdentity cachedIdentity)
        {
        }

        private void ExecuteGetWorkflowCommentList(ServiceAssemblyBase broker)
        {
            // We are always going to get the same object from service broker.  The service broker
            // will be "reset" to the state as at this point in time after our method returns.
            // From now on it is our responsibility to fill in any parameters that the user has
            // set if the user expects us to take them into consideration.

            ServiceObject serviceObject = broker.Service.ServiceObjects[Name];
            Method method = serviceObject.Methods[WorkflowCommentServiceObjectMethods.GetList.ToString()];

            // Let's see what kind of input parameters we have.
            // we have only one input parameter: ProcInstID, which the developer has specified was a required/primary key parameter
            object piid = serviceObject.Properties[PropertyNames.ProcInstId].Value;

            // all the rest we are can also find if those are required.
            object commentId = serviceObject.Properties[PropertyNames.Id].Value,
              commentFQN = serviceObject.Properties[PropertyNames.FQN].Value,
              commentCreatedBy = serviceObject.Properties[PropertyNames.CreatedBy].Value,
              commentCreatedDate = serviceObject.Properties[PropertyNames.CreatedDate].Value,
              comment = serviceObject.Properties[PropertyNames.Comment].Value;

            // ProcessInstanceID is the only required input; a null value or the "scnull" marker
            // stops the call before any server work is done.
            if ((piid == null) || piid.ToString().Equals("scnull"))
            {
                throw new Exception(string.Format(Resources.exEmptyValue, "ProcessInstanceID"));
            }

            // Converting "scnull" to null makes Convert.ToInt32 return 0 below, and 0 means no ID
            // filter in GetWorkflowCommentList.
            if ((commentId != null) && commentId.ToString().Equals("scnull"))
            {
                commentId = null;
            }

            if ((commentCreatedDate != null) && commentCreatedDate.ToString().Equals("scnull"))
            {
                commentCreatedDate = null;
            }

            // Convert.ToInt32(null) gives 0 and Convert.ToDateTime(null) gives DateTime.MinValue,
            // and both of these switch off their filter. For example, with only ProcessInstanceID
            // 42 set, the call becomes (42, 0, null, null, null, MinValue) and returns every
            // comment on instance 42.
            IEnumerable<IWorkflowComment> comments = GetWorkflowCommentList(Convert.ToInt32(piid), Convert.ToInt32(commentId), (string)commentFQN, (string)commentCreatedBy, (string)comment, Convert.ToDateTime(commentCreatedDate));

            DataTable dataTable = CreateWorkflowCommentReturnTable();

            if (comments != null)
            {
                foreach (var c in comments)
                {
                    dataTable.Rows.Add(PopulateWorkflowCommentRow(dataTable.NewRow(), c));
                }
            }

            //set outputs
            broker.ServicePackage.ResultTable = dataTable;
        }

        /// <summary>
        /// Fills the row by position, following the column order set in
        /// CreateWorkflowCommentReturnTable.
        /// </summary>
        private DataRow PopulateWorkflowCommentRow(DataRow dr, IWorkflowComment comment)
        {
            dr[0] = comment.Id;
            dr[1] = comment.ProcInstId;
            // Root comments don't have Parents
            dr[2] = 0;
            dr[3] = comment.Message;
            dr[4] = comment.CreatedBy;
            dr[5] = comment.FQN;
            dr[6] = comment.CreatedDate;
            return dr;
        }

        private void ExecuteAddComment(ServiceAssemblyBase broker)
        {
            // Getting the service object from service broker.
            ServiceObject serviceObject = broker.Service.ServiceObjects[Name];
            Method method = serviceObject.Methods[WorkflowCommentServiceObjectMethods.AddComment.ToString()];

            object piid = serviceObject.Properties[PropertyNames.ProcInstId].Value;
            object comment = serviceObject.Properties[PropertyNames.Comment].Value;

            // Apply defaults
            if ((comment == null) || comment.ToString().Equals("scnull"))
            {
                // A missing comment becomes an empty string rather than an error, because only
                // ProcessInstanceID is required for this method.
                comment = string.Empty;
            }

            if ((piid == null) || piid.ToString().Equals("scnull"))
            {
                throw new Exception(string.Format(Resources.exEmptyValue, "ProcessInstanceID"));
            }

            IWorkflowComment wfComment = AddComment(Convert.ToInt32(piid), (string)comment);

            DataTable dataTable = CreateWorkflowCommentReturnTable();

            // When the server returns no comment, the broker still receives an empty table with
            // all seven columns.
            if (wfComment != null)
            {
                dataTable.Rows.Add(PopulateWorkflowCommentRow(dataTable.NewRow(), wfComment));
            }

            //set outputs
            broker.ServicePackage.ResultTable = dataTable;
        }

        #endregion

        #region Schema Definition

        /// <summary>
        /// Registers the WorkflowComment object with seven properties. AddComment requires
        /// ProcessInstanceID and optionally takes Comment; GetList requires ProcessInstanceID and
        /// optionally takes every filter property. Both methods return the full property list.
        /// </summary>
        internal static void DescribeSchema(ServiceInstance serviceInstance, ServiceFolders serviceFolders)
        {
            if (serviceInstance == null)
            {
                throw new ArgumentNullException("serviceInstance");
            }

            if (serviceFolders == null)
            {
                throw new ArgumentNullException("serviceFolders");
            }

            var serviceObject =
              new ServiceObjectBuilder<WorkflowCommentServiceObjectMethods>(Name)
                .WithServiceType(WorkflowComments.Name)
                .WithFolder(Name)
                // Schema
                .WithProperty(PropertyNames.Id, SoType.Number, typeof(int))
                .WithProperty(PropertyNames.ProcInstId, SoType.Number, typeof(int))
                .WithProperty(PropertyNames.ParentId, SoType.Number, typeof(int))
                .WithProperty(PropertyNames.Comment, SoType.Memo, typeof(string))
                .WithProperty(PropertyNames.CreatedBy, SoType.Text, typeof(string))
                .WithProperty(PropertyNames.FQN, SoType.Text, typeof(string))
                .WithProperty(PropertyNames.CreatedDate, SoType.DateTime, typeof(DateTime))
                // Methods
                .WithMethodBuilder(WorkflowCommentServiceObjectMethods.AddComment, MethodType.Create)
                .WithInput(true, PropertyNames.ProcInstId)
                .WithInput(false, PropertyNames.Comment)
                .WithReturn(WorkflowCommentReturnProperties())
                .EndMethod()
                .WithMethodBuilder(WorkflowCommentServiceObjectMethods.GetList, MethodType.List)
                .WithInput(true, PropertyNames.ProcInstId)
                .WithInput(false, PropertyNames.Id, PropertyNames.Comment, PropertyNames.CreatedBy, PropertyNames.FQN, PropertyNames.CreatedDate)
                .WithReturn(WorkflowCommentReturnProperties())
                .EndMethod();

            serviceObject.Service.MetaData.ServiceProperties.Add("Type", Name);
            // The service is put into its folder before the folder is created, and the service
            // object is created last.
            serviceObject.Folder.Add(serviceObject.Service);
            serviceFolders.Create(serviceObject.Folder);
            serviceInstance.ServiceObjects.Create(serviceObject.Service);
        }

        #endregion
    }
}
