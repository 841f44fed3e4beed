/*
 * Wraps an IProcessInstance for API responses. Most members forward straight to the wrapped
 * instance, so reads show its current state and setters change it in place. Update then calls
 * Update on the wrapped instance. Attachments and Comments are plain stored collections and are
 * not read from the instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Web.Http;

using Newtonsoft.Json;

using SourceCode.Web.Api.Common;
using SourceCode.Web.Api.Workflow.Interfaces;
using SourceCode.Workflow.Client;

using AutoMapper;

namespace SourceCode.Web.Api.Workflow.Models
{
  public class ProcessInstanceResponse
  {
    /// <summary>
    /// Kept out of JSON, so the serialized output comes only from the forwarding properties.
    /// </summary>
    [JsonIgnore]
    internal IProcessInstance InternalProcessInstance { get; set; }

    /// <summary>
    /// Leaves InternalProcessInstance null, so every forwarding member throws until it is assigned.
    /// </summary>
    internal ProcessInstanceResponse() { }

    public ProcessInstanceResponse(IProcessInstance processInstance)
    {
      InternalProcessInstance = processInstance;
    }

    public IEnumerable<IWorkflowAttachment> Attachments { get; set; }

    public IEnumerable<IWorkflowComment> Comments { get; set; }

    public IDataFields DataFields => InternalProcessInstance.DataFields;

    public string Description => InternalProcessInstance.Description;

    public int ExpectedDuration
    {
      get => InternalProcessInstance.ExpectedDuration;
      set => InternalProcessInstance.ExpectedDuration = value;
    }

    public string Folder => InternalProcessInstance.Folder;

    public string Folio
    {
      get => InternalProcessInstance.Folio;
      set => InternalProcessInstance.Folio = value;
    }

    public string FullName => InternalProcessInstance.FullName;

    public Guid Guid => InternalProcessInstance.Guid;

    public int ID => InternalProcessInstance.ID;

    public string MetaData => InternalProcessInstance.MetaData;

    public string Name => InternalProcessInstance.Name;

    public IUser Originator => InternalProcessInstance.Originator;

    public int Priority
    {
      get => InternalProcessInstance.Priority;
      set => InternalProcessInstance.Priority = value;
    }

    public DateTime StartDate => InternalProcessInstance.StartDate;

    public ProcessInstance.Status Status1 => InternalProcessInstance.Status1;

    public string ViewFlow => InternalProcessInstance.ViewFlow;

    /// <summary>
    /// Needs an AutoMapper mapping from IXmlFields to List&lt;XmlField&gt;, and builds a new list
    /// on every read.
    /// </summary>
    public List<XmlField> XmlFields => Mapper.Map<IXmlFields, List<XmlField>>(InternalProcessInstance.XmlFields);

    public IWorkflowAttachment AddAttachment(string fileName, Stream content) { return InternalProcessInstance.AddAttachment(fileName, content); }

    public IWorkflowComment AddComment(string message) { return InternalProcessInstance.AddComment(message); }

    public void Update() { InternalProcessInstance.Update(); }
  }
}
