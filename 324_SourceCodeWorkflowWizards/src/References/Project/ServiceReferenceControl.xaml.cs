/*
 * Lets the user enter a metadata address, discover the services behind it, and then turn them into
 * project references. Discover_Click runs the discovery helpers and keeps the service name and
 * result tree in fields. OnSelectReference later reads those fields: it runs the proxy generator
 * through the shared ServiceAdvanced parameters, then compiles the generated source twice. The
 * first compile runs in memory to find client classes and rewrite their parameterless
 * constructors. The second compile adds a custom channel source taken from an embedded resource
 * and writes an assembly into the project's obj folder. Each compile resolves framework references
 * from the GAC by the project's target framework version, and the System.ServiceModel path found
 * along the way is reused when the method adds the WCF references the project lacks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.ServiceModel.Description;
using System.Web.Services.Description;
using System.Web.Services.Discovery;
using System.Xml;
using System.Xml.Schema;
using SourceCode.Framework;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Workflow.WizardFramework.Controls;

namespace SourceCode.Workflow.Wizards.References.Project
{
    using System.IO;
    using SourceCode.Framework.Management;
    using SourceCode.Workflow.VisualDesigners;

    /// <summary>
    /// Interaction logic for ServiceReferenceControl.xaml
    /// </summary>
    public partial class ServiceReferenceControl : UserControl, IReferenceControl
    {
        private IProject _currentProject;
        private List<K2Error> _k2errList;
        /// <summary>
        /// Replaced by a new empty item after each discovery when a selection handler is attached,
        /// and filled with the compiled proxy's details by OnSelectReference.
        /// </summary>
        private ReferenceItem _serviceReferenceItem;
        private ProjectReferenceCollection _projectReferences;
        private IntPtr _windowHandle;
        private ServiceAdvanced _serviceAdvancedWindow;
        /// <summary>
        /// Holds the project's TargetFrameworkVersion such as "v3.5"; AddAssemblyReferences and
        /// EnsureWcfReferences strip the first character, so it must be set before either runs.
        /// </summary>
        private string _projecttarget=string.Empty;
        /// <summary>
        /// Manifest resource name of the custom client channel source that CompileProxy writes to a
        /// temporary file and compiles alongside the generated proxy.
        /// </summary>
        private const string _customChannelManifestPath = "SourceCode.Workflow.Wizards.References.Project.WizardPages.Controls.ServiceReference.CustomClientChannel.cs";
        private string _mexAddress;
        /// <summary>
        /// Set by discovery and used as the base name of both the generated source file and the
        /// output assembly, e.g. "Calc" gives Calc.cs and obj\Calc.dll.
        /// </summary>
        private string _serviceName;
        private WsdlContainer _currentContainer;
        /// <summary>
        /// Shared by both compile passes of one OnSelectReference call, which creates it anew; any
        /// text in it after a compile makes that pass throw.
        /// </summary>
        private StringBuilder _compileErrors;
        /// <summary>
        /// Filled while System.ServiceModel is being resolved for compilation and later read by
        /// EnsureWcfReferences to build that reference item.
        /// </summary>
        private string _servicemodelpath = string.Empty;

        public ServiceReferenceControl(IProject currentProject, ProjectReferenceCollection projectReferences, IntPtr windowHandle)
        {
            _currentProject = currentProject;
            _k2errList = new List<K2Error>();
            _windowHandle = windowHandle;
            _projectReferences = projectReferences;
            if (_currentProject == null)
            {
                throw new ArgumentNullException("Current project null");
            }
            this.InitializeComponent();
        }

        public event EventHandler<DoubleClickEventArgs> OnDoubleClicked;

        public event EventHandler<EventArgs> OnSelectionChanged;

        /// <summary>
        /// Created once on first use and shared: discovery sets its namespace, the Advanced button
        /// shows it, and InvokeSvcUtil reads its ParamsBuilder.
        /// </summary>
        private ServiceAdvanced ServiceAdvancedWindow
        {
            get
            {
                if (_serviceAdvancedWindow == null)
                {
                    _serviceAdvancedWindow = new ServiceAdvanced(_projectReferences);
                }
                return _serviceAdvancedWindow;
            }
            set
            {
                _serviceAdvancedWindow = value;
            }
        }

        private IProject CurrentProject
        {
            get { return _currentProject; }
            set { _currentProject = value; }
        }

        internal IntPtr WindowHandle
        {
            set
            {
                _windowHandle = value;
            }
        }

        /// <summary>
        /// Both buttons start disabled; typing an address enables Discover, and a discovery attempt
        /// enables Advanced.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            this.lblServiceAddress.Content = global::SourceCode.Workflow.Wizards.References.Project.Resources.Resources.lblServiceAddress;
            this.btDiscover.Content = global::SourceCode.Workflow.Wizards.References.Project.Resources.Resources.btDiscover;
            this.btAdvanced.Content = global::SourceCode.Workflow.Wizards.References.Project.Resources.Resources.btAdvanced;            
            this.btDiscover.IsEnabled = false;
            this.btAdvanced.IsEnabled = false;
            this.lblServiceDiscoverySucceeded.Visibility = System.Windows.Visibility.Hidden;
        }

        #region UI Events
        private void Discover_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                btDiscover.IsEnabled = false;
                if (!ValidateInput())
                {
                    return;
                }
                tvServices.DataContext = null;
                // Discovery resets the namespace to the project name every time, so a namespace
                // changed in the Advanced window has to be changed again after a new discovery.
                this.ServiceAdvancedWindow.Namespace = _currentProject.Name;
                _mexAddress = txtMetadataAddress.Text.Trim();                               
                ServiceDiscoveryHelper serviceDiscoveryHelper = new ServiceDiscoveryHelper();
                serviceDiscoveryHelper.ProcessServiceMetadata(_mexAddress);
                EndpointProcessorHelper endpointProcessorHelper = new EndpointProcessorHelper();
                endpointProcessorHelper.ProcessEndpoints(serviceDiscoveryHelper.MetadataDepiction, _mexAddress, serviceDiscoveryHelper.Services);
                _serviceName = endpointProcessorHelper.ServiceName;
                _currentContainer = endpointProcessorHelper.Container;
                // Takes its count from the first document only, so the container has to hold at
                // least one document; if it holds none, the catch below reports the error on the
                // address box.
                int serviceCount = endpointProcessorHelper.Container[0].DiscoveredServiceList.Count;
                if (serviceCount == 0)
                {
                    lblServiceDiscoverySucceeded.Text = global::SourceCode.Workflow.Wizards.References.Project.Resources.Resources.lblServiceDiscoveryFailed;
                }
                else
                {
                    lblServiceDiscoverySucceeded.Text = string.Format(global::SourceCode.Workflow.Wizards.References.Project.Resources.Resources.lblServiceDiscoverySucceeded, serviceCount);
                }
                // With more than one service the tree is bound to the whole document list;
                // otherwise it is bound to the first document's service list.
                if (serviceCount > 1)
                {
                    tvServices.DataContext = endpointProcessorHelper.Container;
                }
                else
                {
                    tvServices.DataContext = endpointProcessorHelper.Container[0].DiscoveredServiceList;
                }                
                // The finally block runs after this, so both buttons end up enabled on success and
                // on failure.
                btDiscover.IsEnabled = false;
                lblServiceDiscoverySucceeded.Visibility = System.Windows.Visibility.Visible;
                if (OnSelectionChanged != null)
                {
                    // The empty item is created only when a handler is attached, so listeners see
                    // a non-null selection that OnSelectReference fills in later.
                    _serviceReferenceItem = new ReferenceItem();
                    OnSelectionChanged(this, new EventArgs());
                }
            }
            catch (Exception ex)
            {
                ShowK2Error(txtMetadataAddress, ex.Message);
                Console.WriteLine(ex.ToString());
            }
            finally
            {
                btDiscover.IsEnabled = true;
                btAdvanced.IsEnabled = true;
            }
        }

        private void Advanced_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                IModalWindow modalWindow = null;
                // The window is passed back in each time, so any settings changed in it carry over
                // to the next svcutil run.
                modalWindow = VisualDesigners.WizardHost.ModalWindow.ShowModalWindow(_windowHandle, this.ServiceAdvancedWindow,
                    new Size(this.ServiceAdvancedWindow.Width, this.ServiceAdvancedWindow.Height), false);
                modalWindow.SetTitle("Configure Service Reference");
                modalWindow.CreateButtonArea(true);
                modalWindow.ShowButton(ModalWindowButtonTypes.OK);
                modalWindow.ShowButton(ModalWindowButtonTypes.Cancel);
                modalWindow.Show();
            }
            catch (Exception exp)
            {
                ShowK2Error(btAdvanced, exp.Message);
                Console.WriteLine(exp.ToString());
            }
        }

        private void MetadataAddress_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Whitespace-only input counts as empty; clearing the box disables Advanced too, and
            // any edit hides the previous discovery result.
            if (!string.IsNullOrEmpty(txtMetadataAddress.Text.Trim()))
            {
                this.btDiscover.IsEnabled = true;
            }
            else
            {
                this.btDiscover.IsEnabled = false;
                this.btAdvanced.IsEnabled = false;
            }
            lblServiceDiscoverySucceeded.Visibility = System.Windows.Visibility.Hidden;
        }
        #endregion

        #region Errors Handling Methods

        /// <summary>
        /// Keeps one error popup per control: an existing popup for the same control, compared by
        /// reference, is reused and shown again, and only otherwise is a new one created and
        /// remembered.
        /// </summary>
        public void ShowK2Error(Object applyToControl, string ErrorMessage)
        {

            bool errSet = false;
            foreach (K2Error k2err in this._k2errList)
            {
                if (k2err.PlacementControl == applyToControl)
                {
                    k2err.ErrorMessage = ErrorMessage;
                    k2err.Header = "Error";
                    k2err.Show();
                    errSet = true;
                    break;
                }
            }
            if (!errSet)
            {
                K2Error k2Error = new K2Error(applyToControl as Control);
                k2Error.ErrorMessage = ErrorMessage;
                k2Error.Header = "Error";
                k2Error.Show();
                _k2errList.Add(k2Error);
            }

        }
        public void HideK2Error(Object applyToControl)
        {
            foreach (K2Error k2err in _k2errList)
            {
                if (k2err.PlacementControl == applyToControl)
                {
                    // The popup stays in the list after closing, so a later ShowK2Error on the
                    // same control reopens it.
                    k2err.Close();
                    break;
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Only checks that the address is not blank; it does not check the address format.
        /// </summary>
        private bool ValidateInput()
        {
            bool isValid = true;

            // Validate metadata address
            if (String.IsNullOrEmpty(this.txtMetadataAddress.Text.Trim()))
            {
                ShowK2Error(txtMetadataAddress, global::SourceCode.Workflow.Wizards.References.Project.Resources.Resources.errorUrl);
                return false;
            }
            return isValid;
        }

        /// <summary>
        /// Searches every service in every discovered document and returns the endpoint name of the
        /// first contract whose name equals the given short interface name, or an empty string when
        /// nothing matches.
        /// </summary>
        private string GetEndpointName(string contractName)
        {
            foreach (WsdlDocument document in _currentContainer)
            {
                foreach (DiscoveredService service in document.DiscoveredServiceList)
                {
                    foreach (DiscoveredContract contract in service.Contracts)
                    {
                        if (contract.Name.CompareTo(contractName) == 0)
                        {
                            return contract.EndpointName;
                        }
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// This first pass compiles the generated source in memory only so the types can be
        /// inspected through reflection. Any compile error is added to the shared error buffer and
        /// thrown. On success, each generated class whose base type name contains "ClientBase" has
        /// its parameterless constructor text replaced in the source file, which is then written
        /// back for the second compile.
        /// </summary>
        private void PrepareCodeFile(string outputFileName)
        {
            System.CodeDom.Compiler.CompilerParameters compilerParameters = new System.CodeDom.Compiler.CompilerParameters();
            compilerParameters.GenerateInMemory = true;
            this.AddAssemblyReferences(compilerParameters);

            // Setting the correct Runtime version e.g. v3.5
            _projecttarget = _currentProject.GetProperty("TargetFrameworkVersion");

            System.Collections.Generic.Dictionary<string, string> CompilerInfo = new System.Collections.Generic.Dictionary<string, string>();
            CompilerInfo.Add("CompilerVersion", _projecttarget);

            System.CodeDom.Compiler.CodeDomProvider codeProvider = null;
            if (_currentProject.DefaultLanguage == SupportedLanguages.VB)
            {
                codeProvider = new Microsoft.VisualBasic.VBCodeProvider(CompilerInfo);
            }
            else
            {
                codeProvider = new Microsoft.CSharp.CSharpCodeProvider(CompilerInfo);
            }

            System.CodeDom.Compiler.CompilerResults results = codeProvider.CompileAssemblyFromFile(compilerParameters, outputFileName);

            if (results.Errors != null && results.Errors.HasErrors)
            {
                StringBuilder errors = new StringBuilder();
                foreach (System.CodeDom.Compiler.CompilerError err in results.Errors)
                {
                    _compileErrors.AppendLine(err.ErrorText);
                }
            }

            if (!String.IsNullOrEmpty(_compileErrors.ToString()))
            {
                throw new Exception(_compileErrors.ToString());
            }
            else
            {
                System.Reflection.Assembly generatedAssembly = results.CompiledAssembly;
                if (generatedAssembly != null)
                {
                    string contractName = string.Empty;
                    string endpointName = string.Empty;
                    string contents = string.Empty;
                    using (StreamReader stream = new StreamReader(outputFileName))
                    {
                        contents = stream.ReadToEnd();
                        stream.Close();
                    }

                    foreach (System.Type type in generatedAssembly.GetTypes())
                    {
                        if (type.BaseType != null && type.BaseType.Name.Contains("ClientBase"))
                        {
                            foreach (System.Type interfaceType in type.GetInterfaces())
                            {
                                object[] attributes = interfaceType.GetCustomAttributes(typeof(System.ServiceModel.ServiceContractAttribute), false);
                                // Each interface carrying ServiceContractAttribute overwrites
                                // these, so when a client implements several such interfaces the
                                // last one returned by GetInterfaces wins.
                                if (attributes.Length > 0)
                                {
                                    contractName = interfaceType.FullName;
                                    endpointName = GetEndpointName(interfaceType.Name);
                                }
                            }
                            // Fills the CtorReplacement resource template: for a class CalcClient
                            // with contract ICalc, the text "public CalcClient()" is replaced by
                            // the template with $CtorName$ set to CalcClient, $ContractName$ set
                            // to ICalc's full name and $EndpointName$ set to the endpoint found
                            // for ICalc, and $n$ markers become line breaks.
                            string code = global::SourceCode.Workflow.Wizards.References.Project.Resources.Resources.CtorReplacement.Replace("$CtorName$", type.Name);
                            code = code.Replace("$ContractName$", contractName);
                            code = code.Replace("$EndpointName$", endpointName);
                            contents = contents.Replace("public " + type.Name + "()", code);
                            contents = contents.Replace("$n$", Environment.NewLine);
                        }
                    }
                    using (StreamWriter stream = new StreamWriter(outputFileName))
                    {
                        stream.Write(contents);
                        stream.Flush();
                        stream.Close();
                    }
                }
            }
        }


        /// <summary>
        /// Builds obj\&lt;service&gt;.dll from the generated source. Any older copy is deleted
        /// first, PrepareCodeFile rewrites the source, and then the source is compiled together
        /// with the custom channel file, with the svcutil config embedded as a resource. On success
        /// the generated source and config are deleted and the new assembly's name is returned; on
        /// any exception the error is shown on the address box and null is returned.
        /// </summary>
        private System.Reflection.AssemblyName CompileProxy(string objFolderPath, string tempPath, string configFileName, string outputFileName)
        {
            System.Reflection.AssemblyName assemblyName = null;

            // Setting the correct Runtime version e.g. v3.5
            _projecttarget = _currentProject.GetProperty("TargetFrameworkVersion");
            try
            {
                string assemblyFileName = _serviceName + ".dll";
                string assemblyPath = Path.Combine(objFolderPath, assemblyFileName);
                if (File.Exists(assemblyPath))
                {
                    File.Delete(assemblyPath);
                }
                this.PrepareCodeFile(outputFileName);
                System.CodeDom.Compiler.CompilerParameters compilerParameters = new System.CodeDom.Compiler.CompilerParameters();
                compilerParameters.EmbeddedResources.Add(configFileName);
                this.AddAssemblyReferences(compilerParameters);
                compilerParameters.OutputAssembly = assemblyPath;

                // GetTempFileName creates an empty file here, which is filled only when this
                // assembly has manifest resources.
                string customChannelPath = Path.GetTempFileName();
                System.Reflection.Assembly currentAssembly = this.GetType().Assembly;
                string[] resourceNames = currentAssembly.GetManifestResourceNames();
                if (resourceNames.Length > 0)
                {
                    using (Stream manifestStream = currentAssembly.GetManifestResourceStream(_customChannelManifestPath))
                    {
                        byte[] fileStream = ServiceHelper.ReadBytes(manifestStream);
                        using (FileStream fs = new FileStream(customChannelPath, FileMode.Create))
                        {
                            fs.Write(fileStream, 0, fileStream.Length);
                            fs.Flush();
                            fs.Close();
                        }
                    }
                }
                string[] sourceCodeFiles = new string[] { outputFileName, customChannelPath };

                System.Collections.Generic.Dictionary<string, string> CompilerInfo = new System.Collections.Generic.Dictionary<string, string>();
                CompilerInfo.Add("CompilerVersion", _projecttarget);

                System.CodeDom.Compiler.CodeDomProvider codeProvider = null;
                if (_currentProject.DefaultLanguage == SupportedLanguages.VB)
                {
                    codeProvider = new Microsoft.VisualBasic.VBCodeProvider(CompilerInfo);
                }
                else
                {
                    codeProvider = new Microsoft.CSharp.CSharpCodeProvider(CompilerInfo);
                }
                System.CodeDom.Compiler.CompilerResults results = codeProvider.CompileAssemblyFromFile(compilerParameters, sourceCodeFiles);

                if (results.Errors != null && results.Errors.HasErrors)
                {
                    StringBuilder errors = new StringBuilder();
                    foreach (System.CodeDom.Compiler.CompilerError err in results.Errors)
                    {
                        _compileErrors.AppendLine(err.ErrorText);
                    }
                }

                // The buffer also holds any errors from PrepareCodeFile, although that method
                // throws before this point when it has any.
                if (!String.IsNullOrEmpty(_compileErrors.ToString()))
                {
                    throw new Exception(_compileErrors.ToString());
                }
                else
                {
                    if (File.Exists(outputFileName))
                    {
                        FileInfo fi = new FileInfo(outputFileName);
                        fi.Delete();
                    }
                    // Deleted only after a successful compile, because the config is embedded into
                    // the assembly at that point.
                    if (File.Exists(configFileName))
                    {
                        FileInfo fi = new FileInfo(configFileName);
                        fi.Delete();
                    }
                    assemblyName = AssemblyName.GetAssemblyName(assemblyPath);
                }
            }
            catch (Exception exp)
            {
                ShowK2Error(txtMetadataAddress, exp.ToString());
                Console.WriteLine(exp.ToString());
            }
            return assemblyName;
        }
        private void AddAssemblyReference(string name, string path, System.CodeDom.Compiler.CompilerParameters compilerParameters)
        {
            // Skips a reference already listed either by full path or by bare file name, so the
            // same assembly is never added twice to one set of parameters.
            if (!compilerParameters.ReferencedAssemblies.Contains(path) && !compilerParameters.ReferencedAssemblies.Contains(name))
            {
                compilerParameters.ReferencedAssemblies.Add(path);
            }
        }

        /// <summary>
        /// Add all necessary references for compilation. New references need to be added
        /// in the project as well.
        /// </summary>
        private void AddAssemblyReferences(System.CodeDom.Compiler.CompilerParameters compilerParameters)
        {
            // Resolves each framework assembly the generated proxy needs to the GAC copy that fits
            // the project's target, then adds its path to the compiler references.
            AssemblyName assemblyname;

            // Strips the leading "v" from the target version, e.g. "v3.5" becomes Version 3.5.
            System.Version projectversion = new Version(_projecttarget.Substring(1));

            // System.Configuration.dll
            assemblyname = typeof(System.Configuration.Configuration).Assembly.GetName();
            AddAssemblyReferenceFromName(compilerParameters, assemblyname, projectversion);

            // System.ServiceModel.dll
            assemblyname = typeof(System.ServiceModel.ServiceContractAttribute).Assembly.GetName();
            AddAssemblyReferenceFromName(compilerParameters, assemblyname, projectversion);

            // System.Web.Services.dll
            assemblyname = typeof(System.Web.Services.Description.ServiceDescription).Assembly.GetName();
            AddAssemblyReferenceFromName(compilerParameters, assemblyname, projectversion);

            // System.Runtime.Serialization.dll
            assemblyname = typeof(System.Runtime.Serialization.DataContractAttribute).Assembly.GetName();
            AddAssemblyReferenceFromName(compilerParameters, assemblyname, projectversion);

            // System.Xml.dll
            assemblyname = typeof(System.Xml.XmlElement).Assembly.GetName();
            AddAssemblyReferenceFromName(compilerParameters, assemblyname, projectversion);

            // System.dll
            assemblyname = typeof(System.Uri).Assembly.GetName();
            AddAssemblyReferenceFromName(compilerParameters, assemblyname, projectversion);

            // System.Data
            assemblyname = typeof(System.Data.DataSet).Assembly.GetName();
            AddAssemblyReferenceFromName(compilerParameters, assemblyname, projectversion);
        }

        /// <summary>
        /// Enumerates the GAC entries that share the given simple assembly name.
        /// </summary>
        private SourceCode.Framework.Fusion.IAssemblyEnum CreateGACEnumForAssemblyName(string name)
        {
            SourceCode.Framework.Fusion.IAssemblyName fusionAssemblyName = SourceCode.Framework.Fusion.CreateAssemblyNameObject(name);

            // get an enumeration for the GAC for a specified name
            return SourceCode.Framework.Fusion.CreateGACEnum(fusionAssemblyName);
        }


        /// <summary>
        /// Gets the assemblyname from GAC that match specified assemblyname.
        /// </summary>
        public AssemblyName GetAssemblyNameFromGACAssemblyName(AssemblyName assemblyname, System.Version projectversion)
        {
            //get the assemblies matching the name in the gac
            SourceCode.Framework.Fusion.IAssemblyEnum fusionEnum = this.CreateGACEnumForAssemblyName(assemblyname.Name);

            //loop through the enumeration and keep the highest applicable version found in the gac.
            SourceCode.Framework.Fusion.IAssemblyName fusionAssemblyName;

            // Starts at version 0.0 and an empty name, which is what the method returns when no
            // GAC entry qualifies.
            System.Version maxApplicableVersion = new System.Version();
            AssemblyName maxAssemblyname = new AssemblyName();
            while (SourceCode.Framework.Fusion.GetNextAssembly(fusionEnum, out fusionAssemblyName) == 0)
            {
                AssemblyName itemassemblyname = new AssemblyName();

                itemassemblyname.Name = SourceCode.Framework.Fusion.GetName(fusionAssemblyName);
                itemassemblyname.Version = SourceCode.Framework.Fusion.GetVersion(fusionAssemblyName);
                itemassemblyname.CultureInfo = SourceCode.Framework.Fusion.GetCulture(fusionAssemblyName);
                itemassemblyname.SetPublicKeyToken(SourceCode.Framework.Fusion.GetPublicKeyToken(fusionAssemblyName));

                // An item is taken only when its major version is above the best so far and its
                // minor version is not below it. For a 3.5 project with GAC entries 2.0, 3.0 and
                // 3.5, the 2.0 entry is taken (2 > 0), then 3.0 (3 > 2), but 3.5 is not (3 is not
                // above 3), so 3.0 is returned. For a 4.x project, entries of any version are
                // considered under the same rule.
                if (projectversion.Major <= 3 && projectversion.Minor <= 5)
                {
                    if (itemassemblyname.Version.Major <= 3 && itemassemblyname.Version.Minor <= 5)
                    {
                        if (itemassemblyname.Version.Major > maxApplicableVersion.Major && itemassemblyname.Version.Minor >= maxApplicableVersion.Minor)
                        {
                            maxAssemblyname = itemassemblyname;
                            maxApplicableVersion = new System.Version(itemassemblyname.Version.Major, itemassemblyname.Version.Minor);
                        }
                    }
                }
                else if (projectversion.Major >= 4 && projectversion.Minor >= 0)
                {
                    if (itemassemblyname.Version.Major > maxApplicableVersion.Major && itemassemblyname.Version.Minor >= maxApplicableVersion.Minor)
                    {
                        maxAssemblyname = itemassemblyname;
                        maxApplicableVersion = new System.Version(itemassemblyname.Version.Major, itemassemblyname.Version.Minor);
                    }
                }
            }

            // Drops the enumeration references once the loop has finished with them.
            fusionEnum = null;
            fusionAssemblyName = null;

            return maxAssemblyname;
        }

        private void AddAssemblyReferenceFromName(System.CodeDom.Compiler.CompilerParameters compilerParameters, AssemblyName assemblyname, Version projectversion)
        {
            AssemblyName maxAssemblyName = GetAssemblyNameFromGACAssemblyName(assemblyname, projectversion);


            string path = string.Empty;
            bool Portable = false;

            // Targets up to 3.5 look up the non-portable install path and 4.x targets the portable
            // one; any other version keeps false.
            if (projectversion.Major <= 3 && projectversion.Minor <= 5)
            {
                Portable = false;
            }
            else if (projectversion.Major >= 4 && projectversion.Minor >= 0)
            {
                Portable = true;
            }


            path = SourceCode.Framework.Fusion.GetAssemblyInstalledPath(maxAssemblyName, Portable, SourceCode.Framework.Fusion.GACLocations.GAC);

            if (!string.IsNullOrEmpty(path))
            {
                // The System.ServiceModel path is remembered so that EnsureWcfReferences can build
                // its reference without resolving it again.
                if (assemblyname.Name == "System.ServiceModel")
                {
                    _servicemodelpath = path;
                }
                string fileName = Path.GetFileName(path);
                AddAssemblyReference(fileName, path, compilerParameters);
            }
        }

        /// <summary>
        /// Copies the file paths, output folder, namespace and address into the shared parameter
        /// builder and runs the tool with the resulting argument string. Any exception text becomes
        /// the return value, so the caller treats any non-empty result as failure and throws it.
        /// </summary>
        private string InvokeSvcUtil(string outputFileName, string configFileName, string objFolderPath)
        {
            string output = string.Empty;
            try
            {
                this.ServiceAdvancedWindow.ParamsBuilder.OutputFileName = outputFileName;
                this.ServiceAdvancedWindow.ParamsBuilder.ConfigFileName = configFileName;
                this.ServiceAdvancedWindow.ParamsBuilder.OutDir = objFolderPath;
                this.ServiceAdvancedWindow.ParamsBuilder.Namespace = this.ServiceAdvancedWindow.Namespace;
                this.ServiceAdvancedWindow.ParamsBuilder.Url = _mexAddress;
                output = ServiceHelper.SvcUtilInvoke(ServiceAdvancedWindow.ParamsBuilder.ToString());
            }
            catch (Exception exp)
            {
                output = exp.ToString();
            }
            return output;
        }

        /// <summary>
        /// Loads the assembly from the type's full path to read its name and version into a .NET
        /// reference item that also carries the AssemblyName under "AssemblyName".
        /// </summary>
        private ReferenceItem PrepareWcfReference(System.Type referenceType)
        {
            string fileLocation = Path.GetFullPath(referenceType.Assembly.Location);
            System.Reflection.Assembly asm = System.Reflection.Assembly.LoadFrom(fileLocation);
            AssemblyName asmName = asm.GetName();
            ReferenceItem reference = new ReferenceItem();
            reference.AdditionalInfo.Add("AssemblyName", asmName);
            reference.Location = fileLocation;
            reference.Version = asmName.Version.ToString();
            reference.Name = asmName.Name;
            reference.Runtime = RuntimeTypes.Net;
            return reference;
        }

        /// <summary>
        /// Same as the Type overload, but starts from a file path.
        /// </summary>
        private ReferenceItem PrepareWcfReference(string assemblylocation)
        {
            string fileLocation = Path.GetFullPath(assemblylocation);
            System.Reflection.Assembly asm = System.Reflection.Assembly.LoadFrom(fileLocation);
            AssemblyName asmName = asm.GetName();
            ReferenceItem reference = new ReferenceItem();
            reference.AdditionalInfo.Add("AssemblyName", asmName);
            reference.Location = fileLocation;
            reference.Version = asmName.Version.ToString();
            reference.Name = asmName.Name;
            reference.Runtime = RuntimeTypes.Net;
            return reference;
        }

        /// <summary>
        /// Adds System.ServiceModel and System.Runtime.Serialization items only when the project
        /// lacks them. It depends on CompileProxy having run first, which sets the target version
        /// and the ServiceModel path.
        /// </summary>
        private List<ReferenceItem> EnsureWcfReferences()
        {
            List<ReferenceItem> referenceItems = new List<ReferenceItem>();

            Version projectversion = new Version(_projecttarget.Substring(1));

            string systemServiceModelPath = string.Empty;

            if (!_projectReferences.Contains("System.ServiceModel"))
            {
                referenceItems.Add(PrepareWcfReference(_servicemodelpath));
            }

            if (!_projectReferences.Contains("System.Runtime.Serialization"))
            {
                System.Reflection.AssemblyName asnRuntime = typeof(System.Runtime.Serialization.DataContractAttribute).Assembly.GetName();
                System.Reflection.AssemblyName maxAssemblyNameRuntime = GetAssemblyNameFromGACAssemblyName(asnRuntime, projectversion);


                string pathRuntime = string.Empty;
                bool PortableRuntime = false;

                if (projectversion.Major <= 3 && projectversion.Minor <= 5)
                {
                    PortableRuntime = false;
                }
                else if (projectversion.Major >= 4 && projectversion.Minor >= 0)
                {
                    PortableRuntime = true;
                }

                pathRuntime = SourceCode.Framework.Fusion.GetAssemblyInstalledPath(maxAssemblyNameRuntime, PortableRuntime, SourceCode.Framework.Fusion.GACLocations.GAC);
                if (!string.IsNullOrEmpty(pathRuntime))
                {
                    referenceItems.Add(PrepareWcfReference(pathRuntime));
                }
            }

            return referenceItems;
        }

        #endregion

        #region IReferenceControl Members

        public object SelectedItem
        {
            get
            {
                return _serviceReferenceItem;
            }
            set
            {
                // Anything that is not a ReferenceItem, including null, clears the selection;
                // listeners are notified in every case.
                if (value is ReferenceItem)
                {
                    _serviceReferenceItem = value as ReferenceItem;
                }
                else
                {
                    _serviceReferenceItem = null;
                }
                if (OnSelectionChanged != null)
                {
                    OnSelectionChanged(this, new EventArgs());
                }
            }
        }

        public void OnKeysPressed(string inputSequence)
        {

        }

        /// <summary>
        /// Runs the whole reference creation: svcutil generates source and config into a fresh temp
        /// folder, CompileProxy builds obj\&lt;service&gt;.dll, and the returned array lists the
        /// missing WCF framework references followed by the proxy item. Null is returned when the
        /// tool or compile fails, with the error already shown on the address box.
        /// </summary>
        public ReferenceItem[] OnSelectReference()
        {
            ReferenceItem[] reference = null;
            try
            {
                _compileErrors = new StringBuilder();
                string objFolderPath = Path.Combine(_currentProject.FolderPath, "obj");
                if (!Directory.Exists(objFolderPath))
                {
                    Directory.CreateDirectory(objFolderPath);
                }
                // A GUID without dashes gives a unique 32-character folder name, so repeated runs
                // never reuse old generated files.
                string tempPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString().Replace("-", string.Empty));
                string configFileName = Path.Combine(tempPath, String.Concat(new string[] { "output", ".config" }));
                // The file extension follows the project language, since the generator writes that
                // language and the matching compiler is chosen later.
                string outputFileName = Path.Combine(tempPath, _serviceName);
                if (_currentProject.DefaultLanguage == SupportedLanguages.VB)
                {
                    outputFileName += ".vb";
                }
                else
                {
                    outputFileName += ".cs";
                }
                string result = InvokeSvcUtil(outputFileName, configFileName, objFolderPath);
                if (string.IsNullOrEmpty(result))
                {
                    AssemblyName assemblyName = CompileProxy(objFolderPath, tempPath, configFileName, outputFileName);
                    // The proxy item is added only when compilation returned a name.
                    if (assemblyName == null)
                    {
                        // CompileProxy has already shown its error when it returns null.
                        return null;
                    }
                    List<ReferenceItem> referenceItems;
                    try
                    {
                        _serviceReferenceItem = new ReferenceItem();
                        string assemblyFileName = _serviceName + ".dll";
                        string assemblyPath = Path.Combine(objFolderPath, assemblyFileName);
                        _serviceReferenceItem.Location = assemblyPath;
                        _serviceReferenceItem.AdditionalInfo.Add("AssemblyName", assemblyName);
                        _serviceReferenceItem.Version = assemblyName.Version.ToString();
                        _serviceReferenceItem.Name = assemblyName.Name;
                    }
                    catch
                    { }
                    referenceItems = EnsureWcfReferences();
                    _serviceReferenceItem.Runtime = RuntimeTypes.Net;
                    referenceItems.Add(_serviceReferenceItem);
                    reference = referenceItems.ToArray();
                }
                else
                {
                    throw new Exception(result);
                }
            }
            catch (Exception exp)
            {
                ShowK2Error(txtMetadataAddress, exp.ToString());
                Console.WriteLine(exp.ToString());
            }
            return reference;
        }

        public void EnableFocusVisual()
        {
            this.txtMetadataAddress.Focus();
            // Selecting the existing text lets the user type over it straight away.
            if (this.txtMetadataAddress.Text.Length > 0)
            {
                this.txtMetadataAddress.SelectAll();
            }
        }

        public bool AllowBrowseButton
        {
            get
            {
                return false;
            }
        }
        #endregion
    }
}
