/*
 * Gives a forms wizard lazy access to data about its activity form. It provides an item reference
 * manager built from the current process's ItemReferences XML field, the form's view instances
 * fetched from the forms server, and a table of view source fields keyed by field GUID string. The
 * reference manager and the field table are cached once built. The view instances are fetched
 * again from the server on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Forms.Client;
using SourceCode.Workflow.ItemReferences.SmartObjectItem;
using SourceCode.Workflow.Wizards.Forms.Interfaces;

namespace SourceCode.Workflow.Wizards.Forms.ViewModels
{
    public class ViewSourceLookup
    {
        private IFormsWizard _wizard;
        private Dictionary<string, Field> _viewFields;
        private SOItemReferenceManager _itemReferencesManager;

        internal ViewSourceLookup(IFormsWizard wizard)
        {
            _wizard = wizard;
        }

        public SOItemReferenceManager ItemReferenceManager
        {
            get
            {
                // Stays null while the process has no ItemReferences field, and the check is
                // repeated on the next read.
                if (_itemReferencesManager == null &&
                    _wizard.WizardData.CurrentProcess.XmlFields.Contains("ItemReferences"))
                {
                    _itemReferencesManager = new SOItemReferenceManager(
                        _wizard.WizardData.CurrentProcess.XmlFields["ItemReferences"].Value);
                }

                return _itemReferencesManager;
            }
        }

        public ViewInstanceCollection ViewInstances
        {
            get
            {
                ViewInstanceCollection instances = null;
                var activityForm = _wizard.FormPart;
                // Yields null when there is no form part, no server field, an empty connection
                // string, or no form with that ID.
                if (activityForm != null && _wizard.FormsServerField != null)
                {
                    var connStr = _wizard.FormsServerField.ConnectionString;
                    using (FormsClient client = new FormsClient())
                    {
                        if (!string.IsNullOrEmpty(connStr))
                        {
                            if (client.Connection == null)
                            {
                                client.Open(connStr);
                            }

                            Form form = client.GetForm(activityForm.ID);
                            if (form != null)
                            {
                                instances = form.ViewInstances;
                            }
                        }
                    }
                }
                return instances;
            }
        }

        public Dictionary<string, Field> ViewFields
        {
            get
            {
                // ViewInstances is read twice here, once for the check and once for the loop, so
                // each build fetches from the server twice. Once built, the table is reused and
                // does not pick up later form changes.
                if (_viewFields == null && ViewInstances != null)
                {
                    _viewFields = new Dictionary<string, Field>();
                    foreach (var viewInstance in ViewInstances)
                    {
                        foreach (var src in viewInstance.View.Sources)
                        {
                            foreach (var field in src.Fields)
                            {
                                // A field that appears in several sources or views keeps its first
                                // occurrence, and later fields with the same GUID are skipped.
                                if (!_viewFields.ContainsKey(field.Guid.ToString()))
                                {
                                    _viewFields.Add(field.Guid.ToString(), field);
                                }
                            }
                        }
                    }
                }
                return _viewFields;
            }
        }
    }
}
