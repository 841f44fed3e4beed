/*
 * Represents one SmartObject property inside a K2 field. Its Name and PropertyType are persisted
 * and cloned, while ParentPart, a SmartObjectFieldPart, supplies the display name shown as Text
 * and in Description. GetName looks up that display name lazily in the parent's return and input
 * properties and caches it. OnGetGetRuntimeData turns the property into a small XML fragment.
 */
using System.IO;
using System.Text;
using System.Xml;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.SmartObjects.Client;

namespace SourceCode.Workflow.Design.SmartFormat.Filters
{
	public class SmartObjectPropertyFieldPart : K2FieldPart
    {
        private string _displayName;
        private string _name;
		private PropertyType _type;

		public SmartObjectPropertyFieldPart()
        {
		}

		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);
			if (content.HasProperty("Name"))
			{
				Name = content.GetPropertyAsString("Name");
			}
			if (content.HasProperty("Type"))
			{
                Type = (PropertyType)content.GetPropertyAsEnum("Type", typeof(PropertyType));
			}
		}

		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			// Name is left out when null or empty, while Type is always written. ParentPart and
			// the cached display name are not saved, so after a load Text stays null until
			// ParentPart is set again.
			if (!string.IsNullOrEmpty(this.Name))
				content.SetProperty("Name", this.Name);
			content.SetProperty("Type", this.Type);
		}

		public override T Clone<T>()
		{
			SmartObjectPropertyFieldPart part = base.Clone<SmartObjectPropertyFieldPart>();
			part.Name = this.Name;
			part.Type = this.Type;
			// ParentPart is shared by reference with the original, not cloned.
			part.ParentPart = ParentPart;
			return part as T;
		}

		public string Name
		{
			get
			{
				return this._name;
			}
			set
			{
				OnNotifyPropertyChanged("Name", ref _name, value);
			}
		}

		public PropertyType Type
		{
			get
			{
				return this._type;
			}
			set
			{
				OnNotifyPropertyChanged("Type", ref _type, value);
			}
		}

		public SmartObjectFieldPart ParentPart {get;set;}

		public override string OnGetGetRuntimeData()
		{
			StringBuilder output = new StringBuilder();
			XmlWriterSettings settings = new XmlWriterSettings();

			try
			{
				settings.ConformanceLevel = ConformanceLevel.Auto;
				using (XmlWriter writer = XmlWriter.Create(output, settings))
				{
					// Writes a fragment of the form
					// <Property><Name>x</Name><Type>y</Type></Property>, where y is the enum
					// member name from ToString.
					writer.WriteStartElement("Property");
					writer.WriteElementString("Name", Name);
                    writer.WriteElementString("Type", Type.ToString());
					writer.WriteEndElement();
					writer.Flush();
				}

				return output.ToString();
			}
			finally
			{
				output = null;
				settings = null;
			}
		}

		public override string Text
		{
			get
			{
				return GetName();
			}
		}

		public override string Description
		{
			get
			{
                return string.Format("Name: {0}\nType: {1}", GetName(), Type.ToString());
			}
		}

		protected override string ResolverId
		{
			get
			{
				return "2783E911-E733-4c4b-BEC4-FBFCB1DA5E6D";
			}
		}

        private string GetName()
        {
            // The search runs only while no display name is cached. If the name found is empty, or
            // nothing matches, the next call searches again.
            if (ParentPart != null && string.IsNullOrEmpty(this._displayName))
            {
                foreach (string key in ParentPart.Properties.Returns.Keys)
                {
                    Return ret = ParentPart.Properties.Returns[key];
                    if (ret.Name == this.Name)
                    {
                        // An empty DisplayName falls back to the property's Name.
                        _displayName = string.IsNullOrEmpty(ret.DisplayName) ? ret.Name : ret.DisplayName;
                        break;
                    }
                }

                // The input search runs even after a return match, so an input with the same Name
                // replaces the display name taken from the returns.
                foreach (string key in ParentPart.Properties.Inputs.Keys)
                {
                    Input input = ParentPart.Properties.Inputs[key];
                    if (input.Name == this.Name)
                    {
                        _displayName = string.IsNullOrEmpty(input.DisplayName) ? input.Name : input.DisplayName;
                        break;
                    }
                }
            }

            return _displayName;
        }

        protected override void Dispose(bool disposing)
		{
			_name = null;
			ParentPart = null;
			base.Dispose(disposing);
		}
    }
}
