/*
 * Exposes a client ProcessInstance through IProcessInstance. Most properties read straight from
 * the wrapped instance. Data fields, XML fields and the originator come back in new wrappers on
 * each read, while attachments and comments are the client's own collections. Folio, Priority and
 * ExpectedDuration write to the client object, and Update forwards to the client's Update.
 * ConnectionWrapper.StartProcessInstance reads InternalProcessInstance, so a wrapper from
 * CreateProcessInstance can be started there.
 */
using Newtonsoft.Json;
using SourceCode.Workflow.Client;
using SourceCode.Web.Api.Workflow.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using SMO = SourceCode.Workflow.Client;

namespace SourceCode.Web.Api.Workflow.Wrappers
{
    /// <summary>
    /// Wrapper class for the ProcessInstance object
    /// </summary>
    public class ProcessInstanceWrapper : IProcessInstance
    {
        #region Constructors

        /// <summary>
        /// Leaves InternalProcessInstance null until it is assigned through its public setter;
        /// every member throws NullReferenceException before then.
        /// </summary>
        public ProcessInstanceWrapper()
        { }

        public ProcessInstanceWrapper(SMO.ProcessInstance processInstance)
        {
            this.InternalProcessInstance = processInstance;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Returned as the client's own sequence, not wrapped or copied here; Comments below works
        /// the same way.
        /// </summary>
        public IEnumerable<SMO.IWorkflowAttachment> Attachments
        {
            get
            {
                return InternalProcessInstance.Attachments;
            }
        }

        public IEnumerable<SMO.IWorkflowComment> Comments
        {
            get
            {
                return InternalProcessInstance.Comments;
            }
        }

        /// <summary>
        /// Each read builds a new DataFieldsWrapper that fixes the field set at that moment. Reuse
        /// one result when changing several values.
        /// </summary>
        public IDataFields DataFields
        {
            get
            {
                return new DataFieldsWrapper(InternalProcessInstance.DataFields);
            }
        }

        public string Description
        {
            get
            {
                return InternalProcessInstance.Description;
            }
        }

        public int ExpectedDuration
        {
            get
            {
                return InternalProcessInstance.ExpectedDuration;
            }
            set
            {
                InternalProcessInstance.ExpectedDuration = value;
            }
        }

        public string Folder
        {
            get
            {
                return InternalProcessInstance.Folder;
            }
        }

        /// <summary>
        /// The setter writes to the client object directly, with no check on the value.
        /// </summary>
        public string Folio
        {
            get
            {
                return InternalProcessInstance.Folio;
            }
            set
            {
                InternalProcessInstance.Folio = value;
            }
        }

        public string FullName
        {
            get
            {
                return InternalProcessInstance.FullName;
            }
        }

        public Guid Guid
        {
            get
            {
                return InternalProcessInstance.Guid;
            }
        }

        public int ID
        {
            get
            {
                return InternalProcessInstance.ID;
            }
        }

        public string MetaData
        {
            get
            {
                return InternalProcessInstance.MetaData;
            }
        }

        public string Name
        {
            get
            {
                return InternalProcessInstance.Name;
            }
        }

        /// <summary>
        /// Creates a new UserWrapper over the client's originator on each read.
        /// </summary>
        public IUser Originator
        {
            get
            {
                return new UserWrapper(InternalProcessInstance.Originator);
            }
        }

        public int Priority
        {
            get
            {
                return InternalProcessInstance.Priority;
            }
            set
            {
                InternalProcessInstance.Priority = value;
            }
        }

        public DateTime StartDate
        {
            get
            {
                return InternalProcessInstance.StartDate;
            }
        }

        /// <summary>
        /// Typed with the client's nested ProcessInstance.Status enum and returned unchanged.
        /// </summary>
        public ProcessInstance.Status Status1
        {
            get
            {
                return InternalProcessInstance.Status1;
            }
        }

        public string ViewFlow
        {
            get
            {
                return InternalProcessInstance.ViewFlow;
            }
        }

        public IXmlFields XmlFields
        {
            get
            {
                return new XmlFieldsWrapper(InternalProcessInstance.XmlFields);
            }
        }

        /// <summary>
        /// The public setter allows the wrapped instance to be replaced after construction.
        /// JsonIgnore keeps the client object out of serialized output.
        /// </summary>
        [JsonIgnore]
        public ProcessInstance InternalProcessInstance { get; set; }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Both add methods pass their arguments through and return client objects unwrapped; the
        /// stream is handed over as given.
        /// </summary>
        public IWorkflowAttachment AddAttachment(string fileName, Stream content)
        {
            return InternalProcessInstance.AddAttachment(fileName, content);
        }

        public IWorkflowComment AddComment(string message)
        {
            return InternalProcessInstance.AddComment(message);
        }

        public void Update()
        {
            InternalProcessInstance.Update();
        }
        #endregion Methods
    }
}
