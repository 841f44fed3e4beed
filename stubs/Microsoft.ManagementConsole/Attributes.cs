// Stand-ins for the attributes by which the console registers a snap-in and the node types it publishes.
using System;

namespace Microsoft.ManagementConsole
{
    /// <summary>
    /// Attributes that hold a snap-in's registration settings, about-box resources, help topics and
    /// node types, each taken from constructor and property arguments; all apply to classes, and
    /// only PublishesNodeTypeAttribute may appear more than once on one class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SnapInSettingsAttribute : Attribute
    {
        public SnapInSettingsAttribute(string snapInId) { SnapInId = snapInId; }
        public string SnapInId { get; private set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string Vendor { get; set; }
        public bool UseCustomHelp { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SnapInAboutAttribute : Attribute
    {
        public SnapInAboutAttribute(string resourceModule) { ResourceModule = resourceModule; }
        public string ResourceModule { get; private set; }
        public int IconId { get; set; }
        public int LargeFolderBitmapId { get; set; }
        public int SmallFolderBitmapId { get; set; }
        public int DescriptionId { get; set; }
        public int VersionId { get; set; }
        public bool ApplicationBaseRelative { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SnapInHelpTopicAttribute : Attribute
    {
        public SnapInHelpTopicAttribute(string helpTopic) { HelpTopic = helpTopic; }
        public string HelpTopic { get; private set; }
        public bool ApplicationBaseRelative { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SnapInLinkedHelpTopicAttribute : Attribute
    {
        public SnapInLinkedHelpTopicAttribute(string helpTopic) { HelpTopic = helpTopic; }
        public string HelpTopic { get; private set; }
        public bool ApplicationBaseRelative { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class PublishesNodeTypeAttribute : Attribute
    {
        public PublishesNodeTypeAttribute(string nodeType) { NodeType = nodeType; }
        public string NodeType { get; private set; }
        public string Description { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class NodeTypeAttribute : Attribute
    {
        public NodeTypeAttribute(string nodeType) { NodeType = nodeType; }
        public string NodeType { get; private set; }
        public string Description { get; set; }
    }
}
