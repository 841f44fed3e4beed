using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPAttachment.Builders
{
	/// <summary>
	/// Defines the six attachment methods; every method needs the ID field and most also need
	/// LinkFilename, FileLeafRef or LinkToItem, or construction fails with an ArgumentException.
	/// </summary>
	class AttachmentServiceObjectMethodBuilder : IServiceObjectMethodBuilder<IList<Method>>
	{
		private IList<Property> _fieldServiceProperties;

		internal AttachmentServiceObjectMethodBuilder(IEnumerable<Property> fieldServiceProperties)
		{
			// Copied to a list because each Create* call looks properties up by name again.
			_fieldServiceProperties = fieldServiceProperties.ToList();
		}

		public IList<Method> Create()
		{
			// The order here is the order the methods are added to the service object; the first
			// missing required field stops the whole list.
			return new List<Method>()
			{
				CreateGetAttachmentsList(),
				CreateGetAttachments(),
				CreateGetAttachment(),
				CreateAddAttachment(),
				CreateRemoveAttachment(),
				CreateRemoveAllAttachments()
			};
		}

		/// <summary>
		/// List method with ID required and LinkFilename optional, so omitting the file name
		/// returns every attachment of the item.
		/// </summary>
		private Method CreateGetAttachments()
		{
			//// Create new method
			Method method = new Method("GetAttachments")
            {
				Type = MethodType.List,
                MetaData =
                {
                    DisplayName = Resources.label_GetAttachments
                }
			};

			//// Adding the standard dynamic parameters (dynamic_filter, filter_id, lookup_id and packageid) 
			method.AddDynamicParameters();

			//// Get the ID,LinkFilename properties
			Property idProperty = _fieldServiceProperties.GetPropertyByName("ID");
			if (idProperty != null)
			{
				// Required for input
				method.AddInputProperty(idProperty, required: true);
			}
			else
			{
				// A missing ID field is treated as a broken definition rather than skipped.
				throw new ArgumentException(string.Format(Resources.error_ServiceObjectPropertyNotFound, "ID"));
			}
			Property linkFilenameProperty = _fieldServiceProperties.GetPropertyByName("LinkFilename");
			if (linkFilenameProperty != null)
			{
				// Optional for input
				method.AddInputProperty(linkFilenameProperty);
			}
			else
			{
				throw new ArgumentException(string.Format(Resources.error_ServiceObjectPropertyNotFound, "LinkFilename"));
			}

			//// Retrieve all the specified properties
			method.AddReturnProperty(idProperty);
			// Title is the only optional return field; a list without it still gets the method,
			// just without that column.
			Property titleProperty = _fieldServiceProperties.GetPropertyByName("Title");
			if (titleProperty != null)
			{
				method.AddReturnProperty(titleProperty);
			}
			method.AddReturnProperty(linkFilenameProperty);
			Property fileLeafRefProperty = _fieldServiceProperties.GetPropertyByName("FileLeafRef");
			if (fileLeafRefProperty != null)
			{
				method.AddReturnProperty(fileLeafRefProperty);
			}
			else
			{
				throw new ArgumentException(string.Format(Resources.error_ServiceObjectPropertyNotFound, "FileLeafRef"));
			}
			Property LinkToItemProperty = _fieldServiceProperties.GetPropertyByName("LinkToItem");
			if (LinkToItemProperty != null)
			{
				method.AddReturnProperty(LinkToItemProperty);
			}
			else
			{
				throw new ArgumentException(string.Format(Resources.error_ServiceObjectPropertyNotFound, "LinkToItem"));
			}

			//// No need to add AttachmentLink, AttachmentAddedBy or AttachmentDateAdded properties because attachments retrieved this way don't have this information

			// Return the method
			return method;
		}

		/// <summary>
		/// Unlike GetAttachments, this list method takes only the item ID and also returns link,
		/// added-by and date-added values.
		/// </summary>
		private Method CreateGetAttachmentsList()
		{
			//// Create new method
			Method method = new Method("GetAttachmentsList")
			{
				Type = MethodType.List,
				MetaData =
				{
					DisplayName = Resources.label_GetAttachmentsList
				}
			};

			//// Adding the standard dynamic parameters (dynamic_filter, filter_id, lookup_id and packageid) 
			method.AddDynamicParameters();

			//// Retrieve all the specified properties
            Property idProperty = _fieldServiceProperties.GetPropertyByName("ID");
			if (idProperty != null)
			{
				// ID is both input and return, so each returned row carries the item it belongs
				// to.
				method.AddInputProperty(idProperty, required: true);
				method.AddReturnProperty(idProperty);
			}
			else
			{
				throw new ArgumentException(string.Format(Resources.error_ServiceObjectPropertyNotFound, "ID"));
            }
			Property linkFilenameProperty = _fieldServiceProperties.GetPropertyByName("LinkFilename");
			if (linkFilenameProperty != null)
			{
				method.AddReturnProperty(linkFilenameProperty);
			}
			else
			{
				throw new ArgumentException(string.Format(Resources.error_ServiceObjectPropertyNotFound, "LinkFilename"));
			}
			Property linkToItemProperty = _fieldServiceProperties.GetPropertyByName("LinkToItem");
			if (linkToItemProperty != null)
			{
				method.AddReturnProperty(linkToItemProperty);
			}
			else
			{
				throw new ArgumentException(string.Format(Resources.error_ServiceObjectPropertyNotFound, "LinkToItem"));
			}

			// These are fixed definitions rather than list fields, so they are added without a
			// null check.
			method.AddReturnProperty(PropertyDefinitions.AttachmentLink);
			method.AddReturnProperty(PropertyDefinitions.AttachmentAddedBy);
			method.AddReturnProperty(PropertyDefinitions.AttachmentDateAdded);

			// Return the method
			return method;
		}

		/// <summary>
		/// Read method: both ID and LinkFilename are required, so it targets exactly one
		/// attachment; its return fields match GetAttachments.
		/// </summary>
		private Method CreateGetAttachment()
		{
			//// Create new method
			Method method = new Method("GetAttachment")
			{
				Type = MethodType.Read,
				MetaData =
				{
					DisplayName = Resources.label_GetAttachment
				}
			};

			//// Adding the standard dynamic parameters (dynamic_filter, filter_id, lookup_id and packageid)
			method.AddDynamicParameters();

			//// Get the ID, LinkFilename properties
			Property idProperty = _fieldServiceProperties.GetPropertyByName("ID");
			if (idProperty != null)
			{
				// Required for input
				method.AddInputProperty(idProperty, required: true);
			}
			else
			{
				throw new ArgumentException(string.Format(Resources.error_ServiceObjectPropertyNotFound, "ID"));
			}
			Property linkFilenameProperty = _fieldServiceProperties.GetPropertyByName("LinkFilename");
			if (linkFilenameProperty != null)
			{
				// Required for input
				method.AddInputProperty(linkFilenameProperty, required: true);
			}
			else
			{
				throw new ArgumentException(string.Format(Resources.error_ServiceObjectPropertyNotFound, "LinkFilename"));
			}

			//// Retrieve all the specified properties			
			method.AddReturnProperty(idProperty);
			Property titleProperty = _fieldServiceProperties.GetPropertyByName("Title");
			if (titleProperty != null)
			{
				method.AddReturnProperty(titleProperty);
			}
			method.AddReturnProperty(linkFilenameProperty);
			Property fileLeafRefProperty = _fieldServiceProperties.GetPropertyByName("FileLeafRef");
			if (fileLeafRefProperty != null)
			{
				method.AddReturnProperty(fileLeafRefProperty);
			}
			else
			{
				throw new ArgumentException(string.Format(Resources.error_ServiceObjectPropertyNotFound, "FileLeafRef"));
			}
			Property LinkToItemProperty = _fieldServiceProperties.GetPropertyByName("LinkToItem");
			if (LinkToItemProperty != null)
			{
				method.AddReturnProperty(LinkToItemProperty);
			}
			else
			{
				throw new ArgumentException(string.Format(Resources.error_ServiceObjectPropertyNotFound, "LinkToItem"));
			}

			//// No need to add AttachmentLink, AttachmentAddedBy or AttachmentDateAdded properties because attachments retrieved this way don't have this information

			// Return the method
			return method;
		}

		/// <summary>
		/// Execute method: ID and FileLeafRef are required inputs, and LinkToItem and LinkFilename
		/// are returned to describe the created attachment.
		/// </summary>
		private Method CreateAddAttachment()
		{
			//// Create new method
			Method method = new Method("AddAttachment")
			{
				Type = MethodType.Execute,
				MetaData =
				{
					DisplayName = Resources.label_AddAttachment
				}
			};

			//// Adding the standard dynamic parameters (dynamic_filter, filter_id, lookup_id and packageid) 
			method.AddDynamicParameters();

			//// Get the ID,FileLeafRef & LinkToItem properties
			Property idProperty = _fieldServiceProperties.GetPropertyByName("ID");
			if (idProperty != null)
			{
				// Required for input
				method.AddInputProperty(idProperty, required: true);
			}
			else
			{
				throw new ArgumentException(string.Format(Resources.error_ServiceObjectPropertyNotFound, "ID"));
			}
			Property fileLeafRefProperty = _fieldServiceProperties.GetPropertyByName("FileLeafRef");
			// FileLeafRef is an input here but only a return in the read and list methods.
			if (fileLeafRefProperty != null)
			{
				// Required for input
				method.AddInputProperty(fileLeafRefProperty, required: true);
			}
			else
			{
				throw new ArgumentException(string.Format(Resources.error_ServiceObjectPropertyNotFound, "FileLeafRef"));
			}
			Property linkToItemProperty = _fieldServiceProperties.GetPropertyByName("LinkToItem");
			if (linkToItemProperty != null)
			{
				method.AddReturnProperty(linkToItemProperty);
			}
			else
			{
				throw new ArgumentException(string.Format(Resources.error_ServiceObjectPropertyNotFound, "LinkToItem"));
			}
			Property linkFilenameProperty = _fieldServiceProperties.GetPropertyByName("LinkFilename");
			if (linkFilenameProperty != null)
			{
				method.AddReturnProperty(linkFilenameProperty);
			}
			else
			{
				throw new ArgumentException(string.Format(Resources.error_ServiceObjectPropertyNotFound, "LinkFilename"));
			}

			// Return the method
			return method;
		}

		/// <summary>
		/// Delete method needing both ID and LinkFilename, so only the named attachment of that
		/// item is removed.
		/// </summary>
		private Method CreateRemoveAttachment()
		{
			//// Create new method
			Method method = new Method("RemoveAttachment")
			{
				Type = MethodType.Delete,
				MetaData =
				{
					DisplayName = Resources.label_RemoveAttachment
				}
			};

			//// Adding the standard content parameters (content_filter, x_filter, top, page_size, page, search_text)
			method.AddContentParameters();

			//// Adding the standard content properties (Record Count)
			method.AddContentProperties();

			//// Adding the standard dynamic parameters (dynamic_filter, filter_id, lookup_id and packageid) 
			method.AddDynamicParameters();

			//// Get the ID and LinkFilename properties
			Property idProperty = _fieldServiceProperties.GetPropertyByName("ID");
			// Content and dynamic parameters come before the inputs, so those standard parameters
			// precede ID in the method definition.
			if (idProperty != null)
			{
				// Required for input
				method.AddInputProperty(idProperty, required: true);
			}
			else
			{
				throw new ArgumentException(string.Format(Resources.error_ServiceObjectPropertyNotFound, "ID"));
			}
			Property linkFilenameProperty = _fieldServiceProperties.GetPropertyByName("LinkFilename");
			if (linkFilenameProperty != null)
			{
				// Required for input
				method.AddInputProperty(linkFilenameProperty, required: true);
			}
			else
			{
				throw new ArgumentException(string.Format(Resources.error_ServiceObjectPropertyNotFound, "LinkFilename"));
			}

			// Do not add any return properties (as per requirements)

			// Return the method
			return method;
		}

		/// <summary>
		/// Delete method keyed only by ID, so every attachment on that item is removed; there is no
		/// file name to narrow it.
		/// </summary>
		private Method CreateRemoveAllAttachments()
		{
			//// Create new method
			Method method = new Method("RemoveAllAttachments")
			{
				Type = MethodType.Delete,
				MetaData =
				{
					DisplayName = Resources.label_RemoveAllAttachments
				}
			};

			//// Adding the standard content parameters (content_filter, x_filter, top, page_size, page, search_text)
			method.AddContentParameters();

			//// Adding the standard content properties (Record Count)
			method.AddContentProperties();

			//// Adding the standard dynamic parameters (dynamic_filter, filter_id, lookup_id and packageid) 
			method.AddDynamicParameters();

			//// Get the ID property
			Property idProperty = _fieldServiceProperties.GetPropertyByName("ID");
			if (idProperty != null)
			{
				// Required for input
				method.AddInputProperty(idProperty, required: true);
			}
			else
			{
				throw new ArgumentException(string.Format(Resources.error_ServiceObjectPropertyNotFound, "ID"));
			}

			// Do not add any return properties (as per requirements)

			// Return the method
			return method;
		}
	}
}
