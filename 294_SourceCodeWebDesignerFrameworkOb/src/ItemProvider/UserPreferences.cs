/*
 * Holds one user preference flag, whether canvas selection is inverted. It is filled with defaults
 * or from a JSON object, and an absent key falls back to false through a reflection-based default
 * lookup.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider
{
    [Serializable]
    [Component]
    public class UserPreferences
    {
        public UserPreferences()
        {
            InitializeComponent();
        }

        public UserPreferences(ComponentController controller, object parent, JObject jsonObject)
        {
            if (jsonObject != null)
            {
                dynamic json = jsonObject;
                // A missing canvasSelectionInverted key reads as null through the dynamic JObject,
                // so GetDefaultValue supplies false.
                this.canvasSelectionInverted = (json.canvasSelectionInverted != null) ? json.canvasSelectionInverted : GetDefaultValue(nameof(this.canvasSelectionInverted));
            }
            else
            {
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
        }

        private object GetDefaultValue(string propName)
        {
            // Resolved against the runtime type, so the name must match a public property; a
            // reference-typed property would get null.
            var type = GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
            {
                return System.Activator.CreateInstance(type);
            }
            return null;
        }

        public bool canvasSelectionInverted { get; set; }
    }
}
