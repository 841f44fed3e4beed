using System;
using System.Xml.Serialization;

namespace SourceCode.MelneLin.Common
{
    /// <summary>
    /// A ribbon button of a context: its text and the command it stands for. The ribbon button made from it carries
    /// it as its Tag and raises Click with that button as sender.
    /// </summary>
    public class GroupButton
    {
        public event EventHandler Click;

        [XmlAttribute]
        public string Text { get; set; }

        [XmlAttribute]
        public string CommandId { get; set; }

        public void OnClick(object sender)
        {
            if (Click != null) Click(sender, EventArgs.Empty);
        }
    }
}
