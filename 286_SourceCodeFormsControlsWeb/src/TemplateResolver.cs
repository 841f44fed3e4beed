/*
 * Finds a template file on disk for a control and wraps its content in a Template. The search runs
 * under the application's Styles folder, in the Platinum base folder and in Themes/theme. Tiers
 * run in this order: theme with control, base with control, theme with generic, base with generic.
 * The search stops at the first file found, and a specific behaviour limits it to its one tier.
 * File names take the form prefix_template.xml, where the prefix is the control's full type name
 * or GENERIC. The two file lists keep a folder's listing only across the tiers of one GetTemplate
 * call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SourceCode.Forms.Controls.Web.ControlPack.Common;

namespace SourceCode.Forms.Controls.Web
{
    /// <summary>
    /// Takes a context, name and behaviour to return a client-side <see cref="Template"/>
    /// </summary>
    public sealed class TemplateResolver
    {
        internal const string LOG_NAME = "TemplateManager";
        internal const string FALLBACK_THEME = "PLATINUM";

        private const string BASE_FOLDER = "Platinum";
        private const string THEMES_FOLDER = "Themes";
        private const string GENERIC_THEME = "GENERIC";
        private const string TEMPLATE_TAG_ID = "SFControlPackTemplateManager";

        private TemplatedControl _control;
        /// <summary>
        /// Paths of every .xml file under the base folder, filled by the first Search of that
        /// folder.
        /// </summary>
        private List<string> _baseList;
        /// <summary>
        /// The same for the theme folder. The ThemeControl and ThemeGeneric tiers share this list.
        /// </summary>
        private List<string> _themeList;

        /// <summary>
        /// Initializes a new instance of <see cref="TemplateResolver"/>
        /// </summary>
        /// <param name="control">The control to resolve templates for</param>
        public TemplateResolver(TemplatedControl control)
        {
            if (control == null)
            {
                throw new ArgumentException("Parameter cannot be null", "control");
            }
            _control = control;
        }
        
        
        /// <summary>
        /// Get a template based on a specific name and behaviour
        /// </summary>
        /// <param name="name">The client side name of the template</param>
        /// <param name="behaviour">How to look for the template</param>
        /// <returns></returns>
        public Template GetTemplate(string name, 
                                    TemplateBehaviour behaviour = TemplateBehaviour.Default)            
        {
            string method = "TemplateResolver, GetTemplate():";
            // The control packs' own behaviours are looked up through every tier, as Default is.
            if (behaviour > TemplateBehaviour.Generic) behaviour = TemplateBehaviour.Default;
            string appPath = _control.TemplateContext.Path;
            

            // An empty or nonexistent application path ends the lookup before any folder is read.
            if (string.IsNullOrEmpty(appPath) || !Directory.Exists(appPath))
            {
                Logger.Log(LOG_NAME, string.Format("{0} Application path invalid.  Return null", method));
                return null;
            }

            // Recreated on each call, so a new listing is taken per lookup and files added on disk
            // are seen on the next call.
            _baseList = new List<string>();
            _themeList = new List<string>();
            string stylePath = Path.Combine(appPath, "Styles");

            // This is null only when the base or theme folder is missing. Otherwise the tuple
            // holds the last tier tried and the file it found.
            var result = SearchForTemplateFile(stylePath, name, behaviour);
            if (result == null)
            {
                
                Logger.Log(LOG_NAME, string.Format("{0} Could not find template file, '{1}'", method, name));
                return null;
            }

            var type = result.Item1;
            var foundFile = result.Item2;

            Template template = null;
            try
            {
                using (StreamReader reader = new StreamReader(foundFile))
                {
                    string contents = reader.ReadToEnd();
                    // An empty file is logged and yields null, not an empty template.
                    if (string.IsNullOrEmpty(contents))
                    {
                        Logger.Log(LOG_NAME, string.Format("{0} No content was found for template '{1}' at '{2}'", method, name, foundFile));
                    }
                    else
                    {
                        Logger.Log(LOG_NAME, string.Format("{0} Template found '{1}' at '{2}'", method, name, foundFile));

                        FileInfo file = new FileInfo(foundFile);

                        // The name comes from the text after the underscore in its on-disk case.
                        // File and Modifed let TemplateCache detect later edits and recognise
                        // duplicates.
                        template = new Template(GetTemplateName(foundFile), contents)
                        {
                            File = foundFile,
                            Modifed = file.LastWriteTimeUtc,
                            Type = type
                        };
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception while opening or reading the file is logged and swallowed, and
                // null is returned.
                Logger.Log(LOG_NAME, string.Format("{0} Error occurred while trying to find template {1}, Reason: {2}", method, name, ex.Message));
            }

            return template;
        }

        private Tuple<TemplateBehaviour, string> SearchForTemplateFile(string path, string name, TemplateBehaviour behaviour)
        {
            string basePath = Path.Combine(path, BASE_FOLDER);
            string themePath = Path.Combine(path, THEMES_FOLDER, _control.TemplateContext.Theme);
            // Both folders must exist even when the requested tier reads only one of them. For
            // example, a Generic lookup fails if the theme folder is missing.
            if (!Directory.Exists(basePath))
            {
                Logger.Log(LOG_NAME, "Path does not exists - " + basePath);
                return null;
            }

            if (!Directory.Exists(themePath))
            {
                Logger.Log(LOG_NAME, "Path does not exists - " + themePath);
                return null;
            }

            TemplateBehaviour type = behaviour;
            String foundFile = null;
            if (behaviour == TemplateBehaviour.Default || behaviour == TemplateBehaviour.ThemeControl)
            {
                //8)Virtual theme and control type
                type = TemplateBehaviour.ThemeControl;
                // With isControl true, only files whose prefix is this control's full type name
                // match.
                foundFile = Search(name, themePath, true, _themeList);
            }
            
            if (foundFile == null)
            {
                //3)Basic and control type
                if(behaviour == TemplateBehaviour.Default || behaviour == TemplateBehaviour.Control)
                {
                    type = TemplateBehaviour.Control;
                    foundFile = Search(name, basePath, true, _baseList);
                }
            }

            if (foundFile == null)
            {
                //10) Virtual theme and Generic
                if(behaviour == TemplateBehaviour.Default || behaviour == TemplateBehaviour.ThemeGeneric)
                {
                    type = TemplateBehaviour.ThemeGeneric;
                    foundFile = Search(name, themePath, false, _themeList);
                }
            }

            if (foundFile == null)
            {
                //2)Basic and Generic
                if(behaviour == TemplateBehaviour.Default || behaviour == TemplateBehaviour.Generic)
                {
                    type = TemplateBehaviour.Generic;
                    foundFile = Search(name, basePath, false, _baseList);
                }
            }
          
            return new Tuple<TemplateBehaviour, string>(type, foundFile);
        }
        
        /// <summary>
        /// Takes the .xml files under pathToSearch from fileList, or lists them recursively when
        /// fileList is still empty. Only the listing branch prefers the longest matching path, so a
        /// file in a deeper subfolder wins over one higher up. For example,
        /// Themes/T/sub/NS.C_Head.xml beats Themes/T/NS.C_Head.xml.
        /// </summary>
        private string Search(string name, string pathToSearch, bool isControl, List<string> fileList)
        {
            // If the folder holds no .xml files, the list stays empty and the next tier lists the
            // folder again.
            if (fileList.Count == 0)
            {
                //Search and save
                List<string> found = new List<string>();
                var files = Directory.GetFiles(pathToSearch, "*.xml", SearchOption.AllDirectories);
                foreach (string file in files)
                {
                    fileList.Add(file);

                    if (EvaluateFile(name, file, isControl))
                    {
                        found.Add(file);
                    }
                }

                if (found.Count > 0)
                {
                    //Choose the matching file with the longest path
                    string shortest = string.Empty;
                    // Each match that a longer one replaces is removed from fileList. The first
                    // pass removes the empty string, which is never in the list.
                    for (int index = 0; index < found.Count; index++)
                    {
                        if (shortest.Length < found[index].Length)
                        {
                            fileList.Remove(shortest);
                            shortest = found[index];
                        }
                    }

                    return shortest;
                }
            }
            else
            {
                //Do cache search and find.
                foreach (string file in fileList)
                {
                    // This branch returns the first match in listing order, not the longest. The
                    // ThemeGeneric tier takes this path after the ThemeControl tier has filled the
                    // theme list.
                    if (EvaluateFile(name, file, isControl))
                    {
                        return file;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// For example, GENERIC_Header.xml splits into GENERIC and HEADER, so it matches a generic
        /// lookup for "header". NS.Ctrl_Header.xml matches a control lookup for "header" only when
        /// the control's type is NS.Ctrl.
        /// </summary>
        private bool EvaluateFile(string name, string filename, bool isControl)
        {
            string fileName = GetNamePart(filename);
            
            string[] parts = null;
            parts = fileName.Split('_');
            // A name with no underscore, or with more than one, is rejected. For example,
            // GENERIC_Grid_Row.xml splits into three parts.
            if (parts.Length != 2)
            {
                Logger.Log(LOG_NAME, string.Format("Filename was not in the correct format, {0}", filename));
                return false;
            }

            string nameSpace = parts[0].ToUpper();
            string templateName = parts[1].ToUpper();
            bool found = false;

            if (isControl)
            {
                // Both the type name and the template name are compared without regard to case.
                found = (_control.GetType().FullName.ToUpper() == nameSpace && templateName == name.ToUpper());
            }
            else
            {
                found = (templateName == name.ToUpper() && nameSpace == GENERIC_THEME);
            }

            return found;
        }

        /// <summary>
        /// The Substring length works out to the index of the last dot, so only the final extension
        /// is removed. For example, NS.Ctrl_Header.xml becomes NS.Ctrl_Header. Files from Search
        /// always end in .xml, so a dot is present.
        /// </summary>
        private string GetNamePart(string filename)
        {
            FileInfo fileInfo = new FileInfo(filename);
            if (!string.IsNullOrEmpty(fileInfo.Name))
            {
                string temp = fileInfo.Name;
                temp = temp.Substring(0, temp.Length - (temp.Length - temp.LastIndexOf('.')));
                return temp;
            }
            return null;
        }

        private string GetTemplateName(string filename)
        {
            // Returns the part after the underscore, or empty when the name does not split into
            // exactly two parts.
            string[] parts = GetNamePart(filename).Split('_');
            if (parts.Length == 2)
            {
                return parts[1];
            }
            return string.Empty;
        }
    }
}
