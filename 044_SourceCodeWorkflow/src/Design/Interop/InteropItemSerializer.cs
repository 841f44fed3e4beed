/*
 * Resolves a template type to its icon. GetImage loads the assembly named by TemplateAssemblyPath,
 * relative to the folder of the templates configuration file, creates an instance of Type from it
 * and calls its GetIcon method by reflection. The class is serializable with public fields.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Permissions;
using SourceCode.Configuration;
using SourceCode.Workflow.Authoring;
using System.Drawing;

namespace SourceCode.Workflow.Design.Interop
{
    [Serializable]
    class InteropItemSerializer
    {
        public string Type;
        public string TemplateAssemblyPath;

        public InteropItemSerializer() { }

        /// <summary>
        /// Reads nothing from info or context, so Type and TemplateAssemblyPath start out null
        /// after this constructor.
        /// </summary>
        internal InteropItemSerializer(SerializationInfo info, StreamingContext context) { }

        public Icon GetImage()
        {
            // Get the path to the templates folder
            string dirPath = Path.GetDirectoryName(SourceCode.Configuration.ConfigurationManager.TemplatesConfigFile);
            object component = null;
            try
            {
                // Load the source tempalte image from the path provided 
                component = Assembly.Load(AssemblyName.GetAssemblyName(Path.Combine(dirPath, TemplateAssemblyPath))).CreateInstance(this.Type);
                // Stays null when CreateInstance finds no such type or when GetIcon returns
                // something other than an Icon; exceptions from loading or invoking are rethrown
                // unchanged.
                Icon img = null;

                // Pull image for the object
                if (component != null)
                    img = component.GetType().InvokeMember("GetIcon", System.Reflection.BindingFlags.InvokeMethod, null, component, null) as Icon;

                return img;
            }
            catch { throw; }
            finally { component = null; }
        }
    }
}
