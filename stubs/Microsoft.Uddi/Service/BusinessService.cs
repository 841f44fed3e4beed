// Stand-in for a UDDI business service with its binding templates.
using Microsoft.Uddi.Binding;

namespace Microsoft.Uddi.Service
{
    public class BusinessService
    {
        private readonly BindingTemplateCollection _bindingTemplates = new BindingTemplateCollection();

        public string ServiceKey { get; set; }

        public BindingTemplateCollection BindingTemplates { get { return _bindingTemplates; } }
    }
}
