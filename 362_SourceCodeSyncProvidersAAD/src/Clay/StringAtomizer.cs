using System.Collections.Generic;

namespace SourceCode.Sync.Providers.AAD.Clay
{
    /// <summary>
    /// Hands back one shared instance for equal strings, so the property names repeated on every
    /// object of a feed are held once.
    /// </summary>
    internal sealed class StringAtomizer
    {
        private readonly Dictionary<string, string> _atoms = new Dictionary<string, string>();

        public string Atomize(string value)
        {
            if (value == null)
            {
                return null;
            }

            lock (_atoms)
            {
                if (!_atoms.TryGetValue(value, out string atom))
                {
                    _atoms.Add(value, atom = value);
                }

                return atom;
            }
        }
    }
}
