/*
 * Carries the result of a group provider check: the overall status, a URL status and a URL error
 * message.
 */
using static SourceCode.SmartObjects.Services.K2Management.Hosting.Client.GroupProvider;
namespace SourceCode.SmartObjects.Services.K2Management.Hosting.Client
{
    public class GroupProviderValidation
    {
        private string _urlStatusErrorMessage;

        public GroupProviderStatus GroupProviderStatus { get; set; }

        public UrlStatus UrlStatus { get; set; }

        /// <summary>
        /// Falls back to the UrlStatus name when no message, or an empty one, has been set.
        /// </summary>
        public string UrlStatusErrorMessage
        {
            get
            {
                if (string.IsNullOrEmpty(_urlStatusErrorMessage))
                {
                    return UrlStatus.ToString();
                }

                return _urlStatusErrorMessage;
            }

            set
            {
                _urlStatusErrorMessage = value;
            }
        }
    }
}
