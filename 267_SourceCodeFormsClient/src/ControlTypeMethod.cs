using System;
using System.Collections.Generic;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client
{
	/// <summary>
	/// A method that a control type offers to rules.
	/// </summary>
	public sealed class ControlTypeMethod
	{
		private readonly List<ControlTypeMethodParameter> _parameters = new List<ControlTypeMethodParameter>();

		internal ControlTypeMethod(ControlType controlType)
		{
			ControlType = controlType;
		}

		public ControlType ControlType { get; private set; }
		public Guid Guid { get; private set; }
		public string Name { get; private set; }
		public string DisplayName { get; private set; }
		public string Description { get; private set; }
		public MethodReturnType ReturnType { get; private set; }

		public IList<ControlTypeMethodParameter> Parameters
		{
			get { return _parameters.AsReadOnly(); }
		}

		/// <summary>
		/// The method's fields, then a flag and the parameters when it has any.
		/// </summary>
		internal void Load(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			Guid = ax.GetGuid();
			Name = ax.GetString();
			DisplayName = ax.GetString();
			Description = ax.GetString();
			ReturnType = (MethodReturnType)ax.GetInt32();

			_parameters.Clear();
			if (ax.GetBool())
			{
				for (int count = ax.GetInt32(); count > 0; count--)
				{
					var parameter = new ControlTypeMethodParameter();
					parameter.Load(ax);
					_parameters.Add(parameter);
				}
			}
		}
	}
}
