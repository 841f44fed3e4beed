/*
 * Exposes workflow process-instance attachments as a SmartObject service object with three
 * methods: add an attachment, list those of a process instance, and read one by id. DescribeSchema
 * registers the object's properties and methods. At run time Execute maps the requested method
 * name to an enum value, records the caller's FQN and calls one Execute handler. Each handler
 * reads input properties from the broker's service object and treats "scnull" as a missing value.
 * It then calls a public method that opens a workflow client connection as the recorded user, and
 * writes the results as rows of a DataTable set as the broker's result table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

using SourceCode.Data.DacClient;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.Workflow.Client;

namespace SourceCode.SmartObjects.Services.Workflow
{
    public class WorkflowAttachments : IWorkflowAttachmentMethods
    {
        #region Private Members

        /// <summary>
        /// Set by Execute from the cached identity before any handler runs. AddAttachment,
        /// GetAttachmentList and GetAttachment impersonate this user whenever it differs from the
        /// connection's own user.
        /// </summary>
        private string _impersonatedUserFQN = string.Empty;
        /// <summary>
        /// Each public method opens a fresh workflow client connection with these settings; no
        /// connection is kept between calls.
        /// </summary>
        private SourceCode.Workflow.Client.ConnectionSetup _connectionSetup;

        #endregion

        #region Public Constants

        /// <summary>
        /// Serves as the service object's name, its service type, its folder name and the key for
        /// finding it among the broker's service objects.
        /// </summary>
        public const string Name = "WorkflowAttachment";

        #endregion

        #region Constructors

        public WorkflowAttachments(SourceCode.Workflow.Client.ConnectionSetup connectionSetup) : base()
        {
            _connectionSetup = connectionSetup;
        }

        #endregion

        #region Public Functions


        /// <summary>
        /// Opens a connection, acts as the recorded user, and uploads the bytes as a file named
        /// fileName to process instance piid. It then reverts the impersonation before returning
        /// the new attachment. A piid of zero or less throws before connecting.
        /// </summary>
        public IWorkflowAttachment AddAttachment(int piid, string fileName, byte[] content)
        {
            if (piid <= 0)
            {
                throw new Exception(string.Format(Resources.exInvalidProcInstId, piid));
            }

            using (SourceCode.Workflow.Client.Connection wfConn = new SourceCode.Workflow.Client.Connection())
            {
                wfConn.Open(_connectionSetup);

                // The FQN comparison ignores case under the current culture, so a user whose FQN
                // differs only in letter case is not impersonated.
                if (!wfConn.User.FQN.Equals(_impersonatedUserFQN, StringComparison.CurrentCultureIgnoreCase))
                {
                    wfConn.ImpersonateUser(_impersonatedUserFQN);
                }

                IWorkflowAttachment attachment = wfConn.AddAttachment(piid, fileName, new MemoryStream(content));
                wfConn.RevertUser();
                return attachment;
            }
        }


        /// <summary>
        /// Fetches the attachments of process instance piid, with or without file content as
        /// getFile says, and keeps those matching every filter given. A filter is skipped when it
        /// holds its unset value: 0 for id, null or empty for the strings, DateTime.MinValue for
        /// createdDate. For example, id 0 and fileName "a.txt" with the rest unset keeps each
        /// attachment named exactly "a.txt". String filters use ==, so they are case-sensitive.
        /// Dates match when HelperFunctions.CompareDateTimeToNearestSecond holds.
        /// </summary>
        public IEnumerable<IWorkflowAttachment> GetAttachmentList(int piid, int id, string fileName, DateTime createdDate, string fqn, string createdBy, bool getFile)
        {
            if (piid <= 0)
            {
                throw new Exception(string.Format(Resources.exInvalidProcInstId, piid));
            }

            using (SourceCode.Workflow.Client.Connection wfConn = new SourceCode.Workflow.Client.Connection())
            {
                wfConn.Open(_connectionSetup);

                if (!wfConn.User.FQN.Equals(_impersonatedUserFQN, StringComparison.CurrentCultureIgnoreCase))
                {
                    wfConn.ImpersonateUser(_impersonatedUserFQN);
                }

                return wfConn.GetAttachments(piid, getFile).Where(
                        x => (id == 0 || x.Id == id) &&
                            (string.IsNullOrEmpty(fqn) || x.FQN == fqn) &&
                            (string.IsNullOrEmpty(fileName) || x.FileName == fileName) &&
                            (createdDate == DateTime.MinValue || HelperFunctions.CompareDateTimeToNearestSecond(x.CreatedDate, createdDate)) &&
                            (string.IsNullOrEmpty(createdBy) || x.CreatedBy == createdBy));
            }
        }

        /// <summary>
        /// Reads one attachment by id as the recorded user, passing getFile through to the client.
        /// An id of zero or less throws before connecting.
        /// </summary>
        public IWorkflowAttachment GetAttachment(int id, bool getFile)
        {
            if (id <= 0)
            {
                throw new Exception(string.Format(Resources.exInvalidAttachmentId, id));
            }

            using (SourceCode.Workflow.Client.Connection wfConn = new SourceCode.Workflow.Client.Connection())
            {
                wfConn.Open(_connectionSetup);

                if (!wfConn.User.FQN.Equals(_impersonatedUserFQN, StringComparison.CurrentCultureIgnoreCase))
                {
                    wfConn.ImpersonateUser(_impersonatedUserFQN);
                }

                return wfConn.GetAttachment(id, getFile);
            }
        }

        /// <summary>
        /// Name of the method parameter that asks GetList to return file content.
        /// </summary>
        private static class Parameters
        {
            public const string IncludeFile = "IncludeFile";
        }

        /// <summary>
        /// Each value is both a service object property name and a column name in the result
        /// tables, so PopulateWorkflowAttachmentRow and CreateAttachmentReturnTable must use the
        /// same constants. FQN is exposed as CreatedByFQN.
        /// </summary>
        private static class PropertyNames
        {
            public const string Id = "ID";
            public const string FQN = "CreatedByFQN";
            public const string CreatedBy = "CreatedBy";
            public const string CreatedDate = "CreatedDate";
            public const string ProcInstId = "ProcessInstanceID";
            public const string FileSize = "FileSize";
            public const string File = "File";
            public const string FileName = "FileName";
            public const string ParentId = "ParentID";
        }

        #endregion

        /// <summary>
        /// Member names double as the SmartObject method names: DescribeSchema registers them and
        /// Execute parses the incoming method name back into them.
        /// </summary>
        private enum WorkflowAttachmentsServiceObjectMethods
        {
            AddAttachment,
            GetList,
            GetAttachment
        }

        #region Public Static Methods

        /// <summary>
        /// Builds the schema by declaring every property with its SmartObject and .NET type.
        /// GetList is a List method that needs ProcessInstanceID, with optional filter inputs and
        /// an IncludeFile yes/no parameter. AddAttachment is a Create method that needs
        /// ProcessInstanceID and File. GetAttachment is a Read method that needs ID. The two Get
        /// methods return File among their properties; AddAttachment does not.
        /// </summary>
        public static void DescribeSchema(ServiceInstance serviceInstance, ServiceFolders serviceFolders)
        {
            ServiceObjectBuilder<WorkflowAttachmentsServiceObjectMethods> soBuilder = new ServiceObjectBuilder<WorkflowAttachmentsServiceObjectMethods>(Name)
                                  .WithServiceType(Name)
                                  .WithFolder(Name)
                                  .WithProperty(PropertyNames.Id, SoType.Number, typeof(int))
                                  .WithProperty(PropertyNames.ProcInstId, SoType.Number, typeof(int))
                                  .WithProperty(PropertyNames.ParentId, SoType.Number, typeof(int))
                                  .WithProperty(PropertyNames.FileName, SoType.Text, typeof(string))
                                  .WithProperty(PropertyNames.FileSize, SoType.Number, typeof(int))
                                  .WithProperty(PropertyNames.File, SoType.File, typeof(string))
                                  .WithProperty(PropertyNames.CreatedBy, SoType.Text, typeof(string))
                                  .WithProperty(PropertyNames.FQN, SoType.Text, typeof(string))
                                  .WithProperty(PropertyNames.CreatedDate, SoType.DateTime, typeof(DateTime))
                                  .WithMethodBuilder(
                                    WorkflowAttachmentsServiceObjectMethods.GetList,
                                    MethodType.List)
                                        .WithInput(true, PropertyNames.ProcInstId)
                                        .WithInput(false, PropertyNames.Id, PropertyNames.FileName, PropertyNames.CreatedBy, PropertyNames.FQN, PropertyNames.CreatedDate)
                                        .WithParameter(Parameters.IncludeFile, SoType.YesNo, false, Parameters.IncludeFile)
                                        .WithReturn(WorkflowGetAttachmentReturnProperties())
                                    .EndMethod()
                                    .WithMethodBuilder(
                                        WorkflowAttachmentsServiceObjectMethods.AddAttachment,
                                        MethodType.Create)
                                        .WithInput(true, PropertyNames.ProcInstId, PropertyNames.File)
                                        .WithReturn(WorkflowAttachmentReturnProperties())
                                    .EndMethod()
                                    .WithMethodBuilder(
                                        WorkflowAttachmentsServiceObjectMethods.GetAttachment,
                                        MethodType.Read)
                                        .WithInput(true, PropertyNames.Id)
                                        .WithReturn(WorkflowGetAttachmentReturnProperties())
                                    .EndMethod();

            // The service object is tagged with a Type service property and added to its own
            // folder. The folder and then the service object are created on the given containers.
            soBuilder.Service.MetaData.ServiceProperties.Add("Type", Name);

            soBuilder.Folder.Add(soBuilder.Service);
            serviceFolders.Create(soBuilder.Folder);

            serviceInstance.ServiceObjects.Create(soBuilder.Service);
        }

        #endregion

        #region ISmartObject Functions Implementation

        /// <summary>
        /// Parsing ignores case, so "getlist" selects GetList; a name matching no enum member
        /// throws InvalidOperationException. The caller's FQN is stored before dispatch because the
        /// public methods read it when impersonating.
        /// </summary>
        public void Execute(ServiceAssemblyBase broker, ICachedIdentity cachedIdentity, string methodName)
        {
            WorkflowAttachmentsServiceObjectMethods method;

            bool gotMethod = Enum.TryParse(methodName, true, out method);
            if (!gotMethod) throw new InvalidOperationException(string.Format("Method not supported {0}.{1}", Name, methodName));

            _impersonatedUserFQN = cachedIdentity.FullyQualifiedName.FQN;

            switch (method)
            {
                case WorkflowAttachmentsServiceObjectMethods.AddAttachment:
                    ExecuteAddAttachment(broker);
                    break;

                case WorkflowAttachmentsServiceObjectMethods.GetList:
                    ExecuteGetAttachmentList(broker);
                    break;

                case WorkflowAttachmentsServiceObjectMethods.GetAttachment:
                    ExecuteGetAttachment(broker);
                    break;
            }
        }

        #endregion

        #region Method Execution

        /// <summary>
        /// Handles AddAttachment: ProcessInstanceID and File must both be set and not "scnull". The
        /// file content arrives as base64 and is decoded to bytes before upload. The result table,
        /// which has no File column, gets one row for the new attachment, or none if the client
        /// returned null.
        /// </summary>
        private void ExecuteAddAttachment(ServiceAssemblyBase broker)
        {
            ServiceObject so = broker.Service.ServiceObjects[WorkflowAttachments.Name];
            Method method = so.Methods[WorkflowAttachmentsServiceObjectMethods.AddAttachment.ToString()];

            object procInstID = so.Properties[PropertyNames.ProcInstId].Value;
            FileProperty file = (FileProperty)so.Properties[PropertyNames.File];

            if (procInstID == null || procInstID.ToString().Equals("scnull"))
                throw new Exception(string.Format(Resources.exEmptyValue, PropertyNames.ProcInstId));
            if (file == null || file.Value.ToString().Equals("scnull"))
                throw new Exception(string.Format(Resources.exEmptyValue, PropertyNames.File));

            IWorkflowAttachment attachment = AddAttachment(Convert.ToInt32(procInstID), file.FileName, Convert.FromBase64String(file.Content));

            DataTable tbl = CreateAttachmentReturnTable();

            if (attachment != null)
            {
                tbl.Rows.Add(PopulateWorkflowAttachmentRow(tbl.NewRow(), attachment));
            }
            broker.ServicePackage.ResultTable = tbl;
        }

        /// <summary>
        /// Handles GetList, where only ProcessInstanceID is required. An ID or CreatedDate of
        /// "scnull" becomes null. Convert.ToInt32 and Convert.ToDateTime then turn null into 0 and
        /// DateTime.MinValue, the values GetAttachmentList treats as no filter.
        /// </summary>
        private void ExecuteGetAttachmentList(ServiceAssemblyBase broker)
        {
            ServiceObject so = broker.Service.ServiceObjects[WorkflowAttachments.Name];
            Method method = so.Methods[WorkflowAttachmentsServiceObjectMethods.GetList.ToString()];

            object procInstID = so.Properties[PropertyNames.ProcInstId].Value;
            object id = so.Properties[PropertyNames.Id].Value;
            object fileName = so.Properties[PropertyNames.FileName].Value;
            object createdDate = so.Properties[PropertyNames.CreatedDate].Value;
            object fqn = so.Properties[PropertyNames.FQN].Value;
            object createdBy = so.Properties[PropertyNames.CreatedBy].Value;
            object includeFile = method.MethodParameters[Parameters.IncludeFile].Value;

            if (procInstID == null || procInstID.ToString().Equals("scnull"))
                throw new Exception(string.Format(Resources.exEmptyValue, PropertyNames.ProcInstId));
            if (id != null && id.ToString().Equals("scnull"))
                id = null;
            if (createdDate != null && createdDate.ToString().Equals("scnull"))
                createdDate = null;

            // IncludeFile is read as a string and counts as true only when it equals "true"
            // ignoring case; a missing parameter means no file content.
            bool getFile = (includeFile != null && ((string)includeFile).Equals("true", StringComparison.CurrentCultureIgnoreCase));
            IEnumerable<IWorkflowAttachment> attachments = GetAttachmentList(Convert.ToInt32(procInstID), Convert.ToInt32(id), (string)fileName, Convert.ToDateTime(createdDate), (string)fqn, (string)createdBy, getFile);

            // The table includes the File column because rows are filled with isGetMethod true;
            // that column is left unset in each row unless getFile is true.
            DataTable tbl = CreateAttachmentReturnTable(true);

            if (attachments != null)
            {
                foreach (IWorkflowAttachment a in attachments)
                {
                    tbl.Rows.Add(PopulateWorkflowAttachmentRow(tbl.NewRow(), a, getFile, true));
                }
            }

            broker.ServicePackage.ResultTable = tbl;
        }

        /// <summary>
        /// Copies one attachment into a row whose columns come from CreateAttachmentReturnTable,
        /// and ParentID is always 0. The File column is written only when isGetMethod and
        /// includeFileContent are both true, so the table must then have been created with
        /// isGetMethod true. It receives the file property's value, or an empty string when the
        /// attachment yields no file stream.
        /// </summary>
        private DataRow PopulateWorkflowAttachmentRow(DataRow dr, IWorkflowAttachment attachment, bool includeFileContent = false, bool isGetMethod = false)
        {
            dr[PropertyNames.Id] = attachment.Id;
            dr[PropertyNames.ProcInstId] = attachment.ProcInstId;
            dr[PropertyNames.ParentId] = 0;
            dr[PropertyNames.FileName] = attachment.FileName;
            dr[PropertyNames.FileSize] = attachment.FileSize;

            // Handle the 2 Get Method Service Instance Property Set 
            if (isGetMethod)
            {
                if (includeFileContent)
                {
                    FileProperty fileProperty = CreateFileProperty(attachment);

                    dr[PropertyNames.File] = fileProperty == null ? string.Empty : fileProperty.Value;
                }
                dr[PropertyNames.CreatedBy] = attachment.CreatedBy;
                dr[PropertyNames.FQN] = attachment.FQN;
                dr[PropertyNames.CreatedDate] = attachment.CreatedDate;
            }
            else
            {
                dr[PropertyNames.CreatedBy] = attachment.CreatedBy;
                dr[PropertyNames.FQN] = attachment.FQN;
                dr[PropertyNames.CreatedDate] = attachment.CreatedDate;
            }
            return dr;
        }

        /// <summary>
        /// Handles GetAttachment: ID is required, the attachment is always fetched with its file,
        /// and the row gets the File column filled. A null result leaves the table with no rows.
        /// </summary>
        private void ExecuteGetAttachment(ServiceAssemblyBase broker)
        {
            ServiceObject so = broker.Service.ServiceObjects[WorkflowAttachments.Name];
            Method method = so.Methods[WorkflowAttachmentsServiceObjectMethods.GetAttachment.ToString()];

            object id = so.Properties[PropertyNames.Id].Value;

            if (id == null || id.ToString().Equals("scnull"))
                throw new ArgumentNullException(string.Format(Resources.exEmptyValue, PropertyNames.Id));

            IWorkflowAttachment attachment = GetAttachment(Convert.ToInt32(id), true);

            DataTable tbl = CreateAttachmentReturnTable(true);
            if (attachment != null)
            {
                tbl.Rows.Add(PopulateWorkflowAttachmentRow(tbl.NewRow(), attachment, true, true));
            }

            broker.ServicePackage.ResultTable = tbl;
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Get a byte array of the stream object provided.
        /// </summary>
        private byte[] GetBytes(Stream stream)
        {
            // Sizes the buffer from stream.Length and reads one byte per step, so the stream must
            // report its length. Disposing the BinaryReader also closes the stream.
            byte[] buffer = new byte[stream.Length];
            using (BinaryReader br = new BinaryReader(stream))
            {
                for (int i = 0; i < stream.Length; i++)
                    buffer[i] = br.ReadByte();
            }
            return buffer;
        }

        /// <summary>
        /// Read the file data from the attachment to create a file property.
        /// </summary>
        private FileProperty CreateFileProperty(IWorkflowAttachment attachment)
        {
            FileProperty file = null;
            if (attachment != null)
            {
                // A null stream from GetFile leaves the result null, as does a null attachment.
                // Otherwise the bytes are base64-encoded into a FileProperty named File that
                // carries the attachment's file name.
                using (Stream stream = attachment.GetFile())
                {
                    if (stream != null)
                    {
                        string contentBase64 = Convert.ToBase64String(GetBytes(stream));
                        file = new FileProperty(PropertyNames.File, new MetaData(), attachment.FileName, contentBase64);
                        file.MetaData.DisplayName = "File Data";
                        file.MetaData.Description = file.MetaData.DisplayName;
                    }
                }
            }
            return file;
        }

        /// <summary>
        /// Creates a result table. The File column is only added for the Get methods.
        /// </summary>
        private DataTable CreateAttachmentReturnTable(bool isGetMethod = false)
        {
            DataTable tbl = new DataTable("WorkflowComment");

            DataColumn colId = new DataColumn(PropertyNames.Id, typeof(int));
            DataColumn colProcInstId = new DataColumn(PropertyNames.ProcInstId, typeof(int));
            DataColumn colFQN = new DataColumn(PropertyNames.FQN, typeof(string));
            DataColumn colCreatedBy = new DataColumn(PropertyNames.CreatedBy, typeof(string));
            DataColumn colCreatedDate = new DataColumn(PropertyNames.CreatedDate, typeof(DateTime));
            DataColumn colFileName = new DataColumn(PropertyNames.FileName, typeof(string));
            DataColumn colFileSize = new DataColumn(PropertyNames.FileSize, typeof(Int64));
            DataColumn colParent = new DataColumn(PropertyNames.ParentId, typeof(int));

            // Columns follow the order of WorkflowGetAttachmentReturnProperties, with File placed
            // after FileSize only for the Get methods. Without it, the order matches
            // WorkflowAttachmentReturnProperties.
            tbl.Columns.Add(colId);
            tbl.Columns.Add(colProcInstId);
            tbl.Columns.Add(colParent);
            tbl.Columns.Add(colFileName);
            tbl.Columns.Add(colFileSize);

            if (isGetMethod)
            {
                DataColumn colFile = new DataColumn(PropertyNames.File, typeof(string));
                tbl.Columns.Add(colFile);
            }

            tbl.Columns.Add(colCreatedBy);
            tbl.Columns.Add(colFQN);
            tbl.Columns.Add(colCreatedDate);

            return tbl;
        }

        /// <summary>
        /// Return properties of GetList and GetAttachment, which include File.
        /// </summary>
        private static string[] WorkflowGetAttachmentReturnProperties()
        {
            return new string[] { PropertyNames.Id, PropertyNames.ProcInstId, PropertyNames.ParentId, PropertyNames.FileName, PropertyNames.FileSize, PropertyNames.File, PropertyNames.CreatedBy, PropertyNames.FQN, PropertyNames.CreatedDate };
        }

        /// <summary>
        /// Return properties of AddAttachment: the same list without File.
        /// </summary>
        private static string[] WorkflowAttachmentReturnProperties()
        {
            return new string[] { PropertyNames.Id, PropertyNames.ProcInstId, PropertyNames.ParentId, PropertyNames.FileName, PropertyNames.FileSize, PropertyNames.CreatedBy, PropertyNames.FQN, PropertyNames.CreatedDate };
        }

        #endregion
    }
}
