/*
 * A Line connects a source Activity to an optional target Activity. It keeps all its state in the
 * property bag inherited from MVCBaseObject, so every setter goes through SetProperty and gains
 * undo, change events and validation. The constructor and the To setter keep the endpoints' Lines
 * and FromLines collections in step with the line's own From and To values. Deletion runs in
 * passes: DeleteChildren marks lines and walks down into deeper activities, and ResetDeletion
 * clears the marks for the next pass. GetXml and GetOutcomeXml write the layout and the outcome as
 * XML text, and BackupRules and RestoreRules let a rule edit be rolled back.
 */
namespace SourceCode.WebDesigner.Designer.ObjectModel
{
    using System;
    using System.Text;
    using System.Xml.Linq;
    using System.Collections.Generic;
    
    public class Line : MVCBaseObject, IUnique
    {
        /// <summary>
        /// Every value is stored here for the first time, so SetProperty takes its add path, and no
        /// undo unit or PropertyChanged event is produced while the line is built. The from
        /// activity must not be null, because its Lines collection is written directly. The to
        /// activity may be null, which gives a line without a target.
        /// </summary>
        public Line(Activity from, Activity to)
        {
            _isIniting = true;
            SetProperty("From", from);
            from.Lines.Add(this);
            SetProperty("To", to);
            // The Contains check keeps the target's incoming list free of duplicates.
            if (to != null && !to.FromLines.Contains(this)) to.FromLines.Add(this);
            // Registers Extensive validation for DisplayName, and Action and Description below get
            // their own rules. The initial empty strings contain no characters, so they pass.
            SetProperty("DisplayName", string.Empty, ValidationTypes.Extensive);
            // The default name is the line's Guid in braced form, the same text as Key until Name
            // is changed.
            SetProperty("Name", this.Guid.ToString("B"));
            SetProperty("Action", string.Empty, ValidationTypes.Extensive);
            SetProperty("Description", string.Empty, ValidationTypes.Simple);
            SetProperty("Rules", new EventedList<Rule>());
            SetProperty("StartX", 0L);
            SetProperty("StartY", 0L);
            SetProperty("EndX", 0L);
            SetProperty("EndY", 0L);
            SetProperty("PathData", string.Empty);
            SetProperty("LabelMoved", false);
            SetProperty("LabelX", 0L);
            SetProperty("LabelY", 0L);
            SetProperty("LabelOffsetX", 0L);
            SetProperty("LabelOffsetY", 0L);
            SetProperty("LabelWidth", 0L);
            SetProperty("LinkedLine", null);
            _isIniting = false;
        }

        #region More Private/Protected Methods

        /// <summary>
        /// Exposes the flag that is true only while the constructor is filling in the default
        /// properties.
        /// </summary>
        internal bool IsIniting
        {
            get { return _isIniting; }
            set { _isIniting = value; }
        }

        #endregion 

        #region Public Properties

        public long LabelX
        {
            get { return GetPropertyAsLong("LabelX"); }
            set { SetProperty("LabelX", value); }
        }
        
        public long LabelY
        {
            get { return GetPropertyAsLong("LabelY"); }
            set { SetProperty("LabelY", value); }
        }

        public long LabelOffsetX
        {
            get { return GetPropertyAsLong("LabelOffsetX"); }
            set { SetProperty("LabelOffsetX", value); }
        }

        public long LabelOffsetY
        {
            get { return GetPropertyAsLong("LabelOffsetY"); }
            set { SetProperty("LabelOffsetY", value); }
        }

        public long LabelWidth
        {
            get { return GetPropertyAsLong("LabelWidth"); }
            set { SetProperty("LabelWidth", value); }
        }

        public bool LabelMoved
        {
            get { return GetPropertyAsBoolean("LabelMoved"); }
            set { SetProperty("LabelMoved", value); }
        }

        public Line LinkedLine
        {
            get { return GetPropertyAsObject("LinkedLine") as Line; }
            set { SetProperty("LinkedLine", value); }
        }

        public string PathData
        {
            get { return GetPropertyAsString("PathData"); }
            set { SetProperty("PathData", value); }
        }

        public long StartX
        {
            get { return GetPropertyAsLong("StartX"); }
            set { SetProperty("StartX", value); }
        }
        
        public long StartY
        {
            get { return GetPropertyAsLong("StartY"); }
            set { SetProperty("StartY", value); }
        }

        public long EndX
        {
            get { return GetPropertyAsLong("EndX"); }
            set { SetProperty("EndX", value); }
        }
        
        public long EndY
        {
            get { return GetPropertyAsLong("EndY"); }
            set { SetProperty("EndY", value); }
        }

        /// <summary>
        /// The setter replaces the stored list only when the new list differs in count, or when
        /// some rule at the same index fails IsTheSameAs. An equivalent list leaves the current
        /// instance in place, so no undo unit or change event is produced. For example, a
        /// three-rule list whose second rule differs is stored, while a copy with the same three
        /// rules is ignored.
        /// </summary>
        public EventedList<Rule> Rules
        {
            get { return GetPropertyAsObject("Rules") as EventedList<Rule>; }
            set 
            { 
                bool rulesAreSame = value.Count == Rules.Count;
                if (rulesAreSame)
                {
                    for (int index = 0; index < value.Count; index++)
                    {
                        if (!value[index].IsTheSameAs(Rules[index]))
                        {
                            rulesAreSame = false;
                            break;
                        }
                    }
                }
                
                if (!rulesAreSame)
                {
                    SetProperty("Rules", value); 
                }
            }
        }

        public string Action
        {
            get { return GetPropertyAsString("Action"); }
            set {SetProperty("Action", value); }
        }

        /// <summary>
        /// Leading and trailing whitespace is trimmed before storing, so "  Approve " is kept as
        /// "Approve" and is then checked against the Extensive rule.
        /// </summary>
        public string DisplayName
        {
            get { return GetPropertyAsString("DisplayName"); }
            set { SetProperty("DisplayName", value.Trim()); }
        }

        /// <summary>
        /// Name is trimmed too, but this class registers no validation rule for it.
        /// </summary>
        public string Name
        {
            get { return GetPropertyAsString("Name"); }
            set { SetProperty("Name", value.Trim()); }
        }

        public string Description
        {
            get { return GetPropertyAsString("Description"); }
            set { SetProperty("Description", value); }
        }

        public Activity From
        {
            get { return GetPropertyAsObject("From") as Activity; }
            set { SetProperty("From", value); }
        }

        /// <summary>
        /// While true, changing To can delete the old target activity; see the To setter.
        /// </summary>
        internal bool IsDeletingStuff
        {
            get { return _isDeletingStuff; }
            set { _isDeletingStuff = value; } 
        }

        /// <summary>
        /// Does nothing when the target is unchanged. Otherwise it may delete the old target, then
        /// detaches this line from the old target's FromLines. It stores the new value, attaches
        /// the line to the new target's FromLines, and clears LinkedLine when the new target is
        /// non-null.
        /// </summary>
        public Activity To
        {
            get { return GetPropertyAsObject("To") as Activity; }
            set 
            {
                if (To != value)
                {
                    if (_isDeletingStuff && !_isSettingTo)
                    {
                        // The old target is deleted only when this line is its single incoming
                        // line, so an activity still reached by another line survives.
                        // _isSettingTo stays true during Delete, so a To assignment on this line
                        // made from inside that call skips this cascade.
                        if (To != null && To.FromLines.Count == 1 && To.FromLines[0] == this)
                        {
                            _isSettingTo = true;
                            To.Delete(false, false);
                            _isSettingTo = false;
                        }
                    }
                    
                    if (To != null)
                    {
                        To.FromLines.Remove(this);
                    }

                    SetProperty("To", value);

                    if (value != null && !value.FromLines.Contains(this))
                    {
                        value.FromLines.Add(this);
                    }
                    
                    // A line with a real target drops its LinkedLine; setting To to null keeps it.
                    if (value != null)
                    {
                        LinkedLine = null;
                    }
                }
            }
        }

        /// <summary>
        /// Set by DeleteChildren and cleared only by ResetDeletion.
        /// </summary>
        internal bool IsFlaggedForDelete
        {
            get { return _flagForDelete; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Clears both deletion marks so that a later DeleteChildren pass visits this line again.
        /// </summary>
        internal void ResetDeletion()
        {
            _flagForDelete = false;
            _hasDeletedChildren = false;
        }

        /// <summary>
        /// Flags this Line for deletion and deletes the children of its target activity
        /// when that activity lies below the root activity.
        /// </summary>
        public void DeleteChildren(Process process, Activity rootActivity)
        {                        
            // The guard lets each line take part at most once per pass, so cycles between
            // activities end instead of recursing forever.
            if (_hasDeletedChildren)
            {
                return;
            }

            _hasDeletedChildren = true;
            _flagForDelete = true;
            
            // Descends only into targets strictly deeper than the root. A line pointing back to
            // the root or to a shallower activity is marked but not followed. For example, with
            // the root at level 1, a target at level 2 is visited and a target at level 1 is not.
            if (To != null && To != rootActivity && To.Level > rootActivity.Level)
            {                
                To.DeleteChildren(process, rootActivity);
            }
        }
        
        /// <summary>
        /// Produces one Outcome element: name comes from DisplayName, id from Name, and activityid
        /// is the target's braced Guid, or an empty string without a target. The Description
        /// follows, then the XML of each rule in list order.
        /// </summary>
        internal string GetOutcomeXml()
        {
            StringBuilder rulesXml = new StringBuilder();

            rulesXml.Append("<Outcome name=\"" + DisplayName + "\" id=\"" + Name + "\" activityid=\"" + (To != null ? To.Guid.ToString("B") : "") + "\" type=\"Normal\">");
            rulesXml.Append("<Description>" + Description + "</Description>");

            foreach (Rule _rule in Rules)
            {
                rulesXml.Append(_rule.GetXml());
            }

            rulesXml.Append("</Outcome>");

            return rulesXml.ToString();
        }

        /// <summary>
        /// Writes the line's geometry and label layout. startoutcome repeats the source activity's
        /// Guid and endoutcome the target's. From must be set, because its Guid is read without a
        /// check.
        /// </summary>
        internal string GetXml()
        {
            StringBuilder xml = new StringBuilder();
            xml.Append("<Line name=\"" + Name+ "\" startactivity=\"" + this.From.Guid.ToString("B") + "\" endactivity=\"" + (this.To != null ? this.To.Guid.ToString("B") : "") + "\" startoutcome=\"" + this.From.Guid.ToString("B") + "\" endoutcome=\"" + (this.To != null ? this.To.Guid.ToString("B") : "") + "\" action=\"" + Action + "\" linkedLine=\"" + (LinkedLine != null ? LinkedLine.Name : "") + "\">");
            xml.Append("<StartX>" + this.StartX + "</StartX>");
            xml.Append("<StartY>" + this.StartY + "</StartY>");
            xml.Append("<EndX>" + this.EndX + "</EndX>");
            xml.Append("<EndY>" + this.EndY + "</EndY>");
            xml.Append("<Data>" + PathData + "</Data>");            
            xml.Append("<LabelMoved>" + LabelMoved.ToString() + "</LabelMoved>");
            xml.Append("<LabelX>" + LabelX + "</LabelX>");
            xml.Append("<LabelY>" + LabelY + "</LabelY>");
            xml.Append("<LabelOffsetX>" + LabelOffsetX + "</LabelOffsetX>");
            xml.Append("<LabelOffsetY>" + LabelOffsetY + "</LabelOffsetY>");
            // LabelWidth is written as 0 unless the label has been moved, whatever value the
            // property holds.
            xml.Append("<LabelWidth>" + (LabelMoved ? LabelWidth : 0) + "</LabelWidth>");
            xml.Append("</Line>");

            return xml.ToString();
        }

        /// <summary>
        /// Takes a snapshot of the current rule sequence into a new list; calling it again replaces
        /// an earlier snapshot.
        /// </summary>
        public void BackupRules()
        {
            _hasBackedupRules = true;
            _backupRules = new List<Rule>();           

            foreach(Rule _rule in this.Rules)
            {
                _backupRules.Add(_rule);
            }
        }

        /// <summary>
        /// Without a pending snapshot this does nothing. Otherwise the live Rules list is emptied
        /// and refilled in snapshot order, and the snapshot is consumed, so a second call without a
        /// new BackupRules does nothing.
        /// </summary>
        public void RestoreRules()
        {
            if (!_hasBackedupRules)
            {
                return;
            }

            this.Rules.Clear();
            foreach (Rule _rule in _backupRules)
            {
                this.Rules.Add(_rule);
            }

            _backupRules.Clear();

            _hasBackedupRules = false;
        }

        /// <summary>
        /// Writes the base class's public _parent field directly, bypassing the Parent setter,
        /// which only accepts a parent while none is set.
        /// </summary>
        public void SetNewParent(Process process)
        {
            _parent = process;
        }

        #endregion

        #region IUnique Members

        /// <summary>
        /// Key is always the braced Guid, so it stays the same even after Name is edited.
        /// </summary>
        public string Key
        {
            get { return this.Guid.ToString("B"); }
        }

        #endregion

        #region Fields


        private bool _isIniting;
        /// <summary>
        /// _isDeletingStuff enables the cascade delete in the To setter; _isSettingTo marks that
        /// the cascade's Delete call is in progress.
        /// </summary>
        private bool _isDeletingStuff;
        private bool _isSettingTo;

        /// <summary>
        /// _flagForDelete marks the line for removal, and _hasDeletedChildren stops a second visit
        /// in the same pass.
        /// </summary>
        private bool _flagForDelete;
        private bool _hasDeletedChildren;

        /// <summary>
        /// _hasBackedupRules tells RestoreRules whether _backupRules holds a snapshot still waiting
        /// to be restored.
        /// </summary>
        private bool _hasBackedupRules;
        private List<Rule> _backupRules;

        #endregion     
    }
}
