/*
 * Models one activity of a workflow process in the designer. Its settings live in the base class
 * property bag through SetProperty and the typed getters, and its incoming FromLines and outgoing
 * Lines tie it to other activities of the parent Process. Load reads an Activity element into
 * those properties, and GetXml and GetLayoutXml write them back out as process and layout XML, so
 * element and attribute names on both sides must stay in step. Delete reworks the parent's shared
 * Lines and Activities lists, moving or relinking lines and then repairing every activity's Level.
 * Escalation, wizard and client settings can be snapshotted and restored, so a drop onto the
 * activity can be reverted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Globalization;
using System.ComponentModel;

namespace SourceCode.WebDesigner.Designer.ObjectModel
{
    /// <summary>
    /// Level acts as depth in the process tree. A line whose target has a higher Level than its
    /// source is treated as a forward line, and any other as a back line. Delete and the level
    /// routines work to keep each non-start activity exactly one level below at least one of its
    /// sources.
    /// </summary>
    public class Activity : MVCBaseObject, IUnique
    {
        /// <summary>
        /// parentProcess becomes the parent and is handed to the line and escalation lists, level
        /// seeds Level, and any fromLines become the first incoming lines. A null fromLines array
        /// is allowed and adds nothing.
        /// </summary>
        public Activity(Process parentProcess, long level, params Line[] fromLines)
        {
            _parent = parentProcess;
            // FromLines and Lines are bound to parentProcess; OverrideParent and SetNewParent
            // rebind them later.
            this.SetProperty("FromLines", new EventedList<Line>(parentProcess));
            this.FromLines.CheckUniqueness = true; //Ensures that the Lines do not exist already if we try and add to PromotedLines from a different activity
            if (fromLines != null)
                foreach (Line line in fromLines)
                    this.FromLines.Add(line);
            this.SetProperty("Level", level);
            this.SetProperty("Lines", new EventedList<Line>(parentProcess));
            // DisplayName and Description are registered with validation types, while the other
            // settings get plain defaults. Every typed property below reads and writes under the
            // same key string, so a renamed key must change in both places.
            this.SetProperty("DisplayName", string.Empty, ValidationTypes.Extensive);
            this.SetProperty("Name", string.Empty);
            this.SetProperty("IsLocked", false);
            this.SetProperty("Description", string.Empty, ValidationTypes.Simple);
            this.SetProperty("Notes", string.Empty);
            this.SetProperty("Actions", string.Empty);
            this.SetProperty("DestinationSets", new EventedList<DestinationSet>());
            this.SetProperty("ClientEmailData", string.Empty);
            this.DestinationSets.CheckUniqueness = true;
            // The defaults leave the legacy escalation off: NoEscalate is true, so GetXml writes
            // no Escalation element until it is cleared.
            this.SetProperty("NoEscalate", true);
            this.SetProperty("EscalateAfter", false);
            this.SetProperty("EscalateOn", false);
            // The casts store these values as longs, the type their getters read them back as.
            this.SetProperty("EscalateAfterDays", (long)0.0);
            this.SetProperty("EscalateAfterHours", (long)0.0);
            this.SetProperty("EscalateAfterMinutes", (long)0.0);
            this.SetProperty("EscalateAfterSeconds", (long)0.0);
            this.SetProperty("EscalateOnDateAfter", false);
            // EscalateDate defaults to the local time at which the activity is constructed.
            this.SetProperty("EscalateDate", DateTime.Now);
            this.SetProperty("EscalateTimeHour", (long)0.0);
            this.SetProperty("EscalateTimeMinute", (long)0.0);
            this.SetProperty("EscalateTimeSecond", (long)0.0);
            this.SetProperty("EscalateRepeat", (long)0.0);
            this.SetProperty("EscalationMail", string.Empty);
            this.SetProperty("MultiEscalations", new EventedList<Escalation>(parentProcess));
            this.SetProperty("WizardPageCount", (long)0.0);
            this.SetProperty("WizardURL", string.Empty);
            this.SetProperty("SilverlightWizardXml", string.Empty);
            this.SetProperty("WizardDropImage", string.Empty);
            this.SetProperty("WizardWizardImage", string.Empty);
            this.SetProperty("WizardNext", string.Empty);
            this.SetProperty("WizardPrevious", string.Empty);
            this.SetProperty("WizardFinish", string.Empty);
            this.SetProperty("WizardEventXml", string.Empty);
            this.SetProperty("WizardDisplayContext", true);
            this.SetProperty("Top", (long)0.0);
            this.SetProperty("Left", (long)0.0);
            this.SetProperty("SpecifyUsersAtRuntime", false);
            this.SetProperty("SerialActivity", false);
            this.SetProperty("WhereData", string.Empty);
            this.SetProperty("WhatData", string.Empty);
            this.SetProperty("FormPluginData", string.Empty);
            this.SetProperty("Notification", false);
            // MergeAll starts true, which GetXml writes as a MergeRule of type Any; MergeLineNames
            // only takes part once MergeAll is false.
            this.SetProperty("MergeAll", true);
            this.SetProperty("MergeLineNames", new List<string>());
            this.SetProperty("CredentialsXml", string.Empty);
            // BatchProcessed defaults to true here, but Load overwrites it in every case, either
            // from the element or from the process context type.
            this.SetProperty("BatchProcessed", true);
            this.SetProperty("CustomClient", false);
            this.SetProperty("Plugin", string.Empty);

            // The handlers are attached only after the initial fromLines were added, so those
            // first additions raise none of them.
            this.FromLines.ItemAdded += new EventHandler<EventedListItemAddedEventArgs<Line>>(FromLines_ItemAdded);
            this.FromLines.ItemRemoved += new EventHandler<EventedListItemRemovedEventArgs<Line>>(FromLines_ItemRemoved);

            this.Lines.ItemAdded += new EventHandler<EventedListItemAddedEventArgs<Line>>(Lines_ItemAdded);
            this.Lines.ItemRemoved += new EventHandler<EventedListItemRemovedEventArgs<Line>>(Lines_ItemRemoved);
        }
        /// <summary>
        /// Help id taken from the wizard event XML. The WizardEventXml setter sets it, using -1
        /// when that XML has no HelpId; it stays 0 until any wizard XML is set.
        /// </summary>
        private int _wizardEventHelpId;

        /// <summary>
        /// Holds the newer escalations. Load fills it from MultiEscal and from a converted
        /// SilverlightEmail escalation, and GetXml always writes it through GetEscalationsXml.
        /// </summary>
        public EventedList<Escalation> MultiEscalations
        {
            get { return GetPropertyAsObject("MultiEscalations") as EventedList<Escalation>; }
        }

        /// <summary>
        /// True writes the merge rule type Any. False writes All together with the outcomes named
        /// in MergeLineNames.
        /// </summary>
        public bool MergeAll
        {
            get { return GetPropertyAsBoolean("MergeAll"); }
            set { SetProperty("MergeAll", value); }
        }

        /// <summary>
        /// Raw markup of the Credentials element from Load, appended to GetXml output unchanged.
        /// </summary>
        public string CredentialsXml
        {
            get { return GetPropertyAsString("CredentialsXml"); }
            set { SetProperty("CredentialsXml", value); }
        }

        /// <summary>
        /// Only used when MergeAll is false
        /// </summary>
        public List<string> MergeLineNames
        {
            // Names that GetXml matches against the process's Lines. Load appends to this list
            // without clearing it first.
            get { return GetPropertyAsObject("MergeLineNames") as List<string>; }
        }

        private void CheckLineLabels()
        {
        }

        /// <summary>
        /// Each change to Lines or FromLines calls CheckLineLabels.
        /// </summary>
        void Lines_ItemRemoved(object sender, EventedListItemRemovedEventArgs<Line> e)
        {
            CheckLineLabels();
        }

        void Lines_ItemAdded(object sender, EventedListItemAddedEventArgs<Line> e)
        {
            CheckLineLabels();
        }

        void FromLines_ItemRemoved(object sender, EventedListItemRemovedEventArgs<Line> e)
        {
            CheckLineLabels();
        }

        void FromLines_ItemAdded(object sender, EventedListItemAddedEventArgs<Line> e)
        {
            CheckLineLabels();
        }

        /// <summary>
        /// Markup of the ClientEmail children from Load; GetXml writes it only while WizardEventXml
        /// is empty.
        /// </summary>
        public string ClientEmailData
        {
            get { return GetPropertyAsString("ClientEmailData"); }
            set { SetProperty("ClientEmailData", value); }
        }

        /// <summary>
        /// What, Where and FormPluginData hold the concatenated markup of their element's children,
        /// which is why GetXml writes them back without escaping.
        /// </summary>
        public string WhatData
        {
            get { return GetPropertyAsString("WhatData"); }
            set { SetProperty("WhatData", value); }
        }

        public bool Notification
        {
            get { return GetPropertyAsBoolean("Notification"); }
            set { SetProperty("Notification", value); }
        }

        public string WhereData
        {
            get { return GetPropertyAsString("WhereData"); }
            set { SetProperty("WhereData", value); }
        }

        public string FormPluginData
        {
            get { return GetPropertyAsString("FormPluginData"); }
            set { SetProperty("FormPluginData", value); }
        }

        /// <summary>
        /// Written as the serial attribute of the Destinations element.
        /// </summary>
        public bool SerialActivity
        {
            get { return GetPropertyAsBoolean("SerialActivity"); }
            set { SetProperty("SerialActivity", value); }
        }

        /// <summary>
        /// Selects Editable or Fixed destinations in GetXml. Together with a single empty
        /// destination set, it also selects the runtime user icon.
        /// </summary>
        public bool SpecifyUsersAtRuntime
        {
            get { return GetPropertyAsBoolean("SpecifyUsersAtRuntime"); }
            set { SetProperty("SpecifyUsersAtRuntime", value); }
        }

        /// <summary>
        /// Canvas position, written as Y and X in the layout XML.
        /// </summary>
        public long Top
        {
            get { return GetPropertyAsLong("Top"); }
            set { SetProperty("Top", value); }
        }

        public long Left
        {
            get { return GetPropertyAsLong("Left"); }
            set { SetProperty("Left", value); }
        }

        /// <summary>
        /// True when any incoming line starts at the parent process's start activity, and false
        /// when there are no incoming lines. Parent must be a Process.
        /// </summary>
        public bool IsFromStartActivity
        {
            get
            {
                Activity startActivity = (Parent as Process).StartActivity;
                foreach (Line line in FromLines)
                    if (line.From == startActivity)
                        return true;
                return false;
            }
        }

        public bool WizardDisplayContext
        {
            get { return GetPropertyAsBoolean("WizardDisplayContext"); }
            set { SetProperty("WizardDisplayContext", value); }
        }

        public string WizardDropImage
        {
            get { return GetPropertyAsString("WizardDropImage"); }
            set { SetProperty("WizardDropImage", value); }
        }

        public string WizardWizardImage
        {
            get { return GetPropertyAsString("WizardWizardImage"); }
            set { SetProperty("WizardWizardImage", value); }
        }

        /// <summary>
        /// Incoming lines, with uniqueness checked on add. GetLayoutXml reads FromLines[0] for its
        /// outcome, so a non-start activity needs at least one incoming line when layout is
        /// written.
        /// </summary>
        public EventedList<Line> FromLines
        {
            get { return GetPropertyAsObject("FromLines") as EventedList<Line>; }
        }


        /// <summary>
        /// Name attribute of the current wizard event root. It is kept in a field and refreshed by
        /// the WizardEventXml setter, which compares new XML against it to tell a replaced wizard
        /// from an edited one.
        /// </summary>
        private string _wizardEventName = string.Empty;
        public string WizardEventName
        {
            get { return _wizardEventName; }
            set { _wizardEventName = value; }
        }

        public int WizardEventHelpId
        {
            get { return _wizardEventHelpId; }
        }

        /// <summary>
        /// Setting empty XML, or XML whose root name attribute differs from _wizardEventName, first
        /// removes the old wizard's reference fields and data fields. That removal must run before
        /// SetProperty because both helpers parse the current WizardEventXml. Non-empty XML must
        /// parse, and its root needs exactly one name attribute and exactly one EventPageDetails
        /// child, or Single throws. For example, replacing wizard A with wizard B clears A's
        /// fields, while saving edited XML still named A keeps them.
        /// </summary>
        public string WizardEventXml
        {
            get { return GetPropertyAsString("WizardEventXml"); }
            set
            {
                // When the old XML was non-empty, the new document is parsed here and reused
                // below, so it is not parsed twice.
                XDocument newDocument = null;
                if (!string.IsNullOrEmpty(WizardEventXml))
                {
                    bool newWizardIsEmpty = string.IsNullOrEmpty(value);
                    if (!newWizardIsEmpty)
                        newDocument = XDocument.Parse(value);

                    if (newWizardIsEmpty || ((newDocument.Root.Attributes().Single(tmp => tmp.Name == "name")).Value != _wizardEventName))
                    {
                        // The Wizard was removed or completely changed, therefore we need to remove its references from the DataFields and ReferenceFields.
                        RemoveApplicableItemReferences();
                        RemoveApplicableDataFields();
                    }
                }
                SetProperty("WizardEventXml", value);
                if (!string.IsNullOrEmpty(value))
                {
                    if (newDocument == null)
                        newDocument = XDocument.Parse(value);
                    // The name is cached so the next assignment can detect a different wizard.
                    _wizardEventName = newDocument.Root.Attributes().Single(tmp => tmp.Name == "name").Value;

                    // A HelpId child of EventPageDetails must hold an integer for Int32.Parse;
                    // without one, the id becomes -1.
                    if (newDocument.Root.Elements().Single(tmp => tmp.Name == "EventPageDetails").Elements().Count(tmp => tmp.Name == "HelpId") > 0)
                        _wizardEventHelpId = Int32.Parse(newDocument.Root.Elements().Single(tmp => tmp.Name == "EventPageDetails").Elements().Single(tmp => tmp.Name == "HelpId").Value);
                    else
                        _wizardEventHelpId = -1;
                }
            }
        }

        /// <summary>
        /// Removes from the parent process every ReferenceField whose Name and Type both match the
        /// wizard's item reference. A pair placed directly under EventPageDetails wins and returns
        /// early; otherwise each Reference child carrying both values is handled in turn.
        /// EventPageDetails must exist whenever WizardEventXml is set.
        /// </summary>
        internal void RemoveApplicableItemReferences()
        {
            if (!string.IsNullOrEmpty(WizardEventXml))
            {
                XDocument activityXML = XDocument.Parse(WizardEventXml);
                XElement eventPageDetailsElement = activityXML.Root.Element("EventPageDetails");

                if (eventPageDetailsElement.Element("ItemReferenceName") != null && eventPageDetailsElement.Element("ItemReferenceType") != null)
                {
                    string itemReferenceName = eventPageDetailsElement.Element("ItemReferenceName").Value;
                    string itemReferenceType = eventPageDetailsElement.Element("ItemReferenceType").Value;
                    Process process = Parent as Process;
                    // ToArray iterates a snapshot, so removing from ReferenceFields inside the
                    // loop does not disturb the enumeration.
                    foreach (ReferenceField referenceField in process.ReferenceFields.ToArray())
                    {
                        if (referenceField.Name == itemReferenceName && referenceField.Type == itemReferenceType)
                            process.ReferenceFields.Remove(referenceField);
                    }
                    return;
                }

                if (eventPageDetailsElement.Element("Reference") != null)
                {
                    foreach (XElement referenceElement in eventPageDetailsElement.Elements("Reference"))
                    {
                        if (referenceElement.Element("ItemReferenceName") != null && referenceElement.Element("ItemReferenceType") != null)
                        {
                            string itemReferenceName = referenceElement.Element("ItemReferenceName").Value;
                            string itemReferenceType = referenceElement.Element("ItemReferenceType").Value;
                            Process process = Parent as Process;
                            foreach (ReferenceField referenceField in process.ReferenceFields.ToArray())
                            {
                                if (referenceField.Name == itemReferenceName && referenceField.Type == itemReferenceType)
                                    process.ReferenceFields.Remove(referenceField);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes every process DataField whose Name equals, case-sensitively, a DataFieldName
        /// listed under EventPageDetails/DataFields in the current wizard XML. Children without a
        /// DataFieldName are skipped.
        /// </summary>
        internal void RemoveApplicableDataFields()
        {
            if (!string.IsNullOrEmpty(WizardEventXml))
            {
                XDocument activityXML = XDocument.Parse(WizardEventXml);
                if (activityXML.Root.Element("EventPageDetails").Element("DataFields") != null)
                {
                    foreach (XElement dataFieldElement in activityXML.Root.Element("EventPageDetails").Element("DataFields").Elements())
                    {
                        if (dataFieldElement.Element("DataFieldName") != null)
                        {
                            string dataFieldName = dataFieldElement.Element("DataFieldName").Value;
                            Process process = Parent as Process;
                            // The snapshot from ToArray lets matching fields be removed while
                            // looping.
                            foreach (DataField dataField in process.DataFields.ToArray())
                            {
                                if (dataField.Name.Equals(dataFieldName))
                                    process.DataFields.Remove(dataField);
                            }
                        }
                    }
                }
            }
        }

        public string WizardNext
        {
            get { return GetPropertyAsString("WizardNext"); }
            set { SetProperty("WizardNext", value); }
        }

        public string WizardPrevious
        {
            get { return GetPropertyAsString("WizardPrevious"); }
            set { SetProperty("WizardPrevious", value); }
        }

        public string WizardFinish
        {
            get { return GetPropertyAsString("WizardFinish"); }
            set { SetProperty("WizardFinish", value); }
        }

        public string WizardURL
        {
            get { return GetPropertyAsString("WizardURL"); }
            set { SetProperty("WizardURL", value); }
        }

        public string SilverlightWizardXml
        {
            get { return GetPropertyAsString("SilverlightWizardXml"); }
            set { SetProperty("SilverlightWizardXml", value); }
        }

        public long WizardPageCount
        {
            get { return GetPropertyAsLong("WizardPageCount"); }
            set { SetProperty("WizardPageCount", value); }
        }

        public string EscalationMail
        {
            get { return GetPropertyAsString("EscalationMail"); }
            set { SetProperty("EscalationMail", value); }
        }

        public bool NoEscalate
        {
            get { return GetPropertyAsBoolean("NoEscalate"); }
            set { SetProperty("NoEscalate", value); }
        }

        public bool EscalateAfter
        {
            get { return GetPropertyAsBoolean("EscalateAfter"); }
            set { SetProperty("EscalateAfter", value); }
        }

        public bool EscalateOn
        {
            get { return GetPropertyAsBoolean("EscalateOn"); }
            set { SetProperty("EscalateOn", value); }
        }

        public long EscalateAfterDays
        {
            get { return GetPropertyAsLong("EscalateAfterDays"); }
            set { SetProperty("EscalateAfterDays", value); }
        }

        public long EscalateAfterHours
        {
            get { return GetPropertyAsLong("EscalateAfterHours"); }
            set { SetProperty("EscalateAfterHours", value); }
        }

        public long EscalateAfterMinutes
        {
            get { return GetPropertyAsLong("EscalateAfterMinutes"); }
            set { SetProperty("EscalateAfterMinutes", value); }
        }

        public long EscalateAfterSeconds
        {
            get { return GetPropertyAsLong("EscalateAfterSeconds"); }
            set { SetProperty("EscalateAfterSeconds", value); }
        }

        public bool EscalateOnDateAfter
        {
            get { return GetPropertyAsBoolean("EscalateOnDateAfter"); }
            set { SetProperty("EscalateOnDateAfter", value); }
        }



        public long EscalateTimeSecond
        {
            get { return GetPropertyAsLong("EscalateTimeSecond"); }
            set { SetProperty("EscalateTimeSecond", value); }
        }

        public long EscalateTimeMinute
        {
            get { return GetPropertyAsLong("EscalateTimeMinute"); }
            set { SetProperty("EscalateTimeMinute", value); }
        }

        public long EscalateTimeHour
        {
            get { return GetPropertyAsLong("EscalateTimeHour"); }
            set { SetProperty("EscalateTimeHour", value); }
        }

        public DateTime EscalateDate
        {
            get { return GetPropertyAsDateTime("EscalateDate"); }
            set { SetProperty("EscalateDate", value); }
        }

        public long EscalateRepeat
        {
            get { return GetPropertyAsLong("EscalateRepeat"); }
            set { SetProperty("EscalateRepeat", value); }
        }

        /// <summary>
        /// The setter stores the new list only when it differs in count or, position by position,
        /// by IsTheSameAs. Assigning an equivalent list keeps the existing one and skips
        /// SetProperty. Order matters: the same sets in a different order count as different. A
        /// null value throws.
        /// </summary>
        public EventedList<DestinationSet> DestinationSets
        {
            get { return GetPropertyAsObject("DestinationSets") as EventedList<DestinationSet>; }

            set
            {
                bool identical = (value.Count == (DestinationSets.Count));
                if (identical)
                {
                    for (int i = 0; i < value.Count; i++)
                    {
                        if (!value[i].IsTheSameAs(DestinationSets[i]))
                        {
                            identical = false;
                            break;
                        }
                    }
                }
                if (!identical)
                {
                    SetProperty("DestinationSets", value);
                }
            }
        }

        public EventedList<Line> Lines
        {
            get { return GetPropertyAsObject("Lines") as EventedList<Line>; }
        }

        /// <summary>
        /// Trimmed on set; a null value throws.
        /// </summary>
        public string DisplayName
        {
            get { return GetPropertyAsString("DisplayName"); }
            set { SetProperty("DisplayName", value.Trim()); }
        }

        /// <summary>
        /// Not seeded in the constructor. It is written as the autoGenerateOutcomes attribute of
        /// the Outcomes element.
        /// </summary>
        public bool AutoGenerateOutcomes
        {
            get { return GetPropertyAsBoolean("AutoGenerateOutcomes"); }
            set { SetProperty("AutoGenerateOutcomes", value); }
        }

        /// <summary>
        /// Load forces this to true when the activity element has no guid attribute. GetXml writes
        /// it as islocked.
        /// </summary>
        public bool IsLocked
        {
            get { return GetPropertyAsBoolean("IsLocked"); }
            set { SetProperty("IsLocked", value); }
        }

        /// <summary>
        /// Trimmed like DisplayName. Load sets it from the name attribute, or from displayname when
        /// the guid attribute is absent.
        /// </summary>
        public string Name
        {
            get { return GetPropertyAsString("Name"); }
            set { SetProperty("Name", value.Trim()); }
        }

        public string Notes
        {
            get { return GetPropertyAsString("Notes"); }
            set { SetProperty("Notes", value); }
        }

        public string Description
        {
            get { return GetPropertyAsString("Description"); }
            set { SetProperty("Description", value); }
        }

        public bool BatchProcessed
        {
            get { return GetPropertyAsBoolean("BatchProcessed"); }
            set { SetProperty("BatchProcessed", value); }
        }

        public bool CustomClient
        {
            get { return GetPropertyAsBoolean("CustomClient"); }
            set { SetProperty("CustomClient", value); }
        }

        public string Plugin
        {
            get { return GetPropertyAsString("Plugin"); }
            set { SetProperty("Plugin", value); }
        }

        /// <summary>
        /// Carriage-return separated action names. Setting is silently ignored on the parent's
        /// start activity; RestoreClientSettings writes the key directly and so bypasses that
        /// check.
        /// </summary>
        public string Actions
        {
            get { return GetPropertyAsString("Actions"); }
            set
            {
                if (this != (this._parent as Process).StartActivity)
                {
                    SetProperty("Actions", value);
                }
            }
        }

        /// <summary>
        /// Depth in the process tree; Delete and EnsureActivityLevel rewrite it.
        /// </summary>
        public long Level
        {
            get { return GetPropertyAsLong("Level"); }
            set { SetProperty("Level", value); }
        }

        /// <summary>
        /// Marks this activity for deletion and lets each outgoing line flag what hangs below it.
        /// Nothing is removed here; Delete acts on the flags afterwards.
        /// </summary>
        public void DeleteChildren(Process process, Activity rootActivity)
        {
            _flagForDelete = true;
            foreach (Line line in this.Lines)
                line.DeleteChildren(process, rootActivity);
        }

        /// <summary>
        /// Builds this activity's layout element. The start activity gets a 215 by 48 box, no
        /// outcome attributes and no icon. Any other activity gets 220 by 59, the name of its first
        /// incoming line as outcome, its display name as outcomediv, and an icon from GetIcon.
        /// </summary>
        internal string GetLayoutXml()
        {
            StringBuilder output = new StringBuilder();
            output.Append("<WebWorkflowActivityLayoutData guid=\"" + Guid.ToString("B") + "\" name=\"" + EscapeXmlText(Name) +
                            (((this.Parent as Process).StartActivity == this) ? "" : "\" outcome=\"" + EscapeXmlText(FromLines[0].Name) + "\" outcomediv=\"" + EscapeXmlText(DisplayName)) + "\">");
            output.Append("<Width>" + (((this.Parent as Process).StartActivity == this) ? "215" : "220") + "</Width>");
            output.Append("<Height>" + (((this.Parent as Process).StartActivity == this) ? "48" : "59") + "</Height>");
            output.Append("<X>" + Left + "</X>");
            output.Append("<Y>" + Top + "</Y>");
            if (this != (this.Parent as Process).StartActivity)
                output.Append("<Icon>" + GetIcon() + "</Icon>");
            output.Append("</WebWorkflowActivityLayoutData>");
            return output.ToString();
        }

        /// <summary>
        /// Writes the activity without the root attribute.
        /// </summary>
        internal string GetXml()
        {
            return GetXml(false);
        }

        /// <summary>
        /// Escapes the five XML special characters, returning an empty string for null or empty
        /// input. Ampersands are replaced first so the entities added afterwards are not escaped
        /// again: "a&lt;b &amp; c" becomes "a&amp;lt;b &amp;amp; c".
        /// </summary>
        private static string EscapeXmlText(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            return value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;");
        }

        /// <summary>
        /// Serializes the activity to the process XML that Load reads back. Names, descriptions,
        /// notes and actions are escaped. What, Where, FormPluginData, ClientEmail, EscalationMail,
        /// wizard, credentials and plugin values are appended as the markup they already are.
        /// isRootActivity adds root="true".
        /// </summary>
        internal string GetXml(bool isRootActivity)
        {
            StringBuilder output = new StringBuilder();
            // templatetype is ClientSide only for a non-start activity without wizard XML; the
            // start activity and any wizard activity are ServerSide.
            output.Append("<Activity guid=\"" + Guid.ToString("B") + "\"  name=\"" + EscapeXmlText(Name) + "\" displayname=\"" + EscapeXmlText(DisplayName) + "\" templatetype=\"" +
                ((string.IsNullOrEmpty(WizardEventXml) && (this != ((this._parent as Process).StartActivity))) ? "ClientSide" : "ServerSide") +
                (isRootActivity ? "\" root=\"true" : "") + "\" level=\"" + Level + "\" smartobjectguid=\"\" islocked=\"" + IsLocked + "\">");
            if (!string.IsNullOrEmpty(ClientEmailData) && string.IsNullOrEmpty(WizardEventXml))
                output.Append("<ClientEmail>" + ClientEmailData + "</ClientEmail>");
            if (!string.IsNullOrEmpty(WhatData))
                output.Append("<What>" + WhatData + "</What>");
            if (!string.IsNullOrEmpty(WhereData))
                output.Append("<Where>" + WhereData + "</Where>");
            if (!string.IsNullOrEmpty(FormPluginData))
                output.Append("<FormPluginData>" + FormPluginData + "</FormPluginData>");

            // When MergeAll is true, type Any is written with no outcomes, which Load maps back to
            // MergeAll true. When false, All is written with one Outcome per merge name.
            output.Append("<MergeRule type=\"" + ((MergeAll)?"Any":"All") + "\">");
            if (!MergeAll)
            {
                // Each name is matched against the process's Lines in list order, and only the
                // first match is written. A name with no matching line writes nothing.
                foreach (string name in MergeLineNames)
                {
                    foreach (Line l in (Parent as Process).Lines)
                    {
                        if (l.Name == name)
                        {
                            output.Append("<Outcome id=\"" + EscapeXmlText(l.Name) + "\" activity=\"" + EscapeXmlText(l.From.Name) + "\" displayname=\"" + EscapeXmlText(l.From.DisplayName) + "\" />");
                            break;
                        }
                    }
                }
            }
            output.Append("</MergeRule>");


            output.Append("<Notification>" + Notification + "</Notification>");
            output.Append("<Description>" + EscapeXmlText(Description) + "</Description>");
            if (!string.IsNullOrEmpty(Notes))
                output.Append("<Notes>" + EscapeXmlText(Notes) + "</Notes>");
            // minusers and maxusers are always 1; each destination set writes its own XML inside
            // this element.
            output.Append("<Destinations frontend=\"" + ((SpecifyUsersAtRuntime) ? "true" : "false") + "\" minusers=\"1\" maxusers=\"1\" type=\"" +
                ((SpecifyUsersAtRuntime) ? "Editable" : "Fixed") + "\" serial=\"" + SerialActivity + "\">");
            foreach (DestinationSet destinationSet in DestinationSets)
                output.Append(destinationSet.GetXml());
            output.Append("</Destinations>");

            // firsttrue is always True. Each outgoing line contributes its outcome XML in Lines
            // order.
            output.Append(string.Format("<Outcomes firsttrue=\"True\" autoGenerateOutcomes=\"{0}\">", AutoGenerateOutcomes));
            foreach (Line line in Lines)
                output.Append(line.GetOutcomeXml());
            output.Append("</Outcomes>");

            // Actions are written only for activities without wizard XML. The string is trimmed of
            // spaces and line breaks, split on carriage returns, and entries blank after trimming
            // are skipped. So a string with an empty entry between Approve and Reject yields two
            // Action elements.
            if (string.IsNullOrEmpty(WizardEventXml))
            {
                output.Append("<Actions>");
                foreach (string actionString in Actions.Trim(new char[] { ' ', '\r', '\n' }).Split(new char[] { '\r' }))
                    if (!string.IsNullOrEmpty(actionString.Trim(new char[] { ' ', '\r', '\n' })))
                    {
                        output.Append("<Action name=\"" + EscapeXmlText(actionString) + "\">");
                        output.Append("<Description />");
                        output.Append("</Action>");
                    }
                output.Append("</Actions>");
            }
            // The legacy single escalation is written only when NoEscalate is false. type is On
            // when EscalateOn is set and After otherwise; andafter appears only when both
            // EscalateOn and EscalateOnDateAfter are set.
            if (!NoEscalate)
            {
                output.Append("<Escalation repeat=\"" + EscalateRepeat + "\" type=\"" + ((EscalateOn) ? "On" : "After") + "\"" +
                    ((EscalateOnDateAfter && EscalateOn) ? " andafter=\"" + EscalateOnDateAfter.ToString() + "\"" : "") + ">");


                // The After block is written for an After escalation and also for an On escalation
                // marked andafter, so the After values still go out in that case.
                if (EscalateAfter || (EscalateOnDateAfter && EscalateOn))
                {
                    output.Append("<After>");
                    output.Append("<Days>" + EscalateAfterDays + "</Days>");
                    output.Append("<Hours>" + EscalateAfterHours + "</Hours>");
                    output.Append("<Minutes>" + EscalateAfterMinutes + "</Minutes>");
                    output.Append("<Seconds>" + EscalateAfterSeconds + "</Seconds>");
                    output.Append("</After>");
                }
                if (EscalateOn)
                {
                    output.Append("<On>");
                    // Both ToLongDateString here and Load's DateTime.Parse use the current
                    // culture.
                    output.Append("<Date>" + EscalateDate.ToLongDateString() + "</Date>");
                    output.Append("<Hours>" + EscalateTimeHour + "</Hours>");
                    output.Append("<Minutes>" + EscalateTimeMinute + "</Minutes>");
                    output.Append("<Seconds>" + EscalateTimeSecond + "</Seconds>");
                    output.Append("</On>");
                }
                // EscalationMail is the stored Mail or SilverlightEmail element markup, appended
                // as is.
                output.Append(EscalationMail);
                output.Append("</Escalation>");
            }
            // The MultiEscal block is always written, even when it holds no escalations.
            output.Append(GetEscalationsXml());

            if (!string.IsNullOrEmpty(WizardEventXml))
                output.Append(WizardEventXml);

            if (!string.IsNullOrEmpty(CredentialsXml))
                output.Append(CredentialsXml);
            // MetaData, Priority and Slots are fixed values. The Boolean properties print as True
            // or False.
            output.Append("<MetaData />");
            output.Append("<Priority>1</Priority>");
            output.Append("<Slots>1</Slots>");
            output.Append("<BatchProcessed>" + BatchProcessed + "</BatchProcessed>");
            output.Append("<CustomClient>" + CustomClient + "</CustomClient>");
            if (!string.IsNullOrEmpty(Plugin))
                output.Append("<Plugin>" + Plugin + "</Plugin>");
            output.Append("</Activity>");
            return output.ToString();
        }

        /// <summary>
        /// Fills this activity from an Activity element in the form GetXml writes. Single calls
        /// make the listed elements and attributes mandatory and throw when one is missing or
        /// repeated; Count checks guard the optional ones. Values go through the property setters,
        /// so their rules hold here too: Actions is dropped on the start activity, and
        /// WizardEventXml refreshes the cached wizard name and help id.
        /// </summary>
        public void Load(XElement elActivity)
        {
            bool activityGuidMissing = false;
            // With a guid attribute, the guid, display name and name are taken directly. Without
            // one, the name attribute itself must parse as a Guid, the display name is also used
            // as Name, and the activity is locked below.
            XAttribute activityGuid = elActivity.Attributes().FirstOrDefault(tmp => tmp.Name == "guid");
            if (activityGuid != null)
            {
                Guid = new Guid(activityGuid.Value);
                DisplayName = elActivity.Attributes().Single(tmp => tmp.Name == "displayname").Value;
                Name = elActivity.Attributes().Single(tmp => tmp.Name == "name").Value;
            }
            else
            {
                Guid = Guid.Parse(elActivity.Attributes().Single(tmp => tmp.Name == "name").Value);
                DisplayName = elActivity.Attributes().Single(tmp => tmp.Name == "displayname").Value;
                Name = elActivity.Attributes().Single(tmp => tmp.Name == "displayname").Value;
                activityGuidMissing = true;
            }

            if (activityGuidMissing)
            {
                //If the GUID was not defined,set the activity as being a locked state
                this.IsLocked = true;
            }
            else
            {
                // islocked is optional. A value that TryParse rejects leaves IsLocked as it was.
                XAttribute islockedatt = elActivity.Attributes().FirstOrDefault(tmp => tmp.Name == "islocked");
                bool islocked = false;
                if (islockedatt != null)
                {
                    if (Boolean.TryParse(islockedatt.Value, out islocked) == true)
                    {
                        this.IsLocked = islocked;
                    }
                }
            }

            // Description is required; level, Notes and Notification are optional.
            Description = elActivity.Elements().Single(tmp => tmp.Name == "Description").Value;
            if (elActivity.Attributes().Count(tmp => tmp.Name == "level") > 0)
                Level = long.Parse(elActivity.Attributes().Single(tmp => tmp.Name == "level").Value);
            if (elActivity.Elements().Count(tmp => tmp.Name == "Notes") > 0)
                Notes = elActivity.Elements().Single(tmp => tmp.Name == "Notes").Value;
            if (elActivity.Elements().Count(tmp => tmp.Name == "Notification") > 0)
                Notification = bool.Parse(elActivity.Elements().Single(tmp => tmp.Name == "Notification").Value);

            if (elActivity.Elements().Count(tmp => tmp.Name == "MergeRule") > 0)
            {
                XElement mergeRule = elActivity.Elements().Single(tmp => tmp.Name == "MergeRule");
                // type is compared case-insensitively. any gives MergeAll true; anything else
                // reads the id attribute of every child as a merge line name.
                if (mergeRule.Attributes().Single(tmp => tmp.Name == "type").Value.ToLower() == "any")
                    this.MergeAll = true;
                else
                {
                    this.MergeAll = false;
                    foreach (XElement outcome in mergeRule.Elements())
                    {
                        this.MergeLineNames.Add(outcome.Attributes().Single(tmp => tmp.Name == "id").Value);
                    }
                }
            }

            //Catch any values that used to be defined in the xml file of the Client & Server Emails. This no longer holds this functionality
            XElement elHtmlCode = elActivity.Elements().Count(tmp => tmp.Name == "ClientEmail") > 0 ? elActivity.Elements().Single(tmp => tmp.Name == "ClientEmail") : null;
            // Only child elements are concatenated, each as its markup, so bare text inside
            // ClientEmail is not kept. A missing element yields an empty string. What,
            // FormPluginData and Where follow the same pattern below.
            string clientEmailHtmlString = "";
            if (elHtmlCode != null)
                foreach (XElement ex in elHtmlCode.Elements())
                    clientEmailHtmlString += ex.ToString();
            ClientEmailData = clientEmailHtmlString;

            elHtmlCode = elActivity.Elements().Count(tmp => tmp.Name == "What") > 0 ? elActivity.Elements().Single(tmp => tmp.Name == "What") : null;
            string whatData = "";
            if (elHtmlCode != null)
                foreach (XElement ex in elHtmlCode.Elements())
                    whatData += ex.ToString();
            WhatData = whatData;

            elHtmlCode = elActivity.Elements().Count(tmp => tmp.Name == "FormPluginData") > 0 ? elActivity.Elements().Single(tmp => tmp.Name == "FormPluginData") : null;
            string formPluginData = "";
            if (elHtmlCode != null)
                foreach (XElement ex in elHtmlCode.Elements())
                    formPluginData += ex.ToString();
            FormPluginData = formPluginData;

            elHtmlCode = elActivity.Elements().Count(tmp => tmp.Name == "Where") > 0 ? elActivity.Elements().Single(tmp => tmp.Name == "Where") : null;
            string whereData = "";
            if (elHtmlCode != null)
                foreach (XElement ex in elHtmlCode.Elements())
                    whereData += ex.ToString();
            WhereData = whereData;

            // Wizard
            IEnumerable<XElement> eventElements = elActivity.Elements().Where(tmp2 => tmp2.Name == "Event");
            if (eventElements.Count() > 0)
            {
                // Only the first Event element is used. Assigning WizardEventXml runs its setter,
                // which parses the XML and may remove the references of a differently named wizard
                // already on this activity.
                XElement eventElement = eventElements.First();
                WizardEventXml = eventElement.ToString();

                // EventPageDetails, DropImage and WizardImage are required. SilverlightWizard is
                // stored as whole element markup when present.
                IEnumerable<XElement> eventPageDetails = eventElement.Elements().Single(tmp => tmp.Name == "EventPageDetails").Elements();
                WizardDropImage = eventPageDetails.Single(tmp => tmp.Name == "DropImage").Value;
                WizardWizardImage = eventPageDetails.Single(tmp => tmp.Name == "WizardImage").Value;
                if (eventPageDetails.Count(tmp => tmp.Name == "SilverlightWizard") > 0)
                    SilverlightWizardXml = eventPageDetails.Single(tmp => tmp.Name == "SilverlightWizard").ToString();
                // The older wizard fields are read only while SilverlightWizardXml is still empty,
                // and then all six are required. PageCount must parse as a long and DisplayContext
                // as a Boolean.
                if (string.IsNullOrEmpty(SilverlightWizardXml))
                {
                    WizardFinish = eventPageDetails.Single(tmp => tmp.Name == "FinishButton").Value;
                    WizardNext = eventPageDetails.Single(tmp => tmp.Name == "NextButton").Value;
                    WizardDisplayContext = bool.Parse(eventPageDetails.Single(tmp => tmp.Name == "DisplayContext").Value);
                    WizardPageCount = long.Parse(eventPageDetails.Single(tmp => tmp.Name == "PageCount").Value);
                    WizardPrevious = eventPageDetails.Single(tmp => tmp.Name == "PreviousButton").Value;
                    WizardURL = eventPageDetails.Single(tmp => tmp.Name == "Url").Value;
                }
            }

            // Destinations
            if (elActivity.Elements().Where(tmp => tmp.Name == "Destinations").Count() > 0)
            {
                // frontend and serial are required and must parse as Booleans. Each DestinationSet
                // child becomes a set. Bare Destination children all go into the first set, which
                // is created with an empty argument when none exists yet.
                XElement elDestinations = elActivity.Elements().Single(tmp => tmp.Name == "Destinations");
                SpecifyUsersAtRuntime = bool.Parse(elDestinations.Attributes().Single(tmp => tmp.Name == "frontend").Value);
                SerialActivity = bool.Parse(elDestinations.Attributes().Single(tmp => tmp.Name == "serial").Value);
                foreach (XElement elDestination in elDestinations.Elements())
                {
                    if (elDestination.Name == "DestinationSet")
                        DestinationSets.Add(new DestinationSet(elDestination));
                    else if (elDestination.Name == "Destination")
                    {
                        if (DestinationSets.Count == 0)
                            DestinationSets.Add(new DestinationSet(""));
                        DestinationSets[0].Destinations.Add(new Destination(elDestination));
                    }
                }
            }

            // Actions
            if (elActivity.Elements().Where(tmp => tmp.Name == "Actions").Count() > 0)
            {
                // Action names are joined with carriage returns and the trailing one is cut off,
                // so Approve and Reject give Approve, a carriage return, then Reject. An Actions
                // element with no children leaves Actions unchanged.
                string actionNames = "";
                foreach (XElement action in elActivity.Elements().Single(tmp => tmp.Name == "Actions").Elements())
                    actionNames += action.Attributes().Single(tmp => tmp.Name == "name").Value + "\r";
                if (!string.IsNullOrEmpty(actionNames))
                    Actions = actionNames.Substring(0, actionNames.Length - 1);
            }

            //Credentials
            if (elActivity.Element("Credentials") != null)
            {
                // Stored as the whole Credentials element markup.
                CredentialsXml = elActivity.Element("Credentials").ToString();
            }

            //Load the multi escalations if they are defined. Else, continue on like normal.
            if (elActivity.Element("MultiEscal") != null)
            {
                //Multi Escal has been defined, get all the escalation defined and add them
                foreach (XElement escalation in elActivity.Element("MultiEscal").Elements())
                {
                    // Each MultiEscal child is loaded into a new Escalation and appended after any
                    // escalations already present.
                    Escalation newEscal = new Escalation();
                    newEscal.Load(escalation);
                    MultiEscalations.Add(newEscal);
                }
            }

            if (elActivity.Elements().Where(tmp => tmp.Name == "Escalation").Count() > 0)
            {
                // Load Escalation information into the old TOP ESCALATION fields
                bool silverlightEmail = false;
                // A legacy Escalation element turns escalation on. repeat is required; andafter is
                // optional and defaults to false.
                XElement elEscalation = elActivity.Elements().Single(tmp => tmp.Name == "Escalation");
                IEnumerable<XAttribute> attributes = elEscalation.Attributes();

                //Load Old Escalation information
                NoEscalate = false;
                EscalateRepeat = long.Parse(attributes.Single(tmp => tmp.Name == "repeat").Value);

                EscalateOnDateAfter = (attributes.Count(tmp => tmp.Name == "andafter") > 0) ? bool.Parse(attributes.Single(tmp => tmp.Name == "andafter").Value) : false;
                // An After block sets EscalateAfter and requires Days, Hours, Minutes and Seconds
                // as longs. An On block does the same for EscalateOn, with a Date and a time of
                // day.
                if (elEscalation.Elements().Count(tmp => tmp.Name == "After") > 0)
                {
                    EscalateAfter = true;
                    XElement elAfter = elEscalation.Elements().Single(tmp => tmp.Name == "After");
                    EscalateAfterDays = long.Parse(elAfter.Elements().Single(tmp => tmp.Name == "Days").Value);
                    EscalateAfterHours = long.Parse(elAfter.Elements().Single(tmp => tmp.Name == "Hours").Value);
                    EscalateAfterMinutes = long.Parse(elAfter.Elements().Single(tmp => tmp.Name == "Minutes").Value);
                    EscalateAfterSeconds = long.Parse(elAfter.Elements().Single(tmp => tmp.Name == "Seconds").Value);
                }

                if (elEscalation.Elements().Count(tmp => tmp.Name == "On") > 0)
                {
                    EscalateOn = true;
                    XElement elOn = elEscalation.Elements().Single(tmp => tmp.Name == "On");
                    EscalateDate = DateTime.Parse(elOn.Elements().Single(tmp => tmp.Name == "Date").Value);
                    EscalateTimeHour = long.Parse(elOn.Elements().Single(tmp => tmp.Name == "Hours").Value);
                    EscalateTimeMinute = long.Parse(elOn.Elements().Single(tmp => tmp.Name == "Minutes").Value);
                    EscalateTimeSecond = long.Parse(elOn.Elements().Single(tmp => tmp.Name == "Seconds").Value);
                }
                // Mail wins over SilverlightEmail when both are present; only a SilverlightEmail
                // triggers the conversion below.
                if (elEscalation.Elements().Count(tmp => tmp.Name == "Mail") > 0)
                {
                    EscalationMail = elEscalation.Elements().Single(tmp => tmp.Name == "Mail").ToString();
                }
                else if (elEscalation.Elements().Count(tmp => tmp.Name == "SilverlightEmail") > 0)
                {
                    EscalationMail = elEscalation.Elements().Single(tmp => tmp.Name == "SilverlightEmail").ToString();
                    silverlightEmail = true;
                }

                //Send all this information to the New Escalation option, so that the client side is not modified
                if (silverlightEmail)
                {
                    // Converts the legacy values into one email Escalation in MultiEscalations.
                    // The delay is expressed in the smallest non-zero unit, checked from seconds
                    // upward, with days as the fallback even when every part is zero.
                    Escalation newEscal = new Escalation();
                    newEscal.EscalateAfter = EscalateAfter;

                    //Get Unit Type
                    string mUnit = string.Empty;
                    if (EscalateAfterSeconds > 0)
                        mUnit = "seconds";
                    else if (EscalateAfterMinutes > 0)
                        mUnit = "minutes";
                    else if (EscalateAfterHours > 0)
                        mUnit = "hours";
                    else
                        mUnit = "days";

                    long valA = 0;
                    switch (mUnit)
                    {
                        // Larger parts are converted down to the chosen unit. For example, 1 day,
                        // 2 hours and 30 seconds becomes 93630 seconds, and 1 day and 2 hours
                        // becomes 26 hours.
                        case "seconds": valA = EscalateAfterSeconds + (EscalateAfterMinutes * 60) + (EscalateAfterHours * 3600) + (EscalateAfterDays * 86400); break;
                        case "minutes": valA = EscalateAfterMinutes + (EscalateAfterHours * 60) + (EscalateAfterDays * 1440); break;
                        case "hours": valA = EscalateAfterHours + (EscalateAfterDays * 24); break;
                        case "days": valA = EscalateAfterDays; break;
                    }

                    newEscal.EscalateAfterValue = valA.ToString();
                    newEscal.EscalateAfterValueUnit = mUnit;
                    // The date is kept as a short date string in the current culture.
                    newEscal.EscalateDate = EscalateDate.ToShortDateString();
                    newEscal.EscalateOn = EscalateOn;
                    newEscal.EscalateOnDateAfter = EscalateOnDateAfter;
                    newEscal.EscalateRepeat = EscalateRepeat;

                    // The time of day gets the same treatment, with hours as the fallback: 14
                    // hours, 30 minutes and 0 seconds picks minutes and becomes 870.
                    if (EscalateTimeSecond > 0)
                        mUnit = "seconds";
                    else if (EscalateTimeMinute > 0)
                        mUnit = "minutes";
                    else
                        mUnit = "hours";

                    valA = 0;
                    switch (mUnit)
                    {
                        case "seconds": valA = EscalateTimeSecond + (EscalateTimeMinute * 60) + (EscalateTimeHour * 3600); break;
                        case "minutes": valA = EscalateTimeMinute + (EscalateTimeHour * 60); break;
                        case "hours": valA = EscalateTimeHour; break;
                    }

                    newEscal.EscalateTimeValue = valA.ToString();
                    newEscal.EscalateTimeValueUnit = mUnit;

                    newEscal.EscalationDescription = string.Empty;
                    newEscal.EscalationMail = EscalationMail;
                    // The escalation is named with the default escalation name from the resources.
                    newEscal.EscalationName = Resource.EscalationDefaultName;
                    newEscal.EscalationType = "email";

                    MultiEscalations.Add(newEscal);

                    //Clear Old Escalation information
                    EscalationMail = string.Empty;
                    EscalateTimeSecond = 0;
                    EscalateTimeMinute = 0;
                    EscalateTimeHour = 0;
                    EscalateRepeat = 0;
                    EscalateOnDateAfter = false;
                    EscalateOn = false;
                    EscalateDate = DateTime.MinValue;
                    EscalateAfterSeconds = 0;
                    EscalateAfterMinutes = 0;
                    EscalateAfterHours = 0;
                    EscalateAfterDays = 0;
                    EscalateAfter = false;
                    // With NoEscalate back to true, GetXml writes only the converted escalation,
                    // through MultiEscal.
                    NoEscalate = true;
                }
            }
            //Batch Processed
            //We can't just get the attribute as older processes do not have the "BatchProcessed" Attribute. If this is not checked, a crash occurs
            XElement batchEl = elActivity.Elements().SingleOrDefault(tmp => tmp.Name == "BatchProcessed");
            if (batchEl != null)
            {
                this.BatchProcessed = Boolean.Parse(batchEl.Value);
            }
            else if (string.Equals((Parent as Process).ContextType, "InfoPath", StringComparison.OrdinalIgnoreCase))
            {
                //We need to check the context type as even 2007 InfoPath forms could be created in non batchprocess mode, 
                //which would break old processes.
                this.BatchProcessed = true;
            }
            else
            {
                this.BatchProcessed = false;
            }

            //Custom Client
            XElement customEl = elActivity.Elements().SingleOrDefault(tmp => tmp.Name == "CustomClient");
            // CustomClient is optional and keeps its earlier value when absent.
            if (customEl != null)
            {
                this.CustomClient = Boolean.Parse(customEl.Value);
            }

            //Plugin for CustomClient
            XElement pluginEl = elActivity.Elements().SingleOrDefault(tmp => tmp.Name == "Plugin");
            if (pluginEl != null)
            {
                // The Plugin element must contain a FormPlugin child, whose markup becomes Plugin.
                this.Plugin = pluginEl.Element("FormPlugin").ToString();
            }
        }

        /// <summary>
        /// Snapshots MultiEscalations as MultiEscal XML, stores each legacy escalation value under
        /// Backup_ keys in the property bag, and marks a backup as present. A later call overwrites
        /// the snapshot.
        /// </summary>
        public void BackupEscalationSettings()
        {
            _hasEscalationBackup = true;
            SetProperty("BackupEscalationXml", GetEscalationsXml());

            SetProperty("Backup_NoEscalate", NoEscalate);
            SetProperty("Backup_EscalateAfter", EscalateAfter);
            SetProperty("Backup_EscalateOn", EscalateOn);
            SetProperty("Backup_EscalateAfterDays", EscalateAfterDays);
            SetProperty("Backup_EscalateAfterHours", EscalateAfterHours);
            SetProperty("Backup_EscalateAfterMinutes", EscalateAfterMinutes);
            SetProperty("Backup_EscalateAfterSeconds", EscalateAfterSeconds);
            SetProperty("Backup_EscalateOnDateAfter", EscalateOnDateAfter);
            SetProperty("Backup_EscalateDate", EscalateDate);
            SetProperty("Backup_EscalateTimeHour", EscalateTimeHour);
            SetProperty("Backup_EscalateTimeMinute", EscalateTimeMinute);
            SetProperty("Backup_EscalateTimeSecond", EscalateTimeSecond);
            SetProperty("Backup_EscalateRepeat", EscalateRepeat);
            SetProperty("Backup_EscalationMail", EscalationMail);
        }

        /// <summary>
        /// Restores at most one snapshot: the flag is cleared first, so a second call without a new
        /// backup returns at once. MultiEscalations is rebuilt from the saved XML as newly loaded
        /// Escalation objects, replacing whatever the list holds. The legacy values are then read
        /// back from the Backup_ keys.
        /// </summary>
        public void RestoreEscalationSettings()
        {
            if (!_hasEscalationBackup)
                return;

            _hasEscalationBackup = false;
            //MultiEscal
            XDocument doc = XDocument.Parse(GetPropertyAsString("BackupEscalationXml"));
            MultiEscalations.Clear();
            foreach (XElement escalation in doc.Root.Elements())
            {
                Escalation newEscal = new Escalation();
                newEscal.Load(escalation);
                MultiEscalations.Add(newEscal);
            }

            NoEscalate = GetPropertyAsBoolean("Backup_NoEscalate");
            EscalateAfter = GetPropertyAsBoolean("Backup_EscalateAfter");
            EscalateOn = GetPropertyAsBoolean("Backup_EscalateOn");
            EscalateAfterDays = GetPropertyAsLong("Backup_EscalateAfterDays");
            EscalateAfterHours = GetPropertyAsLong("Backup_EscalateAfterHours");
            EscalateAfterMinutes = GetPropertyAsLong("Backup_EscalateAfterMinutes");
            EscalateAfterSeconds = GetPropertyAsLong("Backup_EscalateAfterSeconds");
            EscalateOnDateAfter = GetPropertyAsBoolean("Backup_EscalateOnDateAfter");
            EscalateDate = GetPropertyAsDateTime("Backup_EscalateDate");
            EscalateTimeHour = GetPropertyAsLong("Backup_EscalateTimeHour");
            EscalateTimeMinute = GetPropertyAsLong("Backup_EscalateTimeMinute");
            EscalateTimeSecond = GetPropertyAsLong("Backup_EscalateTimeSecond");
            EscalateRepeat = GetPropertyAsLong("Backup_EscalateRepeat");
            EscalationMail = GetPropertyAsString("Backup_EscalationMail");
        }

        /// <summary>
        /// Reassigns the parent process and passes it to both line lists.
        /// </summary>
        internal void OverrideParent(Process newParent)
        {
            _parent = newParent;
            FromLines.SetNewParent(newParent);
            Lines.SetNewParent(newParent);
        }

        /// <summary>
        /// Performs the same steps as OverrideParent but is public.
        /// </summary>
        public void SetNewParent(Process newParent)
        {
            _parent = newParent;
            FromLines.SetNewParent(newParent);
            Lines.SetNewParent(newParent);
        }

        /// <summary>
        /// Set by DeleteChildren and Delete; cleared by ResetDeletion at the end of Delete.
        /// </summary>
        internal bool IsFlaggedForDelete
        {
            get { return _flagForDelete; }
        }

        /// <summary>
        /// Keeps chains of linked lines intact when line goes away. The first other process line
        /// found whose LinkedLine is line becomes the new head with no link, and every further one
        /// is pointed at that head. For example, if B and C both link to A, removing A leaves B
        /// unlinked and C linked to B.
        /// </summary>
        private void EnsureLinkedLines(Line line)
        {
            Process process = _parent as Process;
            Line linkLine = null;

            foreach (Line nextLine in process.Lines)
            {
                if (nextLine != line && nextLine.LinkedLine == line)
                {
                    if (linkLine == null)
                    {
                        linkLine = nextLine;
                        nextLine.LinkedLine = null;
                    }
                    else
                    {
                        nextLine.LinkedLine = linkLine;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes this activity, preserving children as requested and also detaching its own
        /// incoming lines.
        /// </summary>
        public void Delete(bool tryToPreserveChildren)
        {
            Delete(tryToPreserveChildren, true);
        }

        /// <summary>
        /// Renames line until no line in currentLines shares its display name under ordinal
        /// comparison. Each pass strips trailing digits and appends the next counter, starting at
        /// 2: a clashing Approve becomes Approve2, then Approve3 if Approve2 is also taken.
        /// currentLines must not contain line itself, or the loop never ends.
        /// </summary>
        private Line EnsureUniqueDisplayName(IEnumerable<Line> currentLines, Line line)
        {
            int counter = 1;
            while (currentLines.Any(l => StringComparer.Ordinal.Equals(l.DisplayName, line.DisplayName)))
            {
                Regex rex = new Regex(@"^(.*?)\d+$");

                // The lazy group keeps everything before the final run of digits, so Step12 strips
                // to Step.
                string stripedName = rex.Match(line.DisplayName).Success ? rex.Match(line.DisplayName).Groups[1].Value : line.DisplayName;
                line.DisplayName = string.Format(CultureInfo.InvariantCulture, "{0}{1}", stripedName, ++counter);
            }

            return line;
        }

        /// <summary>
        /// Removes this activity and whatever hangs only below it, in stages on the parent's shared
        /// Lines and Activities. It optionally lifts the children up to the parent activity, flags
        /// the subtree, and unflags anything still reached by a surviving line. It then removes
        /// flagged lines, detaches this activity's incoming lines, removes flagged activities while
        /// relinking or dropping their remaining incoming lines, and drops lines whose source is
        /// gone. Finally it clears all flags and repairs levels. deleteEmptyActivity only has
        /// effect below level 1.
        /// </summary>
        public void Delete(bool tryToPreserveChildren, bool deleteEmptyActivity)
        {
            _flagForDelete = true;
            Process process = _parent as Process;
            // De-couple all children lines from their original values, and send them to be reconnected (if possible)
            #region Establish connections
            if (tryToPreserveChildren && FromLines.Count == 1 && Lines.Count > 0)
            {
                // Moved lines are inserted at the incoming line's position in its source's list.
                // Each insert goes ahead of the previous one, so the last line moved ends up
                // first.
                int insertPosition = FromLines[0].From.Lines.IndexOf(FromLines[0]);
                int i = 0;
                bool lineMoved = false;
                // i is never advanced. Each pass removes Lines[0] from its From activity's Lines,
                // which shortens this list for lines leaving this activity, and the loop ends when
                // it is empty.
                while (Lines.Count > i)
                {
                    Line line = Lines[i];
                    // Only forward lines, whose target is deeper than their source, are moved;
                    // back lines are just detached.
                    if (line.To != null && line.To.Level > line.From.Level)
                    {
                        lineMoved = true;

                        EnsureLinkedLines(line);
                        // The line is taken out before its From changes. It is then renamed
                        // against the new source's lines so no two outcomes there share a display
                        // name.
                        line.From.Lines.Remove(line);
                        line.From = FromLines[0].From;
                        line = EnsureUniqueDisplayName(line.From.Lines, line);
                        line.From.Lines.Insert(insertPosition, line);
                        if (line.To != null)
                        {
                            // The target moves up one level with its line, and EnsureActivityLevel
                            // then walks down from it to settle the levels below.
                            line.To.Level--;
                            EnsureActivityLevel(line.To, new HashSet<string>());
                        }
                        if (!string.IsNullOrEmpty(line.From.WizardEventXml) || (process.StartActivity == line.From))
                        {
                            // Wizard lines should not have an action rule... remove all the action rules.
                            for (int j = 0; j < line.Rules.Count; j++)
                            {
                                if (line.Rules[j] is ActionRule)
                                    line.Rules.Remove(line.Rules[j]);
                            }
                        }
                    }
                    else
                    {
                        EnsureLinkedLines(line);
                        line.From.Lines.Remove(line);
                    }
                }

                // Once any line has moved, the single incoming line is dropped from the process,
                // since the moved lines now sit in its place.
                if (lineMoved)
                    process.Lines.Remove(FromLines[0]);

                foreach (Line line in Lines)
                    EnsureLinkedLines(line);
                Lines.Clear();
            }
            #endregion
            // Flag for deletion, lines and children that are no longer connected
            DeleteChildren(process, this);
            // IsDeletingStuff is raised on every process line for the flag-and-remove stages and
            // lowered again before levels are repaired.
            foreach (Line line in process.Lines)
            {
                line.IsDeletingStuff = true;
            }

            List<Line> linesToBeDeleted = new List<Line>();
            foreach (Line line in process.Lines)
                if (line.IsFlaggedForDelete)
                    linesToBeDeleted.Add(line);
            List<Activity> flaggedActivities = new List<Activity>();
            // A flagged activity that is still entered by an unflagged line survives, unless it is
            // this activity. In that case every activity deeper than it, together with those
            // activities' lines, is unflagged and taken off the removal lists, as are its own
            // outgoing lines, except lines that lead into it.
            foreach (Activity activity in process.Activities)
            {
                if (activity.IsFlaggedForDelete)
                {
                    bool hasLineThatIsNotBeingDeleted = false;
                    foreach (Line l in (this._parent as Process).Lines)
                        if (l.To == activity && !l.IsFlaggedForDelete && l.To != this) //Either you are top, or l.To is flagged for deletion, or if l is recursive and should not be deleted
                        {
                            hasLineThatIsNotBeingDeleted = true;
                            // We flagged an Activity for deletion, but upon further inspection it appears that it should not be. 
                            // Various cases:
                            // 1. The line that was flagged for deletion is from an activity that is higher on the deletion hierarchy.
                            // 2. The activity that is not being deleted is a child of the activity that was flagged for deletion
                            // Or also perhaps we have 3 activities flagged for deletion: A, B, and C. B and C are both on a recursive rule, and A is the parent of B.
                            // Now A gets flagged for deletion, for which we have to search all the children
                            // This is especially a problem if we are deleting a "back line" or a "retry line"

                            foreach (Activity flaggedActivity in process.Activities)
                            {
                                if (flaggedActivity.Level > activity.Level)
                                {
                                    flaggedActivity.ResetDeletion();
                                    flaggedActivities.Remove(flaggedActivity);
                                    foreach (Line fLine in flaggedActivity.Lines)
                                    {
                                        if ((fLine.To != activity))
                                        {
                                            fLine.ResetDeletion();
                                            linesToBeDeleted.Remove(fLine);
                                        }
                                    }
                                    foreach (Line fromLine in flaggedActivity.FromLines)
                                    {
                                        fromLine.ResetDeletion();
                                        linesToBeDeleted.Remove(fromLine);
                                    }
                                }


                            }
                            foreach (Line childLines in activity.Lines)
                            {
                                if ((childLines.To != activity))
                                {
                                    childLines.ResetDeletion();
                                    linesToBeDeleted.Remove(childLines);
                                }

                            }

                            break;
                        }
                    // Only activities with no surviving incoming line are collected for removal.
                    if (!hasLineThatIsNotBeingDeleted)
                        flaggedActivities.Add(activity);
                }
            }

            List<Activity> repairChildActivities = new List<Activity>();
            // Each flagged line leaves its source's Lines, its target's FromLines and the process,
            // after the lines linked to it are rechained.
            foreach (Line line in linesToBeDeleted)
            {
                EnsureLinkedLines(line);
                line.From.Lines.Remove(line);
                if (line.To != null)
                {
                    repairChildActivities.Add(line.To);
                    line.To.FromLines.Remove(line);
                }
                process.Lines.Remove(line);
            }
            linesToBeDeleted.Clear();

            // FromLines is walked from the last index down, so removals do not shift entries still
            // to be visited.
            if (deleteEmptyActivity && Level > 1)
            {
                // We have a specific activity we wish to delete, check this and all back connecting lines (not children)
                for (int i = FromLines.Count; i > 0; i--)
                {
                    Line fromLine = FromLines[i - 1];
                    fromLine.To.FromLines.Remove(fromLine);
                    fromLine.From.Lines.Remove(fromLine);
                    process.Lines.Remove(fromLine);
                }
            }

            // Finally, we can assume all the flagged activities are safe to be deleted
            foreach (Activity activity in flaggedActivities)
            {
                // For each activity being removed, incoming back lines from deeper activities are
                // collected for deletion. Incoming lines from the same or a shallower level lose
                // their target: the first becomes the link head, and later ones link to it. The
                // scan restarts after each relink and ends when a scan finds no such line.
                linesToBeDeleted.Clear();
                Line linkedLine = null;

                bool lineRelinked;
                do
                {
                    lineRelinked = false;
                    // We need to also delete all the back lines (perform a relink here if possible)
                    foreach (Line line in activity.FromLines)
                    {
                        if (line.From.Level > activity.Level)
                            linesToBeDeleted.Add(line);
                        else
                        {
                            // We need to perform a link
                            if (linkedLine != null)
                            {
                                line.To = null;
                                line.LinkedLine = linkedLine;
                            }
                            else
                            {
                                linkedLine = line;
                                line.To = null;
                            }
                            lineRelinked = true;
                            break;
                        }
                    }
                } while (lineRelinked);

                // Collected back lines are removed only now, after the scan, because removing them
                // inside the loop over FromLines would change the list being enumerated.
                foreach (Line line in linesToBeDeleted)
                {
                    EnsureLinkedLines(line);
                    line.From.Lines.Remove(line);
                    activity.FromLines.Remove(line);
                    process.Lines.Remove(line);
                }
                linesToBeDeleted.Clear();

                process.Activities.Remove(activity);
            }

            bool lineRemoved;
            // Drops lines whose source is no longer an activity of the process. The scan restarts
            // after each removal instead of continuing over a list that just changed.
            do
            {
                lineRemoved = false;
                foreach (Line line in process.Lines)
                {
                    if (line.From != null && !process.Activities.Contains(line.From))
                    {
                        process.Lines.Remove(line);
                        lineRemoved = true;
                        break;
                    }
                }
            } while (lineRemoved);

            // Deletion flags on all lines and activities are cleared, including the marks left on
            // survivors.
            foreach (Line line in (_parent as Process).Lines)
                line.ResetDeletion();
            foreach (Activity activity in (_parent as Process).Activities)
                activity.ResetDeletion();

            // Finally, we need to enforce correct levels
            foreach (Line line in process.Lines)
                line.IsDeletingStuff = false;

            bool levelChanged;
            // Pulls each non-start activity up to one below its deepest source when it sits more
            // than one level below it, or when it sits level with its only source. For example,
            // sources at levels 2 and 4 move an activity at level 7 back to 5. The scan restarts
            // after each change until none is needed.
            do
            {
                levelChanged = false;
                foreach (Activity activity in process.Activities)
                {
                    if (activity != process.StartActivity)
                    {
                        long originalLevel = 0;
                        foreach (Line line in activity.FromLines)
                            if (line.From.Level > originalLevel)
                                originalLevel = line.From.Level;
                        if (activity.Level - originalLevel > 1 || (activity.Level == originalLevel && activity.FromLines.Count == 1)) //9.3: The second clause checks to ensure that an activity that had its line deleted ends up inside another box
                        {
                            activity.Level = originalLevel + 1;
                            levelChanged = true;
                            break;
                        }
                    }
                }
            } while (levelChanged);

            // The parent process restores its start outcome, and each non-start activity then gets
            // a top-down level pass.
            process.EnsureStartOutcome();

            foreach (Activity activity in process.Activities)
            {
                if (activity != process.StartActivity)
                {
                    EnsureActivityLevel(activity, new HashSet<string>());
                }
            }
        }

        /// <summary>
        /// Iterates through the children of an activity and down the tree. All children will be adjusted until there are no children on incorrect levels.
        /// </summary>
        /// <param name="activity">The activity to iterate top downwards from.</param>
        /// <param name="visited">Used to make sure we are not expanding down the tree with the same activity.</param>
        public void EnsureActivityLevel(Activity activity, HashSet<string> visited)
        {
            // Breadth-first walk down outgoing lines; targets with no incoming lines are not
            // queued. Visited is keyed by Name, so activities sharing a name count as one. The
            // caller's set is emptied before returning.
            Queue<Activity> activitiesToProcess = new Queue<Activity>();

            activitiesToProcess.Enqueue(activity);

            while (activitiesToProcess.Count > 0)
            {
                Activity currentActivity = activitiesToProcess.Dequeue();
                visited.Add(currentActivity.Name);
                ProcessEnsureActivityLevel(currentActivity, visited);

                foreach (Line line in currentActivity.Lines)
                {
                    Activity nextActivity = line.To;
                    if (nextActivity != null && !visited.Contains(nextActivity.Name) && (nextActivity.FromLines.Count > 0))
                    {
                        activitiesToProcess.Enqueue(nextActivity);
                    }
                }
            }

            visited.Clear();
        }

        /// <summary>
        /// Lowers activity one level at a time until some incoming line comes from exactly one
        /// level above it. If the level reaches 0 first, it becomes one more than the shallowest
        /// source level; outside that fallback the level only goes down. For example, level 5 with
        /// sources at 2 and 3 drops to 4 and stops, since the source at 3 is now one level above.
        /// </summary>
        private void ProcessEnsureActivityLevel(Activity activity, HashSet<string> visited)
        {
            bool foundBackLine = false;
            while (!foundBackLine)
            {
                // minLevel starts at 500 and ends as the lowest source level seen in the pass.
                long minLevel = 500;
                foreach (Line line in activity.FromLines)
                {
                    if (minLevel > line.From.Level)
                        minLevel = line.From.Level;
                    if (!foundBackLine && (line.From.Level == (activity.Level - 1)))
                        foundBackLine = true;
                }
                if (!foundBackLine)
                {
                    activity.Level--;
                    if (activity.Level <= 0)
                    {
                        activity.Level = minLevel + 1;
                        foundBackLine = true;
                    }
                }
            }
        }

        private void ResetDeletion()
        {
            _flagForDelete = false;
        }

        /// <summary>
        /// Copies settings from fromActivity into this activity; merge keeps this activity's
        /// existing actions ahead of the copied ones.
        /// </summary>
        public void CloneFrom(Activity fromActivity, bool merge)
        {
            Copy(Parent as Process, fromActivity, this, merge);
        }

        public void CloneFrom(Activity fromActivity)
        {
            Copy(Parent as Process, fromActivity, this, false);
        }

        /// <summary>
        /// Returns a new activity in the same process at the given level, carrying this activity's
        /// settings and a fresh display name but no lines.
        /// </summary>
        public Activity Copy(long level)
        {
            return Copy(Parent as Process, this, new Activity(Parent as Process, level), false);
        }

        /// <summary>
        /// Copies settings but not Name, Level, position, lines, merge rule, MultiEscalations,
        /// credentials, BatchProcessed or Notification. Destination sets are copied and appended to
        /// any copyTo already has. WizardEventXml is assigned through its setter, so copyTo may
        /// lose the references of its previous wizard. The Actions assignment is ignored when
        /// copyTo is the start activity.
        /// </summary>
        private static Activity Copy(Process process, Activity copyFrom, Activity copyTo, bool merge)
        {
            //Merge causes us to add onto the end of the existing actions
            //There is a slight hack, if copyTo (the destination) is a wizard,
            //the actions do not exist. Well, they may, but we dont want to take those actions.
            //We then merge with ourselves, which needs to be discounted.
            copyTo.Actions = (merge && string.IsNullOrEmpty(copyTo.WizardEventXml) ? copyTo.Actions : "") + copyFrom.Actions;

            // The display name is copyFrom's plus a counter starting at 1, raised until no other
            // activity has it, ignoring case: Review becomes Review1, or Review2 if Review1 is
            // taken. copyFrom and copyTo are both left out of the check.
            int displayCount = 1;
            string displayName;
            bool nameTaken;
            do
            {
                nameTaken = false;
                displayName = copyFrom.DisplayName + displayCount.ToString();
                foreach (Activity activity in process.Activities)
                {
                    if ((activity != copyFrom) && (activity != copyTo))
                    {
                        if (String.Compare(activity.DisplayName, displayName, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            ++displayCount;
                            nameTaken = true;
                            break;
                        }
                    }
                }
            } while (nameTaken);
            copyTo.DisplayName = displayName;
            copyTo.Description = copyFrom.Description;
            foreach (DestinationSet destinationSet in copyFrom.DestinationSets)
                copyTo.DestinationSets.Add(destinationSet.Copy());
            copyTo.EscalateAfter = copyFrom.EscalateAfter;
            copyTo.EscalateAfterDays = copyFrom.EscalateAfterDays;
            copyTo.EscalateAfterHours = copyFrom.EscalateAfterHours;
            copyTo.EscalateAfterMinutes = copyFrom.EscalateAfterMinutes;
            copyTo.EscalateAfterSeconds = copyFrom.EscalateAfterSeconds;
            copyTo.EscalateDate = copyFrom.EscalateDate;
            copyTo.EscalateOn = copyFrom.EscalateOn;
            copyTo.EscalateOnDateAfter = copyFrom.EscalateOnDateAfter;
            copyTo.EscalateRepeat = copyFrom.EscalateRepeat;
            copyTo.EscalateTimeHour = copyFrom.EscalateTimeHour;
            copyTo.EscalateTimeMinute = copyFrom.EscalateTimeMinute;
            copyTo.EscalateTimeSecond = copyFrom.EscalateTimeSecond;
            copyTo.NoEscalate = copyFrom.NoEscalate;
            copyTo.Notes = copyFrom.Notes;
            copyTo.WizardDisplayContext = copyFrom.WizardDisplayContext;
            copyTo.WizardDropImage = copyFrom.WizardDropImage;
            copyTo.WizardEventXml = copyFrom.WizardEventXml;
            copyTo.WizardFinish = copyFrom.WizardFinish;
            copyTo.WizardNext = copyFrom.WizardNext;
            copyTo.WizardPageCount = copyFrom.WizardPageCount;
            copyTo.WizardPrevious = copyFrom.WizardPrevious;
            copyTo.WizardURL = copyFrom.WizardURL;
            copyTo.SilverlightWizardXml = copyFrom.SilverlightWizardXml;
            copyTo.WizardWizardImage = copyFrom.WizardWizardImage;
            copyTo.WhereData = copyFrom.WhereData;
            copyTo.WhatData = copyFrom.WhatData;

            copyTo.CustomClient = copyFrom.CustomClient;
            copyTo.Plugin = copyFrom.Plugin;
            copyTo.FormPluginData = copyFrom.FormPluginData;

            copyTo.ClientEmailData = copyFrom.ClientEmailData;
            copyTo.SpecifyUsersAtRuntime = copyFrom.SpecifyUsersAtRuntime;
            copyTo.SerialActivity = copyFrom.SerialActivity;
            return copyTo;
        }

        /// <summary>
        /// Reports whether rootNodeActivity is this activity or can be reached by walking incoming
        /// lines upward.
        /// </summary>
        internal bool IsInHierarchy(Activity rootNodeActivity)
        {
            return IsInHierarchy(rootNodeActivity, new HashSet<Activity>());
        }

        /// <summary>
        /// visited stops the walk at activities already seen, so a cycle through back lines ends
        /// that branch with false.
        /// </summary>
        private bool IsInHierarchy(Activity rootNodeActivity, HashSet<Activity> visited)
        {
            if (rootNodeActivity == this)
                return true;
            if (!visited.Add(this))
                return false;
            foreach (Line line in this.FromLines)
            {
                if (line.From == rootNodeActivity)
                    return true;
                else if (line.From.IsInHierarchy(rootNodeActivity, visited))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The Guid in braced form, the same text GetXml writes as guid.
        /// </summary>
        public string Key
        {
            get
            {
                return Guid.ToString("B");
            }
        }

        /// <summary>
        /// Set by BackupEscalationSettings and cleared by RestoreEscalationSettings.
        /// </summary>
        private bool _hasEscalationBackup;
        private bool _flagForDelete;

        /// <summary>
        /// Snapshot fields for reverting a drop. The wizard group is filled by BackupWizardSettings
        /// and the client group by BackupClientSettings. The two flags below record whether a
        /// snapshot exists and which kind it is.
        /// </summary>
        private long _backupWizardPageCount;
        private string _backupWizardURL;
        private string _backupSilverlightWizardXml;
        private string _backupWizardDropImage;
        private string _backupWizardWizardImage;
        private string _backupWizardNext;
        private string _backupWizardPrevious;
        private string _backupWizardFinish;
        private string _backupWizardEventXml;
        private bool _backupWizardDisplayContext;
        private bool _isBackedUpForRevert;
        private bool _isBackudUpForServer;
        private string _backupActions = string.Empty;
        private EventedList<DestinationSet> _backupDestinations;
        private string _backupClientEmailData = string.Empty;
        private bool _backupSpecifyUsersAtRuntime;
        private bool _backupSerialActivity;
        private bool _backupCustomClient;
        private bool _backupNotification;
        private string _backupWhereData = string.Empty;
        private string _backupWhatData = string.Empty;
        private string _backupFormPluginData = string.Empty;
        private string _backupPlugin = string.Empty;

        //Backup For On Drop Revert

        public void BackupWizardSettings()
        {
            // Copies the wizard values and Plugin into the snapshot fields, overwriting any
            // earlier snapshot.
            _backupWizardPageCount = WizardPageCount;
            _backupWizardURL = WizardURL;
            _backupSilverlightWizardXml = SilverlightWizardXml;
            _backupWizardDropImage = WizardDropImage;
            _backupWizardWizardImage = WizardWizardImage;
            _backupWizardNext = WizardNext;
            _backupWizardPrevious = WizardPrevious;
            _backupWizardFinish = WizardFinish;
            _backupWizardEventXml = WizardEventXml;
            _backupWizardDisplayContext = WizardDisplayContext;
            _backupPlugin = Plugin;
        }

        /// <summary>
        /// Writes the snapshot back. WizardEventXml is assigned after the other fields and through
        /// its setter, so if its name differs from the current wizard's, the current wizard's
        /// references are cleared first.
        /// </summary>
        public void RestoreWizardSettings()
        {
            WizardPageCount = _backupWizardPageCount;
            WizardURL = _backupWizardURL;
            SilverlightWizardXml = _backupSilverlightWizardXml;
            Plugin = _backupPlugin;
            WizardDropImage = _backupWizardDropImage;
            WizardWizardImage = _backupWizardWizardImage;
            WizardNext = _backupWizardNext;
            WizardPrevious = _backupWizardPrevious;
            WizardFinish = _backupWizardFinish;
            WizardEventXml = _backupWizardEventXml;
            WizardDisplayContext = _backupWizardDisplayContext;
        }

        /// <summary>
        /// Shifts every target deeper than originalLevel by levelAdjustment and recurses into it;
        /// targets at or above originalLevel stop the walk. For example, with originalLevel 2 and
        /// adjustment 1, a child at level 3 moves to 4 and its children follow.
        /// </summary>
        public void UpdateChildLevels(long originalLevel, long levelAdjustment)
        {
            foreach (Line line in Lines)
            {
                if ((line.To != null) && (line.To.Level > originalLevel))
                {
                    line.To.Level += levelAdjustment;
                    line.To.UpdateChildLevels(originalLevel, levelAdjustment);
                }
            }
        }

        /// <summary>
        /// Drops a pending drop snapshot so RevertToBackedupDropState does nothing;
        /// CancelBackupedDropState does the same.
        /// </summary>
        public void CancelRevertState()
        {
            _isBackedUpForRevert = false;
        }

        /// <summary>
        /// Undoes a drop once. A wizard snapshot restores the wizard settings. A client snapshot
        /// first clears WizardEventXml, whose setter removes the dropped wizard's reference and
        /// data fields, and then restores the client settings.
        /// </summary>
        public void RevertToBackedupDropState()
        {
            if (_isBackedUpForRevert)
            {
                if (_isBackudUpForServer)
                    RestoreWizardSettings();
                else
                {
                    WizardEventXml = string.Empty;
                    RestoreClientSettings();
                }
                _isBackedUpForRevert = false;
            }
        }

        public void CancelBackupedDropState()
        {
            _isBackedUpForRevert = false;
        }

        /// <summary>
        /// Takes a snapshot only when none is pending, so repeated drops keep the state from before
        /// the first one. The kind of snapshot is chosen by whether wizard XML is present at this
        /// moment.
        /// </summary>
        public void BackupForOnDropRevert()
        {
            if (!_isBackedUpForRevert)
            {
                _isBackedUpForRevert = true;

                if (!string.IsNullOrEmpty(WizardEventXml))
                {
                    _isBackudUpForServer = true;
                    BackupWizardSettings();
                }
                else
                {
                    _isBackudUpForServer = false;
                    BackupClientSettings();
                }
            }


        }

        /// <summary>
        /// Saves the escalations, then the client values read straight from the property bag.
        /// Destination sets are saved as Copy results in a new list. Plugin and images are kept
        /// only for a custom client.
        /// </summary>
        private void BackupClientSettings()
        {
            BackupEscalationSettings();

            _backupActions = GetPropertyAsString("Actions");

            _backupDestinations = new EventedList<DestinationSet>();
            foreach (DestinationSet d in DestinationSets)
            {
                _backupDestinations.Add(d.Copy());
            }

            _backupClientEmailData = GetPropertyAsString("ClientEmailData");
            _backupSpecifyUsersAtRuntime = GetPropertyAsBoolean("SpecifyUsersAtRuntime");
            _backupSerialActivity = GetPropertyAsBoolean("SerialActivity");

            _backupWhereData = GetPropertyAsString("WhereData");
            _backupWhatData = GetPropertyAsString("WhatData");
            _backupFormPluginData = GetPropertyAsString("FormPluginData");

            _backupCustomClient = GetPropertyAsBoolean("CustomClient");
            if (_backupCustomClient)
            {
                _backupPlugin = GetPropertyAsString("Plugin");
                _backupWizardDropImage = GetPropertyAsString("WizardDropImage");
                _backupWizardWizardImage = GetPropertyAsString("WizardWizardImage");
            }

            _backupNotification = GetPropertyAsBoolean("Notification");
        }

        /// <summary>
        /// Chooses the layout icon. A custom client or a wizard activity uses WizardDropImage.
        /// Otherwise the uppercased type of the first destination in the first set decides; for
        /// ORIGINATOR and ORIGINATORMANAGER, images from an Images element in the Plugin XML
        /// override the defaults. For an unknown type, the fallbacks below apply in order, ending
        /// with yellowuser.png.
        /// </summary>
        private string GetIcon()
        {
            if (CustomClient) return WizardDropImage;

            //If the event xml is empty, we need to find the icon by running though the rules
            if (string.IsNullOrEmpty(WizardEventXml))
            {
                string s = (DestinationSets.Count > 0 && DestinationSets[0].Destinations.Count > 0) ? DestinationSets[0].Destinations[0].Type.ToUpper() : "";
                XElement elPluginImages = null;
                if (!string.IsNullOrEmpty(Plugin))
                {
                    // Plugin is parsed whenever it is set, so it must be well-formed XML even for
                    // destination types that ignore it.
                    elPluginImages = XElement.Parse(Plugin);
                }
                switch (s)
                {
                    case "DATA": return "greenuser.png";
                    case "ORIGINATOR": return (elPluginImages != null && elPluginImages.Element("Images") != null) ? elPluginImages.Element("Images").Element("Originator").Value : "greenuser.png";
                    case "ORIGINATORMANAGER":
                        {
                            return (elPluginImages != null && elPluginImages.Element("Images") != null) ? elPluginImages.Element("Images").Element("Manager").Value : "reduser.png";
                        }
                    case "ROLE": return "roles.png";
                    case "GROUP": return "groups.png";
                    case "USER": return "yellowuser.png";
                    default: break;
                }
                // A single destination set with no destinations, combined with runtime selection,
                // shows the runtime user icon.
                if ((DestinationSets.Count == 1 && DestinationSets[0].Destinations.Count == 0) && (SpecifyUsersAtRuntime))
                    return "runtimeuser.png";
                if ((DestinationSets.Count > 0) && (DestinationSets[0].Destinations.Count > 0))
                    return "yellowuser.png";
                if (!string.IsNullOrEmpty(WhatData) || !string.IsNullOrEmpty(WhereData))
                    return "greenuser.png";
                return "yellowuser.png";
            }
            return WizardDropImage;
        }

        /// <summary>
        /// Reverses BackupClientSettings. Actions and the other values are written with SetProperty
        /// directly, bypassing the Actions setter's start-activity check. The current destination
        /// sets are cleared before the backup list is assigned, so the setter compares against an
        /// empty list and stores any non-empty backup.
        /// </summary>
        private void RestoreClientSettings()
        {
            RestoreEscalationSettings();

            SetProperty("Actions", _backupActions);

            EventedList<DestinationSet> tempDestinationSets = new EventedList<DestinationSet>();
            DestinationSets.Clear();
            foreach (DestinationSet d in _backupDestinations)
            {
                tempDestinationSets.Add(d);
            }
            DestinationSets = tempDestinationSets;
            // The backup list is released; only a new BackupClientSettings fills it again.
            _backupDestinations = null;

            SetProperty("ClientEmailData", _backupClientEmailData);
            SetProperty("SpecifyUsersAtRuntime", _backupSpecifyUsersAtRuntime);
            SetProperty("SerialActivity", _backupSerialActivity);
            SetProperty("WhereData", _backupWhereData);
            SetProperty("WhatData", _backupWhatData);
            SetProperty("FormPluginData", _backupFormPluginData);

            if (_backupCustomClient)
            {
                SetProperty("Plugin", _backupPlugin);
                SetProperty("WizardWizardImage", _backupWizardWizardImage);
                SetProperty("WizardDropImage", _backupWizardDropImage);
            }
            SetProperty("CustomClient", _backupCustomClient);
            SetProperty("Notification", _backupNotification);
        }

        /// <summary>
        /// Rebuilds Actions for a non-start activity, and wizard activities get none. Otherwise the
        /// actions chosen by ActionRules on outgoing lines come first, in line order and without
        /// case-insensitive duplicates, followed by the previous actions not listed in
        /// deletableActions. For example, rules choosing Approve and Reject, previous actions
        /// Approve, Escalate and Old, and deletableActions containing old give Approve, Reject and
        /// Escalate.
        /// </summary>
        public void EnsureActions(List<string> deletableActions)
        {
            if (this != (_parent as Process).StartActivity)
            {
                List<string> actions = new List<string>();
                foreach (string s in Actions.Split(new char[] { '\r' }))
                    actions.Add(s);

                if (!string.IsNullOrEmpty(WizardEventXml))
                    Actions = string.Empty;
                else
                {
                    List<string> newActions = new List<string>();
                    string actionString = string.Empty;
                    foreach (Line line in Lines)
                    {
                        if (line.Rules != null)
                        {
                            foreach (Rule r in line.Rules)
                            {
                                if (r is ActionRule)
                                {
                                    ActionRule arule = r as ActionRule;
                                    if (!newActions.Contains(arule.SelectedAction, new CaseInsensitiveStringComparer()))
                                    {
                                        newActions.Add(arule.SelectedAction);
                                        actionString += arule.SelectedAction + "\r";
                                    }
                                }
                            }
                        }
                    }

                    foreach (string s in actions)
                    {
                        if (!deletableActions.Contains(s, new CaseInsensitiveStringComparer()) && (!newActions.Contains(s, new CaseInsensitiveStringComparer())))
                        {
                            newActions.Add(s);
                            actionString += s + "\r";
                        }
                    }

                    // The trailing carriage return is trimmed off. An empty previous Actions
                    // contributes one empty entry, which is added and then trimmed away here.
                    Actions = actionString.Trim(new char[] { '\r', '\n', ' ' });
                }
            }
        }

        /// <summary>
        /// Wraps each escalation's XML in a MultiEscal element; an empty list gives an empty
        /// MultiEscal element. GetXml uses it, and so does BackupEscalationSettings, whose snapshot
        /// RestoreEscalationSettings parses back.
        /// </summary>
        public string GetEscalationsXml()
        {
            StringBuilder output = new StringBuilder();
            output.Append("<MultiEscal>");
            foreach (Escalation escal in MultiEscalations)
            {
                output.Append(escal.GetXml());
            }
            output.Append("</MultiEscal>");
            return output.ToString();
        }

        /// <summary>
        /// Compares strings in a case insensitive manner
        /// </summary>
        private class CaseInsensitiveStringComparer : IEqualityComparer<string>
        {
            /// <summary>
            /// Ordinal comparison that ignores case, so Approve and APPROVE are equal.
            /// </summary>
            public bool Equals(string x, string y)
            {
                return 0 == string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
            }
            /// <summary>
            /// Lowercases before hashing, so Approve and APPROVE hash alike; a null string throws.
            /// </summary>
            public int GetHashCode(string obj)
            {
                return obj.ToLower().GetHashCode();
            }
        }
    }
}
