/*
 * Builds a fixed client context category tree and returns it as serialized text. List creates a
 * non-draggable root named "ClientContext", adds seven child categories made by the shared
 * CtxPluginGeneral helper, and serializes the root as the update part of an ItemProviderResult. If
 * any child category fails to build, the caller gets the error text from CtxPluginException
 * instead of a tree.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider;

namespace SourceCode.WebDesigner.Config.CtxPlugin.ClientContextPlugin
{
    public class ClientContextPlugin
    {
        /// <summary>
        /// Shared helper that both builds the child categories and serializes the final result.
        /// </summary>
        private CtxPluginGeneral general = new CtxPluginGeneral();
        private CtxPluginException exception = new CtxPluginException();

        public string List()
        {
            // Root category: not draggable itself, while its children default to draggable text
            // items.
            ClientContextItem clientContextItem = new ClientContextItem()
            {
                name = "ClientContext",
                title = Resources.ClientContext,
                isCategory = new bool?(true),
                isDraggable = new bool?(false),
                componentId = new int?(10007),
                defaultIsDraggable = new bool?(true),
                defaultType = WorkflowContextBrowserItemTypes.Text,
                items = new VariantListCollection<ClientContextItem>()
            };

            // Each category gets a key, an ordering number, a localized title, no component id and
            // no extra values; the order of Add calls is the order of the children in the tree.
            try
            {
                clientContextItem.items.Add(this.general.CreateCategory<ClientContextItem>("Configured Actions", 0, Resources.WorklistConfiguredActions, new int?(), new string[0]));
                clientContextItem.items.Add(this.general.CreateCategory<ClientContextItem>("Standard Actions", 1, Resources.WorklistStandardActions, new int?(), new string[0]));
                clientContextItem.items.Add(this.general.CreateCategory<ClientContextItem>("Standard Actions with Descriptions", 2, Resources.WorklistStandardActionsWithDescriptions, new int?(), new string[0]));
                clientContextItem.items.Add(this.general.CreateCategory<ClientContextItem>("Worklist Item Link", 3, Resources.WorkFlowItemContextData, new int?(), new string[0]));
                clientContextItem.items.Add(this.general.CreateCategory<ClientContextItem>("Worklist Item Serial Number", 4, Resources.WorklistItemSerialNum, new int?(), new string[0]));
                clientContextItem.items.Add(this.general.CreateCategory<ClientContextItem>("Participant Name", 5, Resources.WorkFlowItemUser, new int?(), new string[0]));
                clientContextItem.items.Add(this.general.CreateCategory<ClientContextItem>("Instruction", 5, Resources.InstructionField, new int?(), new string[0]));
            }
            catch (Exception ex)
            {
                // An error string, not an exception, reaches the caller, so callers must tell
                // error text apart from a serialized result.
                return this.exception.BuildErrorFromException(ex);
            }

            // Serialization runs outside the try, so a failure here is not turned into error text.
            return this.general.SerializeObject(new ItemProviderResult<ClientContextItem>
            {
                update = clientContextItem
            });
        }
    }
}
