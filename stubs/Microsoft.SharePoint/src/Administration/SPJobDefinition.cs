// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// A timer job of a web application. Update adds it to the web application's job
    /// definitions, where the timer service (here: whoever runs them) finds it; Delete removes it.
    /// </summary>
    public abstract class SPJobDefinition : SPPersistedObject
    {
        protected SPJobDefinition()
        {
        }

        protected SPJobDefinition(string name, SPWebApplication webApplication, SPServer server, SPJobLockType lockType)
            : base(name, webApplication)
        {
            WebApplication = webApplication;
            Server = server;
            LockType = lockType;
        }

        public string Title { get; set; }

        public SPSchedule Schedule { get; set; }

        public SPWebApplication WebApplication { get; private set; }

        public SPServer Server { get; private set; }

        public SPJobLockType LockType { get; private set; }

        public virtual void Execute(Guid targetInstanceId)
        {
        }

        public override void Update()
        {
            if (WebApplication != null)
                WebApplication.JobDefinitions.Add(this);
        }

        public void Update(bool ensure)
        {
            Update();
        }

        public override void Delete()
        {
            if (WebApplication != null)
                WebApplication.JobDefinitions.Remove(this);
        }
    }
}
