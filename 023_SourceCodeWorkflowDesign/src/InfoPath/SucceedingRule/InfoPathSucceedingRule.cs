/*
 * An outcome succeeding rule that, at build time, copies settings from the parent activity's
 * InfoPath client event into its code extender's configuration and adds its own code files.
 * PrepareConfigurationForBuild runs the base preparation first and then writes the configuration
 * values, while PrepareCodeFiles merges the code files from disk before the base step runs. The
 * event is found by scanning the parent activity's events, and when there is no event with a form
 * template every configuration key is written with an empty value. The references list adds the
 * web services assembly and a SharePoint client assembly from the configuration folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.Outcome.Base;

namespace SourceCode.Workflow.Design.InfoPath.SucceedingRule
{
    public class InfoPathSucceedingRule : OutcomeSucceedingRule
    {
        #region Constructors

        public InfoPathSucceedingRule()
            : base()
        {
            // The extender must exist before any build step, because both update methods do
            // nothing without it.
            Initialize();
        }

        #endregion

        #region Overrides

        protected override void PrepareConfigurationForBuild()
        {
            base.PrepareConfigurationForBuild();

            UpdateConfigurationFields();
        }

        protected override void PrepareCodeFiles()
        {
            UpdateExtenderFiles();

            base.PrepareCodeFiles();
        }

        #region References

        protected override string[] References
        {
            get
            {
                return this.GetReferences();
            }
        }

        #endregion

        #endregion

        #region Private Methods

        private void Initialize()
        {
            this.Extender = new CodeExtender();
        }

        private void UpdateConfigurationFields()
        {
            if (this.Extender != null && this.Extender.Configuration != null) {
                InfoPathClientEvent infoPathClientEvent = this.GetInfoPathClientEvent();
                // HasEvent is stored as the text of the bool, "True" or "False". It is true only
                // when there is an event, that event has an item, and the item has a form
                // template.
                bool hasEvent = infoPathClientEvent != null && infoPathClientEvent.EventItem != null && infoPathClientEvent.EventItem.FormTemplate != null;
                this.Extender.Configuration["InfoPathClientEvent_HasEvent"] = new K2Field(new ValueTypePart(hasEvent.ToString()));
                if (hasEvent) {
                    // The value -1 is written as the text "-1" rather than looked up; any other
                    // value is written as its FormTemplateLocations member name.
                    if ((int)infoPathClientEvent.EventItem.SaveFormLocation == -1) {
                        this.Extender.Configuration["InfoPathClientEvent_SaveFormLocation"] = new K2Field(new ValueTypePart("-1"));
                    }
                    else {
                        this.Extender.Configuration["InfoPathClientEvent_SaveFormLocation"] = new K2Field(new ValueTypePart(Enum.GetName(typeof(SourceCode.Workflow.Common.InfoPath.FormTemplateLocations), infoPathClientEvent.EventItem.SaveFormLocation)));
                    }
                    // The site URL and the library title are assigned as the event item holds
                    // them, without being wrapped in a new field.
                    this.Extender.Configuration["InfoPathClientEvent_SaveFormSPSiteUrl"] = infoPathClientEvent.EventItem.SaveFormSPSiteUrl;
                    this.Extender.Configuration["InfoPathClientEvent_SaveFormDocumentLibraryTitle"] = infoPathClientEvent.EventItem.SaveFormDocumentLibraryTitle;
                    this.Extender.Configuration["InfoPathClientEvent_XmlFieldName"] = new K2Field(new ValueTypePart(infoPathClientEvent.EventItem.FormTemplate.XmlFieldName));
                    this.Extender.Configuration["MainDataSourceSOMethods"] = new K2Field(new ValueTypePart(infoPathClientEvent.EventItem.GetMainDataSourceSOMethodsXml()));
                }
                else {
                    // Without a template every key still gets an empty value, so the configuration
                    // holds the same set of keys in both cases.
                    this.Extender.Configuration["InfoPathClientEvent_SaveFormLocation"] = new K2Field(new ValueTypePart(string.Empty));
                    this.Extender.Configuration["InfoPathClientEvent_SaveFormSPSiteUrl"] = new K2Field(new ValueTypePart(string.Empty));
                    this.Extender.Configuration["InfoPathClientEvent_SaveFormDocumentLibraryTitle"] = new K2Field(new ValueTypePart(string.Empty));
                    this.Extender.Configuration["InfoPathClientEvent_XmlFieldName"] = new K2Field(new ValueTypePart(string.Empty));
                    this.Extender.Configuration["MainDataSourceSOMethods"] = new K2Field(new ValueTypePart(string.Empty));
                }
            }
        }

        private void UpdateExtenderFiles()
        {
            if (this.Extender != null && this.Extender.Process != null && this.Extender.CodeFiles != null) {
                try {
                    // Loads this rule's code files from disk and adds only those whose file name
                    // is not already in the extender, so existing files with the same name are
                    // kept as they are.
                    CodeFileResolver resolver = new CodeFileResolver(this.Extender, "InfoPath.InfoPathSucceedingRule");
                    CodeFile[] codeFiles = resolver.GetCodeFilesFromDisk();
                    foreach (CodeFile codeFile in codeFiles) {
                        if (!this.Extender.CodeFiles.Contains(codeFile.FileName)) {
                            this.Extender.CodeFiles.Add(codeFile);
                        }
                    }
                }
                catch {
                    throw;
                }
                finally {
                }
            }
        }

        private InfoPathClientEvent GetInfoPathClientEvent()
        {
            // Returns the first InfoPathClientEvent among the parent activity's events, or null
            // when the parent is not an Activity, has no events, or has no such event.
            if (this.Parent is Activity && ((Activity)this.Parent).Events != null && ((Activity)this.Parent).Events.Count > 0) {
                foreach (Event e in ((Activity)this.Parent).Events) {
                    if (e is InfoPathClientEvent) {
                        return e as InfoPathClientEvent;
                    }
                }
            }
            return null;
        }

        private string[] GetReferences()
        {
            // The SharePoint client assembly is located under the configured folder, so its path
            // depends on that setting when the references are read.
            List<string> references = new List<string>(new string[] { "System.Web.Services.dll", Path.Combine(ConfigurationManager.ConfigurationFolder, "SourceCode.SharePoint.WebServices.Client.dll") });

            return references.ToArray();
        }

        #endregion
    }
}
