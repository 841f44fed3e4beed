/*
 * Encrypts one section of a .NET configuration file in place with a protected-configuration
 * provider. Populate loads the file name, section name and provider from the target, and Execute
 * opens the file, finds the section and protects it only if it is not protected yet. Each failure
 * is logged and returns false.
 */
namespace SourceCode.Install.Package.Actions.Security
{
    using System;
    using System.Configuration;
    using System.IO;

    using SourceCode.Install.Logging;
    using SourceCode.Install.Package.Targets;

    public class ProtectConfigSection : SimpleAction
    {
        #region Properties
        /// <summary>
        /// Filled by Populate; SectionName defaults to connectionStrings and ProviderName to
        /// RSAProtectedConfigurationProvider.
        /// </summary>
        public readonly Tokens InputTokens = new();
        #endregion

        #region Methods
        public override bool Execute()
        {
            var success = false;
            try
            {
                // Checked first, so a missing file is reported by the FileNotFoundException
                // handler with its name.
                if (!File.Exists(InputTokens.Filename))
                {
                    throw new FileNotFoundException();
                }

                // Maps the path directly, so any config file can be opened, not just the running
                // program's own.
                var config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap {ExeConfigFilename = InputTokens.Filename}, ConfigurationUserLevel.None);
                ConfigurationSection section;

                // Special handling for Connectionstrings. There's no way to retrieve it the regular way since its type is read-only.
                if (InputTokens.SectionName.Equals("connectionstrings", StringComparison.OrdinalIgnoreCase))
                {
                    // The comparison ignores case, so "connectionStrings" and "ConnectionStrings"
                    // both take this path.
                    section = config.ConnectionStrings;
                }
                else
                {
                    section = config.GetSection(InputTokens.SectionName);
                }

                if (section == null)
                {
                    throw new Exception($"The specified configuration section '{InputTokens.SectionName}' does not exist.");
                }

                // An already protected section is left alone and the file is not saved, so running
                // it again changes nothing.
                if (!section.SectionInformation.IsProtected)
                {
                    // ProtectSection marks the section as protected, and config.Save writes it to
                    // disk in encrypted form.
                    section.SectionInformation.ProtectSection(InputTokens.ProviderName);
                    config.Save();
                }

                success = true;
            }
            catch (FileNotFoundException)
            {
                Log.Write($"Could not protect configuration section, file not found: '{InputTokens.Filename}");
            }
            catch (Exception e)
            {
                Log.Write($"Could not protect configuration section, an exception was thrown: {e}");
            }

            return success;
        }

        public override bool Populate(Target target)
        {
            return InputTokens.Load(target);
        }
        #endregion

        #region Classes
        public class Tokens : TokenPayload
        {
            #region Properties
            [InputParameter("Filename"),
             Required]
            public string Filename { get; set; }

            [InputParameter("SectionName"),
             Default("connectionStrings")]
            public string SectionName { get; set; }

            [InputParameter("ProviderName"),
             Default("RSAProtectedConfigurationProvider")]
            public string ProviderName { get; set; }
            #endregion
        }
        #endregion
    }
}
