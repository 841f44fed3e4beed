using SourceCode.Forms.Authoring;
using SourceCode.Forms.Management;
using SourceCode.SmartObjects.Services.SharePoint.Integration.SFGeneration;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    public partial class Execute
    {
        /// <summary>
        /// Delete Category Forms View
        /// </summary>
        /// <param name="categoryPath">Category Path</param>
        /// <param name="formsManager">Forms Manager</param>
        /// <param name="deleteAttachementObjects">Set to true if Attachment Objects will be deleted</param>
        /// <param name="deleteReportObjects">Set to true if Report Objects will be deleted</param>
        private void DeleteCategoryFormsViews(string categoryPath, FormsManager formsManager, bool deleteAttachementObjects = false, bool deleteReportObjects = false)
        {
            int categoryId = this.GetCategoryId(categoryPath);
            ContextCollection contexts = new ContextCollection();
            foreach (Form f in this.GetCategoryForms(categoryId))
            {
                // Forms without an SPFormType property are always kept.
                if (f.Properties.Contains("SPFormType"))
                {
                    // New, Edit, Display form can be deleted if exists in the Category
                    if (f.Properties["SPFormType"].Equals(ViewFormType.New.ToString(), System.StringComparison.InvariantCultureIgnoreCase) ||
                        f.Properties["SPFormType"].Equals(ViewFormType.Edit.ToString(), System.StringComparison.InvariantCultureIgnoreCase) ||
                        f.Properties["SPFormType"].Equals(ViewFormType.Display.ToString(), System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Deletions are collected into one batch so that DeleteContexts is called
                        // once, and only when there is something to delete.
                        contexts.Add(new Context(ContextType.Form, f.Guid));
                    }

                    // Report form can be deleted if exists in the Category
                    if (deleteReportObjects)
                    {
                        if (f.Properties["SPFormType"].Equals(ViewFormType.Report.ToString(), System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            contexts.Add(new Context(ContextType.Form, f.Guid));
                        }
                    }
                }
            }

            foreach (View v in this.GetCategoryViews(categoryId))
            {
                if (v.Properties.Contains("SPViewType"))
                {
                    // New, Edit, Display view can be deleted if exists in the Category
                    if (v.Properties["SPViewType"].Equals(ViewFormType.New.ToString(), System.StringComparison.InvariantCultureIgnoreCase) ||
                        v.Properties["SPViewType"].Equals(ViewFormType.Edit.ToString(), System.StringComparison.InvariantCultureIgnoreCase) ||
                        v.Properties["SPViewType"].Equals(ViewFormType.Display.ToString(), System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        contexts.Add(new Context(ContextType.View, v.Guid));
                    }

                    // Attachment views can be deleted if exists in the Category
                    if (deleteAttachementObjects)
                    {
                        // Attachment objects exist only as views, so this flag has no form
                        // counterpart.
                        if (v.Properties["SPViewType"].Equals(ViewFormType.AddAttachments.ToString(), System.StringComparison.InvariantCultureIgnoreCase) ||
                            v.Properties["SPViewType"].Equals(ViewFormType.AttachmentsList.ToString(), System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            contexts.Add(new Context(ContextType.View, v.Guid));
                        }
                    }

                    // Report view can be deleted if exists in the Category
                    if (deleteReportObjects)
                    {
                        if (v.Properties["SPViewType"].Equals(ViewFormType.Report.ToString(), System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            contexts.Add(new Context(ContextType.View, v.Guid));
                        }
                    }
                }
            }

            if (contexts.Count > 0)
            {
                formsManager.DeleteContexts(contexts);
            }
        }
    }
}
