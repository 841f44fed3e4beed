/*
 * Wraps a SmartObject by name and defers both server reads until first use. It keeps two lazily
 * loaded definitions. The cached definition, fetched by name, serves associations, service
 * instances, method input and return properties, and the item definition stream. The direct
 * definition, built from the cached direct XML, serves name, GUID, display name, properties,
 * methods, types and the editable settings. A caller that already holds the direct definition can
 * pass it in, so only the cached definition is fetched later, and setters change that direct
 * definition object held by this wrapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Client;

namespace SourceCode.Runtime.Services.SmartObjects
{
	class LazySmartObject : ISmartObjectDefinition
	{
		private Lazy<SmartObjectDefinition> _directSmartObject;
		private Lazy<SmartObjectDefinition> _smartObjectDefinition;

		/// <summary>
		/// Arguments are checked at once, but neither factory runs here; each Lazy runs its factory
		/// on the first Value access and keeps the result.
		/// </summary>
		public LazySmartObject(ServerAccessLayer smoServerDataLayer, string smartObjectName)
		{
			if (smoServerDataLayer == null)
			{
				throw new ArgumentNullException("serverAccess");
			}

			if (String.IsNullOrEmpty(smartObjectName))
			{
				throw new ArgumentNullException("smartObjectName");
			}

			_smartObjectDefinition = new Lazy<SmartObjectDefinition>(() => (SmartObjectDefinition)smoServerDataLayer.GetSmartObjectDefinition(smartObjectName, SmartObjectDefinitionOptions.Cached));
			_directSmartObject = new Lazy<SmartObjectDefinition>(() => SourceCode.Runtime.Services.SmartObjects.SmartObjectDefinition.Create(smoServerDataLayer.GetCachedDirectSmartObjectXml(smartObjectName)));
		}

		/// <summary>
		/// Replaces the direct-definition loader set by the chained constructor with one that
		/// returns the given object, so the direct XML is not fetched.
		/// </summary>
		public LazySmartObject(ServerAccessLayer smoServerDataLayer, SmartObjectDefinition directSmartObject)
			:this(smoServerDataLayer, directSmartObject.Name)
		{
			if (directSmartObject == null)
			{
				throw new ArgumentNullException("directSmartObject");
			}

			_directSmartObject = new Lazy<SmartObjectDefinition>(() => directSmartObject);
		}

		public IEnumerable<AssociationDefinition> Associations
		{
			get
			{
				return this.SmartObjectDefinition.Associations.Cast<AssociationDefinition>();
			}
		}

		/// <summary>
		/// The explicit interface version yields each association one at a time, typed as the
		/// interface.
		/// </summary>
		System.Collections.Generic.IEnumerable<IAssociationDefinition> ISmartObjectDefinition.Associations
		{
			get
			{
				foreach (AssociationDefinition associationDefinition in SmartObjectDefinition.Associations)
				{
					yield return associationDefinition;
				}
			}
		}

		public string BaseServiceObjectName
		{
			get
			{
				return DirectSmartObject.BaseServiceObjectName;
			}
			set
			{
				// Skips the write when the new value equals the current one, ignoring case.
				if (!DirectSmartObject.BaseServiceObjectName.Equals(value, StringComparison.OrdinalIgnoreCase))
				{
					DirectSmartObject.BaseServiceObjectName = value;
				}
			}
		}

		private SmartObjectDefinition DirectSmartObject
		{
			get
			{
				return _directSmartObject.Value;
			}
		}

		public string DisplayName
		{
			get
			{
				return DirectSmartObject.DisplayName;
			}
		}

		/// <summary>
		/// Reading this triggers the direct-definition load and reports whether it produced a
		/// non-null object.
		/// </summary>
		public bool Exists
		{
			get
			{
				return DirectSmartObject != null;
			}
		}

		public Guid Guid
		{
			get
			{
				return DirectSmartObject.Guid;
			}
		}

		/// <summary>
		/// An object counts as deployable unless its types include System, Internal or
		/// OutOfBoxReport.
		/// </summary>
		public bool IsDeployable
		{
			get
			{
				return !DirectSmartObject.Types.Contains(SmartObjectDefinitionType.System) &&
					   !DirectSmartObject.Types.Contains(SmartObjectDefinitionType.Internal) &&
					   !DirectSmartObject.Types.Contains(SmartObjectDefinitionType.OutOfBoxReport);
			}
		}

		public string Name
		{
			get
			{
				return DirectSmartObject.Name;
			}
		}

		public IEnumerable<ISmartPropertyDefinition> Properties
		{
			get
			{
				return DirectSmartObject.Properties;
			}
		}

		private SmartObjectDefinition SmartObjectDefinition
		{
			get
			{
				return _smartObjectDefinition.Value;
			}
		}

		public IEnumerable<IServiceInstance> ServiceInstances
		{
			get
			{
				var serviceInstances = SmartObjectDefinition.GetAllServiceInstances();
				foreach (ServiceInstance serviceInstance in serviceInstances)
				{
					yield return serviceInstance;
				}
			}
		}

		public IEnumerable<ISmartMethodDefinition> Methods
		{
			get
			{
				foreach(SmartMethodDefinition method in GetMethods())
					yield return method;
			}
		}

		public bool CanDataDeploy
		{
			get
			{
				return IsDataDeployable();
			}
		}

		public IEnumerable<string> SmartBoxServiceObjectNames
		{
			get
			{
				foreach (string serviceObjectName in this.DirectSmartObject.GetSmartBoxServiceObjectNames())
				{
					yield return serviceObjectName;
				}
			}
		}

		public System.IO.Stream GetItemDefinition()
		{
			return SmartObjectDefinition.GetItemDefinition();
		}

		/// <summary>
		/// Maps each parameter name of the named method to its type; ToDictionary throws if two
		/// parameters share a name.
		/// </summary>
		internal Dictionary<string, PropertyDefinitionType> GetMethodParameters(string methodName)
		{
			return DirectSmartObject.Methods[methodName].Parameters.Select(p => new  { Name = p.Name, PropertyType = p.Type }).ToDictionary(a => a.Name, a => a.PropertyType);
		}

		private IEnumerable<SmartMethodDefinition> GetMethods()
		{
			foreach(SmartMethodDefinition method in this.DirectSmartObject.Methods)
				yield return method;
		}

		internal IEnumerable<SmartPropertyDefinition> GetMethodReturnProperties(string methodName)
		{
			return SmartObjectDefinition.Methods[methodName].GetReturnProperties();
		}

		internal IEnumerable<SmartPropertyDefinition> GetMethodInputProperties(string methodName)
		{
			return SmartObjectDefinition.Methods[methodName].GetInputProperties();
		}

		/// <summary>
		/// Data deployment requires the SmartBox base service instance. Every service instance from
		/// the cached definition must also be SmartBox, and its first service object must be named
		/// as this object's base service object. With no service instances, the base check alone
		/// decides. For example, a second service instance with another GUID makes the result
		/// false.
		/// </summary>
		private bool IsDataDeployable()
		{
			if (DirectSmartObject.BaseServiceInstanceGuid != Constants.SmartBoxServiceInstanceGuid)
				return false;

			foreach (IServiceInstance serviceInstance in this.ServiceInstances)
			{
				if (serviceInstance.Guid != Constants.SmartBoxServiceInstanceGuid || ((ServiceInstance)serviceInstance).ServiceObjects[0].Name != this.BaseServiceObjectName)
					return false;
			}

			return true;
		}

		public AssociationDefinition GetDeploymentAssociation(string name)
		{
			// Compares names ignoring case, after deleted associations are filtered out, and
			// returns null when none match.
			return GetDeploymentAssociations().Where(a => String.Compare(a.Name, name, true) == 0).FirstOrDefault();
		}
		
		public IEnumerable<AssociationDefinition> GetDeploymentAssociations()
		{
			// ToList fixes the filtered associations at call time, so later enumeration does not
			// rerun the filter.
			return Associations.Where(a => !a.Delete).ToList();
		}

		public bool IsExtendible
		{
			get
			{
				return DirectSmartObject.IsExtendible;
			}
			set
			{
				DirectSmartObject.IsExtendible = value;
			}
		}

		public System.IO.Stream GetDefinitionWithAssociation(string associationName)
		{
			return DirectSmartObject.GetDefinitionWithAssociation(associationName);
		}

		public List<SmartObjectDefinitionType> Types
		{
			get { return DirectSmartObject.Types; }
			set { DirectSmartObject.Types = value; }
		}
	}
}
