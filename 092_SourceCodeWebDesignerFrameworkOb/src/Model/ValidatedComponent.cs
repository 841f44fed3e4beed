namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.Model
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using Deployment;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
	
	/// <summary>
	/// Exposes ValidatedComponent
	/// </summary>
	[Component(-2)]
	public class ValidatedComponent : Component
    {
		/// <summary>
		/// Gets, sets parent
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "parent")]
		[JsonIgnore]
		public object parent { get; set; }

		/// <summary>
		/// Initializes a new instance of the ValidatedComponent class
		/// </summary>
		public ValidatedComponent()
			: base()
		{
			this.InitializeComponent();
		}

		/// <summary>
		///  Initializes a new instance of the ValidatedComponent class
		/// </summary>
		public ValidatedComponent(ComponentController controller, object parent, JObject jsonObject)
			: base(controller, parent, jsonObject)
		{
			// The base constructor also receives parent, but this property is still set here so
			// the value is held on this class.
			this.parent = parent;
			
			if (jsonObject != null)
			{
				// The dynamic cast makes these member reads resolve at runtime; when the JSON has
				// no such member, Newtonsoft's JObject yields null, and that null goes to
				// CreateVariantList.
				this.errorInformation = controller.CreateVariantList<ErrorInformation>(this, ((dynamic)jsonObject).errorInformation);
				this.childErrorInformation = controller.CreateVariantList<ErrorInformation>(this, ((dynamic)jsonObject).childErrorInformation);
			}
			else
			{
				// Only a null jsonObject gets empty collections here. The JSON path instead relies
				// on the controller for both lists.
				this.InitializeComponent();
			}
		}

		private void InitializeComponent()
		{
			this.errorInformation = new VariantListCollection<ErrorInformation>();
			this.childErrorInformation = new VariantListCollection<ErrorInformation>();
		}

		private object GetDefaultValue(string propName)
		{
			object value = null;
			// GetProperty returns null when no public property has this name, so an unknown
			// propName throws NullReferenceException.
			Type type = GetType().GetProperty(propName).PropertyType;

			// Value types get their zero value, for example 0 for an int. Reference types and
			// nullables stay null.
			if (type.IsValueType)
			{
				value = Activator.CreateInstance(type);
			}

			return value;
		}

		/// <summary>
		/// Gets, sets property that holds the error information
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "error")]
		[SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
		public VariantListCollection<ErrorInformation> errorInformation { get; set; }

		/// <summary>
		/// Gets, sets property that holds the child error information
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "child")]
		[SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
		public VariantListCollection<ErrorInformation> childErrorInformation { get; set; }
	}
}
