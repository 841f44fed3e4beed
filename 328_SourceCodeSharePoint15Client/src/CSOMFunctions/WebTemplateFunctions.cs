/*
 * Fetches SharePoint web templates and narrows them by a list of runtime filter fields, each
 * matched by internal name to one template property. GetWebTemplates(filterFields) gets the full
 * set from the parameterless overload and passes it to FilterWebTemplates, which chains one lazy
 * Where per recognised field, so every filter must match. The Creatable filter and
 * IsWebTemplateCreatable share one rule: a template is creatable when it is not hidden and its
 * name is not in GetWebTemplateNames. GetSupportedWebTemplates and GetUnSupportedWebTemplates
 * build that rule and its complement as delegates.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    public partial class WebTemplateFunctions
    {
        private Context _context;

        public WebTemplateFunctions()
        {
        }

        /// <summary>
        /// Keeps the supplied context; the parameterless constructor leaves _context null.
        /// </summary>
        public WebTemplateFunctions(Context context)
        {
            this._context = context;
        }

        public IEnumerable<WebTemplate> GetWebTemplates(IList<RuntimeField> filterFields)
        {
            IEnumerable<WebTemplate> webTemplates = GetWebTemplates();
            // A null filter list, or an empty template set, returns the unfiltered sequence
            // unchanged; an empty filter list still reaches FilterWebTemplates but passes through
            // with no Where added.
            if (!webTemplates.Any() || filterFields == null)
            {
                return webTemplates;
            }
            return FilterWebTemplates(webTemplates, filterFields);
        }

        public static Boolean IsWebTemplateCreatable(WebTemplate webTemplate)
        {
            // A null template counts as not creatable instead of throwing; for any non-null
            // template the result equals GetSupportedWebTemplates() applied to it.
            if (webTemplate == null)
            {
                return false;
            }

            if (webTemplate.IsHidden)
            {
                return false;
            }
            foreach (string templateType in WebTemplateFunctions.GetWebTemplateNames())
            {
                if (webTemplate.Name == templateType)
                {
                    return false;
                }
            }

            return true;
        }

        public static Func<WebTemplate, bool> GetSupportedWebTemplates()
        {
            // Starts from "not hidden", then ANDs on one name inequality per excluded name, so
            // with the single listed name the predicate is !IsHidden && Name != that name.
            Func<WebTemplate, bool> supportedTemplates = webTemplate => !webTemplate.IsHidden;
            foreach (string templateType in WebTemplateFunctions.GetWebTemplateNames())
            {
                supportedTemplates = WebTemplateFunctions.AndAlso(supportedTemplates, webTemplate => webTemplate.Name != templateType);
            }
            return supportedTemplates;
        }

        public static Func<WebTemplate, bool> GetUnSupportedWebTemplates()
        {
            // This is the exact complement of the supported predicate (IsHidden || Name equals a
            // listed name), so every non-null template satisfies exactly one of the two. Names are
            // compared with ==, which is case-sensitive, unlike the filter fields below.
            Func<WebTemplate, bool> supportedTemplates = webTemplate => webTemplate.IsHidden;
            foreach (string templateType in WebTemplateFunctions.GetWebTemplateNames())
            {
                supportedTemplates = WebTemplateFunctions.OrElse(supportedTemplates, webTemplate => webTemplate.Name == templateType);
            }

            return supportedTemplates;
        }

        private static Func<WebTemplate, bool> AndAlso(Func<WebTemplate, bool> predicate1, Func<WebTemplate, bool> predicate2)
        {
            return arg => predicate1(arg) && predicate2(arg);
        }

        private static Func<WebTemplate, bool> OrElse(Func<WebTemplate, bool> predicate1, Func<WebTemplate, bool> predicate2)
        {
            return arg => predicate1(arg) || predicate2(arg);
        }

        private static IEnumerable<string> GetWebTemplateNames()
        {
            // These names drive both predicate builders and IsWebTemplateCreatable, so adding an
            // entry here changes all three.
            var npnames = new List<string> { "OFFILE#0" };

            return npnames;
        }

        private static IEnumerable<WebTemplate> FilterWebTemplates(IEnumerable<WebTemplate> webTemplates, IList<RuntimeField> filterFields)
        {
            // Each recognised field wraps the sequence in another Where, so fields combine as AND,
            // and names that match no case are ignored. Where is deferred, so nothing is filtered
            // and Value.ToString() is not called until the caller enumerates the result.
            foreach (RuntimeField filterField in filterFields)
            {
                switch (filterField.InternalName)
                {
                    case "Title":
                        // Text fields compare whole values case-insensitively, e.g. Value "team
                        // site" matches Title "Team Site" but not "Team Site 2".
                        webTemplates = webTemplates.Where(webTemplate => webTemplate.Title.Equals(filterField.Value.ToString(), StringComparison.OrdinalIgnoreCase));
                        break;
                    case "Name":
                        webTemplates = webTemplates.Where(webTemplate => webTemplate.Name.Equals(filterField.Value.ToString(), StringComparison.OrdinalIgnoreCase));
                        break;
                    case "Description":
                        webTemplates = webTemplates.Where(webTemplate => webTemplate.Description.Equals(filterField.Value.ToString(), StringComparison.OrdinalIgnoreCase));
                        break;
                    case "DisplayCategory":
                        webTemplates = webTemplates.Where(webTemplate => webTemplate.DisplayCategory.Equals(filterField.Value.ToString(), StringComparison.OrdinalIgnoreCase));
                        break;
                    case "Id":
                        int id;
                        // A value that does not parse as an integer, such as "abc", drops the Id
                        // filter entirely instead of matching nothing.
                        if (Int32.TryParse(filterField.Value.ToString(), out id))
                        {
                            webTemplates = webTemplates.Where(webTemplate => webTemplate.Id.Equals(id));
                        }
                        break;
                    case "ImageUrl":
                        webTemplates = webTemplates.Where(webTemplate => webTemplate.ImageUrl.Equals(filterField.Value.ToString(), StringComparison.OrdinalIgnoreCase));
                        break;
                    case "IsHidden":
                        Boolean flag;
                        // Only text that parses to true selects hidden templates; "False", "yes"
                        // or any unparseable value selects non-hidden ones. The next two flags
                        // follow the same rule, reusing flag.
                        if (Boolean.TryParse(filterField.Value.ToString(), out flag) && flag)
                        {
                            webTemplates = webTemplates.Where(webTemplate => webTemplate.IsHidden);
                        }
                        else
                        {
                            webTemplates = webTemplates.Where(webTemplate => !webTemplate.IsHidden);
                        }
                        break;
                    case "IsRootWebOnly":
                        if (Boolean.TryParse(filterField.Value.ToString(), out flag) && flag)
                        {
                            webTemplates = webTemplates.Where(webTemplate => webTemplate.IsRootWebOnly);
                        }
                        else
                        {
                            webTemplates = webTemplates.Where(webTemplate => !webTemplate.IsRootWebOnly);
                        }
                        break;
                    case "IsSubWebOnly":
                        if (Boolean.TryParse(filterField.Value.ToString(), out flag) && flag)
                        {
                            webTemplates = webTemplates.Where(webTemplate => webTemplate.IsSubWebOnly);
                        }
                        else
                        {
                            webTemplates = webTemplates.Where(webTemplate => !webTemplate.IsSubWebOnly);
                        }
                        break;
                    case "Creatable":
                        // True keeps creatable templates; any other value keeps the complement,
                        // including hidden templates.
                        if (Boolean.TryParse(filterField.Value.ToString(), out flag) && flag)
                        {
                            webTemplates = webTemplates.Where(WebTemplateFunctions.GetSupportedWebTemplates());
                        }
                        else
                        {
                            webTemplates = webTemplates.Where(WebTemplateFunctions.GetUnSupportedWebTemplates());
                        }
                        break;
                }
            }

            return webTemplates;
        }
    }
}
