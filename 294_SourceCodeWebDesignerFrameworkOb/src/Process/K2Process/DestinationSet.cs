/*
 * Models a workflow destination set: a title, a list of expression items and a recipient flag. It
 * is built either empty or from a JSON object through a ComponentController. When JSON is given,
 * missing scalar fields fall back to their property type's default, and the controller builds the
 * item list. Both paths read componentId from the class's Component attribute.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using System;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
    [Component(80010)]
    public class DestinationSet : ValidatedComponent
	{
		[JsonIgnore]
		public object parent { get; set; }

		public DestinationSet()
        {
            InitializeComponent();
        }

		public DestinationSet(ComponentController controller, object parent, JObject jsonObject)
			   : base(controller, parent, jsonObject)
		{
			this.parent = parent;
			if (jsonObject!=null)
			{
				dynamic json = jsonObject;
				// A missing title becomes null, because GetDefaultValue returns null for reference
				// types.
				title = json.title != null ? json.title : GetDefaultValue("title");
				destinationItems = (controller.CreateVariantList<Expression>(this, json.destinationItems));
				// A missing isRecipient becomes false, since Activator.CreateInstance on bool
				// yields its default.
				isRecipient = json.isRecipient != null ? json.isRecipient : GetDefaultValue("isRecipient");
				var attribute = (ComponentAttribute)GetType().GetCustomAttribute(typeof(ComponentAttribute));

				if (attribute != null)
				{
					componentId = attribute.ComponentId;
				}
			}
			else
			{
				// Null JSON leaves an empty item list, the same state the parameterless
				// constructor produces.
				this.InitializeComponent();
			}
		}

        private void InitializeComponent()
        {
			destinationItems =(new VariantListCollection<Expression>());
            var attribute = (ComponentAttribute)GetType().GetCustomAttribute(typeof(ComponentAttribute));
            if (attribute != null)
            {
                componentId = attribute.ComponentId;
            }

        }

        private object GetDefaultValue(string propName)
        {
            // If propName matches no public property, GetProperty gives null and this line throws,
            // so callers must pass exact property names.
            var type = GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            else
            {
                return null;
            }
        }

		public string title { get; set; }
		public VariantListCollection<Expression> destinationItems { get; set; }
		public bool isRecipient { get; set; }

	}


}
