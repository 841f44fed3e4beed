using System;
using System.ComponentModel;
using SourceCode.Framework;
using SourceCode.Framework.Collections;
using SourceCode.Framework.Design;
using SourceCode.Framework.Serialization;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design
{
    /// <summary>
    /// Represents a SmartObject field part that is used to enable properties of SmartObjects and their sub-objects that are based on the reference properties of complex types to be configurable in the smart object instance configuration.
    /// </summary>
    public class ComplexTypeReferenceFieldPart : SmartObjectFieldPart
    {
        #region Fields

        private string _referenceName;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ComplexTypeReferenceFieldPart"/> class.
        /// </summary>
        public ComplexTypeReferenceFieldPart() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ComplexTypeReferenceFieldPart"/> class.
        /// </summary>
        /// <param name="referenceName">Name of the reference.</param>
        public ComplexTypeReferenceFieldPart(string referenceName): this()
        {
            ReferenceName = referenceName;   
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SmartObjectFieldPart"/> class.
        /// </summary>
        /// <param name="smartFormatProperties">A <see cref="SmartFormatProperties"/> instance that contains the SmartObject properties to include.</param>
        /// <exception cref="ArgumentNullException">An <see cref="ArgumentNullException"/> is thrown if the <paramref name="smartFormatProperties"/> parameter is <c>null</c>.</exception>
        public ComplexTypeReferenceFieldPart(SmartFormatProperties smartFormatProperties) : base(smartFormatProperties) {}

        /// <summary>
        /// Initializes a new instance of the <see cref="SmartObjectFieldPart"/> class.
        /// </summary>
        /// <param name="referenceName">A <see cref="string"/> value containing the reference name used to configure the SmartObject.</param>
        /// <param name="smartFormatProperties">A <see cref="SmartFormatProperties"/> instance that contains the SmartObject properties to include.</param>
        /// <exception cref="ArgumentNullException">An <see cref="ArgumentNullException"/> is thrown if the <paramref name="smartFormatProperties"/> parameter is <c>null</c>.</exception>
        public ComplexTypeReferenceFieldPart(string referenceName, SmartFormatProperties smartFormatProperties) : this(smartFormatProperties)
        {
            ReferenceName = referenceName;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether the part only gets its value from another field part as well as those part types cannot be configured on the smart object instance configuration form.
        /// </summary>
        /// <value><c>true</c> if this part can be edited in the instance configuration; otherwise, <c>false</c>.</value>
        public bool CanConfigureInstance
        {
            // Always false, so this part is never edited on the instance configuration form.
            get { return false; }
        }

        /// <summary>
        /// Gets the reference name that will be used to configure the SmartObject instance.
        /// </summary>
        /// <value>The name of the reference.</value>
        public string ReferenceName
        {
            get
            {
                if (!IsDisposed)
                {
                    // An empty name is filled from the display name on first read and kept through
                    // the setter.
                    if (String.IsNullOrEmpty(_referenceName) && DisplayName != null)
                    { 
                        ReferenceName = DisplayName.DesignTimeValue;
                    }
                }
                return _referenceName; 
            }
            set{ this.OnNotifyPropertyChanged("ReferenceName", ref _referenceName, value);}
        }

        /// <summary>
        /// Saved under its own name so loading recreates this type and not the base field part.
        /// </summary>
        protected override string SerializationName
        {
            get
            {
                return "ComplexTypeReferenceFieldPart";
            }
        }

        /// <summary>
        /// Gets the text that will be displayed.
        /// </summary>
        public override string Text
        {
            get
            {
                string text = String.Empty;
                if (!String.IsNullOrEmpty(ReferenceName))
                {
                    text = ReferenceName;
                }
                else if (!K2Field.IsNullOrEmpty(Name))
                {
                    text = Name.DesignTimeValue;
                }

                // Selected returns are appended, e.g. "Ref.A & B" for returns A and B.
                if (!HideSelectedReturnInText)
                {
                    string seperator = ".";
                    foreach (Return selectedReturn in GetSelectedReturn)
                    {
                        if (selectedReturn != null)
                            text += seperator + selectedReturn.DisplayName.ToString();
                        seperator = " & ";
                    }
                }

            return text;
            }
        }

        /// <summary>
        /// Gets the field part description.
        /// </summary>
        /// <value></value>
        public override string Description
        {
            get
            {
                // The resource gets a line break as argument 0 and the base description as
                // argument 1.
                return string.Format(Resources.ComplextTypeReferenceFieldPart, Environment.NewLine, base.Description);
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <typeparam name="T">The Type.</typeparam>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public override T Clone<T>()
        {
            ComplexTypeReferenceFieldPart _copy = base.Clone<ComplexTypeReferenceFieldPart>();
            // The backing field is copied, so the copy does not trigger the display-name fallback.
            _copy.ReferenceName = this._referenceName;
            return _copy as T;
        }

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="PersistableObject"/> object and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing"><c>True</c> to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (this.IsDisposed)
            {
                return;
            }

            if (disposing)
            {
                _referenceName = String.Empty;
            }
            // Cleared in both paths, so ReferenceName returns null after disposal.
            _referenceName = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Method to execute when the object is loaded.
        /// </summary>
        /// <param name="content">The <see cref="ISerializationInfo"/> instance that contains the information required to load the object into its last saved state.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("ReferenceName"))
            {
                ReferenceName = content.GetPropertyAsString("ReferenceName");
            }
        }

        /// <summary>
        /// Override to implement custom functionality that occurs after the object has been serialized for build-time.
        /// </summary>
        /// <param name="content">The <see cref="ISerializationInfo"/> instance that contains the information required to save the object in its current state.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // Always written, even when null, using the field so the display-name fallback is not
            // run.
            content.SetProperty("ReferenceName", _referenceName);
        }
        #endregion
    }
}
