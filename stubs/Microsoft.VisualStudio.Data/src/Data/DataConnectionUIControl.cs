// Stand-in for the data tools' DataConnectionUIControl: the provider's part of the connection
// dialog, bound to the properties that it edits.
using System.Windows.Forms;

namespace Microsoft.VisualStudio.Data
{
    public class DataConnectionUIControl : UserControl
    {
        public DataConnectionProperties ConnectionProperties { get; private set; }

        public virtual void Initialize(object connectionProperties)
        {
            ConnectionProperties = (DataConnectionProperties)connectionProperties;
        }

        public virtual void LoadProperties()
        {
        }
    }
}
