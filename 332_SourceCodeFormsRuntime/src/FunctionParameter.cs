/*
 * One parameter of a function: id, name, type, display name and description. It is rebuilt only
 * through Create, which loads it from a binary archive, and Save writes the same values back.
 */
using System;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
	internal sealed class FunctionParameter
	{
		private Guid _guid;
		private string _name;
		private Filters.ExpressionType _type;
		private string _displayName;
		private string _description;

		public Guid ID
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

		public Filters.ExpressionType Type
		{
			get
			{
				return _type;
			}
			set
			{
				_type = value;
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

		#region Serialization

		/// <summary>
		/// Read order is id, name, display name, description, then type as Int32, and Save must
		/// match it value for value. Create passes ax straight here, so the null check happens in
		/// this method.
		/// </summary>
		private void Load(ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax", String.Format(SR.GetString("ErrorArgumentNull"), "ax"));

			_guid = ax.GetGuid();
			_name = ax.GetString();
			_displayName = ax.GetString();
			_description = ax.GetString();
			_type = (Filters.ExpressionType)ax.GetInt32();
		}

		internal static FunctionParameter Create(ArchiveX ax)
		{
			FunctionParameter item = new FunctionParameter();
			item.Load(ax);
			return item;
		}

		internal void Save(ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax", SR.GetString("ErrorArgumentNull"));

			ax.AddGuid(_guid);
			ax.AddString(_name);
			ax.AddString(_displayName);
			ax.AddString(_description);
			ax.AddInt32((int)_type);
		}

		#endregion
	}
}
