/*
 * Holds the identifying attributes of a broker object: a name, related guids, a join flag, a page
 * number, a method, a parent type and a state. It writes these as JSON members and each member is
 * written only when set. Null or empty strings, guids equal to Guid.Empty, and nullable values
 * without a value are left out, so a group with nothing set writes nothing. The member names are
 * the same lowercase names BrokerObject reads as XML attributes.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using SourceCode.Json;

namespace SourceCode.Forms.Runtime.Execution
{
	[DebuggerDisplay("Name={Name}, ParentGuid={ParentGuid}, ContextGuid={ContextGuid}, ContextType={ContextType}, ControlID={ControlID}, InstanceGuid={InstanceGuid}, Method={Method}")]
	internal class BrokerObjectGroup
	{
		#region Properties

		internal string Name { get; set; }
		internal Guid ParentGuid { get; set; }
		internal Guid ContextGuid { get; set; }
		internal string ContextType { get; set; }
		internal bool? Join { get; set; }
		internal string ControlID { get; set; }
		internal Guid InstanceGuid { get; set; }
		internal int? PageNumber { get; set; }
		internal string Method { get; set; }
		internal string ParentType { get; set; }
		internal Guid ViewGuid { get; set; }
		internal string State { get; set; }

		#endregion

		#region Methods

		/// <summary>
		/// Writes name/value members into an object that the caller has opened, in a fixed order.
		/// </summary>
		internal void WriteJson(JsonWriter writer)
		{
			#region Validate
			if(writer == null)
				throw new ArgumentNullException("writer");
			#endregion

			if(!string.IsNullOrEmpty(Name))
				writer.WriteNameValue("name", Name);
			if(ParentGuid != Guid.Empty)
				writer.WriteNameValue("parentid", ParentGuid.ToString());
			if(Join != null)
				writer.WriteNameValue("join", Join.Value ? "true" : "false");
			if(!string.IsNullOrEmpty(ContextType))
				writer.WriteNameValue("contexttype", ContextType);
			if(ContextGuid != Guid.Empty)
				writer.WriteNameValue("contextid", ContextGuid.ToString());
			if(!string.IsNullOrEmpty(ControlID))
				writer.WriteNameValue("controlid", ControlID);
			if(InstanceGuid != Guid.Empty)
				writer.WriteNameValue("instanceid", InstanceGuid.ToString());
			if(!string.IsNullOrEmpty(Method))
				writer.WriteNameValue("method", Method);
			if(PageNumber != null)
				writer.WriteNameValue("pagenumber", PageNumber.Value.ToString(CultureInfo.InvariantCulture));
			if(!string.IsNullOrEmpty(ParentType))
				writer.WriteNameValue("parenttype", ParentType);
			if(ViewGuid != Guid.Empty)
				writer.WriteNameValue("viewid", ViewGuid.ToString());
			if(!string.IsNullOrEmpty(State))
				writer.WriteNameValue("state", State);
		}
		#endregion

		#region ICloneable

		/// <summary>
		/// Every property is a string, a Guid or a nullable value type, so a member-by-member copy
		/// gives an independent group.
		/// </summary>
		internal BrokerObjectGroup Clone()
		{
			return new BrokerObjectGroup
				   {
					   Name = Name,
					   ParentGuid = ParentGuid,
					   ContextGuid = ContextGuid,
					   ContextType = ContextType,
					   Join = Join,
					   ControlID = ControlID,
					   InstanceGuid = InstanceGuid,
					   PageNumber = PageNumber,
					   Method = Method,
					   ParentType = ParentType,
					   ViewGuid = ViewGuid,
					   State = State
				   };
		}

		#endregion
	}
}
