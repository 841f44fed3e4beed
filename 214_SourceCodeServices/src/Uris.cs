namespace SourceCode.Services
{
    /// <summary>
    /// This represents a collection of Namespace URI References
    /// </summary>
    public class Uris
    {
        /// <summary>
        /// Reference for the Namespaces on <see cref="DataContracts.WorklistItemCollection"/> and <see cref="DataContracts.WorklistItem"/> as a <see cref="System.Xml.XmlNamespaceManager"/> XML Namespace
        /// </summary>
        public const string Worklist = "http://schemas.k2.example/worklist/d1";
        /// <summary>
        /// Reference for the Namespace on <see cref="DataContracts.WorklistItem"/> as a <see cref="System.Xml.XmlNamespaceManager"/> XML Namespace
        /// </summary>
        public const string WorklistNavigation = "http://schemas.k2.example/worklist/d1:navigation";
        /// <summary>
        /// Reference for the Namespaces on <see cref="DataContracts.TaskReport"/> as a <see cref="System.Xml.XmlNamespaceManager"/> XML Namespace
        /// </summary>
        public const string Task = "http://schemas.k2.example/task/d1";
        /// <summary>
        /// Reference for the Namespace on <see cref="DataContracts.K2UserCollection"/> and <see cref="DataContracts.K2User"/> as a <see cref="System.Xml.XmlNamespaceManager"/> XML Namespace
        /// </summary>
        public const string User = "http://schemas.k2.example/user/d1";
        /// <summary>
        /// Reference for the Namespaces on <see cref="DataContracts.ProcessInstanceCollection" /> and <see cref="DataContracts.ProcessInstance" /> as a <see cref="System.Xml.XmlNamespaceManager"/> XML Namespace
        /// </summary>
        public const string Process = "http://schemas.k2.example/process/d1";
        /// <summary>
        /// Reference for the Namespaces on <see cref="DataContracts.ProcessInstance" /> as a <see cref="System.Xml.XmlNamespaceManager"/> XML Namespace
        /// </summary>
        public const string ProcessNavigation = "http://schemas.k2.example/process/d1:navigation";
        /// <summary>
        /// Reference for the Namespaces on <see cref="DataContracts.K2Event"/> as a <see cref="System.Xml.XmlNamespaceManager"/> XML Namespace
        /// </summary>
        public const string Event = "http://schemas.k2.example/event/d1";
        /// <summary>
        /// Reference for the Namespaces on <see cref="DataContracts.K2Activity"/> as a <see cref="System.Xml.XmlNamespaceManager"/> XML Namespace
        /// </summary>
        public const string Activity = "http://schemas.k2.example/activity/d1";
        /// <summary>
        /// Reference for the Namespaces on <see cref="DataContracts.BatchResults"/> and <see cref="DataContracts.StartResults"/> as a <see cref="System.Xml.XmlNamespaceManager"/> XML Namespace
        /// </summary>
        public const string Framework = "http://schemas.k2.example/framework/d1";
        /// <summary>
        /// Reference for the Namespace on <see cref="DataContracts.Links"/> as a <see cref="System.Xml.XmlNamespaceManager"/> XML Namespace
        /// </summary>
        public const string Core = "http://schemas.k2.example/core/d1";
    }
}
