using System.Xml;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.InfoPath;

namespace SourceCode.Workflow.Management.InfoPath
{
    /// <summary>
    /// The InfoPath form templates of a process, found by their key (location and path).
    /// </summary>
    public class FormTemplateCollection : PersistableObjectCollectionBase<PersistableContainerObject, FormTemplateItem>
    {
        public FormTemplateCollection(PersistableContainerObject parent)
            : base(parent)
        {
        }

        /// <summary>
        /// True when every form template of the collection is valid.
        /// </summary>
        public bool HasOnlyValidItems
        {
            get
            {
                foreach (FormTemplateItem item in this)
                {
                    if (!item.IsValid())
                        return false;
                }
                return true;
            }
        }

        protected override int GetItemIndexByName(string key)
        {
            for (int i = 0; i < this.InnerList.Count; i++)
            {
                if (FormTemplateItem.CompareKey((FormTemplateItem)this.InnerList[i], key) == 0)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// The form templates of every process of a project, as the publish form template
        /// deployment task reads them: one formTemplates element per process, holding a
        /// formTemplate element per template.
        /// </summary>
        public static XmlDocument GetFormTemplatesAsXml(IProject project)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.AppendChild(doc.CreateElement("infoPathFormTemplates")) as XmlElement;
            SourceCode.ProjectSystem.ProjectItemContainer container = project as SourceCode.ProjectSystem.ProjectItemContainer;
            if (container == null)
                return doc;

            foreach (SourceCode.Workflow.Authoring.Process process in container.FindFilesOfType<SourceCode.Workflow.Authoring.Process>(true))
            {
                InfoPathProcessPropertyWizardDefinition settings = InfoPathProcessPropertyWizardDefinition.GetOjbect(process);
                if (settings == null || !settings.HasFormTemplates)
                    continue;

                XmlElement templates = root.AppendChild(doc.CreateElement("formTemplates")) as XmlElement;
                foreach (FormTemplateItem item in settings.FormTemplates)
                    templates.AppendChild(doc.ImportNode(item.GetAsXml(), true));
            }
            return doc;
        }
    }
}
