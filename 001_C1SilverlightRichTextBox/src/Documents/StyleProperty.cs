namespace C1.Silverlight.RichTextBox.Documents
{
    /// <summary>
    /// A style property of the document's elements: its name in an element's style, the value an
    /// element has when none is set (none: the type's own default), whether an element takes its parent's value, and whether a
    /// change of it flows the text again (a margin does) or only redraws it (a colour).
    /// </summary>
    public class StyleProperty
    {
        public StyleProperty(string name, object defaultValue, bool inherited, bool flowOnChange)
        {
            Name = name;
            DefaultValue = defaultValue;
            Inherited = inherited;
            FlowOnChange = flowOnChange;
        }

        public string Name { get; private set; }

        public object DefaultValue { get; private set; }

        public bool Inherited { get; private set; }

        public bool FlowOnChange { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
