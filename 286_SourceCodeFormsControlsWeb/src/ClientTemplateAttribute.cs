using System;

namespace SourceCode.Forms.Controls.Web
{
    /// <summary>
    /// Specifies a client side template to be include for <see cref="TemplatedControl"/>
    /// </summary>
    /// <remarks>
    /// Instead of specifying a html template and including it on the control
    /// the this attribute can be used which will save the repeated adding of the
    /// template on the control.
    /// <remarks>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ClientTemplateAttribute : Attribute
    {        
        /// <summary>
        /// Initializes a new instance of <see cref="ClientTemplateAttribute"/> using the specific name
        /// </summary>
        /// <param name="name">The client side name of the template</param>
        /// <param name="behaviour">Specifies whether the template should be search theme or not</param>
        public ClientTemplateAttribute(string name, TemplateBehaviour behaviour = TemplateBehaviour.Default)
        {
            // Name is matched, ignoring case, against the part after the underscore in a template
            // file name.
            Name = name;
            Behaviour = behaviour;
        }

        /// <summary>
        /// Specifies the name of the template to load
        /// </summary>
        public string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Specifies whether the name of the template to load based on it's location
        /// </summary>
        public TemplateBehaviour Behaviour
        {
            // Limits the lookup to one tier, or uses all tiers in order for Default.
            get;
            private set;
        }
    }
}
