/*
 * Groups fixed SmartBox identifiers as static members, so callers read them without creating an
 * instance.
 */
using System;

namespace SourceCode.SmartObjects.ServiceBroker
{
    public class Constants
    {
        #region Smartbox Constants

        internal static class SmartBox
        {
            public const string ApplicationName = "SmartBox";
            public const string Domain = "SmartBoxService";
            public const string SecurityProvider =
                "SourceCode.Security.Providers.K2UMProvider.K2UMProvider";

            /// <summary>
            /// static readonly rather than const because a Guid cannot be a compile-time constant.
            /// </summary>
            public static readonly Guid ServiceInstanceGuid =
                new Guid("e5609413-d844-4325-98c3-db3cacbd406d");
        }

        #endregion
    }
}
