using System;

namespace SourceCode.SmartObjects.Services.DocuSign.Data.Templates
{
    /// <summary>
    /// Shared fields of every template shape; abstract, so only a summary or a definition is ever
    /// built.
    /// </summary>
    public abstract class Template
    {
        /// <summary>
        /// Gets or sets the template description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the id of the folder in which the template resides.
        /// </summary>
        public string FolderId { get; set; }

        /// <summary>
        /// Gets or sets the name of the folder in which the template resides.
        /// </summary>
        public string FolderName { get; set; }

        /// <summary>
        /// Gets or sets the uri of the folder in which the template resides.
        /// </summary>
        public string FolderUri { get; set; }

        /// <summary>
        /// Gets or sets the time the template was last modified.
        /// </summary>
        public DateTime LastModified { get; set; }

        /// <summary>
        /// Gets or sets the template name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the owner of the template.
        /// </summary>
        public UserBase Owner { get; set; }

        /// <summary>
        /// Gets or sets the number of pages in the template.
        /// </summary>
        public int PageCount { get; set; }

        /// <summary>
        /// Gets or sets the password to the template.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets if this template is shared by multiple users.
        /// </summary>
        public bool Shared { get; set; }

        /// <summary>
        /// Gets or sets the id of this template.
        /// </summary>
        public string TemplateId { get; set; }

        /// <summary>
        /// Gets or sets the Uri of this template.
        /// </summary>
        public string Uri { get; set; }
    }
}
