using System;
using System.ComponentModel;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework.Deployment;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Framework.Serialization;

namespace SourceCode.Workflow.Design
{
    /// <summary>
    /// Represents the AD field part.
    /// </summary>
    public class ADFieldPart : K2FieldPart
    {
        /// <summary>
        /// The resolver id used by the AD field part.
        /// </summary>
        private const string _resolverId = "103F7A63-4B27-4e64-8283-630D4D352EEE";

        /// <summary>
        /// Initializes a new instance of the <see cref="ADFieldPart"/> class.
        /// </summary>
        public ADFieldPart() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ADFieldPart"/> class.
        /// </summary>
        /// <param name="value">A static value.</param>
        public ADFieldPart(string value)
            : this()
        {
            Value = value;
        }

        /// <summary>
        /// Gets the field part description for the design-time value.
        /// </summary>
        /// <value></value>
        public override string DesignTimeValue
        {
            get
            {
                // Value is used without a null check, so a part with no value throws here.
                return Value.ToString();
            }
        }

        /// <summary>
        /// Gets the text for the field part.
        /// </summary>
        /// <value></value>
        public override string Text
        {
            get
            {
                return Value.ToString();
            }
        }

        /// <summary>
        /// A method that returns the runtime data value for the item that is returned.
        /// This method should be overridden by the inheriting object so that it provides the correct value to the runtime.
        /// </summary>
        public override string OnGetGetRuntimeData()
        {
            return this.Value.ToString();
        }

        /// <summary>
        /// A method that returns the runtime default data value for the item that is returned.
        /// This method should be overridden by the inheriting object so that it provides the correct value to the runtime.
        /// </summary>
        public override string OnGetSetRuntimeData()
        {
            // No default runtime data; only the get data is supplied.
            return string.Empty;
        }

        /// <summary>
        /// Property to return the resource id for the resolver. If the property is <c>null</c> then the part is not resolved in the runtime.
        /// </summary>
        /// <value>The resolver id.</value>
        protected override string ResolverId
        {
            // Non-null, so this part is resolved at runtime by the resolver with this id.
            get { return _resolverId; }
        }

        /// <summary>
        /// Gets the field part description.
        /// </summary>
        /// <value></value>
        public override string Description
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Override to implement custom functionality that occurs after the object has been serialized for build-time.
        /// </summary>
        /// <param name="content">The <see cref="ISerializationInfo"/> instance that contains the information required to save the object in its current state.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // Saved as a string, so whatever Value holds comes back as a string after loading.
            content.SetProperty("Value", Value.ToString());
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <typeparam name="T">The Type.</typeparam>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public override T Clone<T>()
        {
            ADFieldPart _copy = base.Clone<ADFieldPart>();
            _copy.Value = this.Value;

            return _copy as T;
        }

        /// <summary>
        /// Method to execute when the object is loaded.
        /// </summary>
        /// <param name="content">The <see cref="ISerializationInfo"/> instance that contains the information required to load the object into its last saved state.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            // Read without a presence check; the saved data is expected to hold Value, which
            // OnSave always writes.
            this.Value = content.GetPropertyAsString("Value");
        }
    }
}
