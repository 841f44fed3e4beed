/*
 * Builds placeholder templates while an expression is traversed. Each started context gets its own
 * TemplateBuilder: literal values are appended as text, and each context string becomes a numbered
 * placeholder plus a matching description line. StopContext drops the current builder unless it
 * received at least one value and one context. Start and stop calls must pair, because StopContext
 * always acts on the last builder.
 */
using System.Linq;
using System.Text;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Filters;

namespace SourceCode.Forms.Utilities.Translation
{
	public class TemplateBuilder
	{
		internal int _contextCount { get; set; }
		internal int _valueCount { get; set; }

		public bool IsValid
		{
			get
			{
				return this._contextCount != 0 && this._valueCount != 0;
			}
		}
		public StringBuilder TemplateValue { get; set; }
		public StringBuilder TemplateDescription { get; set; }
		public Expression Expression { get; set; }

		public TemplateBuilder()
		{
			TemplateValue = new StringBuilder();
			TemplateDescription = new StringBuilder();
		}

		public void AddValue(string value)
		{
			this.TemplateValue.Append(value);
			this._valueCount++;
		}

		public void AddContext(string context)
		{
			// The tripled braces produce literal braces. For example, the first AddContext("x")
			// appends "[{0}]" to the value and "[{0}]: x" to the description, then raises the
			// count to 1.
			this.TemplateValue.Append($"[{{{_contextCount}}}]");
			this.TemplateDescription.AppendLine($"[{{{_contextCount}}}]: {context}");

			this._contextCount++;
		}
	}

	public class TemplateBuilderCollection : ITraverseContext
	{
		internal System.Collections.Generic.List<TemplateBuilder> Collection { get; set; }
		public bool IsStarted { get; set; }

		public TemplateBuilderCollection()
		{
			this.Collection = new System.Collections.Generic.List<TemplateBuilder>();
		}

		public TemplateBuilder Current { get => Collection.LastOrDefault(); }

		public void StartContext(Expression expression)
		{
			this.IsStarted = true;
			this.Collection.Add(new TemplateBuilder());
			this.Current.Expression = expression;
		}

		public void StopContext()
		{
			this.IsStarted = false;

			// A context without values or without context entries is dropped from the collection.
			if (!this.Current.IsValid)
			{
				this.Collection.Remove(this.Current);
			}
		}

		public void RemoveContext()
		{
		}
	}

}
