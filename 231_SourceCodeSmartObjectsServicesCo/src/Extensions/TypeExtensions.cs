/*
 * Maps a CLR type to an SoType through a table keyed by the lower-cased full name, so System.Int32
 * is looked up as system.int32; unmapped types fall back to Text.
 */
using System;
using System.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.ConnectService.Extensions
{
    public static class TypeExtensions
    {
        public static SoType GetSoType(this Type value, TypeMappings typeMappings)
        {
            string name = value.FullName.ToLower();

            if (typeMappings.Contains(name))
                return typeMappings[name];
            else
                return SoType.Text;
        }
    }
}
