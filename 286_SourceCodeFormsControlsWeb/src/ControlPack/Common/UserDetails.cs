/*
 * Plain data holder for one user lookup: a success flag and message, plus the user's names, email
 * and avatar URLs.
 */
using System.Collections.Generic;

namespace SourceCode.Forms.Controls.Web.ControlPack.Common
{
    public class UserDetails
    {
        public bool Result { get; set;}

        public string ResultMessage { get; set; }

        public string FQDN { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string Email { get; set; }

        public List<string> AvatarUrls { get; set; }
    }
}
