/*
 * Wraps a workflow client process instance for API responses. Most properties read straight
 * through to the wrapped instance. ExpectedDuration, Folio and Priority also write through, and
 * Update sends those changes via the wrapped instance. XmlFields is mapped with AutoMapper into
 * XmlField models, and AddAttachment and AddComment delegate directly.
 */
using AutoMapper;
using Newtonsoft.Json;
using SourceCode.Web.Api.Workflow.Interfaces;
using SourceCode.Workflow.Client;
using System;
using System.Collections.Generic;
using System.IO;

namespace SourceCode.Web.Api.Workflow.Models
{
    public class ProcessInstanceResponse
    {
        [JsonIgnore]
        internal IProcessInstance InternalProcessInstance { get; set; }
        /// <summary>
        /// Leaves InternalProcessInstance null, so every delegating member throws until that
        /// property is assigned.
        /// </summary>
        internal ProcessInstanceResponse()
        { }
        public ProcessInstanceResponse(IProcessInstance processInstance)
        {
            this.InternalProcessInstance = processInstance;
        }
        /// <summary>
        /// Attachments and Comments are plain stored lists, separate from the wrapped instance.
        /// AddAttachment and AddComment do not add to them.
        /// </summary>
        public IEnumerable<IWorkflowAttachment> Attachments { get; set; }
        public IEnumerable<IWorkflowComment> Comments { get; set; }
        public IDataFields DataFields { get { return this.InternalProcessInstance.DataFields; } }
        public string Description { get { return this.InternalProcessInstance.Description; } }
        public int ExpectedDuration { get { return this.InternalProcessInstance.ExpectedDuration; } set { this.InternalProcessInstance.ExpectedDuration = value; } }
        public string Folder { get { return this.InternalProcessInstance.Folder; } }
        public string Folio { get { return this.InternalProcessInstance.Folio; } set { this.InternalProcessInstance.Folio = value; } }
        public string FullName { get { return this.InternalProcessInstance.FullName; } }
        public Guid Guid { get { return this.InternalProcessInstance.Guid; } }
        public int ID { get { return this.InternalProcessInstance.ID; } }
        public string MetaData { get { return this.InternalProcessInstance.MetaData; } }
        public string Name { get { return this.InternalProcessInstance.Name; } }
        public IUser Originator { get { return this.InternalProcessInstance.Originator; } }
        public int Priority { get { return this.InternalProcessInstance.Priority; } set { this.InternalProcessInstance.Priority = value; } }
        public DateTime StartDate { get { return this.InternalProcessInstance.StartDate; } }
        public ProcessInstance.Status Status1 { get { return this.InternalProcessInstance.Status1; } }
        public string ViewFlow { get { return this.InternalProcessInstance.ViewFlow; } }
        /// <summary>
        /// Maps again on each read and returns a new list every time. An AutoMapper mapping from
        /// IXmlFields must be configured.
        /// </summary>
        public List<XmlField> XmlFields { get { return Mapper.Map<IXmlFields, List<XmlField>>(this.InternalProcessInstance.XmlFields); } }
        public IWorkflowAttachment AddAttachment(string fileName, Stream content)
        {
            return this.InternalProcessInstance.AddAttachment(fileName, content);
        }
        public IWorkflowComment AddComment(string message)
        {
            return this.InternalProcessInstance.AddComment(message);
        }
        /// <summary>
        /// Setter changes to ExpectedDuration, Folio and Priority are sent only through this call.
        /// </summary>
        public void Update()
        {
            this.InternalProcessInstance.Update();
        }
    }
}
