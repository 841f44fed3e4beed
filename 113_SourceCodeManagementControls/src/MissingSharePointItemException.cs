/*
 * Exception type with just a parameterless constructor and no message or data.
 */
#region using
using System;
#endregion

namespace SourceCode.Management.Controls
{
    public class MissingSharePointItemException: Exception
    {

        #region Constructor

        public MissingSharePointItemException()
        {

        }

        #endregion
    }
}
