/*
 * Builds and maintains the SmartForms views and forms for each content type of a SharePoint list,
 * based on the generated SmartObject. ManageSmartForms runs UpdateViewForm for every view/form
 * pair in parallel. That call loads existing definitions, assigns the shared AutoGenerator and
 * deletes any form or view that has lost its partner. ManageNewEditDisplayViews and
 * ManageNewEditDisplayForms then generate only the objects still null, views first because
 * GenerateForm places sfView.View on the form. The pairs, GenerationProperties and the
 * _viewFormUpdateSucceeded flag are state shared by these steps and their parallel workers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Properties;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SFGeneration;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SFGeneration.Interfaces;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SFGeneration.Management;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SFGeneration.Rules;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    public partial class Execute
    {
        #region Generate and Manage

        /// <summary>
        /// Prepares a Display pair: it appends calculated SmartObject properties to the view's
        /// property list and names the form and view. Properties whose names start with the checked
        /// prefix are skipped. The Contains check keeps an already-listed property from being added
        /// twice.
        /// </summary>
        private void InitializeDisplayForm(ISFForm sfForm, ISFView sfView, ISFContentType sfContentType, string sfRuntimeUrl,
            List<string> propsToExclude)
        {
            foreach (SmartProperty p in GenerationProperties.SmartObject.Properties)
            {
                if (!p.Name.StartsWith("K2_Int_"))
                {
                    // The Count check guards the "typeasstring" indexer lookup, so a property with
                    // no service elements is skipped rather than looked up.
                    if (p.Metadata.ServiceElements.Count > 0 && p.Metadata.ServiceElements["typeasstring"].Value.Equals("Calculated"))
                    {
                        if (!sfView.Properties.Contains(p.Name))
                            sfView.Properties.Add(p.Name);
                    }
                }
            }
            // For document libraries, LinkToItem is taken out of the view even if it was listed
            // earlier.
            if (GenerationProperties.List.IsDocLib)
            {
                if(sfView.Properties.Contains("LinkToItem"))
                    sfView.Properties.Remove("LinkToItem");
            }                       

            // The system names use the SmartObject name, while the display names use the list
            // title. Form and view differ only in the SmartFormObjectType passed.
            sfForm.Name = GenerateSFObjectSystemName(ViewFormType.Display, GenerationProperties.SmartObjectName, sfContentType.Name, SmartFormObjectType.Form);
            sfForm.DisplayName = GenerateSFObjectName(ViewFormType.Display, GenerationProperties.List.Title, sfContentType.Name, GenerationProperties.List.MultipleContentTypes);
            sfForm.SetTitle(GenerationProperties.List.Title, GenerationProperties.List.IsDocLib, GenerationProperties.List.DefaultOrFirstSupportedContentType, sfContentType.Name, Resources.label_Display);
            sfForm.Url = sfRuntimeUrl;
            sfForm.UrlName = "DisplayFormUrl";
            sfForm.MethodName = GenerationProperties.List.EditDisplayFormMethodName;
            sfForm.ViewFormType = SourceCode.SmartObjects.Services.SharePoint.Integration.SFGeneration.ViewFormType.Display;

            sfView.Name = GenerateSFObjectSystemName(ViewFormType.Display, GenerationProperties.SmartObjectName, sfContentType.Name, SmartFormObjectType.View);
            sfView.DisplayName = GenerateSFObjectName(ViewFormType.Display, GenerationProperties.List.Title, sfContentType.Name, GenerationProperties.List.MultipleContentTypes);
            sfView.MethodName = GenerationProperties.List.EditDisplayFormMethodName;
            // With no method button, GenerateView does not add the instance method to the display
            // view.
            sfView.AddMethodButton = false;
        }

        private void ManageSmartForms(FormsManager formsManager, BaseAPIConnection connection, ISFContentTypeContainer contentTypeFormsContainer)
        {
            // The flag is reset before the loop, and workers only ever set it to false. A single
            // failed update is therefore enough to trigger the attachment rebuild below.
            _viewFormUpdateSucceeded = true;
            Parallel.ForEach(contentTypeFormsContainer.ViewFormCollection, viewFormContainer =>
            {
                UpdateViewForm(formsManager, connection, viewFormContainer.Form, viewFormContainer.View);
            });
            // Parallel.ForEach returns only after every iteration finishes, so the flag reflects
            // all pairs here. On failure, the attachment views are removed and then generated
            // again.
            if (!_viewFormUpdateSucceeded)
            {
                AttachmentViewManager attachmentViewManager = new AttachmentViewManager(this, formsManager, connection);
                attachmentViewManager.RemoveViews();
                attachmentViewManager.GenerateViews();
            }
        }

        private void ManageNewEditDisplayViews(FormsManager formsManager, BaseAPIConnection connection,
            FormsGeneration formsGeneration, ISFContentTypeContainer contentTypeFormsContainer)
        {
            // Views are generated in parallel, but ManageSmartFormViews and
            // EnsureInitialControlValues then run one pair at a time, in collection order, with
            // the container's content type.
            Parallel.ForEach(contentTypeFormsContainer.ViewFormCollection, viewFormContainer =>
            {
                GenerateView(connection, viewFormContainer.Form, viewFormContainer.View);
            });
            foreach (var viewFormContainer in contentTypeFormsContainer.ViewFormCollection)
            {
                ManageSmartFormViews(formsManager, connection, formsGeneration, viewFormContainer.Form, viewFormContainer.View, contentTypeFormsContainer.ContentType);
                viewFormContainer.View.ViewGenerator.EnsureInitialControlValues();
            }
        }

        private XDocument ManageNewEditDisplayForms(FormsManager formsManager, BaseAPIConnection connection,
            FormsGeneration formsGeneration, ISFContentTypeContainer contentTypeFormsContainer)
        {
            // Forms are generated in parallel. Management and URL collection then run one pair at
            // a time.
            Parallel.ForEach(contentTypeFormsContainer.ViewFormCollection, viewFormContainer =>
            {
                GenerateForm(connection, viewFormContainer.Form, viewFormContainer.View);
            });
            XElement contentTypeFormsUrlInfo = new XElement("ContentTypeFormsUrlInfo");
            foreach (var viewFormContainer in contentTypeFormsContainer.ViewFormCollection)
            {
                ManageSmartFormForms(formsManager, connection, formsGeneration, viewFormContainer.Form, viewFormContainer.View, contentTypeFormsContainer.ContentType);
                // Each pair adds one element named by its UrlName, for example a Display form adds
                // <DisplayFormUrl>runtime url</DisplayFormUrl>.
                contentTypeFormsUrlInfo.Add(new XElement(viewFormContainer.Form.UrlName, viewFormContainer.Form.Url));
            }
            return new XDocument(contentTypeFormsUrlInfo);
        }

        /// <summary>
        /// There are four outcomes. When both form and view exist, they are loaded and updated. A
        /// form without its view is deleted, and a view without its form is deleted. When neither
        /// exists, nothing happens. Deleting and nulling makes the later Generate steps recreate
        /// the missing pair.
        /// </summary>
        private void UpdateViewForm(FormsManager formsManager, BaseAPIConnection connection, ISFForm sfForm, ISFView sfView)
        {
            sfForm.AutoGenerator = new AutoGenerator(connection);
            // Form and view share one AutoGenerator on the caller's connection, which GenerateView
            // and GenerateForm later use.
            sfView.AutoGenerator = sfForm.AutoGenerator;
            if (formsManager.CheckFormExists(sfForm.Name))
            {
                if (formsManager.CheckViewExists(sfView.Name))
                {
                    sfForm.Form = new Form(formsManager.GetFormDefinition(sfForm.Name));
                    sfForm.Id = sfForm.Form.Guid;
                    sfForm.FormUpdater = new FormUpdater(sfForm.Form);
                    sfView.View = new View(formsManager.GetViewDefinition(sfView.Name));
                    sfView.Id = sfView.View.Guid;
                    ManageForms manageForms = new ManageForms();
                    // Actions without a source are removed before the save, check-in and
                    // start-workflow button rules are set to the form's method.
                    manageForms.RemoveActionsWithoutSource(sfView.View);
                    RuleGeneration.GenerateRulesToSetSaveButtonMethod(sfView.View, sfForm.MethodName);
                    RuleGeneration.GenerateRulesToSetCheckInButtonMethod(sfView.View, sfForm.MethodName);
                    RuleGeneration.GenerateRulesToSetStartWorklfowButtonMethod(sfView.View, sfForm.MethodName);
                    // New and Edit pass the properties as the updater's second list, Display as
                    // its first. Any other type leaves ViewGenerator unchanged.
                    switch (sfForm.ViewFormType)
                    {
                        case ViewFormType.New:
                        case ViewFormType.Edit:
                            sfView.ViewGenerator = new ViewUpdater(sfView.View, null, sfView.Properties.ToList());
                            break;
                        case ViewFormType.Display:
                            sfView.ViewGenerator = new ViewUpdater(sfView.View, sfView.Properties.ToList(), null);
                            break;
                    }
                    try
                    {
                        // ManageType becomes Update only if Update returns without throwing. That
                        // value is what makes GenerateForm reapply global rules later.
                        sfForm.AutoGenerator.Update(sfForm.FormUpdater, new List<ViewUpdater>() { sfView.ViewGenerator as ViewUpdater }, new List<SmartObject>() { GenerationProperties.SmartObject });
                        sfForm.ManageType = ViewFormGenManageType.Update;
                        ViewControlRemoval.RemoveAutoGeneratedRules(sfView.View);
                        ViewControlRemoval.RemoveAutoGeneratedControls(sfView.View);
                    }
                    catch (SmartObjectNotFoundException)
                    {
                        // Both objects are deleted and nulled so they are generated fresh.
                        // Clearing the flag makes ManageSmartForms rebuild the attachment views.
                        DeleteFormAndView(formsManager, sfForm, sfView);
                        _viewFormUpdateSucceeded = false;
                    }
                }
                else
                {
                    // Nulling the form makes GenerateForm create a new one, while the existing
                    // view is kept.
                    formsManager.DeleteForm(sfForm.Name);
                    sfForm.Form = null;
                }
            }
            else if (formsManager.CheckViewExists(sfView.Name))
            {
                // Nulling the view makes GenerateView create a new one.
                formsManager.DeleteView(sfView.Name);
                sfView.View = null;
            }           
        }

        /// <summary>
        /// Names are read from the loaded Form and View objects, so both must be non-null when this
        /// is called.
        /// </summary>
        private void DeleteFormAndView(FormsManager formsManager, ISFForm sfForm, ISFView sfView)
        {
            formsManager.DeleteForm(sfForm.Form.Name);
            sfForm.Form = null;
            formsManager.DeleteView(sfView.View.Name);
            sfView.View = null;
        }

        /// <summary>
        /// The blank ViewGenerator is assigned before the null check, so it replaces a ViewUpdater
        /// set by UpdateViewForm even when the existing view is kept. EnsureInitialControlValues
        /// later runs on this object.
        /// </summary>
        private void GenerateView(BaseAPIConnection connection, ISFForm sfForm, ISFView sfView)
        {
            sfView.ViewGenerator = new ViewGenerator(ViewType.Blank, ViewCreationOption.CreateInstanceAssociations);
            ViewGenerator viewGenerator = sfView.ViewGenerator as ViewGenerator;
            if (sfView.View == null)
            {
                switch (sfForm.ViewFormType)
                {
                    case ViewFormType.New:
                    case ViewFormType.Edit:
                        viewGenerator.InputProperties.AddRange(sfView.Properties);
                        break;
                    case ViewFormType.Display:
                        viewGenerator.DisplayProperties.AddRange(sfView.Properties);
                        break;
                }
                // Only pairs with AddMethodButton set get the form's method added as an instance
                // method.
                if (sfView.AddMethodButton)
                    viewGenerator.InstanceMethods.Add(sfForm.MethodName);
                // The view is saved under its system name. Its Guid and display name are copied
                // from the pair.
                sfView.View = sfForm.AutoGenerator.Generate(viewGenerator, GenerationProperties.SmartObject, sfView.Name);
                sfView.Id = sfView.View.Guid;
                sfView.View.DisplayName = sfView.DisplayName;
            }
        }

        /// <summary>
        /// Opens its own connection with the static host connection string, separate from the
        /// caller's connection. The using blocks dispose connection and manager once the profile is
        /// returned.
        /// </summary>
        private static StyleProfileInfo GetStyleProfileInfo(string styleProfileName)
        {
            using (var formsManager = new FormsManager())
            {
                using (var connection = formsManager.CreateConnection())
                {                    
                    connection.Open(_hostServerConnectionString);
                    return formsManager.GetStyleProfile(styleProfileName);
                }
            }
        }

        private void GenerateForm(BaseAPIConnection connection, ISFForm sfForm, ISFView sfView)
        {
            // This lookup runs once per form, and forms are generated in parallel, so each call
            // opens its own connection.
            var styleProfileInfo = GetStyleProfileInfo("SPFxStyle");
            // Modern styling needs both the feature flag and an Office 365 site URL.
            var modernSpForms = _serverMarshalling.GetConfigurationManagerContext().GetFeatureStatus("SPOnlineModernForms") && IsOffice365(GenerationProperties.Site.Url);
            FormGenerator formGenerator = new FormGenerator(FormGenerationOption.SmartForms, FormBehaviorOption.ExportTheme, "_Dynamic");
            if (sfForm.Form == null)
            {
                // A document library, or a list with no attachments list view (Guid.Empty), gets a
                // form holding only the item view. Otherwise the attachments list view and its
                // SmartObject are added to the form.
                if (GenerationProperties.List.IsDocLib || GenerationProperties.Attachments.ListViewId == Guid.Empty)
                {
                    sfForm.Form = sfForm.AutoGenerator.Generate(formGenerator, new List<View>() { sfView.View }, new List<SmartObject>() { GenerationProperties.SmartObject }, sfForm.Name);
                    // With a style profile and modern forms, the profile is attached and the
                    // legacy theme turned off. With modern forms but no profile, the fallback
                    // theme "Blue Void" is used. Otherwise the form uses "SharePoint 2013".
                    if (styleProfileInfo != null && modernSpForms)
                    {
                        sfForm.Form.Properties.Add("StyleProfile", styleProfileInfo.Guid, "SPFxStyle", "SPFxStyle");
                        sfForm.Form.Properties.Add("UseLegacyTheme", "false", "false", "false");
                    }
                    else if (styleProfileInfo == null && modernSpForms)
                    {
                        sfForm.Form.Theme = "Blue Void";
                    }
                    else
                    {
                        sfForm.Form.Theme = "SharePoint 2013";
                    }
                }
                else
                {
                    sfForm.Form = sfForm.AutoGenerator.Generate(formGenerator, new List<View>() { sfView.View, GenerationProperties.Attachments.ListView }, new List<SmartObject>() { GenerationProperties.SmartObject, GenerationProperties.Attachments.SmartObject }, sfForm.Name);
                    // The attachments control is found by the list view name and given the
                    // localized Attachments title.
                    sfForm.Form.Controls[GenerationProperties.Attachments.ListViewName].Properties.Add("Title", Resources.label_Attachments);
                    if (styleProfileInfo != null && modernSpForms)
                    {
                        sfForm.Form.Properties.Add("StyleProfile", styleProfileInfo.Guid, "SPFxStyle", "SPFxStyle");
                        sfForm.Form.Properties.Add("UseLegacyTheme", "false", "false", "false");
                    }
                    else if (styleProfileInfo == null && modernSpForms)
                    {
                        sfForm.Form.Theme = "Blue Void";
                    }
                    else
                    {
                        sfForm.Form.Theme = "SharePoint 2013";
                    }
                }
                sfForm.Form.DisplayName = sfForm.DisplayName;
            }
            else
            {
                // An existing form is left alone unless UpdateViewForm marked it Update. In that
                // case, global rules are reapplied using its view as the rule source.
                if (sfForm.ManageType.Equals(ViewFormGenManageType.Update))
                {
                    Helper helper = new Helper(new GlobalRulesInfoProvider(new IBaseNamedObject[] { sfView.View }));
                    helper.ApplyGlobalRules(sfForm.Form, true, true, true);
                }
            }
        }

        /// <summary>
        /// Hands the rule helper the array passed to the constructor, returned exactly as stored.
        /// </summary>
        private class GlobalRulesInfoProvider : IGlobalRulesInfoProvider
        {
            public GlobalRulesInfoProvider(params IBaseNamedObject[] globaleRuleSources)
            {
                _globaleRuleSources = globaleRuleSources;
            }

            IBaseNamedObject[] _globaleRuleSources;
            public IBaseNamedObject[] GetGlobalRuleSources()
            {
                return _globaleRuleSources;
            }
        }

        #endregion
    }
}
