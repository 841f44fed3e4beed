using System;
using SourceCode.Workflow.Wizards.SimpleRules;
using SourceCode.Forms.Authoring;

namespace SourceCode.Workflow.Wizards.Forms.Pages.ClientEvent
{
    /// <summary>
    /// Class handling form parameters.
    /// </summary>
    public class FormParameter
    {
        public FormParameter(K2TextBoxWrapper name, K2TextBoxWrapper value)
        {
            this.Name = name;
            this.Value = value;
            // Every new parameter starts as text; the type can be changed later through the
            // setter.
            this.Type = ParameterDataType.Text;
        }

        public K2TextBoxWrapper Name { get; private set; }

        public K2TextBoxWrapper Value { get; private set; }

        public ParameterDataType Type { get; set; }
    }
}
