/*
 * Describes one configuration component by its name, type name and assembly name, and creates an
 * instance of that type by reflection the first time Instance is read, caching it after that. Load
 * problems are never thrown to the caller; each attempt appends text to ConfigureLoadError
 * instead. Instance stays null after a failure, so the next read tries again. When the created
 * object derives from ConfigureBase, it receives the component type passed to the constructor.
 */
using System;
using System.IO;
using System.Reflection;
using SourceCode.Configuration.Authoring;
using SourceCode.Install.Common.Classes;

namespace SourceCode.Configuration.Authoring
{
    public class ConfigureComponents
    {
        private string _assemblyDir;
        private object _instance;
        private string _componentType;
        private string _configureComponentName;
        private string _configureComponentType;
        private string _configureComponentAssembly;
        private string _configureLoadError;

        /// <summary>
        /// Passes a null component type, so a created ConfigureBase gets a null ComponentType.
        /// </summary>
        public ConfigureComponents(string name, string type, string assembly, string assemblyDir)
            : this(name, type, assembly, null, assemblyDir)

        {
        }

        public ConfigureComponents(string name, string type, string assembly, string componentType, string assemblyDir)
        {
            _configureComponentName = name;
            _configureComponentType = type;
            _configureComponentAssembly = assembly;
            _componentType = componentType;
            _assemblyDir = assemblyDir;
        }

        /// <summary>
        /// Read only by CreateInstance, so changing it after Instance has been created has no
        /// effect on the cached object.
        /// </summary>
        public string AssemblyDir
        {
            get { return _assemblyDir; }
            set { _assemblyDir = value; }
        }

        public object Instance
        {
            get
            {
                if (_instance == null)
                    _instance = CreateInstance();
                return _instance;
            }
        }

        public string ComponentType
        {
            get { return _componentType; }
        }

        public string ConfigureComponentName
        {
            get { return _configureComponentName; }
        }

        public string ConfigureComponentType
        {
            get { return _configureComponentType; }
        }

        public string ConfigureComponentAssembly
        {
            get { return _configureComponentAssembly; }
        }

        public string ConfigureLoadError
        {
            get { return _configureLoadError; }
        }

        /// <summary>
        /// Any exception, including one from Path.Combine when the folder or assembly name is null,
        /// is caught and its message is added to the error text.
        /// </summary>
        private object CreateInstance()
        {
            object instance = null;
            try
            {
                Assembly assembly = null;

                // first try loading the assembly from the install folder
                var assemblyFile = Path.Combine(_assemblyDir, _configureComponentAssembly);

                // When the file is not in the folder, Assembly.Load treats the same string as an
                // assembly name rather than a path, so a fully qualified name still works.
                if (File.Exists(assemblyFile))
                    assembly = Assembly.LoadFrom(assemblyFile);
                else
                    assembly = Assembly.Load(ConfigureComponentAssembly);

                if (assembly != null)
                {
                    // This text is added even when creation then succeeds, and the field is never
                    // reset, so it records every attempt.
                    _configureLoadError += "Assembly CreateInstance... ";
                    instance = assembly.CreateInstance(ConfigureComponentType);
                    if (instance == null)
                    {
                        _configureLoadError += "Assembly CreateInstance Failed...Retrying with Activator CreateInstance. ";
                        // If the type is missing, GetType returns null and Activator throws; the
                        // catch below records that message.
                        instance = Activator.CreateInstance(assembly.GetType(ConfigureComponentType));
                    }

                    // An object that is not a ConfigureBase is still returned and cached; only the
                    // error text notes it.
                    if (instance is ConfigureBase)
                    {
                        ((ConfigureBase)instance).ComponentType = _componentType;
                    }
                    else
                        _configureLoadError += "...CreateInstance Failed. ";

                }
                else
                    _configureLoadError += "Could not find assembly. File: " + assemblyFile + " FQN: " +
                                           ConfigureComponentAssembly;
            }
            catch (Exception ex)
            {
                instance = null;
                _configureLoadError += ex.Message;
            }
            return instance;
        }
    }
}
