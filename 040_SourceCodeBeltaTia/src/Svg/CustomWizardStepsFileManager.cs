using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SourceCode.Designer.Client.CustomSteps;
using System.Xml.Linq;
using SourceCode.BeltaTia.Proxies;
using SourceCode.Designer.Client;
using SourceCode.BeltaTia.Interfaces;

namespace SourceCode.BeltaTia.Svg
{
    /// <summary>
    /// Ensure the creation of the CustomWizardStepIcons.svg file. This Svg file will have svg symbol elements.s
    /// </summary>
    /// <example>
    /// &lt;symbol custom-properties/&gt;
    ///     &lt;view-box/&gt;
    ///     &lt;view-port/&gt;
    ///     &lt;path fill style="fill:red; custom-properties, custom-properties, custom-properties /&gt;
    /// &lt;/symbol&gt;
    /// </example>
    internal class CustomWizardStepsFileManager
    {

        #region constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="designerClient"></param>
        public CustomWizardStepsFileManager(IDesignerClient designerClient)
        {
            _designerClient = designerClient;
        }

        /// <summary>
        /// Constructor. Mock dependencies
        /// </summary>
        /// <param name="fileStore"></param>
        /// <param name="generator"></param>
        /// <param name="provider"></param>
        /// <param name="designerClient"></param>
        internal CustomWizardStepsFileManager(IIsolatedFileStore fileStore, ISvgSymbolGenerator generator, ICustomStepProvider provider, IDesignerClient designerClient)
        {
            _fileStore = fileStore;
            _generator = generator;
            _provider = provider;
            _designerClient = designerClient;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Ensure that the svg file is generated correctly, this Ensure method should only be called one time.
        /// </summary>
        public void EnsureSymbolFile()
        {
            // The provider may return null or nothing; the file is still written then, holding
            // only the fallback icon.
            IEnumerable<ICustomStep> steps = Provider.GetCustomSteps();
            List<SvgSymbolItem> customSteps = new List<SvgSymbolItem>();
            if (steps != null && steps.Any())
            {
                foreach (ICustomStep step in steps)
                {
                    // The icon bytes are read as UTF-8 SVG text. Markup that does not parse is
                    // replaced with the fallback icon by the generator.
                    string svgString = System.Text.Encoding.UTF8.GetString(step.Icon);// convert icon to svg svgString
                    customSteps.Add(new SvgSymbolItem() { Id = GetUniqueIdentifier(step.ToolboxPath, step.Name), SvgXml = svgString });
                }
            }

            XDocument xdoc = Generator.GenerateSymbolFile(customSteps);

            // Each call rewrites the whole sprite file.
            Store.Write(SvgFile, xdoc.ToString());

        }

        internal const string SvgFile = "CustomWizardStepIcons.svg";
        #endregion

        #region private properties

        private string GetUniqueIdentifier(string toolboxPath, string name)
        {
            // Builds ids such as "My Tools\Step A" plus "Run" into "my_tools_step_a-run". Spaces
            // and backslashes are not allowed in a symbol id; two steps can still end up with the
            // same id.
            return string.Format(string.Format("{0}-{1}", toolboxPath, name)).Replace(" ", "_").Replace(@"\","_").ToLower(); // id of symbol may not include any spaces!
        }


        private ISvgSymbolGenerator Generator
        {
            get
            {
                if(_generator == null)
                {
                    _generator = new SvgSymbolGenerator();
                }
                return _generator ; 
            }
        }

        private IIsolatedFileStore Store
        {
            get
            {
                if(_fileStore == null)
                {
                    _fileStore = new IsolatedFileStore();
                }
                return _fileStore;
            }
        }

        private ICustomStepProvider Provider
        {
            get
            {
                if(_provider == null)
                {
                    // Built lazily, so the designer client passed to the constructor is used only
                    // here.
                    _provider = new FileManagerCustomStepProvider(FrameworkMethodInfoConstants.Hosts.SmartForms, _designerClient);
                }
                return _provider;
            }
        }
        private IIsolatedFileStore _fileStore;
        private ISvgSymbolGenerator _generator;
        private ICustomStepProvider _provider;
        private IDesignerClient _designerClient;
        #endregion
    }
}
