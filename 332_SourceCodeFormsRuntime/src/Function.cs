/*
 * Describes a callable function: id, names, return type, platform, group, icon, description,
 * parameters, and an operator precedence that also marks it as an operator. Create and Load
 * rebuild it from a binary archive and Save writes it back. The two must keep the same field
 * order, which differs from the order of the properties in this class. The id can only be set by
 * Load.
 */
using System;
using System.Collections.ObjectModel;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
	internal sealed class Function
	{
		#region Members

		private Guid _guid;
		private string _name;
		private Filters.ExpressionType _returnType;
		private bool _isVariadic;
		private string _platform;
		private string _fullName;
		private string _displayName;
		private string _icon;
		private string _description;
		private string _group;
		private string _shortName;
		private Collection<FunctionParameter> _parameters;
		private int _operatorPrecedence;

		#endregion

		#region Properties

		public Guid Guid
		{
			get
			{
				return _guid;
			}
		}

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}

		public Filters.ExpressionType ReturnType
		{
			get
			{
				return _returnType;
			}
			set
			{
				_returnType = value;
			}
		}

		/// <summary>
		/// Created on first use, so this getter never returns null, even after Load has set the
		/// field to null.
		/// </summary>
		public Collection<FunctionParameter> Parameters
		{
			get
			{
				if (_parameters == null)
					_parameters = new Collection<FunctionParameter>();
				return _parameters;
			}
		}

		public bool IsVariadic
		{
			get
			{
				return _isVariadic;
			}
			set
			{
				_isVariadic = value;
			}
		}

		public string Platform
		{
			get
			{
				return _platform;
			}
			set
			{
				_platform = value;
			}
		}

		public string FullName
		{
			get
			{
				return _fullName;
			}
			set
			{
				_fullName = value;
			}
		}

		public string DisplayName
		{
			get
			{
				return _displayName;
			}
			set
			{
				_displayName = value;
			}
		}

		public string Icon
		{
			get
			{
				return _icon;
			}
			set
			{
				_icon = value;
			}
		}

		public string Description
		{
			get
			{
				return _description;
			}
			set
			{
				_description = value;
			}
		}

		public string Group
		{
			get
			{
				return _group;
			}
			set
			{
				_group = value;
			}
		}

		public string ShortName
		{
			get
			{
				return _shortName;
			}
			set
			{
				_shortName = value;
			}
		}

		#region Operators

		/// <summary>
		/// Any precedence above zero marks an operator; 0, the default, or a negative value means
		/// an ordinary function.
		/// </summary>
		public bool IsOperator
		{
			get
			{
				return (_operatorPrecedence > 0);
			}
		}

		public int OperatorPrecedence
		{
			get
			{
				return _operatorPrecedence;
			}
			set
			{
				_operatorPrecedence = value;
			}
		}

		#endregion

		#endregion

		#region Serialization

		/// <summary>
		/// The only path that fills the id, through Load on a fresh instance.
		/// </summary>
		internal static Function Create(ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax", String.Format(SR.GetString("ErrorArgumentNull"), "ax"));

			var item = new Function();
			item.Load(ax);
			return item;
		}

		/// <summary>
		/// Read order is id, name, return type as Int32, platform, full name, group, icon, short
		/// name, variadic flag, precedence, display name and description, then a flag and, if it is
		/// set, a count followed by that many parameters. Unlike Create and Save, Load does not
		/// check ax for null.
		/// </summary>
		internal void Load(ArchiveX ax)
		{
			this._guid = ax.GetGuid();
			this._name = ax.GetString();
			this._returnType = (Filters.ExpressionType)ax.GetInt32();
			this._platform = ax.GetString();
			this._fullName = ax.GetString();
			this._group = ax.GetString();
			this._icon = ax.GetString();
			this._shortName = ax.GetString();
			this._isVariadic = ax.GetBool();
			this._operatorPrecedence = ax.GetInt32();
			this._displayName = ax.GetString();
			this._description = ax.GetString();
			// Save writes false both for no list and for an empty list, so an empty list comes
			// back as null.
			if (ax.GetBool())
			{
				this._parameters = new Collection<FunctionParameter>();
				int paramCount = ax.GetInt32();
				for (int i = 0; i < paramCount; i++)
				{
					this._parameters.Add(FunctionParameter.Create(ax));
				}
			}
			else
			{
				this._parameters = null;
			}
		}

		internal void Save(ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax", SR.GetString("ErrorArgumentNull"));

			ax.AddGuid(this._guid);
			ax.AddString(this._name);
			ax.AddInt32((int)this._returnType);
			ax.AddString(this._platform);
			ax.AddString(this._fullName);
			ax.AddString(this._group);
			ax.AddString(this._icon);
			ax.AddString(this._shortName);
			ax.AddBool(this._isVariadic);
			ax.AddInt32(this._operatorPrecedence);
			ax.AddString(this._displayName);
			ax.AddString(this._description);
            // Parameters are framed by a bool flag and a count, so each FunctionParameter.Save
            // must write exactly what FunctionParameter.Create reads.
            if (this._parameters != null && (this._parameters.Count > 0))
			{
				ax.AddBool(true);
				ax.AddInt32(this._parameters.Count);
				foreach (FunctionParameter item in this._parameters)
				{
					item.Save(ax);
				}
			}
			else
			{
				ax.AddBool(false);
			}
		}

		#endregion
	}
}
