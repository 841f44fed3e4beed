/*
 * Wraps one constant value of a primitive type (string, int, bool, DateTime, decimal, double, long
 * or short) as a field part. Each typed constructor records the value together with its runtime
 * type. OnSave writes the value as text, and OnLoad turns that text back into the recorded type
 * when one is known. An XmlEncode flag travels with the value through save, load and clone.
 */
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using System;

namespace SourceCode.Workflow.Design
{
    public class ValueTypePart : K2FieldPart
    {
        bool _xmlEncode;

        public ValueTypePart()
            : base()
        {
            _xmlEncode = false;
        }
        
        /// <summary>
        /// The two-argument overload this chains to already sets the value and type, and
        /// SetModified(false) then leaves a freshly built part marked unmodified.
        /// </summary>
        public ValueTypePart(string value)
            : this(value, false)
        {
            InitializeValueAndType(value);
            SetModified(false);
        }

        public ValueTypePart(string value, bool xmlEncode)
            : this()
        {
            _xmlEncode = xmlEncode;
            InitializeValueAndType(value);
        }

        public ValueTypePart(int value)
            : this()
        {
            InitializeValueAndType(value);
        }

        public ValueTypePart(bool value)
            : this()
        {
            InitializeValueAndType(value);
        }

        public ValueTypePart(DateTime value)
            : this()
        {
            InitializeValueAndType(value);
        }

        public ValueTypePart(decimal value)
            : this()
        {
            InitializeValueAndType(value);
        }

        public ValueTypePart(double value)
            : this()
        {
            InitializeValueAndType(value);
        }

        public ValueTypePart(long value)
            : this()
        {
            InitializeValueAndType(value);
        }

        public ValueTypePart(short value)
            : this()
        {
            InitializeValueAndType(value);
        }

        /// <summary>
        /// A null value leaves Value and ValueType untouched. Otherwise ValueType keeps the runtime
        /// type, e.g. passing 5 records Int32, which OnLoad later uses to rebuild the value from
        /// its saved text.
        /// </summary>
        void InitializeValueAndType(object value)
        {
            if (value != null)
            {
                Value = value;
                ValueType = value.GetType();
            }
        }

        public bool XmlEncode
        {
            get { return _xmlEncode; }
            set
            {
                OnNotifyPropertyChanged("XmlEncode", ref _xmlEncode, value);
            }
        }

        public override string OnGetSetRuntimeData()
        {
            return string.Empty;
        }

        protected internal override string ResolverId
        {
            get
            {
                return "103F7A63-4B27-4e64-8283-630D4D352EEE";
            }
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            
            // The value is saved only as its ToString text, so ValueType is what lets OnLoad
            // recover the original type. XmlEncode is written only when true.
            if (Value != null)
                content.SetProperty("Value", Value.ToString(), true);

            if (_xmlEncode) 
                content.SetProperty("XmlEncode", _xmlEncode);
        }

        public override bool CanWrite 
        { 
            get { return false; } 
        }

        public override T Clone<T>()
        {
          ValueTypePart cloneTo = base.Clone<ValueTypePart>();

            // ICloneable values get their own copy from Clone, and any other value is assigned as
            // is.
            if (Value != null && Value is ICloneable)
                cloneTo.Value = ((ICloneable)Value).Clone();
            else
                cloneTo.Value = Value;
            
            cloneTo._xmlEncode = _xmlEncode;

            return cloneTo as T;
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("Value"))
            {
                // Without a recorded type, the saved text is kept as a string. With one,
                // Convert.ChangeType rebuilds it, e.g. "42" with ValueType Int32 becomes the
                // integer 42. Empty text is stored unconverted, because converting it would throw
                // for numeric types.
                if (ValueType == null)
                {
                    Value = content.GetPropertyAsString("Value");
                }
                else
                {
                    string value = content.GetPropertyAsString("Value");
                    if (!string.IsNullOrEmpty(value))
                        Value = Convert.ChangeType(value, ValueType);
                    else
                        Value = value;
                }
            }

            if (content.HasProperty("XmlEncode"))
                XmlEncode = content.GetPropertyAsBoolean("XmlEncode");
        }

        public override string Description => string.Empty;
    }
}
