using System.Collections.Generic;

namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// The style values an element sets, by property name; a copy is independent of its source.
    /// </summary>
    public class C1TextElementStyle
    {
        private readonly Dictionary<string, object> _values;

        public C1TextElementStyle()
        {
            _values = new Dictionary<string, object>();
        }

        public C1TextElementStyle(C1TextElementStyle style)
        {
            _values = style == null ? new Dictionary<string, object>() : new Dictionary<string, object>(style._values);
        }

        public object this[string property]
        {
            get
            {
                object value;
                return _values.TryGetValue(property, out value) ? value : null;
            }
            set { _values[property] = value; }
        }
    }
}
