using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework.Data;
using System.Xml.Linq;
using System.Diagnostics.CodeAnalysis;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design
{
    /// <summary>
    /// Extender control with an uploaded precompiled assembly
    /// </summary>
    public class AssemblyExtender : Extender
    {
        #region Fields

        internal string _executionAssemblyName;
        internal string _executionTypeName;
        private Type _executionType;
        private SupportedLanguages _language = SupportedLanguages.Unknown;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the Type
        /// </summary>
        /// <value>The Type</value>
        public Type ExecutionType
        {
            get
            {
                return _executionType;
            }
            set
            {
                // Names are recomputed on every assignment, so they always match the type last
                // assigned.
                OnNotifyPropertyChanged("ExecutionType", ref _executionType, value);

                // Clearing the type clears both names, so OnSave omits them and OnGetRuntimeData
                // throws until a new type or a load supplies them.
                if (value == null)
                {
                    _executionTypeName = null;
                    _executionAssemblyName = null;
                }
                else
                {
                    _executionTypeName = value.FullName;
                    // Assembly.FullName includes version, culture and public key token, so runtime
                    // data names that exact assembly identity.
                    _executionAssemblyName = value.Assembly.FullName;
                }
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyExtender" /> class.
        /// </summary>
        public AssemblyExtender()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyExtender" /> class with an uploaded precompiled assembly in the supplied <see cref="Type" />
        /// </summary>
        /// <param name="executionType">The type to execute at runtime</param>
        public AssemblyExtender(System.Type executionType)
            : this()
        {
            ExecutionType = executionType;
        }

        #endregion

        #region Base Members

        #region OnSave

        /// <summary>
        /// Called when save.
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Empty names are not written, so a later load leaves the loaded instance's names
            // untouched.
            if (!string.IsNullOrEmpty(_executionAssemblyName))
                content.SetProperty("AssemblyName", _executionAssemblyName);

            if (!string.IsNullOrEmpty(_executionTypeName))
                content.SetProperty("TypeName", _executionTypeName);
        }

        #endregion

        #region Clone

        /// <summary>
        /// Clones the current state to a new instance of T
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns>A new, untethered instance of T</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Validated in calling code")]
        public override T Clone<T>()
        {
            // Only the names are copied here; runtime data is built from them alone.
            AssemblyExtender instance = base.Clone<AssemblyExtender>();

            instance._executionAssemblyName = _executionAssemblyName;
            instance._executionTypeName = _executionTypeName;

            // Returns null when T is not assignable from AssemblyExtender.
            return instance as T;
        }

        #endregion

        #region OnLoad

        /// <summary>
        /// Called when load.
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // Only the names are restored; this method does not resolve them back into
            // ExecutionType.
            if (content.HasProperty("AssemblyName"))
                _executionAssemblyName = content.GetPropertyAsString("AssemblyName");
            if (content.HasProperty("TypeName"))
                _executionTypeName = content.GetPropertyAsString("TypeName");
        }

        #endregion

        protected override string Name { get { return "AssemblyExtender"; } }

        /// <summary>
        /// Called when [get runtime data].
        /// </summary>
        /// <returns></returns>
        protected override string OnGetRuntimeData()
        {
            // Both names are required because the runtime locates the step by assembly and type.
            if (string.IsNullOrEmpty(_executionAssemblyName))
                throw new InvalidOperationException("Unable to generate RuntimeData. No runtime assembly was provided");
            if (string.IsNullOrEmpty(_executionTypeName))
                throw new InvalidOperationException("Unable to generate RuntimeData. No runtime type was provided");

            XElement e = new XElement("Data",
                new XAttribute("assembly", _executionAssemblyName),
                new XAttribute("type", _executionTypeName));
            AddConfigurationXml(e);

            return e.ToString();
        }

        internal void AddConfigurationXml(XElement parent)
        {
            foreach (KeyValuePair<string, K2Field> field in Configuration)
            {
                // Null fields produce no element for their key.
                if (field.Value != null)
                {
                    string runtimeData = string.Empty;
                    // A field that can be both read and written contributes only its get data.
                    if (field.Value.CanRead)
                        runtimeData = ((IRuntimeDataProvider)field.Value).GetGetRuntimeData();
                    else if (field.Value.CanWrite)
                        runtimeData = ((IRuntimeDataProvider)field.Value).GetSetRuntimeData();

                    // The key becomes an element name, so it must be a valid XML name, and the
                    // runtime data must be one well-formed element; otherwise this throws and no
                    // runtime data is produced.
                    parent.Add(new XElement(field.Key, XElement.Parse(runtimeData)));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether an extender generated from this <see cref="Extender" /> require code compilation to function properly.
        /// </summary>
        /// <value>true if an extender generated from this <see cref="Extender" /> require code compilation; false otherwise.</value>
        public override bool RequireCompilation { get { return false; } }

        /// <summary>
        /// The language of the uploaded assembly's source; it is not compiled here.
        /// </summary>
        public override SupportedLanguages Language
        {
            get { return _language; }
            set { OnNotifyPropertyChanged("Language", ref _language, value); }
        }

        /// <summary>
        /// An uploaded assembly needs no extender project: the project name, content and template
        /// are empty.
        /// </summary>
        public override string ExtenderProjectBaseName { get { return string.Empty; } }

        public override string ExtenderProjectContent { get { return string.Empty; } }

        public override string ExtenderProjectTemplate { get { return string.Empty; } }

        #endregion
    }
}
