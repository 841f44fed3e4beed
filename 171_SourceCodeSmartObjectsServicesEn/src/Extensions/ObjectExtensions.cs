/*
 * Throws ArgumentNullException when the object is null, naming the given parameter; when the name
 * is blank, the exception reports "name" instead.
 */
using System;

namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Extensions
{
    public static class ObjectExtensions
    {
        public static void CheckNull(this object arg, string name)
        {
            if (arg == null)
            {
                if (string.IsNullOrWhiteSpace(name))
                {
                    throw new ArgumentNullException(nameof(name));
                }

                throw new ArgumentNullException(name);
            }
        }
    }
}
