/*
 * Prepares the page that configures navigation to a form. Page_Load takes the form GUID from the
 * query string and loads the form's header and state items. AddStateToHiddenFields walks the state
 * tree recursively into two pipe-separated hidden fields, one of display names and one of GUIDs,
 * which stay aligned by position. The base URL comes from a matching environment field or, failing
 * that, from the current request. The form's runtime path is appended and shown as the preview
 * link.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;

using SourceCode.Forms.Management;
using SourceCode.Forms.UI.Controls;
using SourceCode.Forms.Web.Controls;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.Utilities;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Web.Controls.Input;
using System.Web.Script.Serialization;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Forms.Controls.Web.SDK.Attributes;

namespace SourceCode.Forms.Rules
{
    /// <summary>
    /// Summary description for FormNavigate.aspx.
    /// </summary>
    [ValidateAntiXSRFToken]
    public class FormNavigate : Page
    {
        #region protected fields
        /// <summary>
        /// The pane container.
        /// </summary>
        protected PaneContainer FormNavigatePC;
        // State Information Pane.
        /// <summary>
        /// The state pane.
        /// </summary>
        protected Pane FormNavigateStatePane;
        /// <summary>
        /// The state panel.
        /// </summary>
        protected Panel FormNavigateStatePanel;
        /// <summary>
        /// The State FormField.
        /// </summary>
        protected FormField FormNavigateStateFF;
        /// <summary>
        /// The Open In FormField.
        /// </summary>
        protected FormField FormNavigateOpenInFF;

        // Configuration Pane.
        /// <summary>
        /// The configuration pane.
        /// </summary>
        protected Pane FormNavigateConfigPane;
        /// <summary>
        /// The configuration panel.
        /// </summary>
        protected Panel FormNavigateConfigPanel;

        // Preview Pane.
        /// <summary>
        /// The preview pane.
        /// </summary>
        protected Pane FormNavigatePreviewPane;
        /// <summary>
        /// The preview panel.
        /// </summary>
        protected Panel FormNavigatePreviewPanel;
        /// <summary>
        /// The preview URL.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlAnchor FormNavigatePreviewURL;

        // Hidden Fields
        /// <summary>
        /// The state displays.
        /// </summary>
        protected HiddenField FormNavigateStateDisplays;
        /// <summary>
        /// The state values.
        /// </summary>
        protected HiddenField FormNavigateStateValues;
        #endregion

        #region protected void page_load
        /// <summary>
        /// Loads the states of the form and builds the preview URL.
        /// </summary>
        /// <param name="sender">The sender</param>
        /// <param name="e">EventArgs e</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Each FindControl looks inside the control found on the line before, so the lookups
            // must run in this order.
            FormNavigateStatePane = (Pane)FormNavigatePC.FindControl("FormNavigateStatePane");
            FormNavigateStatePanel = (Panel)FormNavigateStatePane.FindControl("FormNavigateStatePanel");
            FormNavigateStateFF = (FormField)FormNavigateStatePanel.FindControl("FormNavigateStateFF");
            FormNavigateOpenInFF = (FormField)FormNavigateStatePanel.FindControl("FormNavigateOpenInFF");

            // "id" must hold a GUID; a missing or malformed value throws here.
            Guid formId = new Guid(Request.QueryString["id"]);
            FormsHelper formsHelper = ConnectionClass.GetFormsHelper(Global.EnabledFeatures);

            // The header items supply items[0].Name, which becomes the form name in the preview
            // URL.
            ItemCollection items = formsHelper.GetItems(TargetType.Form, formId, ResultTypes.Header);
            ItemCollection states = formsHelper.GetItems(TargetType.Form, formId, ResultTypes.States);
            ItemCollection parameters = formsHelper.GetItems(TargetType.Form, formId, ResultTypes.Parameters);

            // Populate the states
            FormNavigateStateDisplays.Value = "";
            // Both fields are cleared first because the pipe separator is added only once
            // FormNavigateStateValues is non-empty.
            FormNavigateStateValues.Value = "";
            foreach (Item item in states)
            {
                AddStateToHiddenFields(item);
            }

            // URL
            string urlBase = string.Empty;
            // The using block disposes the settings manager once the base URL is chosen.
            using (var mgr = ConnectionClass.GetEnvironmentSettingsManagerInstance())
            {
                EnvironmentInstance envSetting = mgr.CurrentEnvironment;
                EnvironmentField envField = null;

                if (envSetting != null)
                {
                    EnvironmentFieldCollection envFields = envSetting.EnvironmentFields;

                    if (envFields.Count > 0)
                    {
                        List<EnvironmentField> fields = new List<EnvironmentField>();
                        foreach (EnvironmentField field in envFields)
                        {
                            // Only fields with this FieldTypeId count, compared ignoring case. The
                            // first matching default field wins and ends the loop; otherwise the
                            // first matching field is used. For example, with A matching, B not
                            // matching and C matching and default, C is chosen; if C were not
                            // default, A is chosen.
                            if (field.FieldTypeId.Equals("EC07ABC1-259D-40CE-9485-04EEB3E5DCF0", StringComparison.InvariantCultureIgnoreCase))
                            {
                                fields.Add(field);
                                if (field.IsDefaultField)
                                {
                                    envField = field;
                                    break;
                                }
                            }
                        }

                        if (envField == null && fields.Count > 0)
                        {
                            envField = fields[0];
                        }
                    }
                }

                // Without a usable field, the URL is built as http plus the request host. The port
                // is added only when it is not 80, and the application path only when it is not
                // the root "/". For example, host srv, port 8080 and path /Designer are joined as
                // http, srv, :8080 and /Designer.
                if (envField != null)
                {
                    urlBase = envField.Value;
                }
                else if (Request.Url.Port == 80)
                {
                    if (Request.ApplicationPath == "/")
                    {
                        urlBase = String.Format("{0}://{1}", "http", Request.Url.Host);
                    }
                    else
                    {
                        urlBase = String.Format("{0}://{1}{2}", "http", Request.Url.Host, Request.ApplicationPath);
                    }
                }
                else
                {
                    if (Request.ApplicationPath == "/")
                    {
                        urlBase = String.Format("{0}://{1}:{2}", "http", Request.Url.Host, Request.Url.Port);
                    }
                    else
                    {
                        urlBase = String.Format("{0}://{1}:{2}{3}", "http", Request.Url.Host, Request.Url.Port, Request.ApplicationPath);
                    }
                }
            }

            // Trimming the trailing slash keeps the join below to a single slash. A base already
            // containing "/Runtime" anywhere gets "/Form/<name>/" appended; any other base gets
            // "/Runtime/Form/<name>/". The name is vanity-encoded.
            urlBase = urlBase.TrimEnd('/');
            urlBase = urlBase.Contains("/Runtime") ? urlBase + "/Form/" + UrlHelper.VanityEncode(items[0].Name) + "/" : urlBase + "/Runtime/Form/" + UrlHelper.VanityEncode(items[0].Name) + "/";

            // The preview controls are found through the same pane, panel and control chain as the
            // state controls.
            FormNavigatePreviewPane = (Pane)FormNavigatePC.FindControl("FormNavigatePreviewPane");
            FormNavigatePreviewPanel = (Panel)FormNavigatePreviewPane.FindControl("FormNavigatePreviewPanel");
            FormNavigatePreviewURL = (System.Web.UI.HtmlControls.HtmlAnchor)FormNavigatePreviewPanel.FindControl("FormNavigatePreviewURL");
            // The link text and its target are set to the same URL.
            FormNavigatePreviewURL.InnerText = urlBase;
            FormNavigatePreviewURL.HRef = urlBase;
        }
        #endregion

        #region private method AddStateToHiddenFields()
        /// <summary>
        /// Adds the state to hidden fields.
        /// </summary>
        /// <param name="state">The state.</param>
        private void AddStateToHiddenFields(Item state)
        {
            // Only State items are written, but the children of every item are visited. An item
            // whose IsBase property is exactly "True" shows the shared base-state description
            // instead of its own name. For example, a base state followed by Edit gives displays
            // "<base description>|Edit" and values "g1|g2".
            if (state.ItemType == ItemType.State)
            {
                FormNavigateStateDisplays.Value += (FormNavigateStateValues.Value == "" ? "" : "|") + (state.Properties["IsBase"] != "True" ? state.DisplayName : Resources.FormDesigner.BaseStateDescription);
                FormNavigateStateValues.Value += (FormNavigateStateValues.Value == "" ? "" : "|") + state.Guid;
            }

            foreach (Item childItem in state.Items)
            {
                AddStateToHiddenFields(childItem);
            }
        }
        #endregion
    }
}
