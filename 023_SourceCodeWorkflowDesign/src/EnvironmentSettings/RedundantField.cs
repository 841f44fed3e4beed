/*
 * Reads a field's name and type id back from serialized content and exposes both as read-only
 * properties. Nothing in the class sets them except OnLoad.
 */
using System;
using System.Collections;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Design;

namespace SourceCode.Workflow.Design.EnvironmentSettings
{
	/// <summary>
	/// The redundant field acts as placeholder when an object has been moved or deprecated.
	/// </summary>
	internal sealed class RedundantField : PersistableObject
	{
		private string _fieldName;
		private string _fieldTypeId;

		public RedundantField()
		{}

		#region Properties

		public string FieldName
		{
			get { return _fieldName; }
		}

		public string FieldTypeId
		{
			get { return _fieldTypeId; }
		}

		#endregion

		#region Contained List
		protected override IEnumerable ContainedList
		{
			get { throw new Exception("The method or operation is not implemented."); }
		}
		#endregion

		#region Serialization Methods


		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);	

			// Each value is read only if present, so a missing entry leaves that property null.
			if (content.HasProperty("FieldTypeId"))
			{
				_fieldTypeId = content.GetPropertyAsString("FieldTypeId");
			}

			if (content.HasProperty("FieldName"))
			{
				_fieldName = content.GetPropertyAsString("FieldName");
			}
		}
		#endregion

		#region Dispose

		protected override void Dispose(bool disposing)
		{
			// References are cleared before the base disposes.
			_fieldName = null;
			_fieldTypeId = null;
			base.Dispose(disposing);
		}

		#endregion
	}
}
