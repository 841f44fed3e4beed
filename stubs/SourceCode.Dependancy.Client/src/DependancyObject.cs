// Stand-in for the dependency service's client: only the members its callers use.
using SourceCode.Dependancy.Interfaces;

namespace SourceCode.Dependancy.Client
{
    /// <summary>
    /// An object taking part in dependencies; its Class is there to be given an id.
    /// </summary>
    public class DependancyObject : IDependancyObject
    {
        private readonly DependancyClass _class = new DependancyClass();

        public string Id { get; set; }

        public string Name { get; set; }

        public string Version { get; set; }

        public string ExtraData { get; set; }

        public IDependancyClass Class
        {
            get { return _class; }
        }
    }
}
