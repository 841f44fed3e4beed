/*
 * Page class inlineFunctionSFC; its empty Page_Load adds no server-side behaviour on load.
 */
using System;

namespace SourceCode.BeltaTia.uiComponents.smartFieldComposer.plugins.inlineFunction
{
    public class inlineFunctionSFC : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
