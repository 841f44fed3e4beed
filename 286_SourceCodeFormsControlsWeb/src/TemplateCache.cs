/*
 * Keeps Template objects for the whole process, grouped in lists under a key. The key is the
 * control's full type name in upper case for Control and ThemeControl templates, or GENERIC for
 * all others. GetTemplate checks the tiers in the same order as TemplateResolver and returns a
 * copy of the first hit. If the template's file has a new write time, it reloads the content
 * first. Add stores resolved templates under the same key rule and skips one that already equals
 * an entry. Each list is locked while it is searched or extended.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;
using SourceCode.Forms.Controls.Web.ControlPack.Common;

namespace SourceCode.Forms.Controls.Web
{
    /// <summary>
    /// Cache for templates.  Included is also a LOCK
    /// </summary>
    public sealed class TemplateCache
    {
        private const string GENERIC_KEY = "GENERIC";

        /// <summary>
        /// Counts refreshes in progress. It is changed only through Interlocked, and while it is
        /// non-zero other lookups skip the file freshness check.
        /// </summary>
        private int _updatingTemplate;
        /// <summary>
        /// Each list is locked on itself by both FindTemplate and Add. The dictionary only guards
        /// the key-to-list mapping.
        /// </summary>
        private ConcurrentDictionary<string, List<Template>> _templates;
        private static TemplateCache _instance;

        private TemplateCache()
        {
            _updatingTemplate = 0;
            _templates = new ConcurrentDictionary<string, List<Template>>();
        }

        /// <summary>
        /// Expects name already in upper case. It returns the first entry whose upper-cased Name
        /// matches and whose Type equals behaviour exactly.
        /// </summary>
        private Template FindTemplate(string name, TemplateBehaviour behaviour, List<Template> templates)
        {
            lock (templates)
            {
                foreach (Template item in templates)
                {
                    if (item.Name.ToUpper() == name && item.Type == behaviour)
                    {
                        return item;
                    }
                }
            }
            return null;
        }

        public Template GetTemplate(TemplatedControl control, string name, TemplateBehaviour behaviour = TemplateBehaviour.Default)
        {
            string method = "TemplateCache, GetTemplate():";
            Logger.Log("TemplateManager", string.Format("{0} retrieving template '{1}' from cache", method, name));

            name = name.ToUpper(); //Ensure uppercase
            // The control packs' own behaviours are looked up through every tier, as Default is.
            if (behaviour > TemplateBehaviour.Generic) behaviour = TemplateBehaviour.Default;
            // Must follow the same key rule as Add, or control-level templates stored there are
            // never found.
            string key = control.GetType().FullName.ToUpper();
            Template dbfoundTempate = null;

            // Default tries all four tiers in order. A specific behaviour enables only its own
            // tier, so ThemeControl never falls back to Generic.
            if (behaviour == TemplateBehaviour.Default || behaviour == TemplateBehaviour.ThemeControl)
            {
                List<Template> templatelist;
                if (_templates.ContainsKey(key) && _templates.TryGetValue(key, out templatelist))
                {
                    dbfoundTempate = FindTemplate(name, TemplateBehaviour.ThemeControl, templatelist);
                }
            }

            if (dbfoundTempate == null)
            {
                if (behaviour == TemplateBehaviour.Default || behaviour == TemplateBehaviour.Control)
                {
                    List<Template> templatelist;
                    if (_templates.ContainsKey(key) && _templates.TryGetValue(key, out templatelist))
                    {
                        dbfoundTempate = FindTemplate(name,TemplateBehaviour.Control, templatelist);
                    }
                }
            }

            // The generic tiers read the shared GENERIC list, so one generic template serves every
            // control type.
            if (dbfoundTempate == null)
            {
                if (behaviour == TemplateBehaviour.Default || behaviour == TemplateBehaviour.ThemeGeneric)
                {
                    List<Template> templatelist;
                    if (_templates.ContainsKey(GENERIC_KEY) && _templates.TryGetValue(GENERIC_KEY, out templatelist))
                    {
                        dbfoundTempate = FindTemplate(name, TemplateBehaviour.ThemeGeneric, templatelist);
                    }
                }
            }

            if (dbfoundTempate == null)
            {
                if (behaviour == TemplateBehaviour.Default || behaviour == TemplateBehaviour.Generic)
                {
                    List<Template> templatelist;
                    if (_templates.ContainsKey(GENERIC_KEY) && _templates.TryGetValue(GENERIC_KEY, out templatelist))
                    {
                        dbfoundTempate = FindTemplate(name, TemplateBehaviour.Generic, templatelist);
                    }
                }
            }

            if (dbfoundTempate != null)
            {
                // While another refresh is running, the file check is skipped and the cached
                // content is returned as it stands.
                if (Equals(_updatingTemplate, 0))
                {
                    FileInfo file = new FileInfo(dbfoundTempate.File);
                    // A deleted file keeps the cached content. Only a differing write time
                    // triggers a reread, for example after the template file is saved again.
                    if (file.Exists && file.LastWriteTimeUtc != dbfoundTempate.Modifed)
                    {
                        System.Threading.Interlocked.Increment(ref _updatingTemplate);
                        try
                        {
                            Logger.Log("TemplateCache", string.Format("{0} Template '{1}' file contents changed, LastWriteTimeUTC: {2}, Template Modified: {3}", method, dbfoundTempate.File, file.LastWriteTimeUtc, dbfoundTempate.Modifed));
                            using (FileStream stream = file.OpenRead())
                            using (var reader = new StreamReader(stream))
                            {
                                // Setting Content reparses tokens. Modifed is set afterwards, so
                                // Add's Equals check sees the new write time.
                                dbfoundTempate.Content = reader.ReadToEnd();
                                dbfoundTempate.Modifed = file.LastWriteTimeUtc;
                            }
                        }
                        finally
                        {
                            System.Threading.Interlocked.Decrement(ref _updatingTemplate);
                        }
                    }
                }

            
                Logger.Log("TemplateManager", string.Format("{0} Template '{1}' found", method, name));
                // Returns a copy so that a caller's SetToken edits the copy's content, not the
                // cached template.
                return new Template(dbfoundTempate);
            }

            Logger.Log("TemplateManager", string.Format("{0} Template '{1}' could not be found in the cache", method, name));
            Logger.Log("TemplateManager", string.Format("{0} Template '{1}' not found", method, name));
            return null;
        }

        /// <summary>
        /// For example, a Generic template goes under GENERIC, while a Control template for type
        /// NS.Ctrl goes under NS.CTRL.
        /// </summary>
        public void Add(TemplatedControl control, Template template)
        {
            string key = GENERIC_KEY;
            if (template.Type == TemplateBehaviour.Control || template.Type == TemplateBehaviour.ThemeControl)
            {
                key = control.GetType().FullName.ToUpper();
            }

            if (!_templates.ContainsKey(key))
            {
                // The first template for a key creates that key's list.
                _templates.TryAdd(key, new List<Template> { template });
            }
            else
            {
                bool find = false;
                var list = _templates[key];
                lock (list)
                {
                    for (int index = 0; index < list.Count; index++)
                    {
                        // Template.Equals compares only File and Modifed, not Name or content.
                        if (list[index].Equals(template))
                        {
                            find = true;
                            break;
                        }
                    }

                    if (!find)
                    {
                        list.Add(template);
                    }
                }
               
            }
        }

        /// <summary>
        /// Created lazily on the first read of this property.
        /// </summary>
        public static TemplateCache Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TemplateCache();
                }
                return _instance;
            }
        }
    }
}
