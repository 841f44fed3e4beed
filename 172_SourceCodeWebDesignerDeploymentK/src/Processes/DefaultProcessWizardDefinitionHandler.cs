/*
 * Builds a wizard definition record that points at the wizard registered in configuration under a
 * fixed name. The generic Deploy rejects a null argument, casts it, and hands it with the
 * handler's controller to the typed Deploy, whose result is cast back to the caller's type.
 */
using System;

using SourceCode.EnvironmentSettings.Client;
using SourceCode.Framework;
using SourceCode.Workflow.Design;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.ProcessDefinitions.DefaultPD;

namespace SourceCode.WebDesigner.Deployment.K2Process.Processes
{
    public class DefaultProcessWizardDefinitionHandler : HandlerBase
    {
        #region Constructors
        public DefaultProcessWizardDefinitionHandler()
            : base()
        {
        }

        public DefaultProcessWizardDefinitionHandler(ComponentController controller)
            : base(controller)
        {
        }

        public DefaultProcessWizardDefinitionHandler(ComponentController controller, ShapesView view, ProcessView processView)
            : base(controller, view, processView)
        {
        }
        #endregion

        #region Methods

        #region Public Methods

        public override T Deploy<T>(object modelObject)
        {
            if (modelObject == null)
            {
                throw new ArgumentNullException("modelObject");
            }

            // The as-cast yields null for other types instead of throwing. The typed overload
            // ignores its arguments, so the result does not change. The cast to T fails unless T
            // accepts a DefaultPropertyWizardDefinition.
            return (T)Deploy(Controller, modelObject as DefaultProcessDefinition);
        }

        public object Deploy(ComponentController controller, DefaultProcessDefinition modelItem)
        {
            // Each call creates a new record, and only its registered wizard entry is set.
            DefaultPropertyWizardDefinition wizardPersist = new DefaultPropertyWizardDefinition();
            wizardPersist.RegisteredItem = Configuration.ConfigurationManager.Wizards["Default Process Wizard"];

            return wizardPersist;
        }

        #endregion

        #region Protected Methods

        protected override object Load(PersistableObject persistableObject)
        {
            return null;
        }

        #endregion

        #endregion
    }
}
