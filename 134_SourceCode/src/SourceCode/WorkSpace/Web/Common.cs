/*
 * Supplies the executing assembly's file version as a string. FileVersion reads the value through
 * GetVersion and caches it in a static field; a setter can override the cached value.
 */
using System;
using System.Reflection;


namespace SourceCode.WorkSpace.Web
{
    public static class Common
    {
        private static string _fileVersion;

        /// <summary>
        /// Gets or sets the file version.
        /// </summary>
        /// <value>
        /// The file version.
        /// </value>
        public static string FileVersion
        {
            get
            {
                // Because the test is IsNullOrEmpty, an assembly without a file version attribute
                // makes every get call GetVersion again.
                if (String.IsNullOrEmpty(_fileVersion)) _fileVersion = GetVersion();                
                return _fileVersion;
            }
            set
            {
                _fileVersion = value;
                
            }
        }

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <returns>version, assembly, web page</returns>
        public static string GetVersion()
        {
            string v = String.Empty;
            Assembly asm = Assembly.GetExecutingAssembly();
            if (asm != null)
            {
                // Inherited attributes are ignored, and only the first match is used.
                object[] verAttributes = asm.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);
                if (verAttributes != null && verAttributes.Length > 0)
                {
                    v = ((AssemblyFileVersionAttribute)verAttributes[0]).Version;
                }

                // A null version string is turned into an empty string, so callers never receive
                // null.
                if(String.IsNullOrEmpty(v))
                {
                    v = String.Empty;
                }
            }
            return v;

        }
    }
}
