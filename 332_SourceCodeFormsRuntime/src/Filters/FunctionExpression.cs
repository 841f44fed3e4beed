/*
 * Represents a named call whose arguments are child expressions, and stores its name and arguments
 * in the archive and XML formats shared by all expressions. In XML the function name is the
 * element name itself: the base ToXml writes it and Expression.FromXml reads it. The element
 * therefore holds only the argument elements.
 */
using System;
using SourceCode.Serialization;

#pragma warning disable 1591

namespace SourceCode.Forms.Runtime.Filters
{
	/// <summary>
	/// Represents a function or method that takes <see cref="Expression"/> parameters.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("{Name}")]
	public class FunctionExpression : Expression
	{
		private string _name;
		private ExpressionCollection _parameters;

		/// <summary>
		/// Expression.Create uses this constructor and then calls Load to fill in the name and
		/// parameters.
		/// </summary>
		internal FunctionExpression()
		{
		}

		public FunctionExpression(string name)
		{
			ThrowHelper.CheckNullOrEmpty(nameof(name), name);
			this._name = name;
		}

		public FunctionExpression(string name, ExpressionType expressionType, params Expression[] parameters)
			: base(expressionType)
		{
			this._name = name;
			// A null or empty argument list leaves _parameters null, and the Parameters getter
			// creates it on first use.
			if (parameters != null && parameters.Length > 0)
			{
				this._parameters = new ExpressionCollection();
				foreach (Expression exp in parameters)
				{
					this._parameters.Add(exp);
				}
			}
		}

		private void ClearParameters()
		{
			if (_parameters != null)
			{
				if (_parameters.Count > 0)
				{
					_parameters.Clear();
				}

				_parameters = null;
			}
		}

		internal override void Load(ArchiveX ax)
		{
			ThrowHelper.CheckNull(nameof(ax), ax);

			// Fields are read in the order Save writes them after the FUNCTION_EXPRESSION tag,
			// which Create has already consumed: expression type, then name, then argument count,
			// then the arguments.
			this.ExpressionType = (ExpressionType)ax.GetInt32();
			_name = ax.GetString();

			// Seed new parameter list
			int count = ax.GetInt32();
			ClearParameters();
			_parameters = new ExpressionCollection();

			// Load parameters
			while (count-- > 0)
			{
				_parameters.Add(Expression.Create(ax));
			}
		}

		internal override void Save(ArchiveX ax)
		{
			ThrowHelper.CheckNull(nameof(ax), ax);

			ax.AddInt32(FUNCTION_EXPRESSION);
			ax.AddInt32((int)this.ExpressionType);
			ax.AddString(_name);

			if (_parameters != null && _parameters.Count > 0)
			{
				// Nulls are counted out first so the stored count equals the number of saved
				// arguments; for [a, null, b] it writes 2, then a, then b.
				int count = 0;
				foreach (Expression parameter in _parameters)
					if (parameter != null)
						count++;
				ax.AddInt32(count);
				foreach (Expression parameter in _parameters)
				{
					if (parameter == null)
						continue;

					parameter.Save(ax);
				}
			}
			else
			{
				ax.AddInt32(0);
			}
		}

		internal override void ReadXml(System.Xml.XmlReader reader)
		{
			// Arguments are replaced, not appended, and an empty element leaves an empty argument
			// list.
			ClearParameters();
			_parameters = new ExpressionCollection();

			string name = reader.Name;
			bool isEmpty = reader.IsEmptyElement;

			reader.ReadStartElement();
			if (isEmpty) return;

			while (reader.NodeType != System.Xml.XmlNodeType.EndElement || reader.Name != name)
			{
				Expression e = Expression.FromXml(reader);
				if (e != null)
				{
					_parameters.Add(e);
				}
			}

			reader.ReadEndElement();
		}

		internal override void WriteXml(System.Xml.XmlWriter writer)
		{
			if (_parameters != null && _parameters.Count > 0)
			{
				foreach (Expression parameter in _parameters)
				{
					if (parameter == null)
						continue;

					parameter.ToXml(writer);
				}
			}
		}

		internal override void Translate(Func<string, string> translate)
		{
			// Passes the translation function to each argument so the whole subtree is translated.
			foreach (Expression e in _parameters)
			{
				e.Translate(translate);
			}
		}

		/// <summary>
		/// Gets the function name.
		/// </summary>
		/// <value>The function name.</value>
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		/// <summary>
		/// Gets the parameters this instance requires.
		/// </summary>
		public System.Collections.Generic.IList<Expression> Parameters
		{
			get
			{
				if (_parameters == null)
				{
					_parameters = new ExpressionCollection();
				}

				return _parameters;
			}
		}
	}
}

#pragma warning restore 1591
