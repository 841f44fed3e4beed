/*
 * Exposes one shared Guid identifier as a public static field.
 */
using System;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Constants {
    public static class K2App
    {
        public static Guid K2AppId = new Guid("00000000-0000-0000-0000-000000000000");
    }
}
