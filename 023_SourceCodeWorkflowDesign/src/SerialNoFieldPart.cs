using System;

using SourceCode.Framework.Data;
using SourceCode.Framework.Shared;
using SourceCode.Framework;

using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design
{
    /// <summary>
    /// SerialNoFieldPart.
    /// </summary>
    [Serializable] 
    public class SerialNoFieldPart : K2FieldPart
    {
        /// <summary>
        /// Identifier returned by ResolverId; it must stay constant for workflows already saved
        /// with this part.
        /// </summary>
        private const string _resolverId = "103F7A63-4B27-4e64-8283-630D4D352EEE";


        /// <summary>
        /// Initializes a new instance of the <see cref="SerialNoFieldPart"/> class.
        /// </summary>
        public SerialNoFieldPart()
        {
            // The token text is the part's value, and Text, DesignTimeValue and the runtime data
            // all show it unchanged.
            base.Value = "SN={SERIALNO}";
        }

        /// <summary>
        /// Returns the message of the field part as it will appear in a workflow message. Used in combination with the <see cref="IMessageFieldResolver"/> interface.
        /// </summary>
        /// <value></value>
        public override string DesignTimeValue
        {
            get { return this.Value.ToString(); }
        }

        /// <summary>
        /// Retrieves the text that describes or represents the field part.
        /// </summary>
        /// <value></value>
        /// <returns>The value found in the Text property is presented as an item inside the insert token drop-down list for the field part.</returns>
        public override string Text
        {
            get { return this.Value.ToString(); }
        }

        /// <summary>
        /// Called when a valid runtime value should be retrieved.
        /// </summary>
        /// <returns></returns>
        public override string OnGetGetRuntimeData()
        {
            return this.Value.ToString();
        }

        /// <summary>
        /// Called when runtime data should be stored.
        /// </summary>
        /// <returns></returns>
        public override string OnGetSetRuntimeData()
        {
            // A serial-number token only supplies a value and stores no runtime data.
            return string.Empty;
        }

        #region #Field Part Methods
        /// <summary>
        /// Gets the field part resolver ID.
        /// </summary>
        /// <value></value>
        /// <returns>The resolver id.</returns>
        protected override string ResolverId
        {
            get
            {
                return _resolverId;
            }
        }

        /// <summary>
        /// Gets the description for the field part.
        /// </summary>
        /// <value></value>
        /// <returns>The value found in the Description property is presented in the Description tab of the property box.</returns>
        public override string Description
        {
            get { return string.Empty; }
        }


        #endregion
        #region #IPersistable Methods
        /// <summary>
        /// Called when [save].
        /// </summary>
        /// <param name="content">The content. </param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Value is always saved, and OnLoad reads it back without a HasProperty check, so
            // content without it depends on what the base returns for a missing property.
            content.SetProperty("Value", this.Value.ToString());
        }

        #endregion

        #region Clone

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns>A new object that is a copy of the current instance.</returns>
        public override T Clone<T>()
        {
            SerialNoFieldPart clonedPart = base.Clone<SerialNoFieldPart>();

            // Value is copied over after the base clone, so the copy keeps any edited value and
            // not only the constructor default.
            clonedPart.Value = this.Value;

            return clonedPart as T;
        }

        /// <summary>
        /// Called when [load].
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            this.Value = content.GetPropertyAsString("Value");
        }
        #endregion
    }
}
