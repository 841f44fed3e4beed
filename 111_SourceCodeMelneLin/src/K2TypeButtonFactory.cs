/*
 * Builds the sorted list of file-type buttons. It makes one entry for the built-in project handler
 * and one for each non-null plugin that implements IFileTypeHandler, keyed by the handler's Text.
 * A second pass loads each plugin handler and adds each of its templates to the entry whose key
 * matches the template's K2TypeName, or the handler's Text otherwise. Entries that end up with no
 * templates are dropped, and the rest are ordered by Order.
 */
using SourceCode.MelneLin.Common;
using SourceCode.MelneLin.Environment;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace SourceCode.MelneLin
{
    internal static class K2TypeButtonFactory
    {
        public static List<K2TypeButtonDefinition> BuildK2TypeButtonDefinition(IApplicationManager applicationManager)
        {
            // Keys are handler display texts. Dictionary.Add throws ArgumentException when two
            // handlers share a Text, including a plugin that repeats the project handler's Text.
            var definitions = new Dictionary<string, K2TypeButtonDefinition>();


            var fileTypeHandler = new ProjectFileTypeHandler();

            var definition = new K2TypeButtonDefinition();
            definition.Image = fileTypeHandler.LargeImage;
            definition.Order = fileTypeHandler.Order.ToString();
            definition.Text = fileTypeHandler.Text;
            definition.FileTypeHandler = fileTypeHandler;

            // Load runs before Templates[0] is read below, so after loading the project handler
            // must hold at least one template or the indexer throws. Only that first template is
            // attached.
            fileTypeHandler.Load(applicationManager);

            definitions.Add(fileTypeHandler.Text, definition);
            definitions[fileTypeHandler.Text].Templates.Add(fileTypeHandler.Templates[0]);


            foreach (var plugin in applicationManager.Plugins)
            {
                if (plugin != null)
                {
                    if (typeof(IFileTypeHandler).IsAssignableFrom(plugin.GetType()))
                    {
                        IFileTypeHandler fileHandler = (IFileTypeHandler)plugin;

                        if (fileHandler != null)
                        {
                            definition = new K2TypeButtonDefinition();
                            definition.Image = fileHandler.LargeImage;
                            definition.Order = fileHandler.Order.ToString();
                            definition.Text = fileHandler.Text;
                            definition.FileTypeHandler = fileHandler;

                            definitions.Add(fileHandler.Text, definition);
                        }
                    }
                }
            }



            // A separate pass lets every definition exist before templates are routed, so a
            // template whose K2TypeName names another plugin's button lands on that button. A
            // template whose key matches no definition is skipped.
            foreach (var plugin in applicationManager.Plugins)
            {
                if (plugin != null)
                {
                    if (typeof(IFileTypeHandler).IsAssignableFrom(plugin.GetType()))
                    {
                        IFileTypeHandler fileHandler = (IFileTypeHandler)plugin;

                        if (fileHandler != null)
                        {
                            fileHandler.Load(applicationManager);

                            if (fileHandler.Templates != null)
                            {
                                if (fileHandler.Templates.Count > 0)
                                {
                                    foreach (var template in fileHandler.Templates)
                                    {
                                        string key = fileHandler.Text;

                                        if (typeof(IK2Type).IsAssignableFrom(template.GetType()))
                                        {
                                            IK2Type k2Type = (IK2Type)template;

                                            key = k2Type.K2TypeName;
                                        }

                                        if (definitions.ContainsKey(key))
                                        {
                                            definitions[key].Templates.Add(template);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            List<K2TypeButtonDefinition> orderedDefinitions = new List<K2TypeButtonDefinition>();

            foreach (var definition1 in definitions)
            {
                if (definition1.Value.Templates != null)
                {
                    if (definition1.Value.Templates.Count > 0)
                    {
                        orderedDefinitions.Add(definition1.Value);
                    }
                }
            }

            // Order was stored as a string, so the comparison is ordinal text: an Order of 10
            // sorts before 9. List.Sort is unstable, so entries with equal Order can come out in
            // any relative order.
            orderedDefinitions.Sort(delegate (K2TypeButtonDefinition def1, K2TypeButtonDefinition def2) { return def1.Order.CompareTo(def2.Order); });

            return orderedDefinitions;
        }
    }
}
