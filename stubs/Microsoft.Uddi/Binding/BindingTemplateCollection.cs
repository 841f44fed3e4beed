// Stand-in for the binding templates of a UDDI service.
using System.Collections.Generic;

namespace Microsoft.Uddi.Binding
{
    public class BindingTemplateCollection : List<BindingTemplate>
    {
    }
}
