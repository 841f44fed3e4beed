namespace SourceCode.TreeView
{
    /// <summary>
    /// What InstallerTreeView keeps in each node's Tag: the node's icon, its label, whether it is
    /// a label only, an add-on, required, installed or installable, whether one child must stay
    /// checked, and its "selected" action ("True" or "False").
    /// </summary>
    public class TreeViewTag
    {
        public int IconIndex { get; set; }

        public string DisplayLabel { get; set; }

        public string Action { get; set; }

        public bool CanInstall { get; set; }

        public bool Installed { get; set; }

        public bool IsLabel { get; set; }

        public bool IsAddOn { get; set; }

        public bool Required { get; set; }

        public bool OneChildRequired { get; set; }
    }
}
