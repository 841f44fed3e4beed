/*
 * Adds a control's client templates to the page as hidden divs that client script can read. At
 * runtime all templated controls share one hidden container in the page's form. A template already
 * emitted with the same source and name is not added a second time. At design time each control
 * gets its own container inside itself, with no duplicate check. Each template is taken from
 * TemplateCache first, then from the control's resolver.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace SourceCode.Forms.Controls.Web
{
    /// <summary>
    /// Injects templates into a <see cref="TemplatedControl"/>
    /// </summary>
    public sealed class TemplateInjector
    {
        /// <summary>
        /// This class lets later runtime injections find the shared container instead of creating
        /// another one.
        /// </summary>
        internal const string TEMPLATE_CONTAINER_CLASS = "sfc-cp-template-container";
        internal const string TEMPLATE_CLASS = "sfc-cp-template";

        /// <summary>
        /// Perform runtime template injections
        /// </summary>
        public void InjectRuntime(TemplatedControl control)
        {
            if (control.Page != null)
            {
                // If no form is found, or Page is null, nothing is injected.
                HtmlForm form = GetForm(control.Page);
                if (form != null)
                {
                    HtmlGenericControl container = null;
                    foreach (Control item in form.Controls)
                    {
                        // Only the form's direct children are examined. The first one with exactly
                        // this class attribute is used.
                        if (item is HtmlGenericControl && (item as HtmlGenericControl).Attributes["class"] == TEMPLATE_CONTAINER_CLASS)
                        {
                            container = (HtmlGenericControl)item;
                            break;
                        }
                    }

                    if (container == null)
                    {
                        container = CreateContainer();
                        form.Controls.Add(container);
                    }

                    // Passing true turns on the duplicate check, because several controls write
                    // into this shared container.
                    InjectTemplates(control, container, true);
                }
            }
        }
        
        /// <summary>
        /// Perform Design time template injections
        /// </summary>
        public void InjectDesignTime(TemplatedControl control)
        {
            // Design time always builds a new container in the control itself, so no form lookup
            // or duplicate check is needed.
            HtmlGenericControl container = CreateContainer();
            control.Controls.Add(container);
            InjectTemplates(control, container, false);
        }

        /// <summary>
        /// Injects templates in the templatecontrol container
        /// </summary>
        private void InjectTemplates(TemplatedControl control, HtmlGenericControl templateContainer, bool isRuntime)
        {
            foreach (Tuple<string, TemplateBehaviour> item in control.ClientTemplates)
            {
                //Lookup the cache if it is not found 
                //look at the file system and add it
                
                Template template = TemplateCache.Instance.GetTemplate(control, item.Item1, item.Item2);
                if (template == null)
                {
                    // A template resolved here is used but not added to TemplateCache by this
                    // method.
                    template = control.Resolver.GetTemplate(item.Item1, item.Item2);
                }

                if (template != null)
                {
                    HtmlGenericControl htmlTemplateControl = CreateTemplateDiv(template);
                    // Uses the same key rule as TemplateCache.Add, for example GENERIC for a
                    // Generic template or the upper-cased type name for a Control one.
                    string datasource = "GENERIC";
                    if (template.Type == TemplateBehaviour.ThemeControl || template.Type == TemplateBehaviour.Control)
                    {
                        datasource = control.GetType().FullName.ToUpper();
                    }

                    if (isRuntime)
                    {
                        bool find = false;
                        foreach (HtmlGenericControl item2 in templateContainer.Controls)
                        {
                            // For example, with two instances of one control type on a page, the
                            // second finds matching data-source and data-name values and skips
                            // that template.
                            if (item2.Attributes["data-source"] == datasource && item2.Attributes["data-name"] == template.Name.ToUpper())
                            {
                                find = true;
                                break;
                            }
                        }

                        if (find)
                        {
                            continue;
                        }
                    }

                    htmlTemplateControl.Attributes.Add("data-source", datasource);
                    templateContainer.Controls.Add(htmlTemplateControl);
                }
            }
        }

        /// <summary>
        /// Find the Form
        /// </summary>
        private HtmlForm GetForm(Page page)
        {
            // Only the page's top-level controls are checked. The first HtmlForm found is
            // returned.
            foreach (var item in page.Controls)
            {
                if (item is HtmlForm)
                {
                    return (HtmlForm)item;
                }
            }
            return null;
        }

        /// <summary>
        /// Creates the container to contain all templates
        /// </summary>
        private HtmlGenericControl CreateContainer()
        {
            HtmlGenericControl ctrl = new HtmlGenericControl("div");
            ctrl.Attributes.Add("class", TEMPLATE_CONTAINER_CLASS);
            // Hidden, so the template markup is sent to the client but not shown.
            ctrl.Attributes.Add("style", "display:none");
            return ctrl;
        }
        
        /// <summary>
        /// Creates the template control
        /// </summary>
        private HtmlGenericControl CreateTemplateDiv(Template template)
        {
            HtmlGenericControl control = new HtmlGenericControl("div");
            control.Attributes.Add("class", TEMPLATE_CLASS);
            // Upper case so it matches the upper-cased name comparison in InjectTemplates.
            control.Attributes.Add("data-name", template.Name.ToUpper());
            // Writes the numeric value of the behaviour, not its name.
            control.Attributes.Add("data-type", ((int)template.Type).ToString("d"));
            // Raw template content goes in as is; tokens are not replaced here.
            control.InnerHtml = template.Content;
            return control;
        }
    }
}
