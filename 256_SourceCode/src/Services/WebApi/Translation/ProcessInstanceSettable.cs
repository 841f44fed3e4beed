/*
 * A mutable implementation of IProcessInstance with a public setter on every member, so a process
 * instance can be filled in property by property.
 */
using System;
using System.Collections.Generic;

using SourceCode.Client.Workflow;

namespace SourceCode.Services.WebApi.Translation
{
	class ProcessInstanceSettable : IProcessInstance
	{
		/// <summary>
		/// Both field dictionaries start null and nothing here creates them, so callers must assign
		/// them before use.
		/// </summary>
		public IDictionary<string, IDataField> DataFields { get; set; }
		public IDictionary<string, IXmlField> XmlFields { get; set; }
		public string Name { get; set; }
		public string FullName { get; set; }
		public string Description { get; set; }
		public TimeSpan ExpectedDuration { get; set; }
		public Guid Guid { get; set; }
		public int Id { get; set; }
		public string FormUrl { get; set; }
		public int Priority { get; set; }
		public DateTime StartDate { get; set; }
		public ProcessInstanceStatus Status { get; set; }
		public string Folio { get; set; }
	}
}
