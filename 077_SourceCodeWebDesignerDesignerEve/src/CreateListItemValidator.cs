using System;
using System.Threading;
using System.Windows.Controls;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer;

namespace SourceCode.WebDesigner.Designer.Events
{
    namespace CreateListItem
    {
        public class CreateListItemValidator : EventWizardValidatorBase
        {
            // Fields
            Process _process;
            Activity _activity;
            string wizardEventName = string.Empty;

            #region Constructor

            /// <summary>
            /// Initializes a new instance of the <see cref="CreateListItemValidator"/> class.
            /// </summary>
            public CreateListItemValidator()
            {
                // Makes the wizard call StartAsynchronousValidation when it opens, in addition to
                // Validate when it is confirmed.
                this.IsAsynchronousValidation = true;
            }

            #endregion

            #region Public methods

            //This method validates when a wizard is showning.
            public override void StartAsynchronousValidation(Process process, Activity activity)
            {
                base.StartAsynchronousValidation(process, activity);
                // Kept in fields because DoWork runs on another thread and takes no arguments.
                this._process = process;
                this._activity = activity;

                // For demonstration purpose I used a Thread. Here you can load the external resources and call other validation methods. 
                new Thread(DoWork) { IsBackground = true }.Start();
            }

            private void DoWork()
            {
                // The result is reported only after this five-second wait, on this background
                // thread.
                Thread.Sleep(TimeSpan.FromSeconds(5));
                base.OnAsynchronouseValidationCompleted(this.Validate(this._process, this._activity));
            }
            //This method validates when clicking ok button in the wizard UI.
            public override string Validate(Process process, Activity activity)
            {
                XDocument wizardXml = null;
                try
                {
                    // Without wizard XML there is no process field to compare, so there is no conflict.
                    if (string.IsNullOrEmpty(activity.WizardEventXml)) return string.Empty;
                    wizardXml = XDocument.Parse(activity.WizardEventXml);
                    string errormessage = string.Empty;
                    // Stored in a field because checkProcessFieldNameExists compares every other
                    // activity's WizardEventName against it; it must be set before that call.
                    wizardEventName = activity.WizardEventName;

                    var processFieldNode = MainApplication.SelectSingleNode(wizardXml.Root, "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value");
                    // Without a ProcessFieldName value there is nothing to compare, so there is no conflict.
                    if (processFieldNode == null) return string.Empty;
                    string processField = processFieldNode.Value.ToString();

                    if (checkProcessFieldNameExists(processField, activity.Name))
                        errormessage = Resources.ValidationContentFieldExistsInProcess.Replace("{0}", activity.DisplayName).Replace("{1}", processField.Replace("WD_", ""));

                    // An empty string means no conflict was found.
                    return errormessage;
                }
                finally
                {
                    if (wizardXml != null)
                    {
                        wizardXml = null;
                    }
                }
            }

            private bool checkProcessFieldNameExists(string processField, string currentActivityId)
            {
                // Scans the application's current process, not the process argument passed to
                // Validate.
                foreach (Activity item in MainApplication.MainApplicationControl.Process.Activities)
                {
                    if (string.IsNullOrEmpty(item.WizardEventXml)) continue;
                    // Activities whose wizard XML has no ProcessFieldName value are skipped rather
                    // than compared.
                    if (MainApplication.SelectSingleNode(XDocument.Parse(item.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value") == null) continue;
                    // A match needs the same field value, a different activity name and the same
                    // wizard event name, so an activity never conflicts with itself and steps of
                    // other kinds are ignored.
                    if ((MainApplication.SelectSingleNode(XDocument.Parse(item.WizardEventXml).Root, "/Event/EventItemProperties/Property/Property[Name='ProcessFieldName']/Value").Value == processField) && item.Name != currentActivityId && item.WizardEventName == wizardEventName)
                        return true;
                }
                return false;
            }
            #endregion
        }
    }
}
