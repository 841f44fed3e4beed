/*
 * Holds the details of an inter-process call target: server names and ports, process ID, folio,
 * view type name, and a loading flag.
 */
namespace SourceCode.Viewflow.Controls
{
    public class IPC
    {
        public IPC()
        {
            // Every new instance starts with IsLoading true; nothing in this class sets it back to
            // false.
            IsLoading = true;
        }

        public int ID
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string ViewTypeName
        {
            get;
            set;
        }

        public string K2Server
        {
            get;
            set;
        }

        /// <summary>
        /// Ports are uint, so a negative port cannot be stored.
        /// </summary>
        public uint K2ServerPort
        {
            get;
            set;
        }

        public string HostServerName
        {
            get;
            set;
        }

        public uint HostServerPort
        {
            get;
            set;
        }

        public int ProcessID
        {
            get;
            set;
        }

        public string Folio
        {
            get;
            set;
        }

        public bool IsLoading
        {
            get;
            set;
        }
    }
}
