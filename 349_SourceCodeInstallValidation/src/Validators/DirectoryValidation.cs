/*
 * Decides whether a user-entered install path is usable. The path must be non-empty, free of
 * reserved characters after the drive prefix, accepted by Path, rooted on a drive present on this
 * machine, and not the bare Program Files folder. Each check throws, and the single catch logs the
 * reason, stores it in Error and returns false.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using SourceCode.Install.Logging;
using SourceCode.Install.VariableStore;

namespace SourceCode.Install.Validation.Validators
{
    [Serializable]
    public class DirectoryValidation : ValidatorBase
    {
        public override string Message { get; set; } = "The given directory is not valid.";
        
        internal string Error;

        internal DirectoryValidation()
        {
            InputType = ValidatorType.Directory;
        }

        public string DefaultPath { get; set; }
        public string FullPath { get; set; }

        public override void Commit()
        {
            Log.Write("Update variable");
            Store.SetVariable(OutputVariable, FullPath, VariableType.Normal);
        }

        public override void Tokenize()
        {
            FullPath = Store.Variables.ReplaceVariables(FullPath);
            DefaultPath = Store.Variables.ReplaceVariables(DefaultPath);
        }

        public override bool Validate()
        {
            Log.Write("Start.");
            return IsValidPath(FullPath);
        }

        private bool IsValidPath(string path)
        {
            try
            {
                // A lone backslash is rejected here with the same message as an empty path.
                if (string.IsNullOrWhiteSpace(path) || path.Equals("\\"))
                {
                    throw new Exception("Path cannot be empty.");
                }

                char[] invalidCharacters = { ':', '|', '<', '>', '/', '\"', '*', '?' };
                // Skips the first three characters, such as "C:\" in "C:\Apps", so the drive colon
                // is not flagged. A path shorter than three characters throws here and is reported
                // as invalid.
                string validpath = path.Substring(3);
                foreach (char invalidCharacter in validpath)
                {
                    if (invalidCharacters.Contains(invalidCharacter))
                    {
                        throw new Exception(string.Format("Path contains invalid character: {0}.", invalidCharacter));
                    }
                }

                // NOTE: throws exceptions if path is not valid.
                Path.GetFullPath(path);

                if (!Path.IsPathRooted(path))
                {
                    throw new Exception("Path contains no root drive.");
                }

                string root = Path.GetPathRoot(path);
                // Drive names come back like "C:\", so "c:\apps" still matches through the
                // case-insensitive comparison.
                if (!DriveInfo.GetDrives().Select(drive => drive.Name).Contains(root, StringComparer.OrdinalIgnoreCase))
                {
                    throw new Exception("Selected drive not a on this machine.");
                }

                // Trimming backslashes keeps a trailing backslash from stopping the match against
                // the two Program Files variables.
                string trimmedPath = path.Trim('\\');
                if (trimmedPath.Equals(Store.GetVariable("[Program_Files]"), StringComparison.OrdinalIgnoreCase)
                    || trimmedPath.Equals(Store.GetVariable("[Program_Files_64]"), StringComparison.OrdinalIgnoreCase))
                {
                    throw new Exception("Root Program Files directory not allowed.");
                }


                Path.GetDirectoryName(path);
            }
            catch (Exception ex)
            {
                Log.Write(string.Format("Path is invalid: {0}", ex.Message));
                this.Error = ex.Message;
            
                return false;
            }

            return true;
        }
    }
}
