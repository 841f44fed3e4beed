/*
 * Event wizard step with no page of its own. It copies the SPRecordHold value from the wizard
 * container's RequiredEventMetaData into the matching nested property of an activity's
 * WizardEventXml. SetWizardContainer must be called before Initialize, which reads the container,
 * and Dispose drops that reference again. Parse and lookup errors are shown as a message and leave
 * the activity unchanged, because WizardEventXml is reassigned only at the end of the try.
 */
using System;
using System.Collections.Generic;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Xml.Linq;
using SourceCode.WebDesigner.DesignerPlugin.General;

namespace SourceCode.WebDesigner.Designer.Events.UnHoldRecord
{
    public class UnHoldRecord : IEventWizardControl, IDisposable
    {
        private Sourcecode.WebDesigner.Designer.WizardContainer _wizardContainer;

        public void SetPages(List<IWizardControl> eventWizardPages)
        {
        }

        /// <summary>
        /// Reads the value from a Property directly under /Properties in the metadata and writes it
        /// to a Property nested three levels deep in the activity's event XML. The whole document
        /// is then serialized back into the activity.
        /// </summary>
        public void Initialize(Process process, Activity activity)
        {
            XDocument activityDoc = null;
            XDocument eventsDoc = null;
            XElement recordlistActivity = null;
            try
            {
                // A missing container or unparsable metadata throws here and is reported by the
                // catch, not passed on to the caller.
                eventsDoc = XDocument.Parse(_wizardContainer.RequiredEventMetaData);
                string recordListValue = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(eventsDoc.Root, "/Properties/Property[Name='SPRecordHold']/Value").Value;
                activityDoc = XDocument.Parse(activity.WizardEventXml);
                recordlistActivity = Sourcecode.WebDesigner.Designer.MainApplication.SelectSingleNode(activityDoc.Root, "/Event/EventItemProperties/Property/Property/Property[Name='SPRecordHold']/Value");
                recordlistActivity.Value = recordListValue;

                activity.WizardEventXml = activityDoc.ToString();
                return;
            }
            catch (Exception xmlException)
            {
                Sourcecode.WebDesigner.Designer.Page.MainPage.ShowMessage(xmlException.Message, false);
                return;
            }
            finally
            {
                if (eventsDoc != null)
                {
                    eventsDoc = null;
                }

                if (activityDoc != null)
                {
                    activityDoc = null;
                }

                if (recordlistActivity != null)
                {
                    recordlistActivity = null;
                }
            }
        }

        public void SetWizardContainer(Sourcecode.WebDesigner.Designer.WizardContainer wizardContainer)
        {
            _wizardContainer = wizardContainer;
        }

        public int HelpId
        {
            get { return -1; }
        }

        /// <summary>
        /// Clears only the container reference; a later Initialize call would then end in its
        /// catch.
        /// </summary>
        public void Dispose()
        {
            if (_wizardContainer != null)
            {
                _wizardContainer = null;
            }
        }
    }
}
