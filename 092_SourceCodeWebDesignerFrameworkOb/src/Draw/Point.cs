/*
 * Holds an integer point that stays at 0,0 when built without JSON, or is filled from a JSON
 * object's x and y, where a missing entry takes its property type's default. CODE_ANALYSIS is
 * defined so that the SuppressMessage attributes, which are conditional on that symbol, are kept.
 */
#define CODE_ANALYSIS
using System;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.Draw
{
    [SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.Component(0)]
    public class Point
    {
        public Point()
        {
            InitializeComponent();
        }

        public Point(ComponentController controller, object parent, JObject jsonObject)
        {
            if (jsonObject != null)
            {
                dynamic json = jsonObject;
                // Under dynamic, a missing key reads as null and a present value converts to int,
                // so {"y":5} gives x 0 and y 5.
                this.x = json.x != null ? json.x : GetDefaultValue("x");
                this.y = json.y != null ? json.y : GetDefaultValue("y");
            }
            else
                this.InitializeComponent();
        }

        private void InitializeComponent()
        {
            

        }
        object GetDefaultValue(string propName)
        {
            // Found by name through reflection; for the int properties here this gives a boxed 0.
            Type t = this.GetType().GetProperty(propName).PropertyType;
            if(t.IsValueType)
                return Activator.CreateInstance(t);
            return null;
        }

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "x")]
        public int x { get; set; }

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "y")]
        public int y { get; set; }

    }
}
