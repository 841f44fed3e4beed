/*
 * Extends the single-method node so it can expand into the method's return properties. Querying is
 * enabled only when the method returns at least one property. When the node loads, each return
 * property becomes a child built by the subclass factory. An exception thrown while building
 * children is shown in an error dialog rather than passed on, so any children added before the
 * failure stay in place.
 */
using SourceCode.Framework;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.SmartObjectBrowser.Framework.Resources;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.SmartObjects.Client;
using System;

namespace SourceCode.Plugins.SmartObjectBrowser.Framework
{
    public abstract class SingleMethodItemQueryProperty : SingleMethodItem
    {
        /// <summary>
        /// This class always passes false for isListMethod and passes the method's own name, so
        /// every child knows which method returned it.
        /// </summary>
        protected abstract PropertyItem CreatePropertyItemInstance(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartProperty property, bool isListMethod, string methodName, bool localSmartObject);

        public SingleMethodItemQueryProperty(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartMethod method, bool localSmartObject)
            : base(plugin, environmentfield, method, localSmartObject)
        {
            // For example, a method with zero return properties leaves AllowQuery false, so the
            // node never asks to load children.
            if (method.ReturnProperties.Count > 0)
            {
                AllowQuery = true;
            }
            else
            {
                AllowQuery = false;
            }
        }

        protected override void OnLoadItems()
        {
            try
            {
                foreach (SmartProperty property in Method.ReturnProperties)
                {
                    Items.Add(CreatePropertyItemInstance(ObjectBrowserPlugin, SOEnvironmentField, property, false, Method.Name, LocalSmartObject));
                }
            }
            catch (Exception ex)
            {
                ModalWindow.ShowMessage(ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Error, Resource.MessageBoxTitle_General, ex.Message, ModalWindowButtonTypes.OK);
            }
        }
    }
}
