using System.Collections.ObjectModel;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client.Filters
{
	/// <summary>
	/// A list of expressions: in the archive a count and then each expression, in XML sibling
	/// elements inside the caller's element.
	/// </summary>
	public class ExpressionCollection : Collection<Expression>
	{
		internal void Load(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			Items.Clear();
			for (int count = ax.GetInt32(); count > 0; count--)
				Items.Add(Expression.Create(ax));
		}

		internal void Save(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			ax.AddInt32(Count);
			foreach (Expression expression in Items)
				expression.Save(ax);
		}

		/// <summary>
		/// Reads the child expressions of the current element up to its own end tag.
		/// </summary>
		internal void ReadXml(XmlReader reader)
		{
			Clear();

			string name = reader.Name;
			bool isEmpty = reader.IsEmptyElement;
			reader.ReadStartElement();
			if (isEmpty) return;

			while (reader.NodeType != XmlNodeType.EndElement || reader.Name != name)
			{
				Expression expression = Expression.FromXml(reader);
				if (expression != null)
					Add(expression);
			}

			reader.ReadEndElement();
		}

		internal void WriteXml(XmlWriter writer)
		{
			foreach (Expression expression in this)
			{
				if (expression != null)
					expression.ToXml(writer);
			}
		}
	}
}
