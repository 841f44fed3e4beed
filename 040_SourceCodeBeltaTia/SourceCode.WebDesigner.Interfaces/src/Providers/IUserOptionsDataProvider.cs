using System;
using SourceCode.WebDesigner.Interfaces.Enums;
using System.Collections.Generic;
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider;

namespace SourceCode.WebDesigner.Interfaces.Providers
{
    /// <summary>
    /// What the designer site calls on the user options data provider (UserOptionsDataProvider implements it).
    /// </summary>
    public interface IUserOptionsDataProvider : IDisposable
    {
        IEnumerable<string> GetUserFavorites();
        IDictionary<UserOptions, object> GetUserOptions();
        IDictionary<UserOptionsTipTypes, bool> GetUserTipsOptions();
    }
}
