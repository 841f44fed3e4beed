/*
 * Represents a function call inside a filter expression: a name plus an ordered list of parameter
 * expressions, which are expressions themselves. Save writes a type tag before the fields, but
 * Load starts after that tag. Whatever reads the tag therefore chooses the type and then calls
 * Load. The XML methods and Translate pass straight through to the parameter collection.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client.Filters
{
	/// <summary>
	/// A named function applied to parameter expressions; in XML the element carries its name.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("{Name}")]
	public class FunctionExpression : Expression
	{
		private ExpressionCollection _parameters;

		internal FunctionExpression()
		{
		}

		internal FunctionExpression(string name)
		{
			ThrowHelper.CheckNullOrEmpty("name", name);
			Name = name;
		}

		public string Name { get; internal set; }

		public IList<Expression> Parameters
		{
			get
			{
				// Created on first access, so a function with no parameters returns an empty list
				// rather than null.
				if (_parameters == null)
					_parameters = new ExpressionCollection();
				return _parameters;
			}
		}

		/// <summary>
		/// Reads what follows the FUNCTION_EXPRESSION tag: result type, name, then the parameters.
		/// </summary>
		internal override void Load(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			ExpressionType = (ExpressionType)ax.GetInt32();
			Name = ax.GetString();
			// A fresh collection replaces any earlier one, so loading twice does not append
			// parameters.
			_parameters = new ExpressionCollection();
			_parameters.Load(ax);
		}

		internal override void Save(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			ax.AddInt32(FUNCTION_EXPRESSION);
			ax.AddInt32((int)ExpressionType);
			ax.AddString(Name);
			((ExpressionCollection)Parameters).Save(ax);
		}

		internal override void ReadXml(XmlReader reader)
		{
			((ExpressionCollection)Parameters).ReadXml(reader);
		}

		internal override void WriteXml(XmlWriter writer)
		{
			((ExpressionCollection)Parameters).WriteXml(writer);
		}

		internal override void Translate(Func<string, string> translate)
		{
			foreach (Expression parameter in Parameters)
				parameter.Translate(translate);
		}
	}
}
