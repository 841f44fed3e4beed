/*
 * Builds and persists the design-time settings of a workflow event that runs one publishing-page
 * action, and turns those settings into an XML configuration for the build. The item holds one
 * action value and several sub-objects: page, page mapping, page converter and reusable content.
 * Each sub-object is created lazily and assigned through OnNotifyPropertyChanged. CreateEventXml
 * follows the chosen action's branch and writes elements through an XmlPartWriter, using the
 * Insert helpers for shared sections, then stores the result in MyCode.
 * PrepareConfigurationForBuild adds required process fields, calls CreateEventXml and only then
 * copies MyCode and the integration site into the extender configuration. Validate and
 * InsertWorkflowIntegration both check the process's integration wizard definition and the
 * activity's events to decide when a major check-in is tied to moderation.
 */
using System;
using System.Collections.Generic;
using SourceCode.Workflow.Authoring;
using System.Xml;
using System.Net;
using System.Web.Services.Protocols;
using System.IO;
using SourceCode.Framework;
using SourceCode.Framework.Serialization;
using System.ComponentModel;
using SourceCode.Workflow.Design.SmartObjects;
using SourceCode.SmartObjects.Authoring;
using SourceCode.HostClientAPI;

namespace SourceCode.Workflow.Design.SharePoint.Publishing
{
    /// <summary>
    /// Extends EventItem, whose Extender, Event, Guid, serialization hooks and build hooks are used
    /// and overridden below.
    /// </summary>
    public class PublishingServerEventItem : EventItem
    {
        #region enums
        /// <summary>
        /// Picks the branch CreateEventXml writes. CREATEPAGE and UPDATEPAGECONTENT share one
        /// layout, and MOVEPAGE and COPYPAGE share another. CREATEREUSABLECONTENT and
        /// UPDATEREUSABLECONTENT both write only a reusable content section. Each other value has
        /// its own branch. The value also matters inside InsertSharePointReusableContent: only
        /// CREATEREUSABLECONTENT adds the return-ID block.
        /// </summary>
        public enum ePublishingAction
        {
            CREATEPAGE,
            COPYPAGE,
            COPYPAGECONTENT,
            MOVEPAGE,
            REMOVEPAGE,
            UPDATEPAGECONTENT,
            CHECKINPAGE,
            CREATEPAGEFROMCONVERTER,
            CREATEREUSABLECONTENT,
            UPDATEREUSABLECONTENT
        }
        #endregion

        #region Fields
        /// <summary>
        /// Created on the first read of the CredentialCache property. This class never saves, loads
        /// or clones it, and Dispose sets it to null.
        /// </summary>
        CredentialCache _credentialCache = null;
        /// <summary>
        /// Plain text holders behind ErrorMessage and ExceptionMessage. Nothing in this class
        /// assigns them.
        /// </summary>
        string _errorMessage = null;
        string _exceptionMessage = null;
        /// <summary>
        /// Assembly references returned by the References override. The constructor fills the list
        /// once and Dispose sets it to null, so References cannot be read after disposal.
        /// </summary>
        private List<string> MyReferences;

        /// <summary>
        /// Created by the constructor and again by its getter whenever it is null, and disposed in
        /// Dispose. OnSave and OnLoad do not persist it.
        /// </summary>
        private K2Field _publishingCFg;
        /// <summary>
        /// Holds the generated event XML as a K2Field. CreateEventXml replaces it on every call,
        /// OnSave writes it only when K2Field.IsNullOrEmpty is false, and
        /// PrepareConfigurationForBuild hands it to the extender.
        /// </summary>
        private K2Field _myCode;

        /// <summary>
        /// Set to CREATEPAGE by the constructor. OnLoad writes this field directly, so loading a
        /// saved action raises no change notification.
        /// </summary>
        private ePublishingAction _publishingAction;
        /// <summary>
        /// This field and the three below it hold owned sub-objects. Their getters recreate them
        /// when null, Dispose disposes them, Clone replaces them on the copy, and OnSave writes
        /// each one only when it is not null.
        /// </summary>
        private PublishingPageConverter _publishingPageConverter;
        private PublishingPage _publishingPage;
        private PublishingPageBase _publishingPageMapping;
        private SharePointReusableContent _sharePointReusableContent;
        #endregion

        #region Constructors
        /// <summary>
        /// Every sub-object is constructed with this item as its argument. The action defaults to
        /// CREATEPAGE, and the reference list is filled for the build.
        /// </summary>
        public PublishingServerEventItem()
        {
            // The extender is assigned first. PrepareCodeFiles and PrepareConfigurationForBuild
            // later read its Process, CodeFiles and Configuration.
            base.Extender = new WindowsWorkflowExtender();
            PublishingCFg = new K2Field(this);
            MyCode = new K2Field(this);
            // Assigned to the field rather than the property, so construction raises no
            // notification for the action.
            _publishingAction = ePublishingAction.CREATEPAGE;
            PublishingPageConverter = new PublishingPageConverter(this);
            PublishingPage = new PublishingPage(this);
            PublishingPageMapping = new PublishingPageBase(this);
            SharePointReusableContent = new SharePointReusableContent(this);

            this.MyReferences = new List<string>();

            // The web services client assembly is located by combining the configuration folder
            // with its file name at construction time. System.Web.Services.dll, on the next line,
            // is given by name only.
            this.MyReferences.Add(Path.Combine(SourceCode.Configuration.ConfigurationManager.ConfigurationFolder, "SourceCode.SharePoint.WebServices.Client.dll"));
            this.MyReferences.Add("System.Web.Services.dll");
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// If the field is null, the getter builds a new K2Field through the setter, so the
        /// replacement goes through the same change notification as any assignment. It then returns
        /// the field. The sub-object properties below use the same pattern.
        /// </summary>
        public K2Field PublishingCFg
        {
            get 
            {
                if (_publishingCFg == null)
                    PublishingCFg = new K2Field(this);

                return _publishingCFg;
            }
            set
            {
                // The getter depends on this call assigning the field through the ref parameter.
                // Otherwise the return right after the lazy creation would still see null.
                OnNotifyPropertyChanged("PublishingCFg", ref _publishingCFg, value); 
            }
        }
        /// <summary>
        /// Same lazy pattern as PublishingCFg. CreateEventXml replaces the value, so reading MyCode
        /// before that call gives an empty field, or whatever OnLoad restored.
        /// </summary>
        public K2Field MyCode
        {
            get
            {
                if (_myCode == null)
                    MyCode = new K2Field(this);

                return _myCode;
            }
            set
            {
                OnNotifyPropertyChanged("MyCode", ref _myCode, value); 
            }
        }
        /// <summary>
        /// Computed on every read and never cached. It returns the SiteURL of the first integration
        /// wizard definition, or an empty K2Field when the process has none. Validate uses an empty
        /// result to skip all its checks.
        /// </summary>
        public K2Field WorkflowIntegrationSite
        {
            get 
            {
                return GetWorkflowIntegrationSite();
            }
        }
        #endregion

        #region Public

        /// <summary>
        /// Chooses the CreateEventXml branch. It also feeds the moderation checks in
        /// InsertWorkflowIntegration, Validate and GetSharePointEventModerationEnabled, which look
        /// only at CHECKINPAGE with a Major check-in.
        /// </summary>
        public ePublishingAction PublishingAction
        {
            get { return _publishingAction; }
            set { OnNotifyPropertyChanged("PublishingAction", ref _publishingAction, value); }
        }

        /// <summary>
        /// Source used only by the CREATEPAGEFROMCONVERTER branch: converter id, display name,
        /// server location, list item and file name.
        /// </summary>
        public PublishingPageConverter PublishingPageConverter 
        { 
            get 
            {
                if (_publishingPageConverter == null)
                    PublishingPageConverter = new PublishingPageConverter(this);

                return _publishingPageConverter; 
            }
            set { OnNotifyPropertyChanged("PublishingPageConverter", ref _publishingPageConverter, value); } 
        }

        /// <summary>
        /// The main page description. Every page branch reads its server location and file name,
        /// and only some branches read its fields, web parts, schedule or check-in settings.
        /// </summary>
        public PublishingPage PublishingPage 
        { 
            get
            {
                if (_publishingPage == null)
                    PublishingPage = new PublishingPage(this);

                return _publishingPage; 
            }
            set { OnNotifyPropertyChanged("PublishingPage", ref _publishingPage, value); } 
        }

        /// <summary>
        /// A second page location, written only in the MOVEPAGE and COPYPAGE branches under a
        /// PublishingPageMapping element together with its own check-in settings.
        /// </summary>
        public PublishingPageBase PublishingPageMapping 
        {
            get
            {
                if (_publishingPageMapping == null)
                    PublishingPageMapping = new PublishingPageBase(this);

                return _publishingPageMapping;
            }
            set { OnNotifyPropertyChanged("PublishingPageMapping", ref _publishingPageMapping, value); } 
        }

        /// <summary>
        /// Used directly only by the two reusable content actions. Page fields carry their own
        /// SharePointReusableContent instances instead.
        /// </summary>
        public SharePointReusableContent SharePointReusableContent
        {
            get
            {
                if (_sharePointReusableContent == null)
                    SharePointReusableContent = new SharePointReusableContent(this);

                return _sharePointReusableContent;
            }
            set { OnNotifyPropertyChanged("SharePointReusableContent", ref _sharePointReusableContent, value); }
        }

        /// <summary>
        /// Lazily created like the sub-objects, but the setter assigns the field without change
        /// notification.
        /// </summary>
        public CredentialCache CredentialCache
        {
            get
            {
                if (_credentialCache == null)
                    _credentialCache = new CredentialCache();

                return _credentialCache;
            }
            set { _credentialCache = value; }
        }
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { _errorMessage = value; }
        }

        public string ExceptionMessage
        {
            get { return _exceptionMessage; }
            set { _exceptionMessage = value; }
        }
        /// <summary>
        /// The XML is built in memory through XmlPartWriter and ends up in a new K2Field stored in
        /// _myCode, which also makes it the value of MyCode. The method returns that field's
        /// design-time value. Any failure is re-thrown as a plain Exception carrying only the
        /// original message.
        /// </summary>
        public string CreateEventXml()
        {
            try
            {
                // The field is assigned directly, so no change notification fires while the XML is
                // being generated.
                _myCode = null;
                _myCode = new K2Field(this);

                // Writer.Parts becomes the stored K2Field at the end. Everything passed to
                // WriteValue lands in that field, including K2Field values and DecoratorPart
                // wrappers.
                XmlPartWriter Writer = new XmlPartWriter();

                // Each WriteStartElement is matched by a WriteEndElement. The braces only mirror
                // the nesting, so a new element must be closed before its siblings are written.
                Writer.WriteStartElement("ROOT");
                {
                    // Every branch begins with the action name. The element that follows,
                    // PublishingPage, PublishingPageConverter or SharePointReusableContent,
                    // depends on the action.
                    Writer.WriteStartElement("PublishingAction");
                    Writer.WriteValue(PublishingAction.ToString());
                    Writer.WriteEndElement();

                    // Full page layout. In order, it writes the integration flag, server location,
                    // file name, title, description, a fixed OverWrite, the page layout, schedule,
                    // workflow integration, selected fields, content mappings, web part zones and
                    // loose web parts.
                    if (PublishingAction == ePublishingAction.CREATEPAGE || PublishingAction == ePublishingAction.UPDATEPAGECONTENT)
                    {
                        #region CREATEPAGE

                        Writer.WriteStartElement("PublishingPage");
                        {
                            Writer.WriteStartElement("K2FieldIntegration");
                            {
                                Writer.WriteStartElement("Value");
                                // The Integrate flag is written as text, followed by the
                                // integration name. The MOVEPAGE, COPYPAGE, REMOVEPAGE and
                                // CHECKINPAGE branches repeat this same block.
                                Writer.WriteValue(PublishingPage.K2FieldIntegration.Integrate.ToString());
                                Writer.WriteEndElement();
                                Writer.WriteStartElement("K2Field");
                                Writer.WriteValue(this.PublishingPage.K2FieldIntegration.Name);
                                Writer.WriteEndElement();
                            }
                            Writer.WriteEndElement();

                            Writer.WriteStartElement("PublishingServer");
                            {
                                Writer.WriteStartElement("SharePointSite");
                                Writer.WriteValue(PublishingPage.PublishingServer.SharePointSite);
                                Writer.WriteEndElement();
                                Writer.WriteStartElement("SharePointList");
                                // The list is wrapped in a DecoratorPart with the Name and ID
                                // options combined. Every SharePointList and the reusable content
                                // type in this class are written the same way.
                                Writer.WriteValue(new DecoratorPart(PublishingPage.PublishingServer.SharePointList, DecoratorPartOptions.Name | DecoratorPartOptions.ID));
                                Writer.WriteEndElement();
                                Writer.WriteStartElement("SharePointFolder");
                                Writer.WriteValue(PublishingPage.PublishingServer.SharePointFolder);
                                Writer.WriteEndElement();
                            }
                            Writer.WriteEndElement();

                            // The element is named FileName, but its value comes from the page's
                            // SharePointPage property. The other page branches do the same.
                            Writer.WriteStartElement("FileName"); //SharePointPage
                            Writer.WriteValue(PublishingPage.SharePointPage);
                            Writer.WriteEndElement();

                            Writer.WriteStartElement("Title");
                            Writer.WriteValue(PublishingPage.Title);
                            Writer.WriteEndElement();
                            Writer.WriteStartElement("Description");
                            Writer.WriteValue(PublishingPage.Description);
                            Writer.WriteEndElement();
                            Writer.WriteStartElement("OverWrite");
                            // Always "False" in this branch. No setting on the item controls it.
                            Writer.WriteValue("False");
                            Writer.WriteEndElement();
                            Writer.WriteStartElement("PageLayout");
                            // The value comes from the nested PageLayout object's PageLayout
                            // property, not from the PageLayout object itself.
                            Writer.WriteValue(PublishingPage.PageLayout.PageLayout);
                            Writer.WriteEndElement();

                            // The schedule comes before the workflow integration block, and both
                            // sit inside PublishingPage ahead of the field list. CHECKINPAGE
                            // writes them in the same order.
                            InsertPublishingSchedule(Writer);

                            InsertWorkflowIntegration(Writer);

                            Writer.WriteStartElement("PublishingPageFields");
                            // Only fields that carry data are written. A field with nothing
                            // assigned, no mapping and no reuse flag produces no element, so the
                            // fields element can end up empty.
                            foreach (PublishingPageField PublishingPageField in PublishingPage.PublishingPageFields)
                            {
                                if (PublishingPageField.IsValueType == true)
                                {
                                    // A value-type field is included when its K2Field has any
                                    // parts, or when the page mappings report its name, or when
                                    // ReuseInSharePoint is set. Any one of the three is enough.
                                    if (PublishingPageField.K2Field.Parts.Count > 0 || PublishingPage.Mappings.Contains(PublishingPageField.Name) || PublishingPageField.ReuseInSharePoint == true)
                                    {
                                        Writer.WriteStartElement("PublishingPageField");
                                        Writer.WriteStartElement("Name");
                                        Writer.WriteValue(PublishingPageField.Name);
                                        Writer.WriteEndElement();
                                        Writer.WriteStartElement("IsValueType");
                                        Writer.WriteValue(PublishingPageField.IsValueType.ToString());
                                        Writer.WriteEndElement();
                                        Writer.WriteStartElement("Value");
                                        Writer.WriteValue(PublishingPageField.K2Field);
                                        Writer.WriteEndElement();
                                        Writer.WriteStartElement("ReuseInSharePoint");
                                        Writer.WriteValue(PublishingPageField.ReuseInSharePoint.ToString());
                                        Writer.WriteEndElement();

                                        // Each included field writes its own reusable content
                                        // section. Under CREATEPAGE or UPDATEPAGECONTENT that
                                        // section never contains the return-ID block, because the
                                        // helper checks this item's action.
                                        InsertSharePointReusableContent(Writer, PublishingPageField.SharePointReusableContent);

                                        foreach (PublishingPageFieldProperty PublishingPageFieldProperty in PublishingPageField.PublishingPageFieldProperties)
                                        {
                                            Writer.WriteStartElement("PublishingPageFieldProperty");
                                            Writer.WriteStartElement("Name");
                                            Writer.WriteValue(PublishingPageFieldProperty.Name);
                                            Writer.WriteEndElement();
                                            Writer.WriteStartElement("Value");

                                            // URL properties whose design-time value does not
                                            // start with http (case ignored) are prefixed with the
                                            // property's SharePointSite. The site and the value
                                            // are then written one after the other inside the same
                                            // Value element.
                                            if (PublishingPageFieldProperty.IsUrl)
                                            {
                                                if (PublishingPageFieldProperty.K2Field.DesignTimeValue.ToUpper().StartsWith("HTTP") == false)
                                                {
                                                    string URL = PublishingPageFieldProperty.SharePointSite;

                                                    // The branches below make the join contain exactly
                                                    // one slash. With site "root" and value "pages/a", a
                                                    // slash is added, giving "root/" then "pages/a".
                                                    // With "root/" and "/pages/a", the trailing slash is
                                                    // removed. With "root" and "/pages/a", the site is
                                                    // left as it is.
                                                    if (URL.EndsWith("/") == false && PublishingPageFieldProperty.K2Field.DesignTimeValue.StartsWith("/") == false)
                                                        URL = URL + "/";
                                                    else if (URL.EndsWith("/") == true && PublishingPageFieldProperty.K2Field.DesignTimeValue.StartsWith("/") == true)
                                                    {
                                                        URL = URL.Remove(URL.Length - 1);
                                                    }
                                                    else if (URL.EndsWith("/") == false && PublishingPageFieldProperty.K2Field.DesignTimeValue.StartsWith("/") == true)
                                                    {
                                                        //Nothing to do
                                                    }

                                                    Writer.WriteValue(URL);
                                                }

                                                // Written after any prefix, so an absolute http
                                                // value is written alone, while a relative value
                                                // follows the site written just above.
                                                Writer.WriteValue(PublishingPageFieldProperty.K2Field);
                                            }
                                            else
                                            {
                                                Writer.WriteValue(PublishingPageFieldProperty.K2Field);
                                            }
                                            Writer.WriteEndElement();
                                            Writer.WriteEndElement();
                                        }

                                        Writer.WriteEndElement();
                                    }
                                }
                                else if (PublishingPageField.IsValueType == false)
                                {
                                    // A non-value field is included when any of its properties has
                                    // parts, or when the mappings report the field name. The
                                    // mapping test runs only inside the property loop, so a field
                                    // with no properties is never included even if it is mapped.
                                    bool Add = false;
                                    foreach (PublishingPageFieldProperty PublishingPageFieldProperty in PublishingPageField.PublishingPageFieldProperties)
                                    {
                                        if (PublishingPageFieldProperty.K2Field.Parts.Count > 0)
                                        {
                                            Add = true;
                                            break;
                                        }
                                        else if (PublishingPage.Mappings.Contains(PublishingPageField.Name))
                                        {
                                            Add = true;
                                            break;
                                        }
                                    }
                                    // Once included, the field is written in the same shape as a
                                    // value-type field, including the URL prefix rule for its
                                    // properties.
                                    if (Add == true)
                                    {
                                        Writer.WriteStartElement("PublishingPageField");
                                        Writer.WriteStartElement("Name");
                                        Writer.WriteValue(PublishingPageField.Name);
                                        Writer.WriteEndElement();
                                        Writer.WriteStartElement("IsValueType");
                                        Writer.WriteValue(PublishingPageField.IsValueType.ToString());
                                        Writer.WriteEndElement();
                                        Writer.WriteStartElement("Value");
                                        Writer.WriteValue(PublishingPageField.K2Field);
                                        Writer.WriteEndElement();
                                        Writer.WriteStartElement("ReuseInSharePoint");
                                        Writer.WriteValue(PublishingPageField.ReuseInSharePoint.ToString());
                                        Writer.WriteEndElement();

                                        InsertSharePointReusableContent(Writer, PublishingPageField.SharePointReusableContent);

                                        foreach (PublishingPageFieldProperty PublishingPageFieldProperty in PublishingPageField.PublishingPageFieldProperties)
                                        {
                                            Writer.WriteStartElement("PublishingPageFieldProperty");
                                            Writer.WriteStartElement("Name");
                                            Writer.WriteValue(PublishingPageFieldProperty.Name);
                                            Writer.WriteEndElement();
                                            Writer.WriteStartElement("Value");

                                            if (PublishingPageFieldProperty.IsUrl)
                                            {
                                                if (PublishingPageFieldProperty.K2Field.DesignTimeValue.ToUpper().StartsWith("HTTP") == false)
                                                {
                                                    string URL = PublishingPageFieldProperty.SharePointSite;

                                                    // Same slash-joining rule as the value-type branch.
                                                    // For example, site "root/" and value "x" produce
                                                    // "root/" then "x".
                                                    if (URL.EndsWith("/") == false && PublishingPageFieldProperty.K2Field.DesignTimeValue.StartsWith("/") == false)
                                                        URL = URL + "/";
                                                    else if (URL.EndsWith("/") == true && PublishingPageFieldProperty.K2Field.DesignTimeValue.StartsWith("/") == true)
                                                    {
                                                        URL = URL.Remove(URL.Length - 1);
                                                    }
                                                    else if (URL.EndsWith("/") == false && PublishingPageFieldProperty.K2Field.DesignTimeValue.StartsWith("/") == true)
                                                    {
                                                        //Nothing to do
                                                    }

                                                    Writer.WriteValue(URL);
                                                }
                                                Writer.WriteValue(PublishingPageFieldProperty.K2Field);
                                            }
                                            else
                                            {
                                                Writer.WriteValue(PublishingPageFieldProperty.K2Field);
                                            }
                                            Writer.WriteEndElement();
                                            Writer.WriteEndElement();
                                        }

                                        Writer.WriteEndElement();
                                    }
                                }
                            }
                            Writer.WriteEndElement();       // End PublishingPageFields

                            // Content mappings are written after the field list. COPYPAGECONTENT
                            // uses the same helper to write its mappings.
                            InsertPublishingPageFieldMappingCollection(Writer, PublishingPage.Mappings);

                            // Web parts inside zones are written through
                            // InsertPublishingPageWebPartZoneCollection. The loop below writes the
                            // page's own web part list using the same web part helper.
                            InsertPublishingPageWebPartZoneCollection(Writer, PublishingPage.PublishingPageWebPartZones);

                            Writer.WriteStartElement("PublishingPageWebParts");
                            foreach (PublishingPageWebPart PublishingPageWebPart in PublishingPage.PublishingPageWebParts)
                            {
                                InsertPublishingPageWebPart(Writer, PublishingPageWebPart);
                            }
                            Writer.WriteEndElement();
                        }
                        Writer.WriteEndElement();

                        #endregion
                    }
                    else if (PublishingAction == ePublishingAction.MOVEPAGE || PublishingAction == ePublishingAction.COPYPAGE)
                    {
                        #region MOVEPAGE
                        // Move and copy write the page's integration flag, server location and
                        // file name. They then write the PublishingPageMapping block, which
                        // carries the mapping object's location, file name and check-in options.
                        Writer.WriteStartElement("PublishingPage");
                        {
                            Writer.WriteStartElement("K2FieldIntegration");
                            {
                                Writer.WriteStartElement("Value");
                                Writer.WriteValue(PublishingPage.K2FieldIntegration.Integrate.ToString());
                                Writer.WriteEndElement();
                                Writer.WriteStartElement("K2Field");
                                Writer.WriteValue(this.PublishingPage.K2FieldIntegration.Name);
                                Writer.WriteEndElement();
                            }
                            Writer.WriteEndElement();
                            Writer.WriteStartElement("PublishingServer");
                            {
                                Writer.WriteStartElement("SharePointSite");
                                Writer.WriteValue(PublishingPage.PublishingServer.SharePointSite);
                                Writer.WriteEndElement();
                                Writer.WriteStartElement("SharePointList");
                                Writer.WriteValue(new DecoratorPart(PublishingPage.PublishingServer.SharePointList, DecoratorPartOptions.Name | DecoratorPartOptions.ID));
                                Writer.WriteEndElement();
                                Writer.WriteStartElement("SharePointFolder");
                                Writer.WriteValue(PublishingPage.PublishingServer.SharePointFolder);
                                Writer.WriteEndElement();
                            }
                            Writer.WriteEndElement();
                            Writer.WriteStartElement("FileName");
                            Writer.WriteValue(PublishingPage.SharePointPage);
                            Writer.WriteEndElement();
                            // The check-in options here come from PublishingPageMapping.CheckIn,
                            // not from PublishingPage.CheckIn, and EnableModeration is not
                            // written.
                            Writer.WriteStartElement("PublishingPageMapping");
                            {
                                Writer.WriteStartElement("PublishingServer");
                                {
                                    Writer.WriteStartElement("SharePointSite");
                                    Writer.WriteValue(PublishingPageMapping.PublishingServer.SharePointSite);
                                    Writer.WriteEndElement();
                                    Writer.WriteStartElement("SharePointList");
                                    Writer.WriteValue(new DecoratorPart(PublishingPageMapping.PublishingServer.SharePointList, DecoratorPartOptions.Name | DecoratorPartOptions.ID));
                                    Writer.WriteEndElement();
                                    Writer.WriteStartElement("SharePointFolder");
                                    Writer.WriteValue(PublishingPageMapping.PublishingServer.SharePointFolder);
                                    Writer.WriteEndElement();
                                }
                                Writer.WriteEndElement();
                                Writer.WriteStartElement("FileName");
                                Writer.WriteValue(PublishingPageMapping.SharePointPage);
                                Writer.WriteEndElement();
                                Writer.WriteStartElement("CheckInType");
                                Writer.WriteValue(PublishingPageMapping.CheckIn.CheckInType.ToString());
                                Writer.WriteEndElement();
                                Writer.WriteStartElement("Comment");
                                Writer.WriteValue(PublishingPageMapping.CheckIn.Comment);
                                Writer.WriteEndElement();
                                Writer.WriteStartElement("KeepCheckOutStatus");
                                Writer.WriteValue(PublishingPageMapping.CheckIn.KeepCheckOutStatus.ToString());
                                Writer.WriteEndElement();
                            }
                            Writer.WriteEndElement();
                        }
                        Writer.WriteEndElement();
                        #endregion
                    }
                    else if (PublishingAction == ePublishingAction.REMOVEPAGE)
                    {
                        #region REMOVEPAGE
                        // Remove writes only the integration flag, server location and file name.
                        Writer.WriteStartElement("PublishingPage");
                        {
                            Writer.WriteStartElement("K2FieldIntegration");
                            {
                                Writer.WriteStartElement("Value");
                                Writer.WriteValue(PublishingPage.K2FieldIntegration.Integrate.ToString());
                                Writer.WriteEndElement();
                                Writer.WriteStartElement("K2Field");
                                Writer.WriteValue(this.PublishingPage.K2FieldIntegration.Name);
                                Writer.WriteEndElement();
                            }
                            Writer.WriteEndElement();
                            Writer.WriteStartElement("PublishingServer");
                            {
                                Writer.WriteStartElement("SharePointSite");
                                Writer.WriteValue(PublishingPage.PublishingServer.SharePointSite);
                                Writer.WriteEndElement();
                                Writer.WriteStartElement("SharePointList");
                                Writer.WriteValue(new DecoratorPart(PublishingPage.PublishingServer.SharePointList, DecoratorPartOptions.Name | DecoratorPartOptions.ID));
                                Writer.WriteEndElement();
                                Writer.WriteStartElement("SharePointFolder");
                                Writer.WriteValue(PublishingPage.PublishingServer.SharePointFolder);
                                Writer.WriteEndElement();
                            }
                            Writer.WriteEndElement();
                            Writer.WriteStartElement("FileName");
                            Writer.WriteValue(PublishingPage.SharePointPage);
                            Writer.WriteEndElement();
                        }
                        Writer.WriteEndElement();
                        #endregion
                    }
                    else if (PublishingAction == ePublishingAction.COPYPAGECONTENT)
                    {
                        #region COPYPAGECONTENT
                        // Copy content has no integration flag. It writes the server location and
                        // file name, then the content mappings inside the same PublishingPage
                        // element.
                        Writer.WriteStartElement("PublishingPage");
                        {
                            Writer.WriteStartElement("PublishingServer");
                            {
                                Writer.WriteStartElement("SharePointSite");
                                Writer.WriteValue(PublishingPage.PublishingServer.SharePointSite);
                                Writer.WriteEndElement();
                                Writer.WriteStartElement("SharePointList");
                                Writer.WriteValue(new DecoratorPart(PublishingPage.PublishingServer.SharePointList, DecoratorPartOptions.Name | DecoratorPartOptions.ID));
                                Writer.WriteEndElement();
                                Writer.WriteStartElement("SharePointFolder");
                                Writer.WriteValue(PublishingPage.PublishingServer.SharePointFolder);
                                Writer.WriteEndElement();
                            }
                            Writer.WriteEndElement();
                            Writer.WriteStartElement("FileName");
                            Writer.WriteValue(PublishingPage.SharePointPage);
                            Writer.WriteEndElement();

                            InsertPublishingPageFieldMappingCollection(Writer, PublishingPage.Mappings);
                        }

                        Writer.WriteEndElement();
                        #endregion
                    }
                    else if (PublishingAction == ePublishingAction.CHECKINPAGE)
                    {
                        #region CHECKINPAGE
                        // Check-in writes the integration flag, location and file name, then all
                        // four check-in options from PublishingPage.CheckIn. It ends with the
                        // schedule and workflow integration blocks, the same helpers CREATEPAGE
                        // uses.
                        Writer.WriteStartElement("PublishingPage");
                        {
                            Writer.WriteStartElement("K2FieldIntegration");
                            {
                                Writer.WriteStartElement("Value");
                                Writer.WriteValue(PublishingPage.K2FieldIntegration.Integrate.ToString());
                                Writer.WriteEndElement();
                                Writer.WriteStartElement("K2Field");
                                Writer.WriteValue(this.PublishingPage.K2FieldIntegration.Name);
                                Writer.WriteEndElement();
                            }
                            Writer.WriteEndElement();

                            Writer.WriteStartElement("PublishingServer");
                            {
                                Writer.WriteStartElement("SharePointSite");
                                Writer.WriteValue(PublishingPage.PublishingServer.SharePointSite);
                                Writer.WriteEndElement();
                                Writer.WriteStartElement("SharePointList");
                                Writer.WriteValue(new DecoratorPart(PublishingPage.PublishingServer.SharePointList, DecoratorPartOptions.Name | DecoratorPartOptions.ID));
                                Writer.WriteEndElement();
                                Writer.WriteStartElement("SharePointFolder");
                                Writer.WriteValue(PublishingPage.PublishingServer.SharePointFolder);
                                Writer.WriteEndElement();
                            }
                            Writer.WriteEndElement();

                            Writer.WriteStartElement("FileName");
                            Writer.WriteValue(PublishingPage.SharePointPage);
                            Writer.WriteEndElement();
                            Writer.WriteStartElement("CheckInType");
                            Writer.WriteValue(PublishingPage.CheckIn.CheckInType.ToString());
                            Writer.WriteEndElement();
                            Writer.WriteStartElement("Comment");
                            Writer.WriteValue(PublishingPage.CheckIn.Comment);
                            Writer.WriteEndElement();
                            Writer.WriteStartElement("KeepCheckOutStatus");
                            Writer.WriteValue(PublishingPage.CheckIn.KeepCheckOutStatus.ToString());
                            Writer.WriteEndElement();
                            // Written only in this branch. The moderation decision in
                            // InsertWorkflowIntegration does not read EnableModeration.
                            Writer.WriteStartElement("EnableModeration");
                            Writer.WriteValue(PublishingPage.CheckIn.EnableModeration.ToString());
                            Writer.WriteEndElement();

                            InsertPublishingSchedule(Writer);
                            // For this action, IsEnabled can be "True" when the check-in type is
                            // Major and the site and moderation conditions also hold.
                            InsertWorkflowIntegration(Writer);
                        }
                        Writer.WriteEndElement();
                        #endregion
                    }
                    else if (PublishingAction == ePublishingAction.CREATEPAGEFROMCONVERTER)
                    {
                        #region CREATEPAGEFROMCONVERTER
                        // Converter creation writes a PublishingPageConverter root instead of
                        // PublishingPage. ConverterId is written as text, followed by the display
                        // name, location, list item and file name.
                        Writer.WriteStartElement("PublishingPageConverter");
                        {
                            Writer.WriteStartElement("ConverterId");
                            Writer.WriteValue(PublishingPageConverter.ConverterId.ToString());
                            Writer.WriteEndElement();
                            Writer.WriteStartElement("Name");
                            Writer.WriteValue(PublishingPageConverter.DisplayName);
                            Writer.WriteEndElement();
                            Writer.WriteStartElement("PublishingServer");
                            {
                                Writer.WriteStartElement("SharePointSite");
                                Writer.WriteValue(PublishingPageConverter.PublishingServer.SharePointSite);
                                Writer.WriteEndElement();
                                Writer.WriteStartElement("SharePointList");
                                Writer.WriteValue(new DecoratorPart(PublishingPageConverter.PublishingServer.SharePointList, DecoratorPartOptions.Name | DecoratorPartOptions.ID));
                                Writer.WriteEndElement();
                                Writer.WriteStartElement("SharePointFolder");
                                Writer.WriteValue(PublishingPageConverter.PublishingServer.SharePointFolder);
                                Writer.WriteEndElement();
                                // Only the converter's PublishingServer block contains a
                                // SharePointListItem element.
                                Writer.WriteStartElement("SharePointListItem");
                                Writer.WriteValue(PublishingPageConverter.SharePointListItem);
                                Writer.WriteEndElement();
                            }
                            Writer.WriteEndElement();

                            Writer.WriteStartElement("FileName");
                            Writer.WriteValue(PublishingPageConverter.FileName);
                            Writer.WriteEndElement();
                        }
                        Writer.WriteEndElement();
                        #endregion
                    }
                    else if (PublishingAction == ePublishingAction.CREATEREUSABLECONTENT || PublishingAction == ePublishingAction.UPDATEREUSABLECONTENT)
                    {
                        #region CREATEREUSABLECONTENT || UPDATEREUSABLECONTENT

                        // The item's own reusable content section. The return-ID block appears
                        // when the action is CREATEREUSABLECONTENT, not when it is
                        // UPDATEREUSABLECONTENT.
                        InsertSharePointReusableContent(Writer, SharePointReusableContent);

                        #endregion
                    }
                    // Closes ROOT. It must run before Writer.Parts is read, so that the parts form
                    // a complete document.
                    Writer.WriteEndElement();

                    // Replaces the placeholder created at the start with a field built from the
                    // writer's parts. MyCode returns this field from now on.
                    _myCode = new K2Field(Writer.Parts);

                    return _myCode.DesignTimeValue;
                }
            }
            catch(Exception ex)
            {
                // Callers receive a plain Exception whatever the original type was.
                // PrepareConfigurationForBuild wraps it again in the same way.
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// Always creates a String data field, regardless of the type argument. It is visible, not
        /// audited, not on demand, and starts with an empty string value.
        /// PrepareConfigurationForBuild uses it for PublishingPageGuid.
        /// </summary>
        internal DataField CreateStringDataField(string Name, DataTypes Type, string Description, string FullName)
        {
            DataField tempDF = new DataField(Name, DataTypes.String)
            {
                Audit = false,
                Description = Description,
                Hidden = false,
                OnDemand = false,
                Value = string.Empty
            };

            return (tempDF);
        }
        /// <summary>
        /// Always creates a Boolean data field, hidden, not audited, not on demand, with the value
        /// false. Only the name and description vary with the arguments.
        /// </summary>
        internal DataField CreateBooleanDataField(string Name, DataTypes Type, string Description, string FullName)
        {
            DataField tempDF = new DataField(Name, DataTypes.Boolean)
            {
                Audit = false,
                Description = Description,
                Hidden = true,
                OnDemand = false,
                Value = false
            };

            return (tempDF);
        }

        #region InsertSharePointReusableContent
        /// <summary>
        /// Writes one reusable content section: location, content type, AutoUpdate, an optional
        /// return-ID block, then ItemID, Title, Category, Comment and Content. It is called for
        /// each included page field and for the reusable content actions.
        /// </summary>
        private void InsertSharePointReusableContent(XmlPartWriter writer, SharePointReusableContent SharePointReusableContent)
        {
            writer.WriteStartElement("SharePointReusableContent");
            {
                writer.WriteStartElement("SharePointSite");
                writer.WriteValue(SharePointReusableContent.PublishingServer.SharePointSite);
                writer.WriteEndElement();
                writer.WriteStartElement("SharePointList");
                writer.WriteValue(new DecoratorPart(SharePointReusableContent.PublishingServer.SharePointList, DecoratorPartOptions.Name | DecoratorPartOptions.ID));
                writer.WriteEndElement();
                writer.WriteStartElement("SharePointFolder");
                writer.WriteValue(SharePointReusableContent.PublishingServer.SharePointFolder);
                writer.WriteEndElement();
                writer.WriteStartElement("SharePointContentType");
                writer.WriteValue(new DecoratorPart(SharePointReusableContent.SharePointContentType, DecoratorPartOptions.Name | DecoratorPartOptions.ID));
                writer.WriteEndElement();
                writer.WriteStartElement("AutoUpdate");
                writer.WriteValue(SharePointReusableContent.AutoUpdate.ToString());
                writer.WriteEndElement();

                // Tests this item's action, not anything on the argument. So the return-ID block
                // appears only when the whole event is CREATEREUSABLECONTENT.
                if (PublishingAction == ePublishingAction.CREATEREUSABLECONTENT)
                {
                    writer.WriteStartElement("K2Field");

                    // If ItemID has parts, its first part is read as a DataFieldPart. MustReturnID
                    // becomes "True" and that part's text and scope name the target field. With no
                    // parts, MustReturnID is "False" and the name and scope elements are written
                    // empty, so the element shape stays the same.
                    if (SharePointReusableContent.ItemID.Parts.Count > 0)
                    {
                        writer.WriteStartElement("MustReturnID");
                        writer.WriteValue("True");
                        writer.WriteEndElement();
                        writer.WriteStartElement("K2FieldName");
                        writer.WriteValue((SharePointReusableContent.ItemID.Parts[0] as DataFieldPart).Text);
                        writer.WriteEndElement();
                        writer.WriteStartElement("K2FieldScope");
                        writer.WriteValue((SharePointReusableContent.ItemID.Parts[0] as DataFieldPart).Scope);
                        writer.WriteEndElement();
                    }
                    else
                    {
                        writer.WriteStartElement("MustReturnID");
                        writer.WriteValue("False");
                        writer.WriteEndElement();
                        writer.WriteStartElement("K2FieldName");
                        writer.WriteEndElement();
                        writer.WriteStartElement("K2FieldScope");
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }

                // ItemID is written whole, with all its parts, whether or not the return-ID block
                // was written.
                writer.WriteStartElement("ItemID");
                writer.WriteValue(SharePointReusableContent.ItemID);
                writer.WriteEndElement();
                writer.WriteStartElement("Title");
                writer.WriteValue(SharePointReusableContent.Title);
                writer.WriteEndElement();
                writer.WriteStartElement("Category");
                writer.WriteValue(SharePointReusableContent.Category);
                writer.WriteEndElement();
                writer.WriteStartElement("Comment");
                writer.WriteValue(SharePointReusableContent.Comment);
                writer.WriteEndElement();
                writer.WriteStartElement("Content");
                writer.WriteValue(SharePointReusableContent.Content);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
        #endregion
        #region InsertPublishingPageFieldMappingCollection
        /// <summary>
        /// Each mapping must have at least one K2Field part, and the first part must be an
        /// XmlFieldPart. Its XmlFieldName, Scope, XPath and ExtendedXPath become the K2Field
        /// elements.
        /// </summary>
        private void InsertPublishingPageFieldMappingCollection(XmlPartWriter writer, PublishingPageFieldContentMappings MappingCollection)
        {
            writer.WriteStartElement("PublishingPageFieldContentMappings");
            foreach (PublishingPageFieldContentMapping PublishingPageFieldContentMapping in MappingCollection)
            {
                writer.WriteStartElement("PublishingPageFieldContentMapping");
                // The element is named FieldName, but it holds the mapping's Name.
                writer.WriteStartElement("FieldName");  //Name
                writer.WriteValue(PublishingPageFieldContentMapping.Name);
                writer.WriteEndElement();
                writer.WriteStartElement("K2FieldName");
                writer.WriteValue((PublishingPageFieldContentMapping.K2Field.Parts[0] as XmlFieldPart).XmlFieldName);
                writer.WriteEndElement();
                writer.WriteStartElement("K2FieldScope");
                writer.WriteValue((PublishingPageFieldContentMapping.K2Field.Parts[0] as XmlFieldPart).Scope);
                writer.WriteEndElement();
                writer.WriteStartElement("K2FieldXPath");
                // A null XPath leaves K2FieldXPath empty, so the element is always present.
                // ExtendedXPath below is handled the same way.
                if ((PublishingPageFieldContentMapping.K2Field.Parts[0] as XmlFieldPart).XPath != null)
                    writer.WriteValue((PublishingPageFieldContentMapping.K2Field.Parts[0] as XmlFieldPart).XPath);
                writer.WriteEndElement();
                writer.WriteStartElement("K2FieldExtendedXPath");
                if ((PublishingPageFieldContentMapping.K2Field.Parts[0] as XmlFieldPart).ExtendedXPath != null)
                    writer.WriteValue((PublishingPageFieldContentMapping.K2Field.Parts[0] as XmlFieldPart).ExtendedXPath);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            writer.WriteEndElement();       // End PublishingPageFieldContentMappings
        }
        #endregion
        #region InsertPublishingPageWebPartZoneCollection
        /// <summary>
        /// Each zone writes its Zone value followed by its web parts, using the same helper as the
        /// page's loose web part list.
        /// </summary>
        private void InsertPublishingPageWebPartZoneCollection(XmlPartWriter writer, PublishingPageWebPartZones WebPartZoneCollection)
        {
            writer.WriteStartElement("PublishingPageWebPartZones");
            foreach (PublishingPageWebPartZone PublishingPageWebPartZone in WebPartZoneCollection)
            {
                writer.WriteStartElement("PublishingPageWebPartZone");
                writer.WriteStartElement("Zone");
                writer.WriteValue(PublishingPageWebPartZone.Zone);
                writer.WriteEndElement();

                foreach (PublishingPageWebPart PublishingPageWebPart in PublishingPageWebPartZone.PublishingPageWebParts)
                {
                    InsertPublishingPageWebPart(writer, PublishingPageWebPart);
                }

                writer.WriteEndElement();
            }
            writer.WriteEndElement();       // End PublishingPageWebPartZones
        }
        #endregion
        #region InsertPublishingPageWebPart
        /// <summary>
        /// Writes one web part's identity, placement, K2Field and property collection. Every
        /// element is written even when its value is missing, so the layout does not vary.
        /// </summary>
        private void InsertPublishingPageWebPart(XmlPartWriter writer, PublishingPageWebPart PublishingPageWebPart)
        {
            writer.WriteStartElement("PublishingPageWebPart");
            {
                writer.WriteStartElement("IsValueType");
                writer.WriteValue(PublishingPageWebPart.IsValueType.ToString());
                writer.WriteEndElement();
                writer.WriteStartElement("Name");
                writer.WriteValue(PublishingPageWebPart.Name);
                writer.WriteEndElement();
                writer.WriteStartElement("Title");
                writer.WriteValue(PublishingPageWebPart.Title);
                writer.WriteEndElement();
                writer.WriteStartElement("UniqueId");
                // UniqueId is left empty when null. ListItemUniqueId, below, always gets a GUID
                // string.
                if (PublishingPageWebPart.UniqueId != null)
                    writer.WriteValue(PublishingPageWebPart.UniqueId.ToString());
                writer.WriteEndElement();
                writer.WriteStartElement("ListItemUniqueId");
                // Both branches write a GUID string. The Guid.Empty branch writes the empty GUID's
                // text form explicitly.
                if (PublishingPageWebPart.ListItemUniqueId != Guid.Empty)
                    writer.WriteValue(PublishingPageWebPart.ListItemUniqueId.ToString());
                else
                    writer.WriteValue(Guid.Empty.ToString());
                writer.WriteEndElement();
                writer.WriteStartElement("Url");
                writer.WriteValue(PublishingPageWebPart.Url);
                writer.WriteEndElement();
                writer.WriteStartElement("ZoneIndex");
                writer.WriteValue(PublishingPageWebPart.ZoneIndex);
                writer.WriteEndElement();
                writer.WriteStartElement("K2Field");
                writer.WriteValue(PublishingPageWebPart.K2Field);
                writer.WriteEndElement();

                writer.WriteStartElement("PublishingPageWebPartPropertyCollection");
                // Each property writes its Name, TypeAsString and K2Field. An empty collection
                // still produces the collection element.
                foreach (PublishingPageWebPartProperty PublishingPageWebPartProperty in PublishingPageWebPart.PublishingPageWebPartProperties)
                {
                    writer.WriteStartElement("PublishingPageWebPartProperty");
                    writer.WriteStartElement("Name");
                    writer.WriteValue(PublishingPageWebPartProperty.Name);
                    writer.WriteEndElement();
                    writer.WriteStartElement("TypeAsString");
                    writer.WriteValue(PublishingPageWebPartProperty.TypeAsString);
                    writer.WriteEndElement();
                    writer.WriteStartElement("K2Field");
                    writer.WriteValue(PublishingPageWebPartProperty.K2Field);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();       // End PublishingPageWebPartPropertyCollection
            }
            writer.WriteEndElement();
        }
        #endregion
        #region InsertWorkflowIntegration
        /// <summary>
        /// Writes IsEnabled, then an ExternalData block. IsEnabled is "True" only when all of these
        /// hold: some activity in the process has a SharePointEvent whose item has IsModeration
        /// set, the action is CHECKINPAGE with a Major check-in, the page site matches the
        /// integration site, and the process wizard has moderation on.
        /// </summary>
        private void InsertWorkflowIntegration(XmlPartWriter writer)
        {
            SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Process.WFIntegrationPropertyWizardDefinition WFIntegrationPropertyWizardDefinition = null;
            bool SharePointEvent = false;

            writer.WriteStartElement("WorkflowIntegration");
            {
                #region Event
   
                #region K2 SharePoint Event

                //Check if SharePoint Event exist
                foreach (Activity Activity in Event.Activity.Process.Activities)
                {
                    // The break leaves only this inner loop. The outer loop keeps scanning the
                    // remaining activities, but once the flag is true it stays true.
                    foreach (var item in Activity.Events)
                    {
                        if (item is WorkflowIntegration.Client.SharePointEvent && (item as WorkflowIntegration.Client.SharePointEvent).EventItem.IsModeration == true)
                        {
                            SharePointEvent = true;
                            break;
                        }

                    }
                }
                //if found then check scenario
                if (SharePointEvent == true)
                {

                    // Any other action, or a check-in type other than Major, gives "False" even
                    // when a moderated event exists.
                    if ((this.PublishingAction == PublishingServerEventItem.ePublishingAction.CHECKINPAGE) && (PublishingPage.CheckIn.CheckInType == PublishingCheckIn.eCheckInType.Major))
                    {

                        // IsMatchingK2Fields compares the page site with the integration SiteURL
                        // by part type and text. It compares single literal values without regard
                        // to case.
                        if ((IsMatchingK2Fields(this.PublishingPage.PublishingServer.SharePointSite, this.WorkflowIntegrationSite)) && GetSharePointProcessModerationEnabled())
                        {
                            writer.WriteStartElement("IsEnabled");
                            writer.WriteValue("True");
                            writer.WriteEndElement();
                        }
                        else
                        {
                            writer.WriteStartElement("IsEnabled");
                            writer.WriteValue("False");
                            writer.WriteEndElement();
                        }
                    }
                    else
                    {
                        writer.WriteStartElement("IsEnabled");
                        writer.WriteValue("False");
                        writer.WriteEndElement();
                    }


                }
                else
                {
                    writer.WriteStartElement("IsEnabled");
                    writer.WriteValue("False");
                    writer.WriteEndElement();
                }

                #endregion
                // IsPublishWorkflow is always "True". The server and process details follow only
                // when a moderated event was found and the process has an integration wizard
                // definition.
                writer.WriteStartElement("ExternalData");
                {
                    writer.WriteStartElement("IsPublishWorkflow");
                    writer.WriteValue("True");
                    writer.WriteEndElement();

                    if (SharePointEvent == true)
                    {
                        // Takes the first integration wizard definition in the list.
                        // GetWorkflowIntegrationSite uses the same first-match rule.
                        foreach (PropertyWizardDefinition Item in Event.Activity.Process.WizardDefinition.PropertyWizardDefinitions)
                        {
                            if(Item is SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Process.WFIntegrationPropertyWizardDefinition == true)
                            {
                                WFIntegrationPropertyWizardDefinition = Item as SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Process.WFIntegrationPropertyWizardDefinition;
                                break;
                            }
                        }
                    }
                    // K2ServerName and the association name come from the definition. Folio and
                    // SerialNumber are written empty, and ProcInstID is always "0".
                    if (WFIntegrationPropertyWizardDefinition != null)
                    {
                        writer.WriteStartElement("K2ServerName");
                        writer.WriteValue(WFIntegrationPropertyWizardDefinition.K2ServerName);
                        writer.WriteEndElement();
                        writer.WriteStartElement("ProcessFullName");
                        writer.WriteValue(WFIntegrationPropertyWizardDefinition.AssociationName);
                        writer.WriteEndElement();
                        writer.WriteStartElement("Folio");
                        writer.WriteEndElement();
                        writer.WriteStartElement("ProcInstID");
                        writer.WriteValue("0");
                        writer.WriteEndElement();
                        writer.WriteStartElement("SerialNumber");
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();

                #endregion

            }
            writer.WriteEndElement();
        }
        #endregion
        #region InsertPublishingSchedule
        /// <summary>
        /// Reads PublishingPage.PublishingSchedule for every caller, including CHECKINPAGE. The
        /// From element holds the start type and value. The To element holds the end type, interval
        /// type, interval and end value.
        /// </summary>
        private void InsertPublishingSchedule(XmlPartWriter writer)
        {
            writer.WriteStartElement("PublishingSchedule");
            {
                writer.WriteStartElement("SchedulePage");
                writer.WriteValue(PublishingPage.PublishingSchedule.SchedulePage.ToString());
                writer.WriteEndElement();
                writer.WriteStartElement("From");
                writer.WriteStartElement("Type");
                writer.WriteValue(PublishingPage.PublishingSchedule.PublishingStart.ToString());
                writer.WriteEndElement();
                writer.WriteStartElement("Value");
                writer.WriteValue(PublishingPage.PublishingSchedule.Start);
                writer.WriteEndElement();
                writer.WriteEndElement();       // End From
                writer.WriteStartElement("To");
                writer.WriteStartElement("Type");
                writer.WriteValue(PublishingPage.PublishingSchedule.PublishingEnd.ToString());
                writer.WriteEndElement();
                writer.WriteStartElement("K2IntervalType");
                writer.WriteValue(PublishingPage.PublishingSchedule.K2IntervalType.ToString());
                writer.WriteEndElement();
                writer.WriteStartElement("K2Interval");
                writer.WriteValue(PublishingPage.PublishingSchedule.K2Interval.ToString());
                writer.WriteEndElement();
                writer.WriteStartElement("Value");
                writer.WriteValue(PublishingPage.PublishingSchedule.End);
                writer.WriteEndElement();
                writer.WriteEndElement();       // End To
            }
            writer.WriteEndElement();    // End PublishingSchedule
        }
        #endregion
        #endregion

        #region Protected Overide
        /// <summary>
        /// Returns a new array on each read, so callers cannot change the stored list through it.
        /// </summary>
        protected override string[] References
        {
            get { return this.MyReferences.ToArray(); }
        }

        /// <summary>
        /// The base clone produces the new item. The action is then copied, and each sub-object is
        /// replaced by the result of its own Clone, assigned through the properties.
        /// </summary>
        public override T Clone<T>()
        {

            PublishingServerEventItem newItem = base.Clone<PublishingServerEventItem>();

            newItem.PublishingAction = _publishingAction;
            // Clones read the backing fields directly. A sub-object that was never created and is
            // still null is not recreated by its getter here.
            newItem.PublishingPageConverter = _publishingPageConverter.Clone<PublishingPageConverter>();
            newItem.PublishingPage = _publishingPage.Clone<PublishingPage>();
            newItem.PublishingPageMapping = _publishingPageMapping.Clone<PublishingPageBase>();
            newItem.SharePointReusableContent = _sharePointReusableContent.Clone<SharePointReusableContent>();

            return newItem as T;
        }
        #endregion

        #region Protected Oveirde
        /// <summary>
        /// The base state loads first. Each property is read only when present, so a missing key
        /// keeps the default that the constructor created.
        /// </summary>
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("MyCode"))
            {
                // MyCode is replaced through its setter. CreateEventXml replaces it again at build
                // time anyway.
                MyCode = (K2Field)content.GetPropertyAsPersistableObject("MyCode");
            }
            if (content.HasProperty("PublishingAction"))
            {
                // The enum is written to the field directly, so no change notification fires
                // during load.
                _publishingAction = (ePublishingAction)content.GetPropertyAsEnum("PublishingAction", typeof(ePublishingAction));
            }
            if (content.HasProperty("PublishingPageConverter"))
            {
                // The current instance is passed along with the key. The converter uses the field,
                // while the other three pass the property, which creates an instance first when
                // needed.
                PublishingPageConverter = (PublishingPageConverter)content.GetPropertyAsPersistableObject("PublishingPageConverter", _publishingPageConverter);
            }
            if (content.HasProperty("PublishingPage"))
            {
                PublishingPage = (PublishingPage)content.GetPropertyAsPersistableObject("PublishingPage", PublishingPage);
            }
            if (content.HasProperty("PublishingPageMapping"))
            {
                PublishingPageMapping = (PublishingPageBase)content.GetPropertyAsPersistableObject("PublishingPageMapping", PublishingPageMapping);
            }
            if (content.HasProperty("SharePointReusableContent"))
            {
                SharePointReusableContent = (SharePointReusableContent)content.GetPropertyAsPersistableObject("SharePointReusableContent", SharePointReusableContent);
            }
        }
        /// <summary>
        /// The base state is saved first. Only the action is written unconditionally. MyCode is
        /// written only when not empty, and each sub-object only when its field is not null, which
        /// matches OnLoad's presence checks.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            if (!K2Field.IsNullOrEmpty(_myCode))
            {
                content.SetProperty("MyCode", _myCode);
            }
            content.SetProperty("PublishingAction", _publishingAction);
            if (_publishingPageConverter != null)
            {
                content.SetProperty("PublishingPageConverter", _publishingPageConverter);
            }
            if (_publishingPage != null)
            {
                content.SetProperty("PublishingPage", _publishingPage);
            }
            if (_publishingPageMapping != null)
            {
                content.SetProperty("PublishingPageMapping", _publishingPageMapping);
            }
            if (_sharePointReusableContent != null)
            {
                content.SetProperty("SharePointReusableContent", _sharePointReusableContent);
            }
        }

        /// <summary>
        /// Owned sub-objects are disposed only on an explicit dispose, but every reference,
        /// including the credential cache and the reference list, is set to null in both cases
        /// before the base runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_publishingCFg != null)
                    _publishingCFg.Dispose();
                if (_myCode != null)
                    _myCode.Dispose();
                if (_publishingPageConverter != null)
                    _publishingPageConverter.Dispose();
                if (_publishingPage != null)
                    _publishingPage.Dispose();
                if (_publishingPageMapping != null)
                    _publishingPageMapping.Dispose();
                if (_sharePointReusableContent != null)
                    _sharePointReusableContent.Dispose();
            }

            _publishingCFg = null;
            _myCode = null;
            _publishingPageConverter = null;
            _publishingPage = null;
            _publishingPageMapping = null;
            _sharePointReusableContent = null;
            _credentialCache = null;
            MyReferences = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Code files are loaded from disk only when the extender has a process and its CodeFiles
        /// collection is still empty. This keeps the resolver from adding duplicates.
        /// </summary>
        protected override void PrepareCodeFiles()
        {
            base.PrepareCodeFiles();
            if (base.Extender.Process != null)
            {
                if (base.Extender.CodeFiles.Count == 0)
                {
                    // The resolver reads the event's code files from the given relative folder
                    // under the extender.
                    CodeFileResolver resolver = new CodeFileResolver(base.Extender, "Publishing.PublishingServerEventItem\\EventItem");
                    foreach (CodeFile file in resolver.GetCodeFilesFromDisk())
                        base.Extender.CodeFiles.Add(file);
                }
            }
        }
        /// <summary>
        /// Prepares the build in two steps: first make sure the process has the fields this event
        /// needs, then generate the XML and fill the extender configuration.
        /// </summary>
        protected override void PrepareConfigurationForBuild()
        {
            base.PrepareConfigurationForBuild();

            //Create the XML fields if not present
            try
            {
                // Adds the string data field PublishingPageGuid only when the process lacks it, so
                // repeated builds do not add duplicates.
                if (base.Event.Activity.Process.DataFields.Contains("PublishingPageGuid") == false)
                {
                    base.Event.Activity.Process.DataFields.Add(
                        CreateStringDataField("PublishingPageGuid", DataTypes.String, "PublishingPageGuid", "PublishingPageGuid"));
                }
                if (base.Event.Activity.Process.XmlFields.Contains("WorkflowIntegrationPages") == false)
                {
                    // Creates the WorkflowIntegrationPages XML field with the Custom item type
                    // when missing. Any failure in this first block is swallowed, so missing
                    // fields never stop the build.
                    SourceCode.Workflow.Design.SharePoint.ProcessFields.DefaultField.CreateXMLField(base.Event.Activity.Process, "WorkflowIntegrationPages", SourceCode.Workflow.Common.SharePoint.ProcessFields.ItemTypes.Custom);
                }
            }
            catch
            {

            }

            // Exceptions from this block are re-thrown as a plain Exception with only the message.
            try
            {
                // Must run before MyCode is read below. It replaces _myCode with the generated
                // XML, and its return value is not used.
                CreateEventXml();
                // The connection string is the field returned by
                // DesignHelper.GetSmartObjectEnvironmentFieldServerConnectionString, wrapped in an
                // ArtifactLibraryFieldPart inside a new K2Field.
                base.Extender.Configuration["SmartObjectServerConnectionString"] = ConfigSettingFactory.CreateField<string>(new K2Field(new K2FieldPart[] { new ArtifactLibraryFieldPart(DesignHelper.GetSmartObjectEnvironmentFieldServerConnectionString()) }));

                base.Extender.Configuration["MyCode"] = this.MyCode;
                // Computed again from the wizard definitions here; it is an empty field when the
                // process has no integration definition.
                base.Extender.Configuration["WorkflowIntegrationSite"] = this.WorkflowIntegrationSite;
            }
            catch(Exception e)
            {
                throw new Exception(e.Message);
            }
        }
        /// <summary>
        /// Adds integration errors only when the process has an integration site, and this event is
        /// a Major CHECKINPAGE, and the process wizard has moderation on. Otherwise it returns the
        /// base errors unchanged.
        /// </summary>
        protected override SourceCode.Framework.Collections.ValidationErrorCollection Validate()
        {
            SourceCode.Framework.Collections.ValidationErrorCollection errors = base.Validate();
            
            if (WorkflowIntegrationSite.Parts.Count > 0)
            {

                if ((this.PublishingAction == PublishingServerEventItem.ePublishingAction.CHECKINPAGE) && (PublishingPage.CheckIn.CheckInType == PublishingCheckIn.eCheckInType.Major) && GetSharePointProcessModerationEnabled() == true)
                {
                    // A site that differs from the integration SiteURL, by part type and text or
                    // by a case-insensitive match of single literals, raises errorIntegrationURL.
                    if (!(IsMatchingK2Fields(this.PublishingPage.PublishingServer.SharePointSite, this.WorkflowIntegrationSite)))
                    {
                        errors.Add(new ValidationError(SourceCode.Workflow.Design.SharePoint.Publishing.Resources.Resource.errorIntegrationURL, this));
                    }
                    // The event check fails unless the activity has exactly one Major check-in
                    // event and at least one moderated event, which gives errorIntegrationEvent.
                    if (GetSharePointEventModerationEnabled() == false)
                    {
                        errors.Add(new ValidationError(SourceCode.Workflow.Design.SharePoint.Publishing.Resources.Resource.errorIntegrationEvent, this));
                    }
                    else
                    {
                        //count number of Major CheckIns
                        int MajorCheckInCounter = 0;
                        foreach (var Event in base.Event.Activity.Events)
                        {
                            // Counts the other Major CHECKINPAGE events in the same activity,
                            // leaving out this item by comparing Guid values.
                            if ((Event is PublishingServerEvent) && ((Event as PublishingServerEvent).EventItem.PublishingAction == PublishingServerEventItem.ePublishingAction.CHECKINPAGE) && ((Event as PublishingServerEvent).EventItem.PublishingPage.CheckIn.CheckInType == PublishingCheckIn.eCheckInType.Major) && (Event as PublishingServerEvent).EventItem.Guid != base.Guid)
                            {

                                MajorCheckInCounter = MajorCheckInCounter + 1;
                            }
                        }
                        // The error is added only when more than one other Major check-in is
                        // counted.
                        if (MajorCheckInCounter > 1)
                        {
                            errors.Add(new ValidationError(Publishing.Resources.Resource.errorMultipleMajorCheckInFound, this));  
                        }

                    }
                    
                }

            }

            return errors;
        }
        #endregion

        #region WorkFlowIntegration
        /// <summary>
        /// Returns the SiteURL of the first integration wizard definition. With none, it returns a
        /// new K2Field with no parts, which callers test with Parts.Count.
        /// </summary>
        private K2Field GetWorkflowIntegrationSite()
        {
            foreach (SourceCode.Framework.PropertyWizardDefinition Item in Event.Activity.Process.WizardDefinition.PropertyWizardDefinitions)
            {
                if (Item is SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Process.WFIntegrationPropertyWizardDefinition)
                {
                    return (Item as SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Process.WFIntegrationPropertyWizardDefinition).SiteURL;
                }
            }
            return new K2Field();
        }
        /// <summary>
        /// True when any integration wizard definition in the process has IsModeration set. It
        /// returns at the first match.
        /// </summary>
        public bool GetSharePointProcessModerationEnabled()
        {
            foreach (SourceCode.Framework.PropertyWizardDefinition Item in Event.Activity.Process.WizardDefinition.PropertyWizardDefinitions)
            {
                if (Item is SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Process.WFIntegrationPropertyWizardDefinition && ((Item as SourceCode.Workflow.Design.SharePoint.WorkflowIntegration.Process.WFIntegrationPropertyWizardDefinition).IsModeration == true))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Looks only at the events of this item's activity. For example, one Major check-in and
        /// two moderated events give true, while two Major check-ins and one moderated event give
        /// false.
        /// </summary>
        private bool GetSharePointEventModerationEnabled()
        {
            int MajorCheckInCounter = 0;
            int SharePointEventCounter = 0;
            foreach (var Event in base.Event.Activity.Events)
            {
                if ((Event is PublishingServerEvent) && ((Event as PublishingServerEvent).EventItem.PublishingAction == PublishingServerEventItem.ePublishingAction.CHECKINPAGE) && ((Event as PublishingServerEvent).EventItem.PublishingPage.CheckIn.CheckInType == PublishingCheckIn.eCheckInType.Major))
                {

                    MajorCheckInCounter = MajorCheckInCounter + 1;
                }
                if ((Event is WorkflowIntegration.Client.SharePointEvent) && ((Event as WorkflowIntegration.Client.SharePointEvent).EventItem.IsModeration == true))
                {

                    SharePointEventCounter = SharePointEventCounter + 1;
                }
            }

            if (MajorCheckInCounter == 1 && SharePointEventCounter >= 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Fields match only when they have the same number of parts. Two fields with no parts
        /// therefore match, because the loop never runs and true is returned.
        /// </summary>
        public bool IsMatchingK2Fields(K2Field field1, K2Field field2)
        {
            int counter = 0;
            if (field1.Parts.Count.Equals(field2.Parts.Count))
            {
                // If both fields hold a single ValueTypePart, their design-time values are
                // compared in upper case, so "Site" and "SITE" match. Any other single-part pair
                // falls through to the loop below.
                if (field1.Parts.Count.Equals(1) && (field1.Parts[0].GetType()).Equals(typeof(ValueTypePart)) && (field2.Parts[0].GetType()).Equals(typeof(ValueTypePart)))
                {
                    if ((field1.DesignTimeValue).ToUpper().Equals(field2.DesignTimeValue.ToUpper()))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                // Compares parts position by position. Each pair must have the same runtime type
                // and the same Text, and the first difference returns false.
                foreach (K2FieldPart part in field1.Parts)
                {
                    if ((part.GetType()).Equals((field2.Parts[counter].GetType())) && (part.Text).Equals(field2.Parts[counter].Text))
                    {

                        counter++;
                    }
                    else
                    {
                        return false;
                    }

                }
                return true;

            }
            else
            {
                return false;
            }
        }

        #endregion
    }
}
