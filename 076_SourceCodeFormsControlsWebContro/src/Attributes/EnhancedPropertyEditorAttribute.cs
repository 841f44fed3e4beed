using System;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.Attributes
{
    /// <summary>
    /// Names the designer editor a reporting control property is edited with.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class EnhancedPropertyEditorAttribute : Attribute
    {
        public EnhancedPropertyEditorAttribute(EditorTemplates template)
        {
            Template = template;
        }

        public EditorTemplates Template { get; private set; }
    }
}
