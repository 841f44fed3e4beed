/*
 * Saves the user's favorites, option values and tip settings through dedicated calls on the
 * designer client, with no framework-method dispatch. The SetUserOption overloads map an option
 * and its value onto the client's single boolean option setter.
 */
using System;
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider;
using SourceCode.WebDesigner.Interfaces.Enums;
using SourceCode.WebDesigner.Interfaces.Providers;

namespace SourceCode.BeltaTia.Providers.Legacy
{
    public class UserOptionsManagementProvider : IUserOptionsManagementProvider
    {
        private readonly IDesignerClient DesignerClient;

        public UserOptionsManagementProvider(IDesignerClient designerClient)
        {
            DesignerClient = designerClient;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The null-conditional lets a provider built with a null client be disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            DesignerClient?.Dispose();
        }

        public void RemoveUserFavorite(int stepId)
        {
            DesignerClient.RemoveUserFavorite(stepId);
        }

        public void SaveUserFavorites(string configuration)
        {
            DesignerClient.SaveUserFavorites(configuration);
        }

        public void SetAllUserTipOptions(bool isSet)
        {
            DesignerClient.SetAllUserOptionsTips();
        }

        public void SetUserOption(UserOptions option, bool value)
        {
            // Only CanvasSelectionInverted is handled; any other option falls through the switch
            // and nothing is saved.
            switch (option)
            {
                case UserOptions.CanvasSelectionInverted:
                    DesignerClient.SetUserOptions(value);
                    break;
            }
        }

        public void SetUserOption(UserOptions option, string value)
        {
            switch (option)
            {
                case UserOptions.CanvasSelectionInverted:
                    // bool.Parse accepts true or false in any letter case with surrounding
                    // whitespace. A null value throws ArgumentNullException and other text throws
                    // FormatException, both before the client is called.
                    DesignerClient.SetUserOptions(bool.Parse(value));
                    break;
            }
        }

        public void SetUserOption(UserOptions option, int value)
        {
            // No option takes an integer value, so this overload always throws.
            throw new NotSupportedException();
        }

        public void SetUserTipOption(UserOptionsTipTypes tipType, bool tipValue)
        {
            DesignerClient.SetUserOptionsTips(tipType, tipValue);
        }
    }
}
