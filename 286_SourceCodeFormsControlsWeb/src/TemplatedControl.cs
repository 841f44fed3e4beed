using System;
using System.Collections.Generic;
using System.Web.UI;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using BaseControl = SourceCode.Forms.Controls.Web.SDK.BaseControl;


namespace SourceCode.Forms.Controls.Web
{
    /// <summary>
    /// Allows templated controls that use resource based templating for client-side rendering.  Additionally
    /// this control also adheres to the virtual theme concept.  If templates cannot be found in the Virtual theme based
    /// on the ControlID it will search for generic templates.  If still not found it will search for a template based on
    /// the the Control type in the Base templates.  If still not found it will search for generic templates in the base templates.
    /// <strong>Also of note when registering the templated control asset using <see cref="ClientScriptAttribute"/> set the 
    /// useSdkToRenderScripts flag to false. <see cref="SourceCode.Forms.Controls.Web.SDK.Attributes.InjectionOptions"/></strong>
    /// </summary>
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Common.Templating.TemplateManager.js")]
    public class TemplatedControl : BaseControl, IControl
    {
        private const string LOGGING_KEY = "TemplateControl";

        private TemplateContext _context;
        private TemplateResolver _resolver;
        private List<Tuple<string, TemplateBehaviour>> _templatesToLoad;

        public TemplatedControl()
            : base()
        {
            // Type name with dots turned into spaces and upper-cased, e.g. "A.B.Ctl" becomes "A B
            // CTL".
            ServerControlType = GetType().FullName.Replace('.', ' ').ToUpper();
            var foo = this.Page.Controls;
            // Templates to inject are read from class attributes at construction, before the
            // resolver exists.
            GetTemplatesToLoad();
            _resolver = new TemplateResolver(this);
        }

        public TemplatedControl(string tagName)
            : base(tagName)
        {
            ServerControlType = GetType().FullName.Replace('.', ' ').ToUpper();
            GetTemplatesToLoad();
            _resolver = new TemplateResolver(this);
        }

        /// <summary>
        /// Templates are injected before the base builds the children. At runtime they go into one
        /// hidden container on the form shared by the page; at design time they go into this
        /// control.
        /// </summary>
        protected override void CreateChildControls()
        {
            TemplateInjector injector = new TemplateInjector();
            if (State == ControlState.Runtime)
            {
                injector.InjectRuntime(this);
            }
            else
            {
                injector.InjectDesignTime(this);
            }

            base.CreateChildControls();
        }

        /// <summary>
        /// Collects ClientTemplate attributes, including inherited ones, and drops repeated name
        /// and behaviour pairs. Name comparison here is case-sensitive.
        /// </summary>
        private void GetTemplatesToLoad()
        {
            _templatesToLoad = new List<Tuple<string, TemplateBehaviour>>();
            object[] attributes = GetType().GetCustomAttributes(typeof(ClientTemplateAttribute), true);
            if (attributes.Length > 0)
            {
                foreach (ClientTemplateAttribute item in attributes)
                {
                    bool find = false;
                    foreach (Tuple<string, TemplateBehaviour> tool in _templatesToLoad)
                    {
                        if (tool.Item1 == item.Name && tool.Item2 == item.Behaviour)
                        {
                            find = true;
                            break;
                        }
                    }

                    if (!find)
                    {
                        _templatesToLoad.Add(new Tuple<string, TemplateBehaviour>(item.Name, item.Behaviour));
                    }
                }
            }
        }

        /// <summary>
        /// Checks the cache first, then the file system. A template found on disk is cached for
        /// every instance of this control type. When nothing is found, an uncached placeholder is
        /// returned instead of null, so the next call searches again.
        /// </summary>
        protected Template GetTemplate(string name, TemplateBehaviour behaviour = TemplateBehaviour.Default)
        {
            Template template = TemplateCache.Instance.GetTemplate(this, name, behaviour);
            if (template == null)
            {
                template = _resolver.GetTemplate(name, behaviour);
                if (template != null)
                {
                    TemplateCache.Instance.Add(this, template);
                }
                else
                {
                    template = new Template(name);
                }
            }

            // Always a copy, so token replacement does not change the cached template.
            return new Template(template);
        }

        private string GetCurrentTheme()
        {
            // The theme comes from the SFTheme request item, otherwise PLATINUM.
            if (Context != null && Context.Items.Contains("SFTheme"))
            {
                return Context.Items["SFTheme"].ToString();
            }

            return "PLATINUM";
        }

        /// <summary>
        /// Gets/Sets the value of this control's server-side type.  This is written to the data-ControlType attribute
        /// which can be used by the client to determine what this control's type is.  If not set, it will default to the
        /// value of GetType().FullName.TollUpper().
        /// </summary>
        /// <value>The client control type.</value>
        public string ServerControlType
        {
            get { return GetOption("serverControlType", ""); }
            set { SetOption("serverControlType", value, GetType().FullName); }
        }

        internal List<Tuple<string, TemplateBehaviour>> ClientTemplates
        {
            get
            {
                return _templatesToLoad;
            }
        }

        internal TemplateResolver Resolver
        {
            get
            {
                return _resolver;
            }
        }

        protected internal virtual TemplateContext TemplateContext
        {
            get
            {
                // Built once per control from the current request. It stays null while there is no
                // HTTP context.
                if (_context == null && Context != null)
                {
                    _context = new TemplateContext
                    {
                        Path = Context.Request.PhysicalApplicationPath,
                        Theme = GetCurrentTheme()
                    };
                }
                return _context;
            }
        }
    }
}
