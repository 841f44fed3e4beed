/*
 * Describes one named expression owned by either a form or a view, filled in from an archive
 * stream by Load and read-only to callers afterwards. The constructor used decides whether Form or
 * View is set; the other one stays null.
 */
using System;
using System.ComponentModel;
using System.Text;
using SourceCode.Forms.Client.Filters;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client
{
	/// <summary>
	/// Represents a control expression.
	/// </summary>
	public class ControlExpression : IClientObjectWithGuid
	{
		Guid _guid;
		string _name;
		string _displayName;
		string _displayValue;
		
		Form _form;
		View _view;
		Expression _expression;

		private ControlExpression() { }

		internal ControlExpression(Form form)
		{
			_form = form;
		}

		internal ControlExpression(View view)
		{
			_view = view;
		}

		/// <summary/>
		public Guid Guid 
		{
			get { return _guid; }
		}

		/// <summary/>
		public string Name
		{
			get { return _name; }
		}

		/// <summary/>
		public string DisplayName
		{
			get { return _displayName; }
		}

		/// <summary/>
		public string DisplayValue
		{
			get { return _displayValue; }
		}

		/// <summary/>
		public Form Form 
		{
			get { return _form; }
		}

		/// <summary/>
		public View View
		{
			get { return _view; }
		}

		/// <summary/>
		public Expression Expression
		{
			get { return _expression; }
		}

		internal void Load(ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			// Values are read in stream order: GUID, name, display name, display value, then the
			// expression itself. Changing this order would misalign every later value in the
			// stream.
			_guid = ax.GetGuid();
			_name = ax.GetString();
			_displayName = ax.GetString();
			_displayValue = ax.GetString();

			_expression = Expression.Create(ax);
		}
	}
}
