/*
 * Holds an integer width and height that stay at 0 when built without JSON, or are copied from a
 * JSON object's width and height entries, where a missing entry falls back to its property type's
 * default. CODE_ANALYSIS is defined so that the SuppressMessage attributes, which depend on that
 * symbol, are kept.
 */
#define CODE_ANALYSIS
using System;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json.Linq;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.Draw
{
    [SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.Component(0)]
    public class Size
    {
        public Size()
        {
            InitializeComponent();
        }

        public Size(ComponentController controller, object parent, JObject jsonObject)
        {
            if (jsonObject != null)
            {
                dynamic json = jsonObject;
                // A missing key reads as null through dynamic, so {"width":40} gives width 40 and
                // height 0.
                width = json.width != null ? json.width : GetDefaultValue("width");
                height = json.height != null ? json.height : GetDefaultValue("height");
            }
            else
                InitializeComponent();
        }

        private void InitializeComponent()
        {
        }

        object GetDefaultValue(string propName)
        {
            // A name with no matching public property makes PropertyType throw; for width and
            // height this yields 0.
            Type t = GetType().GetProperty(propName).PropertyType;
            if (t.IsValueType)
                return Activator.CreateInstance(t);
            return null;
        }

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "width")]
        public int width { get; set; }

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "height")]
        public int height { get; set; }
    }
}
