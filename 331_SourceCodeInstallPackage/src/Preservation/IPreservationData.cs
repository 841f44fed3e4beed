/*
 * Describes data that can be preserved and later restored, written to and read back from an
 * XmlNode, and applied to a VariableCollection.
 */
using System.Collections.Generic;
using System.Xml;
using SourceCode.Install.VariableStore;

namespace SourceCode.Install.Package.Preservation
{
    public interface IPreservationData
    {
        List<string> GetVariables();
        void Load(XmlNode preservationNode);
        bool Preserve();
        bool Restore();
        XmlNode Save();
        bool ShouldRestore();
        void UpdateVariables(VariableCollection vc);
    }
}
