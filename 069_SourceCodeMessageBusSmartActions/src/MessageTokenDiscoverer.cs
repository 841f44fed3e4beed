using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace SourceCode.MessageBus.SmartActions
{
    /// <summary>
    /// Finds a "NAME=value" token that the workflow writes into its mail (SN= for the serial
    /// number, SU= for the shared user): in the title first, then in each body.
    /// </summary>
    public abstract class MessageTokenDiscoverer
    {
        private readonly Regex _token;

        protected MessageTokenDiscoverer(string pattern)
        {
            _token = new Regex(pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        }

        public string Discover(IMessage message)
        {
            var match = _token.Match(message.Title ?? string.Empty);
            if (match.Success)
                return match.Groups[1].Value;
            foreach (var view in message.Views ?? Enumerable.Empty<IViewInformation>())
            {
                using (var reader = new StreamReader(view.Open()))
                {
                    match = _token.Match(reader.ReadToEnd());
                    if (match.Success)
                        return match.Groups[1].Value;
                }
            }
            return null;
        }
    }
}
