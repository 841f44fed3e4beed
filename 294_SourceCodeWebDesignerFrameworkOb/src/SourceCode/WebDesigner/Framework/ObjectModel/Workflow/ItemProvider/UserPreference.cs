/*
 * Holds one user preference as three strings (key, value and data type), filled either empty or
 * from a JSON object. When a JSON field is missing, the property falls back to its type's default,
 * found by reflection.
 */
using System;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using Newtonsoft.Json.Linq;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider
{
	///<summary>Serializable entity used to share data</summary>
	[Serializable()]
	[Component]
	public class UserPreference
	{
		#region Constructors
		public UserPreference() 
		{
			InitializeComponent();

		}
		
		///<summary>Creates the object using a JSON object</summary>
		public UserPreference(ComponentController controller, object parent, JObject jsonObject)
		{
			// A null jsonObject leaves all three properties null, the same as the parameterless
			// constructor.
			if(jsonObject != null)
			{
				this.preferenceKey = (((dynamic)jsonObject).preferenceKey != null) ? ((dynamic)jsonObject).preferenceKey : GetDefaultValue("preferenceKey");

				this.preferenceValue = (((dynamic)jsonObject).preferenceValue != null) ? ((dynamic)jsonObject).preferenceValue : GetDefaultValue("preferenceValue");

				this.preferenceDataType = (((dynamic)jsonObject).preferenceDataType != null) ? ((dynamic)jsonObject).preferenceDataType : GetDefaultValue("preferenceDataType");
			}
			else
			{
				InitializeComponent();
			}
		}
		#endregion 
		
		#region Methods
		
		private void InitializeComponent()
		{
		}

		/// <summary>
		/// propName must exactly match a public property of this class. The lookup is by property
		/// type: a missing "preferenceKey" finds type string, a reference type, so it yields null.
		/// </summary>
		private object GetDefaultValue(string propName)
		{
			Type t = this.GetType().GetProperty(propName).PropertyType;
			
			// Value types get a zeroed instance.
			if (t.IsValueType)
				return Activator.CreateInstance(t);
			else
				return null;
		}
		#endregion
		
		#region Attributes
		
		public string preferenceKey { get; set; }

		public string preferenceValue { get; set; }

		public string preferenceDataType { get; set; }

		#endregion
	}
}
