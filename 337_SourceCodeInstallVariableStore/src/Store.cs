/*
 * Keeps the installer's variables in one static collection and offers reads, writes and removals
 * by token name. Tokens listed in Overrides keep their current values through a bulk Update:
 * Update copies them, merges the incoming collection, writes the copies back, then merges
 * environment variables. The environment merge happens on the first Update or
 * LoadEnvironmentVariables call only. Sensitive values can be encrypted or decrypted in place
 * before and after saving.
 */
namespace SourceCode.Install.VariableStore
{
    public static class Store
    {
        public static VariableCollection Variables = new VariableCollection();

        private static bool _loaded;

        /// <summary>
        /// A missing token gives an empty string, while a token present with a null Value gives
        /// null.
        /// </summary>
        public static string GetVariable(string token)
        {
            if (Variables.ContainsKey(token))
            {
                return Variables[token].Value;
            }
            
            return string.Empty;
        }

        public static bool VariableExists(string token)
        {
            // False both for a missing token and for one whose value is null or empty.
            return Variables.ContainsKey(token) && !string.IsNullOrEmpty(Variables[token].Value);
        }

        public static void SetVariable(string token, string value, VariableType varType = VariableType.Normal)
        {
            Variables.Update(token, value, varType);
        }

        /// <summary>
        /// With isOverride, the value is kept over what a later Update loads for the same token.
        /// </summary>
        public static void SetVariable(string token, string value, VariableType varType, bool isOverride)
        {
            // The value is written first; passing false also clears an override set earlier for
            // this token.
            SetVariable(token, value, varType);
            if (isOverride)
                Overrides.Add(token);
            else
                Overrides.Remove(token);
        }

        /// <summary>
        /// Sets the variable only where it holds no value yet.
        /// </summary>
        public static void SetVariableIfEmtpy(string token, string value, VariableType varType = VariableType.Normal)
        {
            // Also writes over a token that exists with a null or empty value, since
            // VariableExists counts that as absent.
            if (!VariableExists(token))
                SetVariable(token, value, varType);
        }

        /// <summary>
        /// Compared ignoring case, so "[x]" and "[X]" are one override entry.
        /// </summary>
        private static readonly System.Collections.Generic.HashSet<string> Overrides = new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase);

        public static void RemoveVariable(string token)
        {
            // Removes every variable whose name matches ignoring case. It leaves Overrides
            // untouched, so an override flag for the token stays set.
            Variables.RemoveAll(v => string.Equals(v.Name, token, System.StringComparison.OrdinalIgnoreCase));
        }

        public static void Update(VariableCollection collection)
        {
            // Takes copies before the merge because the merge may replace these values. Writing
            // the copies back afterwards makes the kept values the last ones stored.
            var kept = new System.Collections.Generic.List<Variable>();
            foreach (var token in Overrides)
                if (Variables.ContainsKey(token))
                    kept.Add(new Variable(token, Variables[token].Value, Variables[token].Type));
            Variables.Update(collection);
            foreach (var variable in kept)
                Variables.Update(variable.Name, variable.Value, variable.Type);
            LoadEnvironmentVariables();
        }

        /// <summary>
        /// Encrypts the values of the variables whose names mark them sensitive (passwords,
        /// connection strings), so a saved state holds no plain secret.
        /// </summary>
        public static void EncryptSensitiveVariables()
        {
            // The IsEncrypted check stops a second call from encrypting a value twice. Each change
            // goes through the Value setter and raises PropertyChanged.
            foreach (var variable in Variables)
                if (RedactionHelper.IsEncryptedVariable(variable.Name) && !string.IsNullOrEmpty(variable.Value) && !Encryption.IsEncrypted(variable.Value))
                    variable.Value = Encryption.Encrypt(variable.Value);
        }

        public static void DecryptSensitiveVariables()
        {
            foreach (var variable in Variables)
                if (RedactionHelper.IsEncryptedVariable(variable.Name) && !string.IsNullOrEmpty(variable.Value) && Encryption.IsEncrypted(variable.Value))
                    variable.Value = Encryption.Decrypt(variable.Value);
        }

        public static void LoadEnvironmentVariables()
        {

            if (_loaded == false)
            {
                Variables.Update(VariableHelper.GetEnvironmentVariables());
                // Set only after the merge returns, so if reading or merging environment variables
                // throws, the next call tries again.
                _loaded = true;
            }
        }

    }
}
