#region Using Directives

using System;
using System.Collections.Generic;
using System.Configuration;

#endregion

namespace SourceCode.Configuration
{
    #region ConfigChangedEventHandler Delegate

    /// <summary>
    /// Occurs when this instance has been reset.
    /// </summary>
    /// <param name="variableTokens">A list of variable tokens associated with this instance.</param>
    public delegate void ConfigChangedEventHandler(List<string> variableTokens);

    #endregion
}
