namespace SourceCode.Install.VariableStore
{
    public static class Store
    {
        public static VariableCollection Variables = new VariableCollection();

        private static bool _loaded;

        public static string GetVariable(string token)
        {
            if (Variables.ContainsKey(token))
            {
                // A token stored with a null Value returns null here, not string.Empty.
                return Variables[token].Value;
            }
            
            // A missing token and an empty value both give string.Empty. Use VariableExists to
            // tell whether a value is set.
            return string.Empty;
        }

        public static bool VariableExists(string token)
        {
            return Variables.ContainsKey(token) && !string.IsNullOrEmpty(Variables[token].Value);
        }

        public static void SetVariable(string token, string value, VariableType varType = VariableType.Normal)
        {
            Variables.Update(token, value, varType);
        }

        public static void RemoveVariable(string token)
        {
            Variables.RemoveAll(v => string.Equals(v.Name, token, System.StringComparison.OrdinalIgnoreCase));
        }

        public static void Update(VariableCollection collection)
        {
            Variables.Update(collection);
            LoadEnvironmentVariables();
        }

        public static void LoadEnvironmentVariables()
        {

            // The flag is set only after the load returns, so if it throws, the next call retries.
            // Once set, later calls never reload.
            if (_loaded == false)
            {
                Variables.Update(VariableHelper.GetEnvironmentVariables());
                _loaded = true;
            }
        }

    }
}
