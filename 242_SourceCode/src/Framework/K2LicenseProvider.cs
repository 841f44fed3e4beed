/*
 * Works out once per process which product and environment are licensed, and answers whether named
 * features, plugins, wizards and property wizards are enabled. The static constructor reads the
 * product code from a local-machine registry value. It finds the environment from an attribute on
 * a loaded assembly whose public key token matches this assembly's, then builds a single
 * K2License. That license loads the product's embedded XML configuration, picks the section for
 * the environment, and fills four name-to-flag maps that every static query reads.
 */
namespace SourceCode.Framework
{
    using System;
    using System.IO;
    using System.Xml;
    using System.Reflection;
    using System.Collections.Generic;

    using Microsoft.Win32;

    using CultureInfo = System.Globalization.CultureInfo;

    [System.Reflection.ObfuscationAttribute]
	public sealed class K2LicenseProvider
	{
        private static K2License _license;

		/// <summary>
		/// Runs before the first use of any static member, so product and environment stay fixed
		/// for the application domain. An exception from K2License, such as an environment missing
		/// from the configuration, reaches callers wrapped in a TypeInitializationException, and
		/// the type stays unusable afterwards.
		/// </summary>
		static K2LicenseProvider() 
		{
            if (_license != null)
                throw new System.Exception(Resources.ErrorLicenseAlreadyLoaded);

            _license = new K2License(GetCurrentProduct(), GetCurrentEnvironment());
            ReportLicense(Enum.GetName(typeof(LicensedProducts), _license.CurrentProduct), Enum.GetName(typeof(LicensedEnvironments), _license.CurrentEnvironment));
		}

		private static void ReportLicense(string product, string environment)
		{
		}

		private static LicensedProducts GetCurrentProduct() 
		{
            // The installer key is opened read-only under HKEY_LOCAL_MACHINE, and the using block
            // disposes it when it exists.
            using(RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\SourceCode\Installer"))
            {
                if(key != null)
                {
                    // The stored integer is cast straight to the enum with no range check, so a
                    // number with no named member still passes through. A value of zero equals the
                    // enum default and makes the K2License constructor throw.
                    LicensedProducts product = (LicensedProducts) ((int) key.GetValue("Flags"));
                    return product;
                }
            }

			// With no installer key present, the product falls back to BelbeRa and does not
			// fail.
			return LicensedProducts.BelbeRa;
		}

        public static LicensedProducts CurrentProduct => _license.CurrentProduct;

        public static LicensedEnvironments CurrentEnvironment => _license.CurrentEnvironment;

        /// <summary>
        /// Scans every assembly loaded in the current application domain for
        /// K2LicensedEnvironmentAttribute declared directly on it (inherit is false). It takes the
        /// Environment of the first one whose public key token matches this assembly's. When none
        /// matches, the result is Unknown, and the configuration then needs an environment named
        /// Unknown or construction fails.
        /// </summary>
        private static LicensedEnvironments GetCurrentEnvironment()
        {
            K2LicensedEnvironmentAttribute licenseAttribute = null;
            foreach(Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                object[] objects = a.GetCustomAttributes(typeof(K2LicensedEnvironmentAttribute), false);
                if(objects.Length > 0)
                {
                    // Assemblies whose token is null are skipped. The comparison walks the
                    // candidate's token bytes and stops at the first byte that differs.
                    byte[] token = a.GetName().GetPublicKeyToken();
                    if(token != null)
                    {
                        byte[] sourceCodeToken =  typeof (K2LicenseProvider).Assembly.GetName().GetPublicKeyToken();

                        bool matches = true;
                        for (int i = 0; i < token.Length; i++)
                        {
                            if (sourceCodeToken[i] != token[i])
                            {
                                matches = false;
                                break;
                            }
                        }

                        if (matches)
                        {
                            licenseAttribute = (K2LicensedEnvironmentAttribute) objects[0];
                            break;
                        }
                    }
                }
            }

            if(licenseAttribute != null)
                return licenseAttribute.Environment;

            return LicensedEnvironments.Unknown;
        }
        
        /// <summary>
        /// Each of the four queries forwards to the single license built by the static constructor;
        /// K2License shows how explicit entries, the * wildcard and the default combine.
        /// </summary>
        public static bool IsFeatureEnabled(string name) => _license.IsFeatureEnabled(name);

        public static bool IsPluginEnabled(string name) => _license.IsPluginEnabled(name);
        
        public static bool IsPropertyWizardEnabled(string name) => _license.IsPropertyWizardEnabled(name);

        public static bool IsWizardEnabled(string name) => _license.IsWizardEnabled(name);

        /// <summary>
        /// Returns a fixed key string chosen by the current product. A product value outside the
        /// five listed cases, including one cast from an unexpected registry number, gives an empty
        /// string.
        /// </summary>
        public static string GetLicenseKey()
        {
            switch (_license.CurrentProduct)
            {
                case LicensedProducts.BelbeRa:
                    return "<BELBERA_LICENSE_KEY>";
                case LicensedProducts.BlackPoint:
                    return "<BLACKPOINT_LICENSE_KEY>";
                case LicensedProducts.Connect:
                    return "<CONNECT_LICENSE_KEY>";
                case LicensedProducts.BlackJax:
                    return "<BLACKJAX_LICENSE_KEY>";
                case LicensedProducts.Play:
                    return "<PLAY_LICENSE_KEY>";
            }

            return string.Empty;
        }

        /// <summary>
        /// Holds the licensed product and environment, plus four dictionaries that map an item name
        /// to its enabled flag, all filled once in Initialize from the product's embedded
        /// configuration.
        /// </summary>
        private class K2License
        {
            private LicensedEnvironments _environment;
            private LicensedProducts _product;

            private Dictionary<string, bool> _features;
            private Dictionary<string, bool> _wizards;
            private Dictionary<string, bool> _propertyWizards;
            private Dictionary<string, bool> _plugins;

            public K2License(LicensedProducts product, LicensedEnvironments environment)
            {
                // Zero, the enum default, is rejected, so a product code of zero stops
                // construction before any configuration is read.
                if (product == default(LicensedProducts))
                    throw new K2LicenseException(Resources.ErrorInvalidLicenseKey);
                
                _product = product;
                _environment = environment;

                Initialize();
            }

            private void Initialize()
            {
                _features = new Dictionary<string, bool>();
                _wizards = new Dictionary<string, bool>();
                _propertyWizards = new Dictionary<string, bool>();
                _plugins = new Dictionary<string, bool>();

                // For example, BelbeRa resolves to
                // "<namespace>.Licenses.BelbeRaLicenseConfiguration.xml"; the resource name
                // must match the enum name exactly.
                var resourceName = typeof (K2License).Namespace +".Licenses." + Enum.GetName(typeof (LicensedProducts), _product) + "LicenseConfiguration.xml";

                XmlDocument license = new XmlDocument();
                // Clearing the resolver keeps the loader from fetching external DTDs or entities
                // referenced by the embedded document.
                license.XmlResolver = null;
                
                using(Stream stream = typeof(K2License).Assembly.GetManifestResourceStream(resourceName))
                {
                    license.Load(stream);
                }

                // A document with no root element is reported as an invalid license key instead of
                // failing later in the XPath queries.
                if (license.DocumentElement == null)
                {
                    throw new K2LicenseException(Resources.ErrorInvalidLicenseKey);
                }

                XmlNamespaceManager nsmgr = new XmlNamespaceManager(license.NameTable);
                // XPath 1.0 matches namespaced elements only through a prefix, so "a" is bound to
                // the root element's namespace URI and used in every query below.
                nsmgr.AddNamespace("a", license.DocumentElement.NamespaceURI);

                // Selects the environment element whose name attribute equals the environment's
                // enum name; for example, Unknown selects a:environment[@name='Unknown']. If there
                // is none, the exception message carries the environment name and the lower-cased
                // product name.
                XmlNode node = license.DocumentElement.SelectSingleNode("a:environment[@name='" + Enum.GetName(typeof(LicensedEnvironments), _environment) + "']", nsmgr);

                if(node == null)
                {
                    throw new K2LicenseException(string.Format(Resources.ErrorEnvironmentNotLicensed, Enum.GetName(typeof (LicensedEnvironments), _environment), Enum.GetName(typeof (LicensedProducts), _product).ToLower(CultureInfo.CurrentCulture)));
                }

                // Each entry needs name and enabled attributes, and enabled must be accepted by
                // bool.Parse ("true" or "false" in any case), or loading throws. A repeated name
                // overwrites the earlier value. The same pattern fills the property wizard, wizard
                // and plugin maps.
                foreach (XmlNode featureNode in node.SelectNodes("a:features/a:feature", nsmgr))
                {
                    _features[featureNode.Attributes.GetNamedItem("name").Value] = bool.Parse(featureNode.Attributes.GetNamedItem("enabled").Value);
                }

                foreach (XmlNode propertyWizardNode in node.SelectNodes("a:propertyWizards/a:propertyWizard", nsmgr))
                {
                    _propertyWizards[propertyWizardNode.Attributes.GetNamedItem("name").Value] = bool.Parse(propertyWizardNode.Attributes.GetNamedItem("enabled").Value);
                }

                foreach (XmlNode wizardNode in node.SelectNodes("a:wizards/a:wizard", nsmgr))
                {
                    _wizards[wizardNode.Attributes.GetNamedItem("name").Value] = bool.Parse(wizardNode.Attributes.GetNamedItem("enabled").Value);
                }

                foreach (XmlNode pluginNode in node.SelectNodes("a:plugins/a:plugin", nsmgr))
                {
                    _plugins[pluginNode.Attributes.GetNamedItem("name").Value] = bool.Parse(pluginNode.Attributes.GetNamedItem("enabled").Value);
                }
            }

            internal bool IsPluginEnabled(string name)
            {
                if(_product == default(LicensedProducts))
                    return false;
                
                if (_plugins.ContainsKey(name))
                    return _plugins[name];

                // An explicit entry wins; otherwise the * entry decides; with neither, the plugin
                // is enabled. Names match case-sensitively. For example, with entries *=false and
                // Chart=true, Chart gives true and Grid gives false, while with no entries at all
                // any name gives true.
                return !_plugins.ContainsKey("*") || _plugins["*"];
            }
            
            internal bool IsWizardEnabled(string name)
            {
                if(_product == default(LicensedProducts))
                    return false;
                
                if (_wizards.ContainsKey(name))
                    return _wizards[name];

                return !_wizards.ContainsKey("*") || _wizards["*"];
            }
            
            internal bool IsPropertyWizardEnabled(string name)
            {
                if(_product == default(LicensedProducts))
                    return false;
                
                if (_propertyWizards.ContainsKey(name))
                    return _propertyWizards[name];

                return !_propertyWizards.ContainsKey("*") || _propertyWizards["*"];
            }

            internal bool IsFeatureEnabled(string name)
            {
                if(_product == default(LicensedProducts))
                    return false;
                
                if (_features.ContainsKey(name))
                    return _features[name];

                // Same rule as plugins: the explicit entry first, then the * entry, then enabled
                // by default.
                return !_features.ContainsKey("*") || _features["*"];
            }

                public LicensedProducts CurrentProduct => _product;

                public LicensedEnvironments CurrentEnvironment => _environment;
            }
        }
}
