/*
 * Holds the version 5 upgrade step for stored process JSON, plus helpers that work on HTML kept in
 * smart field lists. Initialize stores the client, repository and serializer settings. Upgrade
 * validates the context, passes the root object's JSON and ID to UpgradeJson, and writes the
 * result back only when _upgraded is set afterwards. HasHtmlText searches a field tree for tag
 * markup, and ConvertToHtml flattens element fields into text fields holding their tags.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client;
using SourceCode.WebDesigner.Interfaces.SignalR;

namespace SourceCode.BeltaTia.SignalR
{
    partial class V5RichTextUpgrade : UpgradeBase, IUpgrade
    {
        /// <summary>
        /// Read by Upgrade right after UpgradeJson to decide whether the computed JSON replaces the
        /// root object's JSON; Upgraded() also reports it.
        /// </summary>
        private bool _upgraded = false;
        private IDesignerClient _manager = null;
        private IRepository _repository = null;
        private JsonSerializerSettings _jsonSerializerSettings = null;
        /// <summary>
        /// Finds one opening, closing or self-closing tag anywhere in the text. Attribute values
        /// may be double-quoted, single-quoted or bare, and spaces, newlines or commas can separate
        /// parts. Example: "&lt;b&gt;", "&lt;/p&gt;", "&lt;br/&gt;" and "&lt;a href='x'&gt;" match,
        /// but "a &lt; b" does not, since a word character must follow "&lt;" or "&lt;/".
        /// </summary>
        private Regex htmlTagsRegEx = new Regex(@"</?\w+(((\s|\n|,)+\w+((\s|\n|,)*=(\s|\n|,)*(?:"".*?""|'.*?'|[^'"">\s]+))?)+(\s|\n|,)*|(\s|\n|,)*)/?>", RegexOptions.IgnoreCase | RegexOptions.Multiline);

        /// <summary>
        /// Passes version 5 to the base. IsValidUpgrade accepts only designer versions below
        /// VersionNumber, so with VersionNumber 5, version 4 is accepted and version 5 is not.
        /// </summary>
        public V5RichTextUpgrade() : base((VersionManager.Version)5)
        {

        }

        /// <summary>
        /// Intialse the upgrader
        /// </summary>
        public void Initialize(IDesignerClient manager, IRepository repository, JsonSerializerSettings jsonSerializerSettings)
        {
            // Every argument is checked before any field is assigned, so a null argument throws
            // and leaves the earlier values in place.
            if (manager == null)
                throw new ArgumentNullException(nameof(manager));

            if (repository == null)
                throw new ArgumentNullException(nameof(repository));

            if (jsonSerializerSettings == null)
                throw new ArgumentNullException(nameof(jsonSerializerSettings));

            _manager = manager;
            _repository = repository;
            _jsonSerializerSettings = jsonSerializerSettings;
        }

        /// <summary>
        /// Upgrade is always required
        /// </summary>
        public bool IsUpgradeRequired(params string[] data)
        {
            return true;
        }

        /// <summary>
        /// If designer version is less than 5
        /// </summary>
        public bool IsValidUpgrade(int designerVersion)
        {
            // If the current designer version is older than the version of this upgrade class
            return designerVersion < (int)VersionNumber;
        }

        /// <summary>
        /// Checks context, OpenProject and RootObject in that order. rootObject is set to the
        /// context's root object before UpgradeJson runs, and its JSON changes only when _upgraded
        /// is true afterwards.
        /// </summary>
        public OpenProject Upgrade(IUpgradeContext context, out IRootObject rootObject)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            if (context.OpenProject == null)
                throw new ArgumentNullException(nameof(context.OpenProject));

            if (context.RootObject == null)
                throw new ArgumentNullException(nameof(context.RootObject));

            var openProject = context.OpenProject;
            rootObject = context.RootObject;

            var upgradedJson = UpgradeJson(rootObject.Json, rootObject.ObjectId);

            if (_upgraded)
            {
                // Update the process
                rootObject.Json = upgradedJson;
            }

            return openProject;
        }

        public bool Upgraded()
        {
            return _upgraded;
        }

        /// <summary>
        /// Depth-first search that returns true at the first text field containing a tag, and looks
        /// inside the children of element fields. An empty list, or element fields with no such
        /// text, give false.
        /// </summary>
        private bool HasHtmlText(VariantListCollection<ConfiguredSmartField> smartfields)
        {
            var result = false;
            foreach (ConfiguredSmartField field in smartfields)
            {
                //This is for a text field htmlelement
                if (field is TextField && htmlTagsRegEx.IsMatch((field as TextField).text))
                {
                    return true;
                }

                //This is for a html element field
                if (field is HtmlElementField && (field as HtmlElementField).children.Count > 0 && HasHtmlText((field as HtmlElementField).children))
                {
                    return true;
                }
            }

            return result;
        }

        /// <summary>
        /// Builds a new flat list in which each element field becomes a text field with its start
        /// tag, then its converted children, then a text field with its end tag. Other fields are
        /// added as the same instances, in their original order. Example: element b with attribute
        /// class=x and child text hi gives &lt;b class="x"&gt;, hi, &lt;/b&gt;.
        /// </summary>
        private VariantListCollection<ConfiguredSmartField> ConvertToHtml(VariantListCollection<ConfiguredSmartField> smartfields)
        {
            VariantListCollection<ConfiguredSmartField> result = new VariantListCollection<ConfiguredSmartField>();

            /* Get element fields
                * Construct start html Element tag
                * Get attributes create string for attributes key value pairs
                * If children add close Element tag
            */
            foreach (ConfiguredSmartField field in smartfields)
            {
                if (field is HtmlElementField)
                {
                    var element = (field as HtmlElementField);
                    var confSmartFieldStartHtmlElement = "<" + element.name;
                    foreach (HtmlElementAttribute attribute in element.attributes)
                    {
                        // Escaping the value stops quotes, ampersands and angle brackets inside it
                        // from ending the attribute or the tag.
                        confSmartFieldStartHtmlElement += " " + attribute.name + "=\"" + SecurityElement.Escape(attribute.value) + "\"";
                    }
                    // A childless element becomes one self-closing tag, for example br gives <br
                    // />, and no end tag is added below.
                    confSmartFieldStartHtmlElement = confSmartFieldStartHtmlElement + (element.children.Count == 0 ? " />" : ">");
                    var ConfiguredSmartFieldStartHtmlElement = new TextField() { text = confSmartFieldStartHtmlElement };
                    result.Add(ConfiguredSmartFieldStartHtmlElement);

                    if (element.children.Count > 0)
                    {
                        result.AddRange(ConvertToHtml(element.children));

                        var confSmartFieldCloseHtmlElement = new TextField() { text = "</" + element.name + ">" };
                        result.Add(confSmartFieldCloseHtmlElement);
                    }
                }
                else
                {
                    result.Add(field);
                }
            }
            return result;
        }
    }
}
