/*
 * Carries the script, environment and correlation ids; its text form is the environment id, a
 * space, then the script id.
 */
using System;
using SourceCode.JsServiceProvider.Domain;

namespace SourceCode.JsServiceProvider.Host.V1.Models
{
	public class ScriptContext : IScriptContext
	{
		public Guid ScriptId { get; set; }
		public Guid EnvironmentId { get; set; }
		public Guid CorrelationId { get; set; }

		public override string ToString() => $"{EnvironmentId} {ScriptId}";
	}
}
