// Stand-in for the data tools' DataSourceSpecializer: picks the objects for one data source.
using System;
using System.Reflection;

namespace Microsoft.VisualStudio.Data
{
    public class DataSourceSpecializer
    {
        public virtual Guid DeriveDataSource(string connectionString)
        {
            return Guid.Empty;
        }

        public virtual object CreateObject(Guid dataSource, Type objType)
        {
            return null;
        }

        public virtual Assembly GetAssembly(Guid dataSource, string assemblyString)
        {
            return null;
        }

        public virtual Type GetType(Guid dataSource, string typeName)
        {
            return null;
        }
    }
}
