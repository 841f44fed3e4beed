/*
 * Prepares the first service object before each call so that it carries a distinguishedName
 * property at position zero, and then hands off to the base execution. An empty value is filled
 * from the RootDSE setting, which GetConfigSection seeds along with turning impersonation off.
 * Errors during this preparation go to ExecutionInfo.HandelException.
 */
namespace SourceCode.Providers.ADProviders.Services {
	using System;
	using SourceCode.SmartObjects.Services.ServiceSDK;
	using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
	using SourceCode.SmartObjects.Services.ServiceSDK.Types;
	using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
	
	public class ADProviderService : ServiceAssemblyBase {
		public ADProviderService() : 
				base(typeof(ADProviderService).Assembly, false) {
		}
		
		public override void Execute() {
			try {
				ServiceObject serviceObject = Service.ServiceObjects[0];
				Property property = null;
				if (serviceObject.Properties.Contains("distinguishedName")) {
					property = serviceObject.Properties["distinguishedName"];
				}
				
				// A missing property is built as a text property typed System.String, so it looks
				// like any declared one.
				if ((property == null)) {
					MetaData metaData = new MetaData();
					metaData.Description = "Unique name that uniquely identifies the current active directory object";
					metaData.DisplayName = "Unique Name";
					metaData.ServiceProperties.Add("proptype", "System.String, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");
					metaData.ServiceProperties.Add("propname", "DistinguishedName");
					Property uniqueNameProperty = new Property("distinguishedName", 
						"System.String, mscorlib, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089", SoType.Text, metaData);
					serviceObject.Properties.Insert(0, uniqueNameProperty);
					property = uniqueNameProperty;
				}
				else {
					// Removing and then re-inserting moves the existing property to index 0
					// without duplicating it.
					serviceObject.Properties.Remove(property);
					serviceObject.Properties.Insert(0, property);
				}

				// A null or empty value falls back to RootDSE, so with the seeded default it
				// becomes "DC=directory,DC=example".
				property.Value = property.Value == null || 
								 property.Value as string == string.Empty ?
								(Service.ServiceConfiguration["RootDSE"]).ToString() : property.Value;
				
			}
			catch (Exception ex) {
				ExecutionInfo.HandelException(ex);
			}
			// This runs even when the preparation above threw.
			base.Execute();
		}
		
		public override void Extend() {
			throw new Exception("The method or operation is not implemented.");
		}
		
		public override string GetConfigSection() {
			Service.ServiceConfiguration.Add("RootDSE", "DC=directory,DC=example");
			Service.ServiceConfiguration.ServiceAuthentication.Impersonate = false;
			return base.GetConfigSection();
		}
	}
}
