/*
 * A field part holds a plain value. Its design-time value, display text and runtime get data are
 * all the value's string form. It supplies no set data or description, and it persists the value
 * as a string under the "Value" property.
 */
using SourceCode.Workflow.Authoring;
using SourceCode.Framework.Rules;
using SourceCode.Framework;
using SourceCode.Framework.Serialization;

namespace SourceCode.Workflow.Design
{
	public class ZoneFieldPart : K2FieldPart
	{
		/// <summary>
		/// This is the same resolver id string that UserFieldPart uses in value-type mode.
		/// </summary>
		private const string _resolverId = "103F7A63-4B27-4e64-8283-630D4D352EEE";
		#region Constructors

		public ZoneFieldPart() 
			: base()
		{
		}

		public ZoneFieldPart(string value)
			: this()
		{
			this.Value = value;
		}
		#endregion

		#region Design Time Value

		public override string DesignTimeValue
		{
			get
			{
				return this.Value.ToString();
			}
		}
		#endregion

		#region Text

		public override string Text
		{
			get
			{
				return this.Value.ToString();
			}
		}
		#endregion

		#region Runtime SCRIPT!

		public override string OnGetGetRuntimeData()
		{
			return base.Value.ToString();
		}

		public override string OnGetSetRuntimeData()
		{
			return string.Empty;
		}
		#endregion

		#region ResolverId
		protected override string ResolverId
		{
			get
			{
				return _resolverId;
			}
		}
		#endregion

		#region Description

		public override string Description
		{
			get
			{
				return string.Empty;
			}
		}
		#endregion

		#region Save
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);
			// A null value writes nothing, and Clone likewise leaves the copy's value as the base
			// clone set it.
			if (this.Value != null)
				content.SetProperty("Value", this.Value.ToString());

		}
		#endregion

		#region Clone
		public override T Clone<T>()
		{
			ZoneFieldPart p = base.Clone<ZoneFieldPart>();
			if (this.Value != null)
				p.Value = this.Value;

			return p as T;
		}
		#endregion

		#region Load
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);
			// The loaded value is the string form that OnSave wrote, even if the saved value was
			// another type.
			Value = content.GetPropertyAsString("Value");
		}
		#endregion
	}
}
