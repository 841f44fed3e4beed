/*
 * Builds, at design time, the configuration for a workflow event that adds or removes SharePoint
 * users and groups, creates or deletes SharePoint groups, manages permissions or resets role
 * inheritance. The designer edits Action and the item collection, and OnSave and OnLoad persist
 * them. At build time, PrepareCodeFiles loads the event's code files from disk when none exist
 * yet. PrepareConfigurationForBuild then stores the server, the SmartObject connection string and
 * the XML returned by CreateEventXml in the extender's configuration. CreateEventXml picks one XML
 * layout per item from Action and shares the permission, group and login-name pieces through
 * helper methods. Server is filled lazily from environment settings on its first read.
 */
namespace SourceCode.Workflow.Design.SharePoint.PeopleAndGroups
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Net;
    using System.Web.Services;
    using SourceCode.Workflow.Design;
    using SourceCode.Framework;
    using SourceCode.Framework.Collections;
    using SourceCode.Workflow.Authoring;
    using SourceCode.EnvironmentSettings.Client;
    using SourceCode.SmartObjects.Authoring;
    using SourceCode.SmartObjects.Client;
    using SourceCode.SmartObjects.Management;

    /// <summary>
    /// Event item that adds/removes users and groups, creates/deletes groups and manages permissions on a SharePoint Site or List.
    /// </summary>
    public class UserManagementEventItem : EventItem
    {
        #region Enums

        /// <summary>
        /// The possible Actions on SharePoint People and Groups event item.
        /// </summary>
        public enum ePeopleAndGroupsAction
        {
            /// <summary>
            /// Add Users or Windows Groups.
            /// </summary>
            ADDUSERSANDGROUPS,

            /// <summary>
            /// Remove Users or Windows Groups.
            /// </summary>
            REMOVEUSERSANDGROUPS,
            
            /// <summary>
            /// Create SharePoint Groups.
            /// </summary>
            CREATESHAREPOINTGROUP,
            
            /// <summary>
            /// Delete SharePoint Groups.
            /// </summary>
            DELETESHAREPOINTGROUP,

            /// <summary>
            /// Manage Users, Groups or Permission levels.
            /// Add or Remove users or groups from SharePoint Site Member Groups (if applicable).
            /// Remove or Add User or Group to a role/permission level. (Contribute, Read etc)
            /// Break or Reset role inheritance.
            /// </summary>
            MANAGEPERMISSIONS,

            /// <summary>
            /// Reset Role Inheritance.
            /// </summary>
            RESETINHERITANCE,
        }

        #endregion

        #region Private fields
        /// <summary>
        /// Assembly paths returned by References; filled once in the constructor and set to null by
        /// Dispose.
        /// </summary>
        private List<string> MyReferences;
        /// <summary>
        /// Backing store for CredentialCache; only that property reads or writes it, and Dispose
        /// clears it.
        /// </summary>
        private CredentialCache _credentialCache;

        /// <summary>
        /// Backing store for Server; created on first read by the Server getter and filled by
        /// ReadEnvironmentSmartObjectServer, which replaces its parts in place.
        /// </summary>
        private K2Field _server;

        /// <summary>
        /// XML holding event configuration information.
        /// </summary>
        private K2Field _myCode;

        /// <summary>
        /// Action performed by this event.
        /// </summary>
        private ePeopleAndGroupsAction _action = ePeopleAndGroupsAction.ADDUSERSANDGROUPS;
        /// <summary>
        /// Backing store for CurrentItem; assigned without change notification and disposed by
        /// Dispose when disposing is true.
        /// </summary>
        private SharePointPeopleAndGroupsItem _sharePointPeopleAndGroupsItem;

        /// <summary>
        /// The items CreateEventXml turns into XML; persisted under the key
        /// "SharePointUserOrGroupItemCollection", which differs from the property name, so OnLoad
        /// and OnSave must keep using that same key.
        /// </summary>
        private SharePointPeopleAndGroupsItemCollection _sharePointPeopleAndGroupsItemCollection;    
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the UserManagementEventItem class.
        /// </summary>
        public UserManagementEventItem()
        {
            // Set the extender
            Extender = new WindowsWorkflowExtender();            
            // Assigned through the property so the change is signalled; CreateEventXml later
            // replaces this value with the generated XML.
            MyCode = new K2Field(this);            
            // Creating the item and the collection here means the lazy null branches in their
            // getters only run after Dispose or after a null is assigned.
            CurrentItem = new SharePointPeopleAndGroupsItem(this);
            // Goes through the setter, so this first assignment is also passed to
            // OnNotifyPropertyChanged.
            SharePointPeopleAndGroupsItemCollection = new SharePointPeopleAndGroupsItemCollection(this);
         
            //
            // Set the current Event Assembly References
            //
            MyReferences = new List<string>();
            // Three client assemblies are resolved under the configuration folder, while
            // System.Web.Services.dll is given by bare file name; References hands all four to the
            // base class as an array.
            MyReferences.Add(Path.Combine(SourceCode.Configuration.ConfigurationManager.ConfigurationFolder,@"SourceCode.SharePoint.WebServices.Client.dll"));
            MyReferences.Add(@"System.Web.Services.dll");
            MyReferences.Add(Path.Combine(SourceCode.Configuration.ConfigurationManager.ConfigurationFolder,@"SourceCode.SmartObjects.Client.dll"));
            MyReferences.Add(Path.Combine(SourceCode.Configuration.ConfigurationManager.ConfigurationFolder,@"SourceCode.HostClientAPI.dll"));       
        }
        #endregion     
    
        #region EventItem properties
              
        /// <summary>
        /// Gets the K2 Server field.
        /// </summary>
        public K2Field Server
        {
            // Because Dispose sets _server to null, the next read after Dispose repeats the
            // environment lookup.
            get     
            {
                if (_server == null)
                {
                    // The field must exist before ReadEnvironmentSmartObjectServer runs, because
                    // that method writes into _server.Parts directly rather than assigning a new
                    // field.
                    _server = new K2Field(this);  
                    // If the lookup fails or finds an empty value, the field stays without parts
                    // and is still returned.
                    ReadEnvironmentSmartObjectServer();
                }

                return _server;
            }
        }

        /// <summary>
        /// Gets or sets the K2 MyCode field
        /// </summary>
        public K2Field MyCode
        {
            get
            { 
                if (_myCode == null)
                {
                    // Assigns through the setter, so even the lazy creation goes through
                    // OnNotifyPropertyChanged.
                    MyCode = new K2Field(this);
                }

                return _myCode;
            }

            set
            {            
                // The backing field is passed by reference, so OnNotifyPropertyChanged can store
                // the new value and report the MyCode change in one call.
                OnNotifyPropertyChanged<K2Field>("MyCode", ref _myCode, value);
            }
        }

        /// <summary>
        /// Gets and sets the Action handled by this event.
        /// </summary>
        public ePeopleAndGroupsAction Action
        {
            get
            {
                return _action;
            }

            set
            {
                // Same pattern as MyCode; OnLoad bypasses this by writing _action directly, so
                // loading raises no Action change.
                OnNotifyPropertyChanged<ePeopleAndGroupsAction>("Action", ref _action, value);
            }
        }

        /// <summary>
        /// Gets and sets the SharePoint People And Groups Item handled by this event.
        /// </summary>
        public SharePointPeopleAndGroupsItem CurrentItem
        {
            get
            {
                if (_sharePointPeopleAndGroupsItem == null)
                {
                    // The lazy instance goes through the setter, which only stores it.
                    CurrentItem = new SharePointPeopleAndGroupsItem(this);
                }

                return _sharePointPeopleAndGroupsItem;
            }

            set
            {
                // Unlike the other settable properties here, CurrentItem raises no change
                // notification.
                _sharePointPeopleAndGroupsItem = value;
            }
        }

        /// <summary>
        /// Gets and sets the Collection of SharePoint People And Groups Items.
        /// </summary>
        public SharePointPeopleAndGroupsItemCollection SharePointPeopleAndGroupsItemCollection
        {
            get
            {
                if (_sharePointPeopleAndGroupsItemCollection == null)
                {
                    // The lazy instance is assigned through the setter, which reports the change.
                    SharePointPeopleAndGroupsItemCollection = new SharePointPeopleAndGroupsItemCollection(this);
                }

                return _sharePointPeopleAndGroupsItemCollection;
            }

            set
            {
                OnNotifyPropertyChanged<SharePointPeopleAndGroupsItemCollection>("SharePointPeopleAndGroupsItemCollection", ref _sharePointPeopleAndGroupsItemCollection, value);
            }
        }
        #endregion

        #region EventItem methods

        /// <summary>
        /// Overrides Validate functions in order to perform basic validation operations 
        /// </summary>
        /// <returns>Collection of validation errors</returns>
        protected override ValidationErrorCollection Validate()
        {    
            // Adds no checks of its own; the result is whatever the base class returns.
            return base.Validate();
        }

        /// <summary>
        /// Loads the event item properties.
        /// </summary>
        /// <param name="content">The event item properties to load.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            // Base properties load first, then the three properties of this event.
            base.OnLoad(content);

            // Each property is read only when present, so content saved without it keeps the
            // constructor defaults.
            if (content.HasProperty("MyCode"))
            {
                MyCode = (K2Field)content.GetPropertyAsPersistableObject("MyCode");
            }

            if (content.HasProperty("Action"))
            {
                // Written to the backing field directly, so no Action change notification fires
                // while loading.
                _action = (ePeopleAndGroupsAction)content.GetPropertyAsEnum("Action", typeof(ePeopleAndGroupsAction));
            }

            if (content.HasProperty("SharePointUserOrGroupItemCollection"))
            {
                // Fills the collection returned by the getter, creating it first if it is null;
                // the key must match the one used in OnSave.
                content.GetListProperty("SharePointUserOrGroupItemCollection", SharePointPeopleAndGroupsItemCollection);
            }       
        }

        /// <summary>
        /// Saves the event item properties.
        /// </summary>
        /// <param name="content">The event item properties to save.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // MyCode and Action are always written; MyCode holds the XML from the last
            // CreateEventXml call if a build has run.
            content.SetProperty("MyCode", _myCode);
            content.SetProperty("Action", _action);

            // The item list is written only when its backing field is not null, so an event saved
            // after Dispose stores no list.
            if (_sharePointPeopleAndGroupsItemCollection != null)
            {
                content.SetListProperty("SharePointUserOrGroupItemCollection", _sharePointPeopleAndGroupsItemCollection);
            }
        }

        /// <summary>
        /// Overrides PrepareCodeFiles functions in order to perform basic initialization functions. 
        /// </summary>
        protected override void PrepareCodeFiles()
        {
            base.PrepareCodeFiles();

            // Runs only when a process is attached and no code files exist, so files already
            // present are neither replaced nor duplicated.
            if (Extender.Process != null && Extender.CodeFiles.Count == 0)
            {
                string baseClassFile = @"PeopleAndGroups.PeopleAndGroupsEventItem\EventItem";

                // The resolver receives the extender and the base-name string, and the files it
                // reads from disk are appended one by one.
                CodeFileResolver astResolver = new CodeFileResolver(Extender, baseClassFile);

                foreach (CodeFile codeFile in astResolver.GetCodeFilesFromDisk())
                {
                    Extender.CodeFiles.Add(codeFile);
                }
            }
        }

        /// <summary>
        /// Overrides PrepareConfigurationForBuild functions in order to perform basic initialization functions. 
        /// </summary>
        protected override void PrepareConfigurationForBuild()
        {
            // Base settings first; the three entries below are then set in this order.
            base.PrepareConfigurationForBuild();

            // Reading Server here may trigger the environment lookup if the field has not been
            // created yet.
            Extender.Configuration["Server"] = ConfigSettingFactory.CreateField<string>(Server);
            
            try
            {
                // The connection string is wrapped in an ArtifactLibraryFieldPart inside a new
                // K2Field, so the configuration holds a field rather than a fixed string.
                Extender.Configuration["SmartObjectServerConnectionString"] = ConfigSettingFactory.CreateField<string>(new K2Field(new K2FieldPart[] { new ArtifactLibraryFieldPart(DesignHelper.GetSmartObjectEnvironmentFieldServerConnectionString()) }));
                // CreateEventXml rebuilds _myCode, so after a build MyCode holds the XML that was
                // stored in the configuration.
                Extender.Configuration["MyCode"] = ConfigSettingFactory.CreateField<string>(CreateEventXml());                               
            }
            catch (Exception ex)
            {
                // Any failure in the two entries above is rethrown as a plain Exception carrying
                // only the message text.
                throw new Exception(ex.Message);
            }
        }

        #endregion
        #region Overridden methods    

        /// <summary>
        /// Disposes the event item properties.
        /// </summary>
        /// <param name="disposing">If called from Finalization, then disposing contains is false, otherwiseit contains true.</param>
        protected override void Dispose(bool disposing)
        {
            // Owned objects are disposed only on an explicit Dispose call, not during
            // finalization.
            if (disposing)
            { 
                // The collection is cleared after its items are disposed, so it keeps no disposed
                // entries.
                if (_sharePointPeopleAndGroupsItemCollection != null && _sharePointPeopleAndGroupsItemCollection.Count > 0)
                {
                    foreach (SharePointPeopleAndGroupsItem sharePointPeopleAndGroupsItem in _sharePointPeopleAndGroupsItemCollection)
                    {                        
                        sharePointPeopleAndGroupsItem.Dispose();
                    }

                    _sharePointPeopleAndGroupsItemCollection.Clear();
                }

                if (_myCode != null)
                {
                    _myCode.Dispose();
                }

                if (_sharePointPeopleAndGroupsItem != null)
                {
                    _sharePointPeopleAndGroupsItem.Dispose();
                }
            }

            // References are dropped whether or not disposing is true; the lazy getters recreate
            // Server, MyCode, CurrentItem and the collection if they are read later.
            _server = null;
            _myCode = null;
            _sharePointPeopleAndGroupsItem = null;
            _sharePointPeopleAndGroupsItemCollection = null;
            MyReferences = null;
            _credentialCache = null;
           
            // The base class is disposed last, after this event has released its own fields.
            base.Dispose(disposing);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Copies a field part by part, wrapping each part in a DecoratorPart. A list part gets the
        /// List option with ";" passed in, and marks the copy as a list. For example, a login field
        /// with one single part and one list part yields a two-part field whose second part is
        /// list-decorated, and whose IsList is true.
        /// </summary>
        private K2Field UpdateField(K2Field item)
        {
            K2Field updatedField = new K2Field(this);

            foreach (K2FieldPart part in item.Parts)
            {
                if (part.IsList)
                {
                    updatedField.Parts.Add(new DecoratorPart(part, DecoratorPartOptions.Direct | DecoratorPartOptions.List, @";"));
                    part.IsList = true;
                    updatedField.IsList = true;
                }
                else
                {
                    // Non-list parts get the Single option and leave the copy's IsList untouched.
                    updatedField.Parts.Add(new DecoratorPart(part, DecoratorPartOptions.Direct | DecoratorPartOptions.Single));
                }
            }

            return updatedField;
        }

        /// <summary>
        /// Creates the XML document used by the SharePoint People and Groups event
        /// </summary>
        /// <returns>XML document in string format</returns>
        public K2Field CreateEventXml()
        {
            // Called by PrepareConfigurationForBuild; it can also be called directly to rebuild
            // MyCode.
            try
            {
                // reset/reinitialize MyCode each time this method is called.
                _myCode = null;
                // Any earlier XML is discarded; this placeholder is replaced by the field built
                // from the writer's parts at the end.
                _myCode = new K2Field(this);

                // The writer collects its output as a list of parts, which becomes the new MyCode
                // value once ROOT is closed.
                XmlPartWriter writer = new XmlPartWriter();

                // The document is one ROOT element holding Action first, then one
                // SharePointPeopleAndGroupsItem element per item. With an empty collection only
                // Action is written.
                writer.WriteStartElement("ROOT");

                #region Action
                writer.WriteStartElement("Action");
                writer.WriteValue(Action.ToString());
                writer.WriteEndElement();
                #endregion

                // Action is tested inside the loop, but it is the same for every item, so all
                // items in one event share the same layout.
                foreach (SharePointPeopleAndGroupsItem item in SharePointPeopleAndGroupsItemCollection)
                {
                    // Layout for adding or removing users: URL parts, field integration, item
                    // type, inheritance flags, users, then the two field-name collections.
                    if (Action == ePeopleAndGroupsAction.ADDUSERSANDGROUPS ||
                        Action == ePeopleAndGroupsAction.REMOVEUSERSANDGROUPS)
                    {
                        #region SharePointPeopleAndGroupsItem

                        writer.WriteStartElement("SharePointPeopleAndGroupsItem");
                        #region Url
                        writer.WriteStartElement("Url");

                        writer.WriteStartElement("SharePointSite");
                        writer.WriteValue(item.SharePointSite);
                        writer.WriteEndElement();

                        writer.WriteStartElement("SharePointList");
                        // Only the list is wrapped as a direct single DecoratorPart; site, folder
                        // and list item are written as they are.
                        writer.WriteValue(new DecoratorPart(item.SharePointList, DecoratorPartOptions.Direct | DecoratorPartOptions.Single));
                        writer.WriteEndElement();

                        writer.WriteStartElement("SharePointFolder");
                        writer.WriteValue(item.SharePointFolder);
                        writer.WriteEndElement();

                        writer.WriteStartElement("SharePointListItem");
                        writer.WriteValue(item.SharePointListItem);
                        writer.WriteEndElement();

                        writer.WriteStartElement("SharePointGroup");
                        // Only the group's name is written here, unlike the create and delete
                        // layout, which writes every group setting.
                        writer.WriteValue(item.SharePointGroup.Name);
                        writer.WriteEndElement();

                        writer.WriteEndElement();
                        #endregion

                        #region K2FieldIntegration
                        writer.WriteStartElement("K2FieldIntegration");

                        writer.WriteStartElement("Value");
                        writer.WriteValue(item.K2FieldIntegration.Integrate.ToString());
                        writer.WriteEndElement();
                        
                        writer.WriteStartElement("K2Field");
                        writer.WriteValue(item.K2FieldIntegration.Name);
                        writer.WriteEndElement();

                        writer.WriteEndElement();
                        #endregion

                        #region SharePointItemType
                        writer.WriteStartElement("SharePointItemType");
                        writer.WriteValue(item.SharePointItemType.ToString());
                        writer.WriteEndElement();
                        #endregion

                        #region BreakRoleInheritance
                        writer.WriteStartElement("BreakRoleInheritance");
                        writer.WriteValue(item.BreakRoleInheritance.ToString());
                        writer.WriteEndElement();
                        #endregion

                        #region CopyRoleAssignments
                        // For a removal, CopyRoleAssignments is always written as True and the
                        // item's own setting is not read.
                        if (Action == ePeopleAndGroupsAction.REMOVEUSERSANDGROUPS)
                        {
                            writer.WriteStartElement("CopyRoleAssignments");
                            writer.WriteValue(true.ToString());
                            writer.WriteEndElement();
                        }
                        else
                        {
                            writer.WriteStartElement("CopyRoleAssignments");
                            writer.WriteValue(item.CopyRoleAssignments.ToString());
                            writer.WriteEndElement();
                        }
                        #endregion

                        #region AssignSiteMemberPermission
                        writer.WriteStartElement("AssignSiteMemberPermission");
                        writer.WriteValue(item.AssignSiteMemberPermission.ToString());
                        writer.WriteEndElement();
                        #endregion
 
                        #region UserOrGroupCollection
                        writer.WriteStartElement("UserOrGroupCollection");
                   
                        foreach (UserOrGroup userOrGroup in item.UserOrGroupCollection)
                        {
                            writer.WriteStartElement("UserOrGroup");
                        
                            #region LoginName
                            // The login name is passed through UpdateField, so list-valued parts
                            // are written as list decorators.
                            writer.WriteStartElement("LoginName");

                            if (userOrGroup.Type == UserOrGroup.eUserOrGroupType.K2Role)
                            {
                                writer.WriteValue(UpdateField(userOrGroup.LoginName));
                            }
                            else
                            {
                                writer.WriteValue(UpdateField(userOrGroup.LoginName));
                            }

                            writer.WriteEndElement();
                            #endregion

                            #region Type
                        
                            writer.WriteStartElement("Type");
                            // The user-or-group type is written by its enum name.
                            writer.WriteValue(userOrGroup.Type.ToString());                     
                            writer.WriteEndElement();
                            #endregion

                            writer.WriteEndElement();
                        }
                        
                        writer.WriteEndElement();
                        #endregion

                        #region K2SharePointItemCollection
                        // Each entry writes the XmlFieldName of the field's first part, cast to
                        // XmlFieldPart, so the XML names the field rather than holding its value.
                        writer.WriteStartElement("K2SharePointItemCollection");                    
                        foreach (K2SharePointItem k2SharePointItem in item.K2SharePointItemCollection)
                        {
                            writer.WriteStartElement("K2SharePointItem");
                            writer.WriteStartElement("K2Field");
                            writer.WriteValue((k2SharePointItem.K2Field.Parts[0] as XmlFieldPart).XmlFieldName);                                                
                            writer.WriteEndElement();
                            writer.WriteEndElement();
                        }
                        
                        writer.WriteEndElement();
                        #endregion

                        #region K2UserOrGroupCollection
                        // Same shape as the K2SharePointItem collection above: one K2Field element
                        // per entry, holding the first part's XmlFieldName.
                        writer.WriteStartElement("K2UserOrGroupCollection");
                    
                        foreach (K2UserOrGroup k2UserOrGroup in item.K2UserOrGroupCollection)
                        {
                            writer.WriteStartElement("K2UserOrGroup");
                            writer.WriteStartElement("K2Field");
                            writer.WriteValue((k2UserOrGroup.K2Field.Parts[0] as XmlFieldPart).XmlFieldName);
                            writer.WriteEndElement();
                            writer.WriteEndElement();
                        }

                        writer.WriteEndElement();
                        #endregion

                        writer.WriteEndElement();
                        #endregion
                    }
                    else if (Action == ePeopleAndGroupsAction.CREATESHAREPOINTGROUP ||
                                Action == ePeopleAndGroupsAction.DELETESHAREPOINTGROUP)
                    {
                        #region CreateAndDeleteGroupEvent

                        // Layout for creating or deleting a group: only the site URL, the item
                        // type, every group setting and the field-integration details.
                        writer.WriteStartElement("SharePointPeopleAndGroupsItem");
                        
                        #region Url
                        writer.WriteStartElement("Url");

                        writer.WriteStartElement("SharePointSite");
                        writer.WriteValue(item.SharePointSite);
                        writer.WriteEndElement();

                        writer.WriteEndElement();
                        #endregion

                        #region SharePointItemType
                        writer.WriteStartElement("SharePointItemType");
                        writer.WriteValue(item.SharePointItemType.ToString());
                        writer.WriteEndElement();
                        #endregion

                        #region SharePointGroup
                        // Writes a full SharePointGroup element with all of the group's settings.
                        CreateSharePointGroup(item.SharePointGroup, writer);
                        
                        #endregion

                        #region K2FieldIntegration
                        writer.WriteStartElement("K2FieldIntegration");

                        writer.WriteStartElement("Value");
                        writer.WriteValue(item.K2FieldIntegration.Integrate.ToString());
                        writer.WriteEndElement();

                        writer.WriteStartElement("K2Field");
                        writer.WriteValue(item.K2FieldIntegration.Name);
                        writer.WriteEndElement();

                        // When the integration field has parts, the first part decides what is
                        // written. A DataFieldPart gives its name and scope with empty XPath
                        // elements. An XmlFieldPart gives name, scope, XPath and extended XPath. A
                        // first part of any other type writes none of the four elements.
                        if (item.K2FieldIntegration.K2Field.Parts.Count > 0)
                        {
                            if (item.K2FieldIntegration.K2Field.Parts[0] is DataFieldPart)
                            {
                                writer.WriteStartElement("K2FieldName");
                                writer.WriteValue((item.K2FieldIntegration.K2Field.Parts[0] as DataFieldPart).DataFieldName);
                                writer.WriteEndElement();

                                writer.WriteStartElement("K2FieldScope");
                                writer.WriteValue((item.K2FieldIntegration.K2Field.Parts[0] as DataFieldPart).Scope);
                                writer.WriteEndElement();
                              
                                writer.WriteStartElement("K2FieldXPath");                      
                                writer.WriteEndElement();

                                writer.WriteStartElement("K2FieldExtendedXPath");                         
                                writer.WriteEndElement();
                            }
                            else if (item.K2FieldIntegration.K2Field.Parts[0] is XmlFieldPart)
                            {
                                writer.WriteStartElement("K2FieldName");
                                writer.WriteValue((item.K2FieldIntegration.K2Field.Parts[0] as XmlFieldPart).XmlFieldName);
                                writer.WriteEndElement();
                              
                                writer.WriteStartElement("K2FieldScope");
                                writer.WriteValue((item.K2FieldIntegration.K2Field.Parts[0] as XmlFieldPart).Scope);
                                writer.WriteEndElement();
                               
                                writer.WriteStartElement("K2FieldXPath");                            
                                writer.WriteValue((item.K2FieldIntegration.K2Field.Parts[0] as XmlFieldPart).XPath);
                                writer.WriteEndElement();
                             
                                writer.WriteStartElement("K2FieldExtendedXPath");                            
                                writer.WriteValue((item.K2FieldIntegration.K2Field.Parts[0] as XmlFieldPart).ExtendedXPath);
                                writer.WriteEndElement();
                            }
                        }
                        else
                        {
                            // With no parts, all four elements are still written empty.
                            writer.WriteStartElement("K2FieldName");
                            writer.WriteEndElement();

                            writer.WriteStartElement("K2FieldScope");
                            writer.WriteEndElement();

                            writer.WriteStartElement("K2FieldXPath");
                            writer.WriteEndElement();

                            writer.WriteStartElement("K2FieldExtendedXPath");
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                        #endregion
                        
                        writer.WriteEndElement();
                        #endregion
                    }
                    else if (Action == ePeopleAndGroupsAction.MANAGEPERMISSIONS)
                    {
                        #region ManagePermissionsEvent

                        // Layout for managing permissions: URL parts, item type, users and field
                        // collections with their permissions, inheritance flags, then the
                        // item-level permissions.
                        writer.WriteStartElement("SharePointPeopleAndGroupsItem");
                        
                        #region Url
                        writer.WriteStartElement("Url");

                        writer.WriteStartElement("SharePointSite");
                        writer.WriteValue(item.SharePointSite);
                        writer.WriteEndElement();

                        writer.WriteStartElement("SharePointList");
                        writer.WriteValue(new DecoratorPart(item.SharePointList, DecoratorPartOptions.Direct | DecoratorPartOptions.Single));
                        writer.WriteEndElement();

                        writer.WriteStartElement("SharePointFolder");
                        writer.WriteValue(item.SharePointFolder);
                        writer.WriteEndElement();

                        writer.WriteStartElement("SharePointListItem");
                        writer.WriteValue(item.SharePointListItem);
                        writer.WriteEndElement();

                        writer.WriteStartElement("SharePointGroup");
                        writer.WriteValue(item.SharePointGroup.Name);
                        writer.WriteEndElement();

                        writer.WriteEndElement();
                        #endregion

                        #region SharePointItemType
                        writer.WriteStartElement("SharePointItemType");
                        writer.WriteValue(item.SharePointItemType.ToString());
                        writer.WriteEndElement();
                        #endregion

                        // Users and field-based users are written only when the item type is not
                        // SHAREPOINTGROUP; a group item carries only its name in the URL block.
                        if (item.SharePointItemType != SharePointPeopleAndGroupsItem.eSharePointItemType.SHAREPOINTGROUP)
                        {
                            #region UserOrGroupCollection
                            writer.WriteStartElement("UserOrGroupCollection");

                            foreach (UserOrGroup userOrGroup in item.UserOrGroupCollection)
                            {
                                writer.WriteStartElement("UserOrGroup");

                                #region LoginName
                                writer.WriteStartElement("LoginName");

                                if (userOrGroup.Type == UserOrGroup.eUserOrGroupType.K2Role)
                                {
                                    writer.WriteValue(UpdateField(userOrGroup.LoginName));
                                }
                                else
                                {
                                    writer.WriteValue(UpdateField(userOrGroup.LoginName));
                                }
                                
                                writer.WriteEndElement();
                                #endregion

                                #region Type

                                writer.WriteStartElement("Type");
                                writer.WriteValue(userOrGroup.Type.ToString());
                                writer.WriteEndElement();
                                #endregion

                                #region Permission Information
                                // A user's permission collection element is left out when it has
                                // no entries, whereas the item-level collection written below is
                                // always present.
                                if (userOrGroup.SharePointPermissionCollection.Count != 0)
                                {
                                    CreatePermissionCollection(userOrGroup.SharePointPermissionCollection, writer);
                                }
                                #endregion

                                writer.WriteEndElement();
                            }

                            writer.WriteEndElement();
                            #endregion

                            #region K2SharePointItemCollection
                            writer.WriteStartElement("K2SharePointItemCollection");
                            foreach (K2SharePointItem k2SharePointItem in item.K2SharePointItemCollection)
                            {
                                writer.WriteStartElement("K2SharePointItem");
                                writer.WriteStartElement("K2Field");
                                writer.WriteValue((k2SharePointItem.K2Field.Parts[0] as XmlFieldPart).XmlFieldName);
                                writer.WriteEndElement();
                                writer.WriteEndElement();
                            }
                            writer.WriteEndElement();
                            #endregion

                            #region K2UserOrGroupCollection
                            writer.WriteStartElement("K2UserOrGroupCollection");

                            foreach (K2UserOrGroup k2UserOrGroup in item.K2UserOrGroupCollection)
                            {
                                writer.WriteStartElement("K2UserOrGroup");
                                writer.WriteStartElement("K2Field");
                                writer.WriteValue((k2UserOrGroup.K2Field.Parts[0] as XmlFieldPart).XmlFieldName);
                               
                                // The K2Field element is closed before the permissions, so
                                // SharePointPermissionCollection sits beside K2Field inside
                                // K2UserOrGroup.
                                writer.WriteEndElement();

                                #region Permission Information
                                if (k2UserOrGroup.SharePointPermissionCollection.Count != 0)
                                {
                                    CreatePermissionCollection(k2UserOrGroup.SharePointPermissionCollection, writer);
                                }
                                #endregion

                                writer.WriteEndElement();
                            }
                            writer.WriteEndElement();
                            #endregion
                        }

                        #region AssignSiteMemberPermission
                        // The four flags are written in a fixed order: BreakRoleInheritance,
                        // CopyRoleAssignments, RevokeDefinitions, AssignSiteMemberPermission.
                        writer.WriteStartElement("BreakRoleInheritance");
                        writer.WriteValue(item.BreakRoleInheritance.ToString());
                        writer.WriteEndElement();
                        #endregion
                     
                        writer.WriteStartElement("CopyRoleAssignments");
                        writer.WriteValue(item.CopyRoleAssignments.ToString());
                        writer.WriteEndElement();

                        writer.WriteStartElement("RevokeDefinitions");
                        writer.WriteValue(item.RevokeDefinitions.ToString());
                        writer.WriteEndElement();

                        writer.WriteStartElement("AssignSiteMemberPermission");
                        writer.WriteValue(item.AssignSiteMemberPermission.ToString());
                        writer.WriteEndElement();

                        // Item-level permissions are written even when the collection is empty,
                        // giving an empty SharePointPermissionCollection element.
                        CreatePermissionCollection(item.SharePointPermissionCollection, writer);
                       
                        writer.WriteEndElement();
                        #endregion
                    }
                    else if (Action == ePeopleAndGroupsAction.RESETINHERITANCE)
                    {
                        #region Reset Role Inheritance
                        // Layout for resetting inheritance: site, list, folder and list item URL
                        // parts with no group, followed only by the item type.
                        writer.WriteStartElement("SharePointPeopleAndGroupsItem");
                        
                        #region Url

                        writer.WriteStartElement("Url");

                        writer.WriteStartElement("SharePointSite");
                        writer.WriteValue(item.SharePointSite);
                        writer.WriteEndElement();

                        writer.WriteStartElement("SharePointList");
                        writer.WriteValue(new DecoratorPart(item.SharePointList, DecoratorPartOptions.Direct | DecoratorPartOptions.Single));
                        writer.WriteEndElement();

                        writer.WriteStartElement("SharePointFolder");
                        writer.WriteValue(item.SharePointFolder);
                        writer.WriteEndElement();

                        writer.WriteStartElement("SharePointListItem");
                        writer.WriteValue(item.SharePointListItem);
                        writer.WriteEndElement();

                        writer.WriteEndElement();
                        #endregion

                        #region SharePointItemType
                        writer.WriteStartElement("SharePointItemType");
                        writer.WriteValue(item.SharePointItemType.ToString());
                        writer.WriteEndElement();
                        #endregion

                        writer.WriteEndElement();
                        #endregion
                    }
                }

                // Closes ROOT; every start element above has a matching end before this point.
                writer.WriteEndElement();
                // The new field is assigned to the backing field directly, so no MyCode change
                // notification fires, and that same instance is returned.
                _myCode = new K2Field(writer.Parts);
                return _myCode;
            }
            catch (Exception ex)
            {
                // Any failure while writing is rethrown as a plain Exception that carries only the
                // message.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Builds a String DataField with the given name and description. It is visible, not
        /// audited, not loaded on demand and starts with an empty string.
        /// </summary>
        internal DataField CreateStringDataField(string Name, DataTypes Type, string Description, string FullName)
        {
            DataField dataField = new DataField(Name, DataTypes.String);
            dataField.Audit = false;
            dataField.Description = Description;
            dataField.Hidden = false;
            dataField.OnDemand = false;
            dataField.Value = string.Empty;
            return dataField;
        }

        /// <summary>
        /// Same settings as the string version, but the field is Boolean, hidden and starts as
        /// false.
        /// </summary>
        internal DataField CreateBooleanDataField(string Name, DataTypes Type, string Description, string FullName)
        {
            DataField dataField = new DataField(Name, DataTypes.Boolean);
            dataField.Audit = false;
            dataField.Description = Description;
            dataField.Hidden = true;
            dataField.OnDemand = false;
            dataField.Value = false;

            return dataField;
        }
        /// <summary>
        /// Writes one SharePointPermission element per entry, holding the Name and Type text. The
        /// wrapper element is written even when the collection is empty.
        /// </summary>
        private void CreatePermissionCollection(SharePointPermissionCollection sharePointPermissionCollection, XmlPartWriter writer)
        {
            writer.WriteStartElement("SharePointPermissionCollection");

            foreach (SharePointPermission item in sharePointPermissionCollection)
            {
                writer.WriteStartElement("SharePointPermission");

                writer.WriteStartElement("Name");
                writer.WriteValue(item.Name.ToString());
                writer.WriteEndElement();

                writer.WriteStartElement("Type");
                writer.WriteValue(item.Type.ToString());
                writer.WriteEndElement();
                
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes every group setting, using the ToString text for flags and enums and the raw
        /// value for the text settings.
        /// </summary>
        private void CreateSharePointGroup(SharePointGroup sharePointGroup, XmlPartWriter writer)
        {
            writer.WriteStartElement("SharePointGroup");

            writer.WriteStartElement("AllowMembershipRequests");
            writer.WriteValue(sharePointGroup.AllowMembershipRequests.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("AutoAcceptMembershipRequests");
            writer.WriteValue(sharePointGroup.AutoAcceptMembershipRequests.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("Comment");
            writer.WriteValue(sharePointGroup.Comment);
            writer.WriteEndElement();

            writer.WriteStartElement("EditMembership");
            writer.WriteValue(sharePointGroup.EditMembership.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("MembershipRequestEmail");
            writer.WriteValue(sharePointGroup.MembershipRequestEmail);
            writer.WriteEndElement();

            writer.WriteStartElement("Name");
            writer.WriteValue(sharePointGroup.Name);
            writer.WriteEndElement();

            writer.WriteStartElement("Owner");
            writer.WriteValue(sharePointGroup.Owner);
            writer.WriteEndElement();

            writer.WriteStartElement("ViewMembership");
            writer.WriteValue(sharePointGroup.ViewMembership.ToString());
            writer.WriteEndElement();

            writer.WriteStartElement("RemoveUsersAndGroupsInGroup");
            writer.WriteValue(sharePointGroup.RemoveUsersAndGroupsInGroup.ToString());
            writer.WriteEndElement();

            // Always written empty here; no members of the group are written.
            writer.WriteStartElement("UserOrGroupCollection");
            writer.WriteEndElement();

            writer.WriteEndElement();
        }
        #endregion

        /// <summary>
        /// Gets collection of assembly references needed by People and Group event.
        /// </summary>
        protected override string[] References
        {
            get
            {
                // Copies the list into a new array on every read.
                return MyReferences.ToArray();
            }
        }

        /// <summary>
        /// Gets or sets the credentials.
        /// </summary>
        public CredentialCache CredentialCache
        {
            get
            {
                // When no cache was assigned, a new empty cache is returned on each read and is
                // not stored, so changes made to it are lost.
                if (_credentialCache == null)
                {
                    return new CredentialCache();
                }

                return _credentialCache;
            }

            set
            {
                _credentialCache = value;
            }
        }

        private string ConnectionString
        {
            get
            {
                // Returns the host server from the configuration manager;
                // ReadEnvironmentSmartObjectServer uses it both as the manager's connection string
                // and as a test for whether a server is configured.
                return SourceCode.Configuration.ConfigurationManager.HostServer;
            }
        }

        /// <summary>
        /// Reads the environment smartobject server.
        /// </summary>
        public void ReadEnvironmentSmartObjectServer()
        {
            // Reads the default SmartObject server from the current environment settings and
            // copies it into _server. It expects the Server getter to have created _server first.
            EnvironmentSettingsManager manager = null;
            EnvironmentField field = null;

            // Any exception inside this block is caught and ignored, leaving _server with whatever
            // parts it already had.
            try
            {
                manager = new EnvironmentSettingsManager(false);
                manager.ConnectionString = ConnectionString;
                // Settings are first initialized with false; the server is contacted only if that
                // yields no environment templates.
                manager.InitializeSettingsManager(false);

                // Connects, initializes with true and disconnects only when a host server is
                // configured and no templates were found.
                if (!string.IsNullOrEmpty(this.ConnectionString) && manager.EnvironmentTemplates.Count <= 0)
                {
                    manager.ConnectToServer();
                    manager.InitializeSettingsManager(true);
                    manager.Disconnect();
                }

                field = manager.CurrentEnvironment.GetDefaultField(typeof(SourceCode.Workflow.Design.EnvironmentSettings.SmartObjectField));
                // Only a non-empty value replaces the server parts; a null field or an empty value
                // leaves _server unchanged.
                if (field != null && field.Value.Length != 0)
                {
                    // Parts are cleared before the value is added, so the field ends up with
                    // exactly one part holding the server value.
                    _server.Parts.Clear();
                    _server.Parts.Add(field.Value);
                }
            }
            catch
            {
            }
            finally
            {
                // The cleanup only drops the local references.
                if (manager != null)
                {
                    manager = null;
                }

                if (field != null)
                {
                    field = null;
                }
            }
        }
 
        /// <summary>
        /// Makes a deep copy of this instance.
        /// </summary>
        /// <typeparam name="T">The derived type to return, if cast properly.</typeparam>
        /// <returns>A copy of this instance.</returns>
        public override T Clone<T>()
        {
            UserManagementEventItem userManagementEventItem;
            // The base class makes the copy; Action and the items are then set on it here.
            userManagementEventItem = base.Clone<UserManagementEventItem>();

            // Assigned through the Action setter on the copy, so the copy signals the change.
            userManagementEventItem.Action = _action;         

            foreach (SharePointPeopleAndGroupsItem item in _sharePointPeopleAndGroupsItemCollection)
            {
                // Each item is cloned and added to the copy's collection, so the copy does not
                // share item objects with this instance.
                userManagementEventItem.SharePointPeopleAndGroupsItemCollection.Add(item.Clone<SharePointPeopleAndGroupsItem>());
            }
            
            // The "as" cast returns null when T is not compatible with UserManagementEventItem.
            return userManagementEventItem as T;
        }
    }
}
