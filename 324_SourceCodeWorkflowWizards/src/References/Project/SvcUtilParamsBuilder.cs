/*
 * Collects the options for a proxy-generation run as plain settable properties and turns them into
 * one command-line argument string in ToString. The reference control fills in the output file,
 * config file, folder, namespace and address just before each run. The remaining options are used
 * only if something else holding the builder has set them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SourceCode.Workflow.Wizards.References.Project
{
    using SourceCode.Framework;

    public class SvcUtilParamsBuilder
    {
        #region Private Fields

        private SupportedLanguages _language;
        private string _outputFileName;
        private string _configFileName;
        private string _outdir;
        private string _url;
        private string _namespace;
        /// <summary>
        /// Three states: only true emits a switch, while null and false both leave it out.
        /// </summary>
        private bool? _asyncOperations;
        private bool? _messageContractAlways;
        private string _collectionType;
        private string _dictionaryCollectionType;
        private List<string> _reuseAssemblyList;

        #endregion

        #region Public Properties

        public SupportedLanguages Language
        {
            get { return _language; }
            set { _language = value; }
        }

        public string OutputFileName
        {
            get { return _outputFileName; }
            set { _outputFileName = value; }
        }

        public string ConfigFileName
        {
            get { return _configFileName; }
            set { _configFileName = value; }
        }

        public string OutDir
        {
            get { return _outdir; }
            set { _outdir = value; }
        }

        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }

        public string Namespace
        {
            get { return _namespace; }
            set { _namespace = value; }
        }

        public bool? AsyncOperations
        {
            get { return _asyncOperations; }
            set { _asyncOperations = value; }
        }

        public bool? MessageContractAlways
        {
            get { return _messageContractAlways; }
            set { _messageContractAlways = value; }
        }

        public string CollectionType
        {
            get { return _collectionType; }
            set { _collectionType = value; }
        }

        public string DictionaryCollectionType
        {
            get { return _dictionaryCollectionType; }
            set { _dictionaryCollectionType = value; }
        }

        public List<string> ReuseAssemblyList
        {
            get { return _reuseAssemblyList; }
            set { _reuseAssemblyList = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Each switch ends with a space so the parts can be appended in any combination; null or
        /// empty settings are skipped, and the output begins with a leading space.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(" /s ");
            builder.Append("/noLogo ");
            // Embedded double quotes become %22 so they cannot end the quoted argument early, e.g.
            // a"b is written as "a%22b".
            if (_url != null) builder.AppendFormat("\"{0}\" ", _url.Replace("\"", "%22"));
            if (_outdir != null) builder.AppendFormat("/d:\"{0}\" ", _outdir);
            // The * maps every target namespace to the one given, and spaces become underscores,
            // so "My Project" yields /n:*,My_Project.
            if (_namespace != null) builder.AppendFormat("/n:*,{0} ", _namespace.Replace(" ", "_"));
            if (_outputFileName != null) builder.AppendFormat("/out:\"{0}\" ", _outputFileName);
            if (_configFileName != null) builder.AppendFormat("/config:\"{0}\" ", _configFileName);
            // An enum's ToString is never empty, so this switch is always written in lower case,
            // e.g. VB gives /language:vb.
            if (!string.IsNullOrEmpty(_language.ToString())) builder.AppendFormat("/language:{0} ", _language.ToString().ToLower());
            
            if (_asyncOperations == true) builder.Append("/async ");
            if (_messageContractAlways == true) builder.Append("/messageContract ");
            if (!string.IsNullOrEmpty(_collectionType)) builder.AppendFormat("/collectionType:{0} ", _collectionType);
            // Uses the same /collectionType switch as CollectionType, so both values appear when
            // both are set.
            if (!string.IsNullOrEmpty(_dictionaryCollectionType)) builder.AppendFormat("/collectionType:{0} ", _dictionaryCollectionType);
            if (_reuseAssemblyList != null)
            {
                // Writes one quoted /reference switch per path, in list order.
                foreach (string assemblyReferencingPath in _reuseAssemblyList)
                {
                    builder.AppendFormat("/reference:\"{0}\" ", assemblyReferencingPath);
                }
            }
            return builder.ToString();
        }
        #endregion
    }
}
