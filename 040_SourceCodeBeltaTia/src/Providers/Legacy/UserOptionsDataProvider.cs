/*
 * Reads the current user's favorites, option settings and tip settings from the designer client
 * and converts them into interface-level collections. Options are mapped by hand into a dictionary
 * keyed by UserOptions. Tips are copied entry by entry into a dictionary keyed by tip type.
 */
using System;
using System.Collections.Generic;
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider;
using SourceCode.WebDesigner.Interfaces.Enums;
using SourceCode.WebDesigner.Interfaces.Providers;

namespace SourceCode.BeltaTia.Providers.Legacy
{
    public class UserOptionsDataProvider : IUserOptionsDataProvider
    {
        private readonly IDesignerClient designerClient;

        public UserOptionsDataProvider(IDesignerClient designerClient)
        {
            this.designerClient = designerClient;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            designerClient?.Dispose();
        }

        public IEnumerable<string> GetUserFavorites()
        {
            // Passes the client's sequence straight through without copying it into a list.
            return designerClient.GetUserFavorites();
        }

        public IDictionary<UserOptions, object> GetUserOptions()
        {
            // Only CanvasSelectionInverted is copied from the returned preferences, so the
            // dictionary holds exactly one entry.
            var returnValue = new Dictionary<UserOptions, object>();
            SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider.UserPreferences userOptions = designerClient.GetUserOptions();
            returnValue.Add(UserOptions.CanvasSelectionInverted, userOptions.canvasSelectionInverted);
            return returnValue;
        }

        public IDictionary<UserOptionsTipTypes, bool> GetUserTipsOptions()
        {
            var returnValue = new Dictionary<UserOptionsTipTypes, bool>();

            IEnumerable<SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider.UserOptionsTip> tipTypes =
                designerClient.GetUserOptionsTips();
            foreach (SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider.UserOptionsTip tipType in tipTypes)
            {
                // Dictionary.Add throws ArgumentException if the client returns two tips of the
                // same type, and a null tip sequence throws in the foreach.
                returnValue.Add(tipType.tipType, tipType.tipValue);
            }

            return returnValue;
        }
    }
}
