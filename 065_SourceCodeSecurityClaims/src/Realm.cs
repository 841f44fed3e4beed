/*
 * Serializable realm configuration holding its URI, reply and sign-out URLs, issuers and audience
 * entries.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Security.Claims
{
    [Serializable]
    public class Realm
    {
        #region Properties
        public int ID { get; set; }
        public List<Issuer> Issuers { get; set;}
        public string RealmUri { get; set; }
        public string Freshness { get; set; }
        public string HomeRealm { get; set; }
        public string SignOutReplyUrl { get; set; }
        public string ReplyUri { get; set; }
        public bool PersistentCookiesOnPassiveRedirects { get; set; }
        /// <summary>
        /// Private setter: the list made in the constructor is the only one, while Issuers can be
        /// replaced and so may be set to null.
        /// </summary>
        public List<Audience> Audiences { get; private set; }
        #endregion

        #region Constructors
        public Realm()
        {
            Issuers = new List<Issuer>();
            Audiences = new List<Audience>();
        }
        #endregion
    }
}
