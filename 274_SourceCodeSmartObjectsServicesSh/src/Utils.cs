/*
 * Provides static helpers that join URL-style paths with a single slash, read a text resource
 * embedded in the running assembly, and map a service object property's SoType to a CLR type. The
 * methods share no state, so they can be called in any order.
 */
using System;
using System.IO;
using System.Reflection;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration
{
    public class Utils
    {
        /// <summary>
        /// Adds "/" between a and b only when a does not already end with one. For example, "sites"
        /// + "docs" and "sites/" + "docs" both give "sites/docs". Since b is appended unchanged, a
        /// b that starts with "/" gives a double slash.
        /// </summary>
        internal static String CombinePaths(String a, String b)
        {
            String full = a;
            if (!full.EndsWith("/", System.StringComparison.OrdinalIgnoreCase))
            {
                full += "/";
            }
            full += b;
            return full;
        }

        /// <summary>
        /// Works like CombinePaths, except that a null or empty a gets no slash, so "" + "docs"
        /// gives "docs" rather than "/docs".
        /// </summary>
        internal static String CombinePathsCaterEmpty(String a, String b)
        {
            String full = a;
            if (!String.IsNullOrEmpty(full) && !full.EndsWith("/", System.StringComparison.OrdinalIgnoreCase))
            {
                full += "/";
            }
            full += b;
            return full;
        }

        /// <summary>
        /// Reads the named manifest resource of the executing assembly to the end as text, using
        /// StreamReader's default encoding detection. The finally block closes the stream even when
        /// reading throws.
        /// </summary>
        internal static string GetEmbeddedResource(string FileName)
        {
            Stream stream = null;
            String str = "";
            try
            {
                stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(FileName);
                StreamReader sr = new StreamReader(stream);
                str = sr.ReadToEnd();
            }
            finally
            {
                stream.Close();
                stream = null;
            }
            return str;
        }

        /// <summary>
        /// Looks up the property by name and returns the CLR type for its SoType. Number and
        /// AutoNumber map to long, both Guid kinds map to Guid, and text, file and link kinds map
        /// to string.
        /// </summary>
        internal static System.Type GetPropertyTypes(ServiceObject serviceObject, string property)
        {
            switch (serviceObject.Properties[property].SoType)
            {
                case SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType.DateTime:
                    {
                        return typeof(DateTime);
                    }
                case SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType.Decimal:
                    {
                        return typeof(decimal);
                    }
                case SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType.AutoGuid:
                case SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType.Guid:
                    {
                        return typeof(System.Guid);
                    }
                case SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType.Number:
                case SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType.AutoNumber:
                    {
                        return typeof(long);
                    }
                case SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType.Text:
                case SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType.Memo:
                case SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType.File:
                case SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType.Image:
                case SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType.HyperLink:
                case SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType.Xml:
                case SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType.MultiValue:
                case SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType.Default:
                    {
                        return typeof(string);
                    }
                case SourceCode.SmartObjects.Services.ServiceSDK.Types.SoType.YesNo:
                    {
                        return typeof(bool);
                    }
                // Any SoType not listed above also falls back to string, the same as Default.
                default:
                    {
                        return typeof(string);
                    }
            }
        }
    }
}
