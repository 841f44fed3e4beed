using System;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;
using SourceCode.Framework.Shared;
using SourceCode.Framework.Data;

namespace SourceCode.Workflow.Design
{
    /// <summary>
    /// SmartDefinitionFieldPart.
    /// </summary>
    [Serializable]
    public class SmartDefinitionFieldPart : K2FieldPart
    {
        private string _internalText;
        private PersistableContainerObject _data;

        /// <summary>
        /// Initializes a new instance of the <see cref="SmartDefinitionFieldPart"/> class.
        /// </summary>
        public SmartDefinitionFieldPart() 
        {
        }

        #region Implementation
        /// <summary>
        /// Gets the description for the field part.
        /// </summary>
        /// <value></value>
        /// <returns>The value found in the Description property is presented in the Description tab of the property box.</returns>
        public override string Description
        {
            get
            {
                // The description is fixed text; it does not depend on the stored data.
                return "SmartObject Definition";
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
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the field part resolver ID.
        /// </summary>
        /// <value></value>
        /// <returns>The resolver id.</returns>
        protected override string ResolverId
        {
            get
            {
                // Unlike the other parts, this one returns an empty resolver identifier.
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets or sets the internal text.
        /// </summary>
        /// <value>The internal text.</value>
        public string InternalText
        {
            get
            {
                return _internalText;
            }
            set
            {
                OnNotifyPropertyChanged<string>("InternalText", ref _internalText, value);
            }
        }
        
        
        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>The data.</value>
        public PersistableContainerObject Data
        {
            get
            {
                return _data;
            }
            set
            {
                // Unlike the other setters, this passes an extra true flag to the change
                // notification.
                OnNotifyPropertyChanged<PersistableContainerObject>("Data", ref _data, value, true);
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
                // Text is whatever InternalText holds, null included, since no default is set.
                return _internalText;
            }
        }

        #region ISerializable Overrride Methods
        /// <summary>
        /// Called when [save].
        /// </summary>
        /// <param name="content">The content. </param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            if (!string.IsNullOrEmpty(_internalText))
            {
                content.SetProperty("InternalText", _internalText);
            }

            if (null != _data)
            {
                content.SetProperty("Data", _data);
            }
        }

        /// <summary>
        /// Called when [load].
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("InternalText"))
            {
                _internalText = content.GetPropertyAsString("InternalText");
            }

            if (content.HasProperty("Data"))
            {
                // Direct cast, so a stored object of another type throws instead of loading as
                // null.
                _data = (PersistableContainerObject)content.GetPropertyAsPersistableObject("Data");
            }
        }
        #endregion

        #region Runtime Handlers

        /// <summary>
        /// Called when a valid runtime value should be retrieved.
        /// </summary>
        /// <returns></returns>
        public override string OnGetGetRuntimeData()
        {
            // This part has no runtime data in either direction; it only carries design-time
            // content.
            return string.Empty;
        }

        /// <summary>
        /// Called when runtime data should be stored.
        /// </summary>
        /// <returns></returns>
        public override string OnGetSetRuntimeData()
        {
            return string.Empty;
        }
        #endregion
        #endregion

        #region Clone/Dispose Methods

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns>A new object that is a copy of the current instance.</returns>
        public override T Clone<T>()
        {
            SmartDefinitionFieldPart clonedPart = base.Clone<SmartDefinitionFieldPart>();

            if (null != Data)
            {
                // Data is deep-cloned so the copy and original do not share one container.
                clonedPart.Data = Data.Clone<PersistableContainerObject>();
            }
            clonedPart.InternalText = InternalText;

            return clonedPart as T;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!string.IsNullOrEmpty(_internalText))
                {
                    _internalText = string.Empty;
                }
                if (null != _data)
                {
                    // The container is disposed only on explicit disposal, but the references are
                    // cleared on both paths. The clone's Data is a separate copy, so disposing one
                    // leaves the other intact.
                    _data.Dispose();
                }

            }
            _internalText = null;
            _data = null;

            base.Dispose(disposing);
        }
        #endregion
    }
}
