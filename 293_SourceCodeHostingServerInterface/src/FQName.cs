using System;

namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// Fully qualified name of an identity in Label:ProviderName\Name form, for example
    /// K2:DOMAIN\jdoe. The label and the provider name are optional.
    /// </summary>
    [Serializable]
    public sealed class FQName
    {
        public string Label { get; set; }

        public string ProviderName { get; set; }

        public string Name { get; set; }

        public FQName() { }

        /// <summary>
        /// The label ends at the first colon, and the provider name at the first backslash after it.
        /// </summary>
        public FQName(string fqn)
        {
            if (fqn == null)
            {
                throw new ArgumentNullException("fqn");
            }

            int labelEnd = fqn.IndexOf(':');
            if (labelEnd >= 0)
            {
                Label = fqn.Substring(0, labelEnd);
                fqn = fqn.Substring(labelEnd + 1);
            }

            SetFullName(fqn);
        }

        /// <summary>
        /// name may carry the provider name as ProviderName\Name.
        /// </summary>
        public FQName(string label, string name)
        {
            Label = label;
            SetFullName(name ?? String.Empty);
        }

        public bool HasLabel
        {
            get { return !String.IsNullOrEmpty(Label); }
        }

        public bool HasProviderName
        {
            get { return !String.IsNullOrEmpty(ProviderName); }
        }

        /// <summary>
        /// ProviderName\Name, or the name alone when there is no provider name.
        /// </summary>
        public string FullName
        {
            get { return HasProviderName ? ProviderName + "\\" + Name : Name; }
        }

        /// <summary>
        /// Label:FullName, or the full name alone when there is no label.
        /// </summary>
        public string FQN
        {
            get { return HasLabel ? Label + ":" + FullName : FullName; }
        }

        private void SetFullName(string fullName)
        {
            int providerEnd = fullName.IndexOf('\\');
            if (providerEnd >= 0)
            {
                ProviderName = fullName.Substring(0, providerEnd);
                fullName = fullName.Substring(providerEnd + 1);
            }

            Name = fullName;
        }

        public override bool Equals(object obj)
        {
            var rhs = obj as FQName;

            return rhs != null && String.Equals(FQN, rhs.FQN, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(FQN ?? String.Empty);
        }

        public override string ToString()
        {
            return FQN;
        }
    }
}
