using System;
using System.ServiceModel.Configuration;

namespace SourceCode.Services.Support
{
    /// <summary>
    /// Custom behavior element to add into the WCF .config file
    /// </summary>
    public class JsonOrXmlWebHttpBehaviorElement : BehaviorExtensionElement
    {
        /// <summary>
        /// Gets the type of the behavior.
        /// </summary>
        /// <value>The type of the behavior.</value>
        public override Type BehaviorType
        {
            // The type reported here must match what CreateBehavior returns, or WCF rejects the
            // config entry.
            get { return typeof(JsonOrXmlWebHttpBehavior); }
        }

        /// <summary>
        /// Creates a behavior extension based on the current configuration settings.
        /// </summary>
        /// <returns>The behavior extension.</returns>
        protected override object CreateBehavior()
        {
            // Each config element use gets a new behavior instance.
            return new JsonOrXmlWebHttpBehavior();
        }
    }
}
