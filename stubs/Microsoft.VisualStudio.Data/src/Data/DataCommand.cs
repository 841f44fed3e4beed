// Stand-in for the data tools' DataCommand: runs command text against the open connection.
namespace Microsoft.VisualStudio.Data
{
    public abstract class DataCommand
    {
        public abstract DataParameter CreateParameter();

        public abstract DataReader DeriveSchema(string command, int commandType, DataParameter[] parameters, int commandTimeout);

        public abstract DataParameter[] DeriveParameters(string command, int commandType, int commandTimeout);

        public abstract DataReader Execute(string command, int commandType, DataParameter[] parameters, int commandTimeout);

        public abstract int ExecuteWithoutResults(string command, int commandType, DataParameter[] parameters, int commandTimeout);

        public abstract string Prepare(string command, int commandType, int commandTimeout);
    }
}
