using System;
using SourceCode.WebDesigner.Interfaces.Enums;
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider;

namespace SourceCode.WebDesigner.Interfaces.Providers
{
    /// <summary>
    /// What the designer site calls on the user options management provider (UserOptionsManagementProvider implements it).
    /// </summary>
    public interface IUserOptionsManagementProvider : IDisposable
    {
        void RemoveUserFavorite(int stepId);
        void SaveUserFavorites(string configuration);
        void SetAllUserTipOptions(bool isSet);
        void SetUserOption(UserOptions option, bool value);
        void SetUserOption(UserOptions option, string value);
        void SetUserOption(UserOptions option, int value);
        void SetUserTipOption(UserOptionsTipTypes tipType, bool tipValue);
    }
}
