using System;
using System.Collections;
using SourceCode.Forms.Authoring.Styling;
using SourceCode.Framework;

namespace SourceCode.Forms.Authoring
{
    /// <summary>
    /// Base of the objects that a control stands for (forms, views, panels, areas and layout parts):
    /// they share that control's Guid, <see cref="ControlGuid"/>, and carry properties, design
    /// properties and styles. A clone swaps the Guid for a new one while it runs and puts it back from
    /// ControlGuid; the copy then takes the Guid of its own control's copy through
    /// <see cref="SetClonedControlGuid"/>.
    /// </summary>
    public abstract class BaseControlObject : BaseObject
    {
        private Guid _controlGuid;
        private PropertyCollection _properties;
        private PropertyCollection _designProperties;
        private StyleCollection _styles;

        protected BaseControlObject()
        {
            _controlGuid = Guid;
        }

        /// <summary>
        /// Gets or sets the Guid of the control this object stands for; setting it sets the Guid too.
        /// </summary>
        public Guid ControlGuid
        {
            get { return _controlGuid; }
            set
            {
                _controlGuid = value;
                Guid = value;
            }
        }

        public PropertyCollection Properties
        {
            get { return _properties ?? (_properties = new PropertyCollection(this)); }
        }

        public PropertyCollection DesignProperties
        {
            get { return _designProperties ?? (_designProperties = new PropertyCollection(this)); }
        }

        public StyleCollection Styles
        {
            get { return _styles ?? (_styles = new StyleCollection(this)); }
        }

        public override void SetGuid(Guid guid)
        {
            ControlGuid = guid;
        }

        /// <summary>
        /// Gives a clone the Guid of the clone of the control its original stood for, or keeps its own
        /// Guid when that control was not cloned in the same operation.
        /// </summary>
        internal void SetClonedControlGuid(Guid originalControlGuid)
        {
            var control = GetClonedInstance<PersistableObject>(originalControlGuid);
            ControlGuid = control != null ? control.Guid : Guid;
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            _controlGuid = Guid;

            if (content.HasProperty("Properties"))
                content.GetListProperty("Properties", Properties);
            if (content.HasProperty("DesignProperties"))
                content.GetListProperty("DesignProperties", DesignProperties);
            if (content.HasProperty("Styles"))
                content.GetListProperty("Styles", Styles);
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            if (_properties != null && _properties.Count > 0)
                content.SetListProperty("Properties", _properties);
            if (_designProperties != null && _designProperties.Count > 0)
                content.SetListProperty("DesignProperties", _designProperties);
            if (_styles != null && _styles.Count > 0)
                content.SetListProperty("Styles", _styles);
        }

        public override T Clone<T>()
        {
            var clone = base.Clone<T>() as BaseControlObject;
            if (clone == null)
                return null;

            clone._controlGuid = clone.Guid;
            if (_properties != null)
                foreach (Property property in _properties)
                    clone.Properties.Add(property.Clone<Property>());
            if (_designProperties != null)
                foreach (Property property in _designProperties)
                    clone.DesignProperties.Add(property.Clone<Property>());
            if (_styles != null)
                foreach (Style style in _styles)
                    clone.Styles.Add(style.Clone<Style>());
            return clone as T;
        }

        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed && disposing)
            {
                if (_properties != null)
                    _properties.Dispose();
                if (_designProperties != null)
                    _designProperties.Dispose();
                if (_styles != null)
                    _styles.Dispose();
            }
            _properties = null;
            _designProperties = null;
            _styles = null;
            base.Dispose(disposing);
        }
    }
}
