/*
 * Exposes mail-item attachments as a SmartObject service object with Create, Delete, Load and List
 * methods, backed by either a Microsoft Graph client or an Exchange Web Services client depending
 * on the service settings. DescribeSchema declares the properties and each method's inputs and
 * returns, and Execute reads the required item ID and dispatches on the executing method. Create
 * and Delete change the mailbox and add no rows here. Load and List turn each attachment into one
 * result row through a per-API mapper that also embeds the content as a base64 file property.
 */
namespace SourceCode.SmartObjects.Services.Exchange.ServiceObjects
{
    #region Using Directives

    using System;
    using System.Data;
    using System.Net;

    using SourceCode.SmartObjects.Services.Common;
    using SourceCode.SmartObjects.Services.Common.Extensions;
    using SourceCode.SmartObjects.Services.Exchange.Resources;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.ServiceSDK.Types;

    using MSGraph = Microsoft.Graph;
    using MSWebServicesData = Microsoft.Exchange.WebServices.Data;

    #endregion Using Directives

    /// <summary>
    /// Holds attachment related operations
    /// </summary>
    internal class AttachmentServiceObject : ExchangeServiceObject<AttachmentServiceObject.AttachmentMethod>
    {
        #region Enums

        /// <summary>
        /// Defines the different methods supported by the <see cref="AttachmentServiceObject"/>.
        /// </summary>
        internal enum AttachmentMethod
        {
            Create,
            Delete,
            Load,
            List
        }

        #endregion Enums

        /// <summary>
        /// Initializes a new instance of the <see cref="AttachmentServiceObject"/> class.
        /// </summary>
        /// <param name="serviceSettings">The settings.</param>
        public AttachmentServiceObject(ExchangeServiceSettings serviceSettings)
            : base(serviceSettings) { }

        /// <inheritdoc/>
        public override void DescribeSchema(ServiceInstance serviceInstance)
        {
            // Attachment
            ServiceObject serviceObject = SoFactory.CreateServiceObject(Constants.ServiceProps.ServiceObjectAttachment, CommonNameOf.ServiceObjectAttachment, true)
                .AddProperty(Constants.ServiceProps.PropId, CommonNameOf.PropId, SoType.Text)
                .AddProperty(Constants.ServiceProps.PropAttachmentId, CommonNameOf.PropAttachmentId, SoType.Text)
                .AddProperty(Constants.ServiceProps.PropContentType, CommonNameOf.PropContentType, SoType.Text)
                .AddProperty(Constants.ServiceProps.PropName, CommonNameOf.PropName, SoType.Memo)
                .AddProperty(Constants.ServiceProps.PropSize, CommonNameOf.PropSize, SoType.Number)
                .AddProperty(Constants.ServiceProps.PropLastModified, CommonNameOf.PropLastModified, SoType.DateTime)
                .AddProperty(Constants.ServiceProps.PropIsInline, CommonNameOf.PropIsInline, SoType.YesNo)
                .AddProperty(Constants.ServiceProps.PropContentId, CommonNameOf.PropContentId, SoType.Text)
                .AddProperty(Constants.ServiceProps.PropAttachmentFile, CommonNameOf.PropAttachmentFile, SoType.File);
            // Stores this class's full type name as the execution-type metadata of the declared
            // service object.
            serviceObject.MetaData.SetValue(Constants.Attributes.ExecutionType, typeof(AttachmentServiceObject).FullName);

            // Attachment Create
            Method method = SoFactory.CreateMethod(AttachmentMethod.Create, CommonNameOf.MethodCreate, MethodType.Create);
            serviceObject.Methods.Create(method);
            // Create needs the item ID and the file; the content ID is optional and is accepted
            // only here, never returned by Load or List.
            method.AddInput(Constants.ServiceProps.PropId, true)
               .AddInput(Constants.ServiceProps.PropAttachmentFile, true)
               .AddInput(Constants.ServiceProps.PropContentId, false);

            // Attachment Delete
            method = SoFactory.CreateMethod(AttachmentMethod.Delete, CommonNameOf.MethodDelete, MethodType.Delete);
            serviceObject.Methods.Create(method);
            // Delete needs both the item ID and the attachment ID.
            method.AddInput(Constants.ServiceProps.PropId, true)
               .AddInput(Constants.ServiceProps.PropAttachmentId, true);

            // Attachment Load
            method = SoFactory.CreateMethod(AttachmentMethod.Load, CommonNameOf.MethodLoad, MethodType.Read);
            serviceObject.Methods.Create(method);
            // Load and List declare the same return columns, so both fill rows through the same
            // mapper methods.
            method.AddInput(Constants.ServiceProps.PropId, true)
               .AddInput(Constants.ServiceProps.PropAttachmentId, true)
               .AddReturn(Constants.ServiceProps.PropId)
               .AddReturn(Constants.ServiceProps.PropAttachmentId)
               .AddReturn(Constants.ServiceProps.PropContentType)
               .AddReturn(Constants.ServiceProps.PropName)
               .AddReturn(Constants.ServiceProps.PropSize)
               .AddReturn(Constants.ServiceProps.PropLastModified)
               .AddReturn(Constants.ServiceProps.PropIsInline)
               .AddReturn(Constants.ServiceProps.PropAttachmentFile);

            // Attachment List
            method = SoFactory.CreateMethod(AttachmentMethod.List, CommonNameOf.MethodList, MethodType.List);
            serviceObject.Methods.Create(method);
            method.AddInput(Constants.ServiceProps.PropId, true)
               .AddReturn(Constants.ServiceProps.PropId)
               .AddReturn(Constants.ServiceProps.PropAttachmentId)
               .AddReturn(Constants.ServiceProps.PropContentType)
               .AddReturn(Constants.ServiceProps.PropName)
               .AddReturn(Constants.ServiceProps.PropSize)
               .AddReturn(Constants.ServiceProps.PropLastModified)
               .AddReturn(Constants.ServiceProps.PropIsInline)
               .AddReturn(Constants.ServiceProps.PropAttachmentFile);

            // The service object is registered only after all four methods are attached to it.
            serviceInstance.ServiceObjects.Create(serviceObject);
        }

        /// <inheritdoc/>
        public override DataTable Execute(ServiceObject serviceObject)
        {
            // The base call supplies the result table and sets the executing object and method
            // that the rest of this class reads from.
            DataTable resultTable = base.Execute(serviceObject);
            // The item ID is required for every method, so it is read once here, before dispatch.
            string id = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropId, true);

            switch (ExecutingMethod)
            {
                case AttachmentMethod.Create:
                    this.AddAttachment(id);
                    break;

                case AttachmentMethod.Delete:
                    this.DeleteAttachment(id);
                    break;

                case AttachmentMethod.Load:
                    this.LoadAttachment(resultTable, id);
                    break;

                case AttachmentMethod.List:
                    this.ListAttachments(resultTable, id);
                    break;
            }

            return resultTable;
        }

        /// <summary>
        /// Adds the supplied file to the item; size and storage failures are reported as service
        /// messages rather than rethrown.
        /// </summary>
        private void AddAttachment(string itemId)
        {
            // Checked before the try block because both catch handlers write to the service
            // package's messages.
            if (this.ServicePackage == null)
            {
                throw new InvalidOperationException(ExceptionMessage.ServicePackageIsRequired);
            }

            try
            {
                // The raw file property value goes into a FileProperty so its FileName and Content
                // can be checked and passed on.
                FileProperty attachment = new FileProperty
                {
                    Value = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropAttachmentFile, true)
                };

                // Rejects a blank file name, blank content, or content equal to "scnull" in any
                // letter case.
                if (string.IsNullOrWhiteSpace(attachment.FileName) || string.IsNullOrWhiteSpace(attachment.Content) || attachment.Content.Equals("scnull", StringComparison.InvariantCultureIgnoreCase))
                {
                    throw new BrokerException(ExceptionMessage.InvalidFile);
                }

                string contentId = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropContentId);

                if (this.ServiceSettings.IsMSGraph)
                {
                    this.MSGraphClient.AddAttachment(itemId, attachment.FileName, attachment.Content, contentId);
                }
                else
                {
                    this.ExchangeClient.AddAttachment(itemId, attachment.FileName, attachment.Content, contentId);
                }
            }
            catch (MSWebServicesData.CreateAttachmentException ex)
            {
                foreach (MSWebServicesData.CreateAttachmentResponse response in ex.ServiceResponses)
                {
                    if (response.ErrorCode == MSWebServicesData.ServiceError.ErrorCreateAttachmentSizeLimitExceeded)
                    {
                        this.ServicePackage.ServiceMessages.Add(ExceptionMessage.MessageSizeExceeded, MessageSeverity.Error, ex.StackTrace);
                    }
                    else
                    {
                        this.ServicePackage.ServiceMessages.Add(ex.Message, MessageSeverity.Error, ex.StackTrace);
                    }
                }
            }
            catch (Exception ex) when (ExceptionHelper.IsBaseWebExceptionStatusCode(ex, Exchange.HttpStatusCode.InsufficientStorage))
            {
                this.ServicePackage.ServiceMessages.Add(ExceptionMessage.InsufficientAttachmentStorage, MessageSeverity.Error, ex.StackTrace);
            }
        }

        /// <summary>
        /// Removes one attachment, identified by the required attachment ID, from the given item.
        /// </summary>
        private void DeleteAttachment(string itemId)
        {
            string attachmentId = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropAttachmentId, true);

            if (this.ServiceSettings.IsMSGraph)
            {
                this.MSGraphClient.DeleteAttachment(itemId, attachmentId);
            }
            else
            {
                this.ExchangeClient.DeleteAttachment(itemId, attachmentId);
            }
        }

        /// <summary>
        /// Adds at most one row, and none if the client returns null, because the mappers skip null
        /// attachments.
        /// </summary>
        private void LoadAttachment(DataTable resultTable, string itemId)
        {
            string attachmentId = ExecutingServiceObject.GetValue<string>(Constants.ServiceProps.PropAttachmentId, true);

            if (this.ServiceSettings.IsMSGraph)
            {
                MSGraph.Attachment attachment = this.MSGraphClient.GetAttachment(itemId, attachmentId);

                this.AddMSGraphAttachmentToResults(resultTable, attachment, itemId);
            }
            else
            {
                MSWebServicesData.Attachment attachment = this.ExchangeClient.GetAttachment(itemId, attachmentId);

                this.AddAttachmentToResults(resultTable, attachment, itemId);
            }
        }

        /// <summary>
        /// Adds one row per supported attachment; unsupported kinds are skipped by the mappers.
        /// </summary>
        private void ListAttachments(DataTable resultTable, string itemId)
        {
            if (this.ServiceSettings.IsMSGraph)
            {
                // The client's result is cast to a Graph attachment sequence; a different runtime
                // type would throw InvalidCastException.
                foreach (MSGraph.Attachment attachment in (System.Collections.Generic.IEnumerable<MSGraph.Attachment>)this.MSGraphClient.GettAttachments(itemId))
                {
                    this.AddMSGraphAttachmentToResults(resultTable, attachment, itemId);
                }
            }
            else
            {
                // The Exchange result is cast to an attachment collection; a different runtime
                // type would throw InvalidCastException.
                foreach (MSWebServicesData.Attachment attachment in (MSWebServicesData.ComplexPropertyCollection<MSWebServicesData.Attachment>)this.ExchangeClient.GettAttachments(itemId))
                {
                    this.AddAttachmentToResults(resultTable, attachment, itemId);
                }
            }
        }

        /// <summary>
        /// Maps one Exchange attachment to a row, loading its content from the server before
        /// encoding it.
        /// </summary>
        private void AddAttachmentToResults(DataTable resultTable, MSWebServicesData.Attachment attachment, string itemId)
        {
            if (attachment == null)
            {
                return;
            }

            // The row is only added at the end, so an early return discards it and leaves the
            // table unchanged.
            DataRow row = resultTable.NewRow();

            row.SetValue(Constants.ServiceProps.PropId, itemId);
            row.SetValue(Constants.ServiceProps.PropAttachmentId, attachment.Id);
            row.SetValue(Constants.ServiceProps.PropContentType, attachment.ContentType);
            row.SetValue(Constants.ServiceProps.PropSize, attachment.Size);
            row.SetValue(Constants.ServiceProps.PropLastModified, attachment.LastModifiedTime);
            row.SetValue(Constants.ServiceProps.PropIsInline, attachment.IsInline);

            byte[] content;

            // A file attachment must be loaded before its Content bytes are populated.
            if (attachment is MSWebServicesData.FileAttachment fileAttachment)
            {
                fileAttachment.Load();

                content = fileAttachment.Content;

                row.SetValue(Constants.ServiceProps.PropName, fileAttachment.Name);
            }
            else if (attachment is MSWebServicesData.ItemAttachment itemAttachment)
            {
                itemAttachment.Load(new MSWebServicesData.PropertySet(MSWebServicesData.ItemSchema.MimeContent));

                content = itemAttachment.Item.MimeContent.Content;

                row.SetValue(Constants.ServiceProps.PropName, $"{itemAttachment.Name}.eml");
            }
            else
            {
                // Attachment kinds other than file and item yield no row at all.
                return;
            }

            // The file column is set only for non-empty content with a non-blank name; otherwise
            // the row is still added with that column unset. The embedded file uses the attachment
            // name without the ".eml" suffix.
            if (content != null && content.Length > 0 && !string.IsNullOrWhiteSpace(attachment.Name))
            {
                FileProperty fileContent = new FileProperty(attachment.Name)
                {
                    FileName = attachment.Name,
                    Content = Convert.ToBase64String(content)
                };

                row.SetValue(Constants.ServiceProps.PropAttachmentFile, fileContent.Value);
            }

            resultTable.Rows.Add(row);
        }

        /// <summary>
        /// Maps one Graph attachment to a row in the same layout as the Exchange mapper.
        /// </summary>
        private void AddMSGraphAttachmentToResults(DataTable resultTable, MSGraph.Attachment attachment, string itemId)
        {
            if (attachment == null)
            {
                return;
            }

            DataRow row = resultTable.NewRow();

            row.SetValue(Constants.ServiceProps.PropId, itemId);
            row.SetValue(Constants.ServiceProps.PropAttachmentId, attachment.Id);
            row.SetValue(Constants.ServiceProps.PropContentType, attachment.ContentType);
            row.SetValue(Constants.ServiceProps.PropSize, attachment.Size);
            // A null modified time stays null; otherwise the offset is dropped and only the
            // DateTime part is stored.
            row.SetValue(Constants.ServiceProps.PropLastModified, attachment.LastModifiedDateTime?.DateTime);
            row.SetValue(Constants.ServiceProps.PropIsInline, attachment.IsInline);

            byte[] content;

            // Graph file attachments already carry their bytes, so no further load is needed.
            if (attachment is MSGraph.FileAttachment fileAttachment)
            {
                content = fileAttachment.ContentBytes;

                row.SetValue(Constants.ServiceProps.PropName, fileAttachment.Name);
            }
            else if (attachment is MSGraph.ItemAttachment itemAttachment)
            {
                // Item attachments need a separate call per attachment to fetch their MIME bytes,
                // which adds one request per item attachment in a List.
                content = this.MSGraphClient.GetAttachmentMIME(itemId, itemAttachment.Id);

                row.SetValue(Constants.ServiceProps.PropName, $"{itemAttachment.Name}.eml");
            }
            else
            {
                // Unsupported Graph attachment kinds are dropped without adding the row.
                return;
            }

            // Same rule as the Exchange mapper: empty content or a blank name leaves the file
            // column unset but keeps the row.
            if (content != null && content.Length > 0 && !string.IsNullOrWhiteSpace(attachment.Name))
            {
                FileProperty fileContent = new FileProperty(attachment.Name)
                {
                    FileName = attachment.Name,
                    Content = Convert.ToBase64String(content)
                };

                row.SetValue(Constants.ServiceProps.PropAttachmentFile, fileContent.Value);
            }

            resultTable.Rows.Add(row);
        }
    }
}
