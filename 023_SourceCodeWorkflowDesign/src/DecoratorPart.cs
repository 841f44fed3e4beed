using System;
using System.Text;
using System.Xml;

using SourceCode.Framework;
using SourceCode.Framework.Data;
using SourceCode.Framework.Shared;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design
{
    /// <summary>
    /// DecoratorPart.
    /// </summary>
    [Serializable]
    public sealed class DecoratorPart : K2FieldPart
    {
        /// <summary>
        /// Fixed identifier returned by ResolverId; it ties this part to its resolver, so it must
        /// not change once saved workflows reference it.
        /// </summary>
        private const string _resolverId = "BC27DFC2-A4ED-4A54-99FE-9A0C69FAE13C";
        /// <summary>
        /// Holds a private clone of the wrapped part, so later edits to the caller's part do not
        /// reach this decorator.
        /// </summary>
        private K2FieldPart _decoratorChildPart;
        private DecoratorPartFormatOptions _decoratorPartFormatOption;
        private DecoratorPartOptions _decoratorPartOption;
        private string _additionalData;
        private string _decoratorBullet;

        /// <summary>
        /// Initializes a new instance of the <see cref="DecoratorPart"/> class.
        /// </summary>
        public DecoratorPart()
        { 
            // A decorator starts as a single token; the list formatting is expressed by its
            // options rather than by the IsList flag.
            base.IsList = false;
            // These two defaults are also the values that OnSave skips and OnLoad leaves
            // untouched, so changing one here changes how stored parts without the property load.
            _decoratorPartFormatOption = DecoratorPartFormatOptions.PlainText;
            _decoratorPartOption = DecoratorPartOptions.SimpleList;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DecoratorPart"/> class.
        /// </summary>
        /// <param name="fieldPart"></param>
        public DecoratorPart(K2FieldPart fieldPart)
            : this()
        {
            // Throws if fieldPart is null, because Clone is called on it before any check.
            this._decoratorChildPart = fieldPart.Clone<K2FieldPart>();
        }
    
        /// <summary>
        /// Initializes a new instance of the <see cref="DecoratorPart"/> class.
        /// </summary>
        /// <param name="fieldPart"></param>
        /// <param name="decoratorPartOption"></param>
        public DecoratorPart(K2FieldPart fieldPart, DecoratorPartOptions decoratorPartOption): this(fieldPart)
        {
            _decoratorPartOption = decoratorPartOption;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DecoratorPart"/> class.
        /// </summary>
        /// <param name="fieldPart"></param>
        /// <param name="decoratorPartOption"></param>
        /// <param name="decoratorFormatOption"></param>
        public DecoratorPart(K2FieldPart fieldPart, DecoratorPartOptions decoratorPartOption, DecoratorPartFormatOptions decoratorFormatOption)
            : this(fieldPart, decoratorPartOption)
        {
            _decoratorPartFormatOption = decoratorFormatOption;
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="DecoratorPart"/> class.
        /// </summary>
        /// <param name="fieldPart"></param>
        /// <param name="decoratorPartOption"></param>
        /// <param name="additionalData"></param>
        public DecoratorPart(K2FieldPart fieldPart, DecoratorPartOptions decoratorPartOption, string additionalData)
            : this(fieldPart, decoratorPartOption)
        {
            // This overload leaves the format option at PlainText; there is no constructor that
            // sets both the format option and additional data.
            _additionalData = additionalData;
        }

        #region Public Properties

        /// <summary>
        /// Gets or sets the decorator child part.
        /// </summary>
        /// <value>The decorator child part.</value>
        public K2FieldPart DecoratorChildPart
        {
            get { return _decoratorChildPart; }
            set { this.OnNotifyPropertyChanged<K2FieldPart>("DecoratorChildPart", ref this._decoratorChildPart, value); }
        }

        /// <summary>
        /// Gets or sets the decorator part option.
        /// </summary>
        /// <value>The decorator part option.</value>
        public DecoratorPartOptions DecoratorPartOption
        {
            get { return _decoratorPartOption; }
            set { this.OnNotifyPropertyChanged<DecoratorPartOptions>("DecoratorPartOption", ref this._decoratorPartOption, value); }
        }

        /// <summary>
        /// Gets or sets the decorator part format option.
        /// </summary>
        /// <value>The decorator part format option.</value>
        public DecoratorPartFormatOptions DecoratorPartFormatOption
        {
            get { return _decoratorPartFormatOption; }
            set { this.OnNotifyPropertyChanged<DecoratorPartFormatOptions>("DecoratorPartFormatOption", ref this._decoratorPartFormatOption, value); }
        }

        /// <summary>
        /// Gets or sets the decorator part bullet (such as for email body's numbered list or bulleted list)
        /// </summary>
        /// <value>The decorator part bullet.</value>
        public string DecoratorBullet
        {
            get { return _decoratorBullet; }
            set { this.OnNotifyPropertyChanged<string>("DecoratorBullet", ref this._decoratorBullet, value); }
        }

        /// <summary>
        /// Gets or sets the additional data.
        /// </summary>
        /// <value>The additional data.</value>
        public string AdditionalData
        {
            get { return _additionalData; }
            set { this.OnNotifyPropertyChanged<string>("AdditionalData", ref this._additionalData, value); }
        }
        #region #K2FieldPart Overrride Properties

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
            // Description, DesignTimeValue and Text all come from the wrapped part and fall back
            // to an empty string when none is set.
            get 
            {
                string description = string.Empty;
                if (null != _decoratorChildPart)
                {
                    description = _decoratorChildPart.Description;
                }

                return description;
            }
        }

        /// <summary>
        /// Returns the message of the field part as it will appear in a workflow message. Used in combination with the <see cref="IMessageFieldResolver"/> interface.
        /// </summary>
        /// <value></value>
        public override string DesignTimeValue
        {
            get 
            {
                string designTimeValue = string.Empty;
                if (null != _decoratorChildPart)
                {
                    designTimeValue = _decoratorChildPart.DesignTimeValue;
                }

                return designTimeValue;
            }
        }

        /// <summary>
        /// Retrieves the text that describes or represents the field part.
        /// </summary>
        /// <value></value>
        /// <returns>The value found in the Text property is presented as an item inside the insert token drop-down list for the field part.</returns>
        public override string Text
        {
            get 
            {
                string text = string.Empty;
                if (null != _decoratorChildPart)
                {
                    text = _decoratorChildPart.Text;
                }

                return text;
            }
        }
        #endregion


        #region #Get RuntimeData

        /// <summary>
        /// Called when a valid runtime value should be retrieved.
        /// </summary>
        /// <returns></returns>
        public override string OnGetGetRuntimeData()
        {
            string returnValue;
            // Unlike the other members, this call assumes a child part is set and fails when
            // DecoratorChildPart is null.
            string childPartRuntimeData = ((IRuntimeDataProvider)this.DecoratorChildPart).GetGetRuntimeData();
            StringBuilder stringBuilder = null;
            XmlWriterSettings settings = null;
            try
            {
                stringBuilder = new StringBuilder();
                settings = new XmlWriterSettings();
                // Auto conformance lets the raw child fragment be written inside the element
                // without the writer demanding a single-rooted document.
                settings.ConformanceLevel = ConformanceLevel.Auto;
                using (XmlWriter writer = XmlWriter.Create(stringBuilder, settings))
                {
                    writer.WriteStartElement("DecoratorPart");
                    // The child's runtime data is written unescaped, so it must already be
                    // well-formed XML; the child element comes first and the options follow it.
                    writer.WriteRaw(childPartRuntimeData);
                    writer.WriteElementString("DecoratorPartOption", _decoratorPartOption.ToString());
                    writer.WriteElementString("DecoratorPartFormatOption", _decoratorPartFormatOption.ToString());

                    // AdditionalData is written only when it has content, so readers must treat a
                    // missing element as empty.
                    if (!string.IsNullOrEmpty(_additionalData))
                    {
                        writer.WriteElementString("AdditionalData", _additionalData);
                    }

                    // DecoratorBullet is always written, even when null or empty, giving an empty
                    // element in that case.
                    writer.WriteElementString("DecoratorBullet", _decoratorBullet);

                    writer.WriteEndElement();
                    writer.Flush();
                    writer.Close();

                    // Read before the using block ends; Close has already flushed everything into
                    // the builder.
                    returnValue = stringBuilder.ToString();
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                settings = null;
                if (null != stringBuilder)
                {
                    stringBuilder = null;
                }
            }

            return returnValue;
        }

        #endregion

        #region #Set RuntimeData

        /// <summary>
        /// Called when runtime data should be stored.
        /// </summary>
        /// <returns></returns>
        public override string OnGetSetRuntimeData()
        {
            // Storing runtime data is delegated to the wrapped part; with no child, nothing is
            // stored.
            string returnValue = string.Empty;
           
            if (null != _decoratorChildPart)
            {
                returnValue = _decoratorChildPart.OnGetSetRuntimeData();
            }

            return returnValue;
        }
        #endregion
        #endregion K2FieldPart Overrride Properties

        #region #ISerializable Overrride Methods

        /// <summary>
        /// Called when [save].
        /// </summary>
        /// <param name="content">The content. </param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            if (null != _decoratorChildPart)
            {
                content.SetProperty("DecoratorChildPart", _decoratorChildPart);
            }
            // Default option values are left out of the saved content; OnLoad then keeps the
            // constructor defaults, so the pair must stay in step.
            if (_decoratorPartOption != DecoratorPartOptions.SimpleList)
            {
                content.SetProperty("DecoratorPartOption", _decoratorPartOption);
            }
            if (_decoratorPartFormatOption != DecoratorPartFormatOptions.PlainText)
            {
                content.SetProperty("DecoratorPartFormatOption", _decoratorPartFormatOption);
            }
            if (!string.IsNullOrEmpty(_additionalData))
            {
                content.SetProperty("AdditionalData", _additionalData);
            }
            if (!string.IsNullOrEmpty(_decoratorBullet))
            {
                content.SetProperty("DecoratorBullet", _decoratorBullet);
            }
        }

        /// <summary>
        /// Called when [load].
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("DecoratorChildPart"))
            {
                // Goes through the property setter, so loading raises a change notification; a
                // stored object that is not a K2FieldPart loads as null.
                this.DecoratorChildPart = content.GetPropertyAsPersistableObject("DecoratorChildPart") as K2FieldPart;
            }
            if (content.HasProperty("DecoratorPartOption"))
            {
                // Parsing ignores case, and an unknown name throws instead of falling back to the
                // default.
                this.DecoratorPartOption = (DecoratorPartOptions) Enum.Parse(typeof (DecoratorPartOptions),
                                                                             content.GetPropertyAsString(
                                                                                 "DecoratorPartOption"), true);
            }
            if (content.HasProperty("DecoratorPartFormatOption"))
            {
                this.DecoratorPartFormatOption = (DecoratorPartFormatOptions) Enum.Parse(typeof (DecoratorPartFormatOptions),
                                                                             content.GetPropertyAsString(
                                                                                 "DecoratorPartFormatOption"), true);
            }
            if (content.HasProperty("AdditionalData"))
            {
                this.AdditionalData = content.GetPropertyAsString("AdditionalData");
            }
            if (content.HasProperty("DecoratorBullet"))
            {
                this.DecoratorBullet = content.GetPropertyAsString("DecoratorBullet");
            }
        }
        #endregion

        #region #Clone/Dispose Methods

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns>A new object that is a copy of the current instance.</returns>
        public override T Clone<T>()
        {
            // Non-default options are copied across explicitly; defaults are left as set by the
            // clone's own construction.
            DecoratorPart clonedPart = base.Clone<DecoratorPart>();

            if (null != _decoratorChildPart)
            {
                // The child is deep-cloned so the copy and the original never share a wrapped
                // part.
                clonedPart.DecoratorChildPart = _decoratorChildPart.Clone<K2FieldPart>();
            }
            if (_decoratorPartFormatOption != DecoratorPartFormatOptions.PlainText)
            {
                clonedPart.DecoratorPartFormatOption = _decoratorPartFormatOption;
            }
            if (_decoratorPartOption != DecoratorPartOptions.SimpleList)
            {
                clonedPart.DecoratorPartOption = _decoratorPartOption;
            }
            // Bullet and additional data are always copied, null included.
            clonedPart.DecoratorBullet = _decoratorBullet;
            clonedPart.AdditionalData = _additionalData;

            return clonedPart as T;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (this.IsDisposed)
            {
                return;
            }

            // The child is disposed only on explicit disposal, but the reference is dropped on
            // both paths.
            if ((disposing) && (null != _decoratorChildPart) && (null != _decoratorChildPart))
            {
                _decoratorChildPart.Dispose();
            }

            _decoratorChildPart = null;
            base.Dispose(disposing);
        }
        #endregion
    }
}
