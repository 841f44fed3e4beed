/*
 * Holds the design-time content of a publishing page: a page layout, plus collections of page
 * fields, web parts, web part zones and field-to-content mappings, all owned by this object.
 * Synchronize matches those collections against arrays from the server, adding new entries and
 * dropping fields and zones that are no longer listed. CreatePageFieldXmlField turns a page field
 * into an XML field on Event.Activity or its process and records a mapping for it.
 * ComparePageFieldXmlField later checks a page field against that stored XML and rewrites it in
 * place. OnLoad, OnSave, Clone and Dispose each walk the same five members under the same keys.
 */
using System;
using System.Drawing.Design;
using System.Xml;
using System.Xml.Schema;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Framework;
using SourceCode.Framework.Interfaces;
using SourceCode.Workflow.Design.SharePoint.Controls;
using System.ComponentModel;
using System.Diagnostics;
using System.ComponentModel.Design;
using System.Web.UI.WebControls.WebParts;
using SourceCode.SharePoint.WebServices;

namespace SourceCode.Workflow.Design.SharePoint.Publishing
{
    /// <summary>
    /// PublishingPageContentBase.
    /// </summary>
    public abstract class PublishingPageContentBase : PublishingPageBase
    {
        #region Fields (5) 

        /// <summary>
        /// The five owned members, filled by the constructor and rebuilt by each property getter
        /// when null; OnSave, Clone and Dispose read these fields directly rather than through the
        /// properties.
        /// </summary>
        private PublishingPageLayout _pageLayout;
        private PublishingPageFields _publishingPageFields;
        private PublishingPageWebParts _publishingPageWebParts;
        private PublishingPageWebPartZones _publishingPageWebPartZones;
        private PublishingPageFieldContentMappings _mappings;

        #endregion Fields 

        #region Constructors (2) 

        /// <summary>
        /// Initializes a new instance of the <see cref="PublishingPageContentBase"/> class.
        /// </summary>
        public PublishingPageContentBase()
            : base()
        {
            // Each member gets this instance as its owner and is assigned through its property, so
            // each setter's OnNotifyPropertyChanged call runs; OnLoad later fills the four
            // collection instances created here rather than replacing them.
            this.PageLayout = new PublishingPageLayout(this);
            this.PublishingPageFields = new PublishingPageFields(this);
            this.PublishingPageWebParts = new PublishingPageWebParts(this);
            this.PublishingPageWebPartZones = new PublishingPageWebPartZones(this);
            this.Mappings = new PublishingPageFieldContentMappings(this);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PublishingPageContentBase"/> class.
        /// </summary>
        /// <param name="Parent">The parent.</param>
        public PublishingPageContentBase(PersistableContainerObject Parent)
            : this()
        {
            // Container is set only after this() has built all five members.
            Container = Parent;
        }

        #endregion Constructors 

        #region Methods (7) 

        /// <summary>
        /// Called when [load].
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnLoad(ISerializationInfo content)
        {
            // Base state is loaded first; then each key is read only when present, so a missing
            // key leaves the member the constructor created.
            base.OnLoad(content);

            if (content.HasProperty("PageLayout"))
            {
                // The layout is replaced by the deserialized object, whereas the four lists below
                // are filled into the existing collection instances passed to GetListProperty.
                this.PageLayout = (PublishingPageLayout)content.GetPropertyAsPersistableObject("PageLayout");
            }

            if (content.HasProperty("PublishingPageFields"))
            {
                content.GetListProperty("PublishingPageFields", this.PublishingPageFields);
            }

            if (content.HasProperty("PublishingPageWebParts"))
            {
                content.GetListProperty("PublishingPageWebParts", this.PublishingPageWebParts);
            }

            if (content.HasProperty("PublishingPageWebPartZones"))
            {
                content.GetListProperty("PublishingPageWebPartZones", this.PublishingPageWebPartZones);
            }

            if (content.HasProperty("PublishingPageFieldContentMappings"))
            {
                // The key here is PublishingPageFieldContentMappings, not the property name
                // Mappings, and it has to match the key written in OnSave for mappings to load.
                content.GetListProperty("PublishingPageFieldContentMappings", this.Mappings);
            }

        }

        /// <summary>
        /// Called when [save].
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // The layout is written without a null check, while each collection below is written
            // only when its field is non-null; the keys match those OnLoad looks for.
            content.SetProperty("PageLayout", this._pageLayout);

            if (_publishingPageFields != null)
                content.SetListProperty("PublishingPageFields", _publishingPageFields);

            if (_publishingPageWebParts != null)
                content.SetListProperty("PublishingPageWebParts", _publishingPageWebParts);

            if (_publishingPageWebPartZones != null)
                content.SetListProperty("PublishingPageWebPartZones", _publishingPageWebPartZones);

            if (_mappings != null)
                content.SetListProperty("PublishingPageFieldContentMappings", _mappings);
        }

        /// <summary>
        /// Called when [dispose].
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        protected override void Dispose(bool disposing)
        {
            // Child objects are disposed and the collections cleared only on an explicit dispose;
            // the fields are set to null in either case before the base class runs.
            if (disposing)
            {
                // The Count check skips the loop and Clear for an empty collection; every element
                // is disposed before Clear drops it from the list.
                if (_publishingPageFields != null && _publishingPageFields.Count > 0)
                {
                    foreach (PublishingPageField o in _publishingPageFields)
                    {
                        o.Dispose();
                    }
                    _publishingPageFields.Clear();
                }

                if (_publishingPageWebParts != null && _publishingPageWebParts.Count > 0)
                {
                    foreach (PublishingPageWebPart o in _publishingPageWebParts)
                    {
                        o.Dispose();
                    }
                    _publishingPageWebParts.Clear();
                }

                if (_publishingPageWebPartZones != null && _publishingPageWebPartZones.Count > 0)
                {
                    foreach (PublishingPageWebPartZone o in _publishingPageWebPartZones)
                    {
                        o.Dispose();
                    }
                    _publishingPageWebPartZones.Clear();
                }

                if (_mappings != null && _mappings.Count > 0)
                {
                    foreach (PublishingPageFieldContentMapping s in _mappings)
                    {
                        s.Dispose();
                    }
                    _mappings.Clear();
                }

                if (_pageLayout != null)
                    this._pageLayout.Dispose();
            }

            // Once these are null, any property getter builds a fresh empty member, because each
            // getter rebuilds a null field.
            this._pageLayout = null;
            _publishingPageFields = null;
            _publishingPageWebParts = null;
            _publishingPageWebPartZones = null;
            _mappings = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Clones the specified object into T.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public override T Clone<T>()
        {
            // The base clone is requested as PublishingPageContentBase and cast back; its layout
            // is then replaced and each collection gets clones of this instance's elements, read
            // straight from the fields.
            PublishingPageContentBase toReturn = (PublishingPageContentBase)base.Clone<PublishingPageContentBase>();

            toReturn.PageLayout = _pageLayout.Clone<PublishingPageLayout>();

            foreach (PublishingPageField ppf in _publishingPageFields)
            {
                toReturn.PublishingPageFields.Add(ppf.Clone<PublishingPageField>());
            }

            foreach (PublishingPageWebPart ppwp in _publishingPageWebParts)
            {
                toReturn.PublishingPageWebParts.Add(ppwp.Clone<PublishingPageWebPart>());
            }
            foreach (PublishingPageWebPartZone ppwpz in _publishingPageWebPartZones)
            {
                toReturn.PublishingPageWebPartZones.Add((ppwpz.Clone<PublishingPageWebPartZone>()));
            }
            foreach (PublishingPageFieldContentMapping ppfcm in _mappings)
            {
                toReturn.Mappings.Add(ppfcm.Clone<PublishingPageFieldContentMapping>());
            }
            // Casting through object lets the concrete clone be returned as T; if T is not
            // compatible, as yields null.
            return (object)toReturn as T;
        }

        /// <summary>
        /// Synchronizes the specified CALRELIO share point page field collection.
        /// </summary>
        /// <param name="K2SharePointPageFieldCollection">The CALRELIO share point page field collection.</param>
        /// <param name="PageWebPartZoneCollection">The page web part zone collection.</param>
        /// <param name="PageWebPartCollection">The page web part collection.</param>
        /// <returns></returns>
        public bool Synchronize(K2SPPageField[] K2SharePointPageFieldCollection, string[] PageWebPartZoneCollection, K2SPWebPart[] PageWebPartCollection)
        {

            // Fields are matched only when the incoming field array is non-null and non-empty, so
            // null or an empty array leaves every existing page field in place. Zones and web
            // parts below are matched regardless.
            if (K2SharePointPageFieldCollection != null && K2SharePointPageFieldCollection.Length > 0)
            {
                foreach (K2SPPageField K2SharePointPageField in K2SharePointPageFieldCollection)
                {
                    // Only names not already in PublishingPageFields create a new field; an
                    // existing field with the same name keeps its current type, title and Required
                    // flag.
                    if (!PublishingPageFields.Contains(K2SharePointPageField.Name))
                    {
                        PublishingPageField myField = new PublishingPageField();
                        myField.Name = K2SharePointPageField.Name;
                        myField.IsValueType = K2SharePointPageField.IsValueType;
                        myField.TypeAsString = K2SharePointPageField.TypeAsString;
                        myField.Required = K2SharePointPageField.Required;
                        myField.Title = K2SharePointPageField.Title;

                        // A value-type field gets one K2Field for its value; other fields get one
                        // PublishingPageFieldProperty per incoming property, each with its own
                        // K2Field. Each K2Field created here is owned by this content object, not
                        // by the field.
                        if (K2SharePointPageField.IsValueType == true)
                        {
                            if (myField.K2Field == null)
                            {
                                myField.K2Field = new K2Field(this);
                            }

                        }
                        else
                        {
                            foreach (K2SPPageFieldProperty K2SharePointPageFieldProperty in K2SharePointPageField.Properties)
                            {
                                PublishingPageFieldProperty myFieldProperty = new PublishingPageFieldProperty();
                                myFieldProperty.Name = K2SharePointPageFieldProperty.Name;
                                myFieldProperty.TypeAsString = K2SharePointPageFieldProperty.TypeAsString;
                                if (myFieldProperty.K2Field == null)
                                {
                                    myFieldProperty.K2Field = new K2Field(this);
                                }
                                myField.PublishingPageFieldProperties.Add(myFieldProperty);
                            }
                        }
                        PublishingPageFields.Add(myField);
                    }
                }
                //Removed fields code
                for (Int32 i = 0; i < PublishingPageFields.Count; i++)
                {
                    // Removal pass: FoundField stays true when no incoming field has this name,
                    // and then the field is removed.
                    PublishingPageField CurrentPageField = PublishingPageFields[i];
                    bool FoundField = true;
                    foreach (K2SPPageField K2SharePointPageField in K2SharePointPageFieldCollection)
                    {
                        if (CurrentPageField.Name == K2SharePointPageField.Name)
                        {
                            FoundField = false;
                        }
                    }
                    if (FoundField)
                    {
                        PublishingPageFields.Remove(CurrentPageField);
                        // Stepping i back makes the loop revisit the slot the next element shifted
                        // into. Example: with [Title, Summary, Body] and incoming Title and Body,
                        // Summary at i=1 is removed, i drops to 0, the loop raises it to 1, and
                        // Body is checked.
                        i--;
                    }
                }
            }
            // PageWebPartZoneCollection must not be null, since foreach over a null array throws;
            // an empty array adds nothing and then removes every zone in the pass below.
            foreach (string PageWebPartZoneName in PageWebPartZoneCollection)
            {
                if (!PublishingPageWebPartZones.Contains(PageWebPartZoneName))
                {
                    // A new zone stores only its name in Zone, the same string that Contains was
                    // queried with above.
                    PublishingPageWebPartZone myZone = new PublishingPageWebPartZone(this);
                    myZone.Zone = PageWebPartZoneName;
                    PublishingPageWebPartZones.Add(myZone);
                }

            }
            //Removed zones code
            for (Int32 i = 0; i < PublishingPageWebPartZones.Count; i++)
            {
                // Same removal pattern as for fields: a zone whose Zone text equals no incoming
                // name, compared case-sensitively, is removed and i is decremented so the shifted
                // slot is checked.
                PublishingPageWebPartZone CurrentZone = PublishingPageWebPartZones[i];
                bool FoundZone = true;
                foreach (string PageWebPartZoneName in PageWebPartZoneCollection)
                {
                    if (CurrentZone.Zone == PageWebPartZoneName)
                    {
                        FoundZone = false;
                    }
                }
                if (FoundZone)
                {
                    PublishingPageWebPartZones.Remove(CurrentZone);
                    i--;
                }
            }
            // Web parts are matched by title with case ignored through ToUpper, so a stored
            // design-time title News matches an incoming NEWS. Matching parts are left unchanged,
            // and stored parts missing from the incoming array are not removed here.
            foreach (K2SPWebPart K2SharePointPageWebPart in PageWebPartCollection)
            {
                bool FoundWebPart = true;
                foreach (PublishingPageWebPart ppwp in PublishingPageWebParts)
                {
                    if (((PublishingPageWebPart)ppwp).Title.DesignTimeValue.ToUpper() == K2SharePointPageWebPart.Title.ToUpper())
                    {
                        FoundWebPart = false;
                        break;
                    }
                }
                if (FoundWebPart)
                {
                    // A new web part takes its title as a single ValueTypePart holding the
                    // incoming text, keeps the incoming UniqueID, and gets an empty Guid for
                    // ListItemUniqueId; each property copies only Name and TypeAsString.
                    PublishingPageWebPart tmpPPWP = new PublishingPageWebPart(this);
                    tmpPPWP.IsValueType = K2SharePointPageWebPart.IsValueType;
                    tmpPPWP.Title.Parts.Clear();
                    tmpPPWP.Title.Parts.Add(new ValueTypePart(K2SharePointPageWebPart.Title));
                    tmpPPWP.UniqueId = K2SharePointPageWebPart.UniqueID;
                    tmpPPWP.ListItemUniqueId = Guid.Empty;

                    foreach (K2SPWebPartProperty spwpp in K2SharePointPageWebPart.Properties)
                    {
                        PublishingPageWebPartProperty pppwpp = new PublishingPageWebPartProperty(tmpPPWP);
                        pppwpp.Name = spwpp.Name;
                        pppwpp.TypeAsString = spwpp.TypeAsString;
                        tmpPPWP.PublishingPageWebPartProperties.Add(pppwpp);
                    }
                    PublishingPageWebParts.Add(tmpPPWP);
                }
            }
            // True is returned whenever the method completes; failures surface as exceptions, not
            // as false.
            return true;
        }

        /// <summary>
        /// Creates the page field XML field.
        /// </summary>
        /// <param name="Name">The name.</param>
        /// <param name="MyPublishingPageField">My publishing page field.</param>
        /// <param name="K2FieldScope">The CALRELIO field scope.</param>
        /// <returns></returns>
        public XmlFieldPart CreatePageFieldXmlField(string Name, PublishingPageField MyPublishingPageField, PublishingPageFieldContentMapping.eK2FieldScope K2FieldScope)
        {
            // Returns the new XmlFieldPart, or null when a field of the same name already exists
            // in the target scope or when any step throws. The XML built here is the layout that
            // ComparePageFieldXmlField later reads back by element name.
            XmlFieldPart MyField = null;
            XSDHelper myXsdHelper = new XSDHelper();
            try
            {
                XmlField myXml = new XmlField(Name);

                // The enum is mapped to the authoring FieldScope. For any other enum value, Scope
                // keeps its default and the field is added to neither collection below, though a
                // mapping is still recorded.
                if (K2FieldScope == PublishingPageFieldContentMapping.eK2FieldScope.Activity)
                {
                    myXml.Scope = SourceCode.Workflow.Authoring.FieldScope.Activity;
                }
                else if (K2FieldScope == PublishingPageFieldContentMapping.eK2FieldScope.Process)
                {
                    myXml.Scope = SourceCode.Workflow.Authoring.FieldScope.Process;
                }


                PublishingPageFieldContentMapping tmpMapping = null;
                // The document opens with a version 1.0 declaration that has no encoding or
                // standalone value, so OuterXml begins with that declaration.
                XmlDocument document = new XmlDocument();
                XmlDeclaration xmldecl;
                xmldecl = document.CreateXmlDeclaration("1.0", null, null);
                document.AppendChild(xmldecl);
                XmlElement root = document.CreateElement("PublishingPageField");

                // Root children in order: Name, IsValueType as the text True or False, an empty
                // Value, ReuseInSharePoint set to False, and a SharePointReusableContent element
                // with empty SharePointSite, SharePointList, SharePointContentType, AutoUpdate and
                // Title children.
                XmlNode e = document.CreateElement("Name");
                e.InnerText = MyPublishingPageField.Name;
                root.AppendChild(e);
                e = document.CreateElement("IsValueType");
                e.InnerText = MyPublishingPageField.IsValueType.ToString();
                root.AppendChild(e);
                e = document.CreateElement("Value");
                root.AppendChild(e);
                e = document.CreateElement("ReuseInSharePoint");
                e.InnerText = false.ToString();
                root.AppendChild(e);
                e = document.CreateElement("SharePointReusableContent");
                XmlNode e1 = document.CreateElement("SharePointSite");
                e.AppendChild(e1);
                e1 = document.CreateElement("SharePointList");
                e.AppendChild(e1);
                e1 = document.CreateElement("SharePointContentType");
                e.AppendChild(e1);
                e1 = document.CreateElement("AutoUpdate");
                e.AppendChild(e1);
                e1 = document.CreateElement("Title");
                e.AppendChild(e1);
                root.AppendChild(e);

                XmlNamespaceManager XmlNameSpaceMgr = new System.Xml.XmlNamespaceManager(document.NameTable);
                XmlNameSpaceMgr.AddNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");
                // The root carries a noNamespaceSchemaLocation attribute naming PageField.xsd,
                // created in the standard XML Schema instance namespace under the xsi prefix.
                System.Xml.XmlAttribute MyAttribute = document.CreateAttribute("xsi", "noNamespaceSchemaLocation", "http://www.w3.org/2001/XMLSchema-instance");
                MyAttribute.Value = "PageField.xsd";
                root.SetAttributeNode(MyAttribute);

                // A non-value-type field gets one PublishingPageFieldProperty element per
                // property, each with its Name and an empty Value; ComparePageFieldXmlField counts
                // these elements to detect a changed property list.
                if (MyPublishingPageField.IsValueType == false)
                {
                    foreach (PublishingPageFieldProperty MyPublishingPageFieldProperty in MyPublishingPageField.PublishingPageFieldProperties)
                    {
                        XmlNode MyFieldProperty = document.CreateElement("PublishingPageFieldProperty");
                        XmlNode MyFieldPropertyName = document.CreateElement("Name");
                        MyFieldPropertyName.InnerText = MyPublishingPageFieldProperty.Name;
                        MyFieldProperty.AppendChild(MyFieldPropertyName);
                        MyFieldPropertyName = document.CreateElement("Value");
                        MyFieldProperty.AppendChild(MyFieldPropertyName);
                        root.AppendChild(MyFieldProperty);
                    }
                }

                // The root is attached only after all of its children, so the document holds the
                // declaration followed by this one element.
                document.AppendChild(root);

                // The same XML string goes into Value and MetaData; ComparePageFieldXmlField
                // reloads from MetaData.
                myXml.Value = document.OuterXml;
                ((NamedObject)myXml).MetaData = document.OuterXml;
                myXml.SchemaURI = myXsdHelper.FieldXSD();
                MyField = new XmlFieldPart(myXml);
                if (K2FieldScope == PublishingPageFieldContentMapping.eK2FieldScope.Activity)
                {
                    // A name already used in this scope's XmlFields returns null before any
                    // mapping is written, so an existing field of that name is not overwritten by
                    // this method.
                    if (!Event.Activity.XmlFields.Contains(Name))
                    {
                        Event.Activity.XmlFields.Add(myXml);
                    }
                    else
                    {
                        return null;
                    }

                }
                else if (K2FieldScope == PublishingPageFieldContentMapping.eK2FieldScope.Process)
                {
                    if (!Event.Activity.Process.XmlFields.Contains(Name))
                    {
                        Event.Activity.Process.XmlFields.Add(myXml);
                    }
                    else
                    {
                        return null;
                    }

                }
                // The mapping takes the page field's name and title, and its K2Field is reduced to
                // the single new XmlFieldPart; an existing mapping with that name is replaced,
                // otherwise one is added.
                tmpMapping = new PublishingPageFieldContentMapping();
                tmpMapping.Name = MyPublishingPageField.Name;
                tmpMapping.Title = MyPublishingPageField.Title;
                tmpMapping.K2Field.Parts.Clear();
                tmpMapping.K2Field.Parts.Add(MyField);
                if (Mappings.Contains(MyPublishingPageField.Name))
                {
                    Mappings[MyPublishingPageField.Name] = tmpMapping;
                }
                else
                {
                    Mappings.Add(tmpMapping);
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown above ends the method with null.
                string msg = ex.Message;
                return null;
            }
            return MyField;

        }
        /// <summary>
        /// Compares the page field XML field.
        /// </summary>
        /// <param name="MyXmlFieldPart">My XML field part.</param>
        /// <param name="MyPublishingPageField">My publishing page field.</param>
        /// <returns></returns>
        public bool ComparePageFieldXmlField(XmlFieldPart MyXmlFieldPart, PublishingPageField MyPublishingPageField)
        {
            XSDHelper myXsdHelper = new XSDHelper();
            try
            {
                // The stored XML is reloaded from the MetaData of the field the part names, in the
                // scope given by its Scope text compared in upper case, so Process and process
                // both select the process collection. For any other scope the document stays
                // empty, root below is null, and the resulting exception returns false.
                XmlDocument document = new XmlDocument();
                if (MyXmlFieldPart.Scope.ToUpper() == "PROCESS")
                {
                    document.LoadXml(Event.Activity.Process.XmlFields[MyXmlFieldPart.XmlFieldName].MetaData);
                }
                else if (MyXmlFieldPart.Scope.ToUpper() == "ACTIVITY")
                {
                    document.LoadXml(Event.Activity.XmlFields[MyXmlFieldPart.XmlFieldName].MetaData);

                }
                XmlNode root = document.SelectSingleNode("//PublishingPageField");

                // Name, IsValueType and ReuseInSharePoint are overwritten in the loaded copy; if
                // any of these elements is missing, the null node throws and false is returned.
                root.SelectSingleNode("Name").InnerText = MyPublishingPageField.Name;
                root.SelectSingleNode("IsValueType").InnerText = MyPublishingPageField.IsValueType.ToString();
                root.SelectSingleNode("ReuseInSharePoint").InnerText = false.ToString();
                // A non-value-type field passes only when the number of stored
                // PublishingPageFieldProperty elements equals its current property count. For
                // example, 3 stored elements against 2 properties returns false and leaves the
                // stored XML unchanged.
                if (MyPublishingPageField.IsValueType == false)
                {
                    int CurrentFieldPropertyCount = root.SelectNodes("PublishingPageFieldProperty").Count;
                    int NewFieldPropertyCount = MyPublishingPageField.PublishingPageFieldProperties.Count;
                    if (CurrentFieldPropertyCount != NewFieldPropertyCount)
                    {
                        return false;
                    }

                }
                else
                {
                    // For a value-type field, zero or one stored property element is accepted; two
                    // or more return false without writing back.
                    if (MyPublishingPageField.IsValueType == true && root.SelectNodes("PublishingPageFieldProperty").Count > 1)
                    {
                        return false;

                    }
                }


                // Only after the checks pass is the updated XML written back to both Value and
                // MetaData of the same field, keeping the two identical as CreatePageFieldXmlField
                // left them.
                if (MyXmlFieldPart.Scope.ToUpper() == "PROCESS")
                {
                    Event.Activity.Process.XmlFields[MyXmlFieldPart.XmlFieldName].Value = document.OuterXml;
                    ((NamedObject)Event.Activity.Process.XmlFields[MyXmlFieldPart.XmlFieldName]).MetaData = document.OuterXml;
                }
                else if (MyXmlFieldPart.Scope.ToUpper() == "ACTIVITY")
                {
                    Event.Activity.XmlFields[MyXmlFieldPart.XmlFieldName].Value = document.OuterXml;
                    ((NamedObject)Event.Activity.XmlFields[MyXmlFieldPart.XmlFieldName]).MetaData = document.OuterXml;
                }

            }
            catch (Exception ex)
            {
                string msg = ex.Message;
                return false;
            }
            // True means the stored field matched the page field's shape and was rewritten with
            // its current name and type flag.
            return true;

        }

        #endregion Methods 

        #region Properties (5) 

        /// <summary>
        /// Gets or sets the page layout.
        /// </summary>
        /// <value>The page layout.</value>
        public PublishingPageLayout PageLayout
        {
            get
            {
                // A null field is replaced by a new layout owned by this object and assigned
                // through the setter, so the getter also rebuilds the layout after Dispose has
                // cleared it.
                if (_pageLayout == null)
                    PageLayout = new PublishingPageLayout(this);

                return _pageLayout;
            }
            set
            {
                // The field is passed by reference under the name PageLayout, which is also its
                // serialization key.
                this.OnNotifyPropertyChanged("PageLayout", ref _pageLayout, value);
            }
        }

        /// <summary>
        /// Gets or sets the publishing page fields.
        /// </summary>
        /// <value>The publishing page fields.</value>
        public PublishingPageFields PublishingPageFields
        {
            get
            {
                // A null field is replaced by a new empty collection owned by this object before
                // it is returned.
                if (_publishingPageFields == null)
                    PublishingPageFields = new PublishingPageFields(this);

                return this._publishingPageFields;
            }
            set
            {
                this.OnNotifyPropertyChanged("PublishingPageFields", ref _publishingPageFields, value);
            }
        }

        /// <summary>
        /// Gets or sets the publishing page web parts.
        /// </summary>
        /// <value>The publishing page web parts.</value>
        public PublishingPageWebParts PublishingPageWebParts
        {
            get
            {
                // A null field is replaced by a new empty collection owned by this object before
                // it is returned.
                if (_publishingPageWebParts == null)
                    PublishingPageWebParts = new PublishingPageWebParts(this);

                return this._publishingPageWebParts;
            }
            set
            {
                this.OnNotifyPropertyChanged("PublishingPageWebParts", ref _publishingPageWebParts, value);
            }
        }

        /// <summary>
        /// Gets or sets the publishing page web part zones.
        /// </summary>
        /// <value>The publishing page web part zones.</value>
        public PublishingPageWebPartZones PublishingPageWebPartZones
        {
            get
            {
                // A null field is replaced by a new empty collection owned by this object before
                // it is returned.
                if (_publishingPageWebPartZones == null)
                    PublishingPageWebPartZones = new PublishingPageWebPartZones(this);

                return this._publishingPageWebPartZones;
            }
            set
            {
                this.OnNotifyPropertyChanged("PublishingPageWebPartZones", ref _publishingPageWebPartZones, value);
            }
        }

        /// <summary>
        /// Gets or sets the mappings.
        /// </summary>
        /// <value>The mappings.</value>
        public PublishingPageFieldContentMappings Mappings
        {
            get
            {
                if (_mappings == null)
                    Mappings = new PublishingPageFieldContentMappings(this);

                return this._mappings;
            }
            set
            {
                // The change name passed here is PublishingPageFieldContentMappings, the
                // serialization key, rather than the property name Mappings.
                this.OnNotifyPropertyChanged("PublishingPageFieldContentMappings", ref _mappings, value);
            }
        }
        

        #endregion Properties 
    }
}
