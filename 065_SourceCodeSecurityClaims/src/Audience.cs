/*
 * Serializable record linking one audience URI to its owning Realm by integer ID.
 */
using System;

namespace SourceCode.Security.Claims
{
    [Serializable]
    public class Audience
    {
        public int ID { get; set; }
        public Realm Realm { get; set; }
        public string AudienceUri { get; set; }
    }
}
