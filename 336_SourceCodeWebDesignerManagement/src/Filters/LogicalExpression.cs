/*
 * Defines the base for operator expressions whose result is Boolean, and a collection of them that
 * round-trips through a binary ArchiveX and through XML fragments. Save writes a count and then
 * each expression; Load reads the same count and rebuilds each one with Expression.Create, so both
 * must keep this order. ToXml writes each item as a sibling element, and FromXml reads those
 * siblings back.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Xml;
using SourceCode.Serialization;
using SourceCode.Utilities;

namespace SourceCode.WebDesigner.Management.Filters
{
	/// <summary>An abstract class that provides the basic functionality for common logical expression types.</summary>
    public abstract class LogicalExpression : OperatorExpression
    {
		/// <summary>Initializes a new instance of the <see cref="T:SourceCode.WebDesigner.Management.Filters.LogicalExpression"></see> class.</summary>
		protected LogicalExpression() { }

		/// <summary>
		/// Fixes the result type to ExpressionType.Boolean, whatever operand types a subclass
		/// accepts.
		/// </summary>
		protected LogicalExpression(OperatorType logicalOperator, OperatorArity operatorArity, Expression.ExpressionTypes operandTypes, params Expression[] operands)
			: base(logicalOperator, operatorArity, ExpressionType.Boolean, operandTypes, operands)
        {
        }
    }

    public class LogicalExpressionCollection : Collection<LogicalExpression>
    {
		/// <summary>Deserializes <see cref="T:SourceCode.WebDesigner.Management.Filters.LogicalExpressionCollection"></see> from an archive.</summary>
		/// <param name="ax">An <see cref="T:SourceCode.Serialization.ArchiveX"></see> instance from which this collection is deserialized.</param>
		internal void Load(ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			// Clearing first makes Load replace the contents instead of appending to them.
			this.Items.Clear();
			// This is the count that Save writes first; a mismatch shifts every later read in the
			// archive.
			int expressionCount = Convert.ToInt32(ax.GetInt32());
			for (int i = 0; i < expressionCount; i++)
			{
				// The cast throws InvalidCastException if the archive holds a non-logical
				// expression at this position.
				LogicalExpression expression = (LogicalExpression)Expression.Create(ax);
				this.Items.Add(expression);
			}
		}

		internal void Save(ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			ax.AddInt32(this.Count);
			foreach (LogicalExpression expression in this.Items)
				expression.Save(ax);
		}


		// Methods
		public static LogicalExpressionCollection FromXml(string xml)
		{
			// Null or empty input returns null rather than an empty collection.
			if (String.IsNullOrEmpty(xml))
				return null;

			var collection = new LogicalExpressionCollection();
			using (StringReader sr = new StringReader(xml))
			{
				var xrs = new XmlReaderSettings();
				// Fragment conformance allows several top-level elements, which is what ToXml
				// produces.
				xrs.ConformanceLevel = ConformanceLevel.Fragment;
				using (XmlReader reader = XmlReader.Create(sr, xrs))
				{
					if (reader.Read())
					{
						LogicalExpression subExpression;
						// Reading stops at the first null result, so any elements after it are
						// never read.
						do
						{
							subExpression = (LogicalExpression)Expression.FromXml(reader);
							if (subExpression != null)
								collection.Add(subExpression);
						}
						while (subExpression != null);
					}
				}
			}

			return collection;
		}

		public string ToXml()
		{
			var sb = new StringBuilder();

			var xws = new XmlWriterSettings();
			xws.OmitXmlDeclaration = true;
			xws.NewLineHandling = NewLineHandling.Entitize;
			xws.ConformanceLevel = ConformanceLevel.Fragment;
			using (XmlWriter writer = XmlWriter.Create(sb, xws))
			{
				this.WriteXml(writer);
			}

			return sb.ToString();
		}

		internal void ReadXml(XmlReader reader)
		{
			this.Clear();

			// The reader must sit on the wrapping element; its children are read until that
			// element's end tag.
			string startItemElementName = reader.Name;
			bool isEmptyElement = reader.IsEmptyElement;
			reader.ReadStartElement();
			if (isEmptyElement)
				return;

			while (reader.NodeType != XmlNodeType.EndElement
				&& reader.Name != startItemElementName)
			{
				LogicalExpression expression = (LogicalExpression)Expression.FromXml(reader);
				if (expression != null)
					this.Add(expression);
			}
			// Consumes the wrapper's end tag so the caller resumes after it.
			reader.ReadEndElement();
		}

		internal void WriteXml(XmlWriter writer)
		{
			// An empty collection writes nothing. ToXml then returns an empty string, which
			// FromXml turns into null.
			if (this.Count > 0)
			{
				foreach (LogicalExpression expression in this)
				{
					// Null entries are skipped, so they are lost on a round trip.
					if (expression != null)
						expression.ToXml(writer);
				}
			}
		}
	}

}
