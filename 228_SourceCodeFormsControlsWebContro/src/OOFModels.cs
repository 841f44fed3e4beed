/*
 * Serializable data classes that nest into one configuration. It holds settings and exceptions,
 * where settings carry work types and delegated users, and exceptions carry users. Work types,
 * delegated users and users each carry destination arrays. Dates are kept as strings and are not
 * parsed here. Arrays are null until assigned. The Status and Delete flags default to false.
 */
using System;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    [Serializable]
    public class OOFConfiguration
    {
        public OOFSettings[] OOFSettings { get; set; }
        public OOFException[] OOFException { get; set; }
    }

    [Serializable]
    public class OOFSettings
    {
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public bool Status { get; set; }
        public WorkType[] WorkTypes { get; set; }
        public DelegatedUser[] DelegatedUser { get; set; }
    }

    [Serializable]
    public class OOFException
    {
        public string Name { get; set; }
        public string Workflow { get; set; }
        public bool Status { get; set; }
        public ExceptionUser[] Users { get; set; }
    }

    [Serializable]
    public class ExceptionUser
    {
        public string Name { get; set; }
        public string Dest { get; set; }
        /// <summary>
        /// Delete marks an entry for removal rather than removing it, with false as the default.
        /// </summary>
        public bool Delete { get; set; }
        public string FriendlyName { get; set; }
    }

    [Serializable]
    public class DelegatedUser
    {
        public string Name { get; set; }
        public string Dest { get; set; }
        public bool Delete { get; set; }
        /// <summary>
        /// DelegatedUser and User have identical members, so a change made to one is not reflected
        /// in the other.
        /// </summary>
        public Destination[] Destinations { get; set; }

    }

    [Serializable]
    public class User
    {
        public string Name { get; set; }
        public string Dest { get; set; }
        public bool Delete { get; set; }
        public Destination[] Destinations { get; set; }
    }

    [Serializable]
    public class ShareSettings
    {
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        public bool Status { get; set; }
        public WorkType[] WorkTypes { get; set; }
    }

    [Serializable]
    public class WorkType
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public bool Delete { get; set; }
        public Destination[] Destinations { get; set; }
    }

    [Serializable]
    public class Destination
    {
        public string UserName { get; set; }
        public string DestinationType { get; set; }
        public bool Delete { get; set; }
    }
}
