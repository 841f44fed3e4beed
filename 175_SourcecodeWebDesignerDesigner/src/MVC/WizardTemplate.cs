/*
 * Describes a wizard offered on the ribbon: its id, display text, images, template type and
 * whether its events run on the server or the client. The template type and event type are fixed
 * when the object is built; no setters exist.
 */
using System.Xml.Linq;

namespace Sourcecode.WebDesigner.Designer.MVC
{
	public class WizardTemplate : IRibbonDragDropItem
	{
		#region "WizardTemplateTypes"

		public enum WizardTemplateTypes
		{
			GeneralWizard,
			SmartObjectsWizard,
            DynamicSmartObjectWizard
		}

		#endregion

		#region "WizardEventTypes"

		public enum WizardEventTypes
		{
			Server,
			Client
		}

		#endregion

		private int _id;
		private string _name;
		private string _description;
		private string _image;
		private XElement _parameters;
		private string _tooltipImage;
		private WizardTemplateTypes _wizardType;
		private WizardEventTypes _wizardEventType;

		/// <summary>
		/// Chains with CustomClient false, so a template built with parameters is always a Server
		/// wizard; the boolean constructor leaves Parameters null.
		/// </summary>
		public WizardTemplate(int id, string name, string description, string image, string tooltipImage, WizardTemplateTypes wizardType, XElement parameters)
			: this(id, name, description, image, tooltipImage, wizardType, false)
		{
			this._parameters = parameters;
		}

		public WizardTemplate(int id, string name, string description, string image, string tooltipImage, WizardTemplateTypes wizardType, bool CustomClient)
		{
			this._wizardType = wizardType;
			this._id = id;
			this._name = name;
			this._description = description;
			this._image = image;
			this._tooltipImage = tooltipImage;
			this._wizardEventType = (CustomClient ? WizardEventTypes.Client : WizardEventTypes.Server);
		}

		public int Id
		{
			get { return _id; }
		}

		public string Name
		{
			get { return _name; }
		}

		public string Description
		{
			get { return _description; }
		}

		public string Image
		{
			get { return _image; }
		}

		public string TooltipImage
		{
			get { return _tooltipImage; }
		}

		public WizardTemplateTypes WizardTemplateType
		{
			get { return this._wizardType; }
		}

		public WizardEventTypes WizardEventType
		{
			get { return this._wizardEventType; }
		}

		public XElement Parameters
		{
			get { return this._parameters; }
		}

		/// <summary>
		/// Only SmartObjectsWizard maps to "smartobject"; GeneralWizard and
		/// DynamicSmartObjectWizard both map to "standard".
		/// </summary>
		public string WizardType
		{
			get
			{
				switch (WizardTemplateType)
				{
					case WizardTemplateTypes.SmartObjectsWizard:
						return "smartobject";
					default:
						return "standard";
				}
			}
		}
	}
}
