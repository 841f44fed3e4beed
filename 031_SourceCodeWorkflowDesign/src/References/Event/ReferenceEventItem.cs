/*
 * Keeps this event item's list of executable member calls and carries it through cloning,
 * disposal, saving, loading, validation and build preparation. The constructor sets a
 * WindowsWorkflowExtender and creates the list with this item as its owner. OnLoad and OnSave read
 * and write the list under the same key that PrepareConfigurationForBuild uses for its
 * configuration entry. Validate checks each call against the process references, and
 * PrepareCodeFiles loads the extender's code files from disk only while it has none.
 */
using System;
using System.IO;
using SourceCode.Framework;
using SourceCode.Framework.Collections;
using SourceCode.Framework.Design;
using SourceCode.ResolverFramework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.References.Event
{
    public class ReferenceEventItem : SourceCode.Workflow.Authoring.EventItem
    {
        /// <summary>
        /// One key is used for the property change notice, for saving and loading, and for the
        /// build configuration entry and its root element, so changing it changes where saved
        /// content and built configuration are found.
        /// </summary>
        const string _ExecutableMemberCalls = "_ExecutableMemberCalls";

        bool _runAdvancedMode = false;
        PersistableObjectList<ExecutableMemberCall> _executableMemberCalls;

        public ReferenceEventItem()
            : base()
        {
            this.Extender = new WindowsWorkflowExtender();

            // The list starts out empty rather than null, and Clone and OnLoad add into this
            // existing list instead of replacing it.
            this.ExecutableMemberCalls = new PersistableObjectList<ExecutableMemberCall>(this);
        }

        // The properties of the object.
        public PersistableObjectList<ExecutableMemberCall> ExecutableMemberCalls
        {
            get { return _executableMemberCalls; }
            private set { this.OnNotifyPropertyChanged(_ExecutableMemberCalls, ref _executableMemberCalls, value); }
        }

        public override T Clone<T>()
        {
            // The base clone is taken first, and then a clone of each call is added to the copy's
            // list so that the copy and the original hold separate call objects; the as cast
            // returns null if T is not compatible with ReferenceEventItem.
            var clone = base.Clone<ReferenceEventItem>();

            foreach (var executableMemberCall in this.ExecutableMemberCalls)
            {
                clone.ExecutableMemberCalls.Add(executableMemberCall.Clone<ExecutableMemberCall>());
            }

            return clone as T;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _executableMemberCalls.Dispose();
            }
            // The field is cleared whether or not disposing is true, and OnSave checks for that
            // null before writing the list.
            _executableMemberCalls = null;
            
            base.Dispose(disposing);
        }
        
        protected override void PrepareCodeFiles()
        {
            base.PrepareCodeFiles();

            // Files are read from disk only when a process is attached and the extender holds no
            // code files, so calling this again does not add the same files twice.
            if (this.Extender.Process != null && this.Extender.CodeFiles.Count == 0)
            {
                var codeResolver = new CodeFileResolver(this.Extender, "Design.ReferenceEventItem\\EventItem");
                foreach (CodeFile file in codeResolver.GetCodeFilesFromDisk())
                {
                    this.Extender.CodeFiles.Add(file);
                }
                codeResolver.Dispose();
                codeResolver = null;
            }
        }

        protected override void PrepareConfigurationForBuild()
        {
            base.PrepareConfigurationForBuild();

            if (this.Extender != null)
            {
                // The root element wraps each call's configuration, but a call whose ReferencePath
                // no longer exists as a file is left out without notice, so the element can be
                // empty.
                XmlPartWriter xpw = new XmlPartWriter();
                xpw.WriteStartElement(_ExecutableMemberCalls);

                foreach (var executableMember in this.ExecutableMemberCalls)
                {
                    if (File.Exists(executableMember.ReferencePath))
                    {
                        executableMember.AddToConfiguration(xpw);
                    }
                }

                xpw.WriteEndElement();

                // The written parts become the configuration value under the same key that is used
                // for saving.
                this.Extender.Configuration[_ExecutableMemberCalls] = new K2Field(xpw.Parts);
                // last save SO connection String in the parent project. In case it is different to activity connection string.
                this.Extender.Configuration["SmartObjectServerConnectionString"] = ConfigSettingFactory.CreateField(DesignHelper.GetSmartObjectServerConnectionString());
            }
        }

        protected override ValidationErrorCollection Validate()
        {
            ValidationErrorCollection results = base.Validate();
            // When DesignHelper.ActivityInstanceDestUserWorkflowContextInK2Fields returns true for
            // this item, an error is added only if the parent event's activity is
            // DestinationInstanceSerial or DestinationInstanceParralel.
            if (DesignHelper.ActivityInstanceDestUserWorkflowContextInK2Fields(this, true))
            {
                bool hasError = false;
                ActivityTypes activityType = (this.Parent as SourceCode.Workflow.Authoring.Event).Activity.Type;
                if (activityType == ActivityTypes.DestinationInstanceSerial || activityType == ActivityTypes.DestinationInstanceParralel)
                    hasError = true;
                if (hasError)
                    results.Add(new ValidationError(Resources.Resources.ErrorIncorrectAction, this));
            }
            // At most one reference error is reported, because the loop stops at the first call
            // whose reference the process lacks or whose Type is null. A missing reference is
            // checked before a null Type.
            foreach (ExecutableMemberCall referenceMethod in _executableMemberCalls)
            {
                if (!this.Process.References.Contains(referenceMethod.Reference))
                {
                    results.Add(new ValidationError(String.Format(Resources.Resources.String_Assembly_error_part1, referenceMethod.Reference), false, this));
                    break;
                }
                else if (referenceMethod.Type == null)
                {
                    results.Add(new ValidationError(string.Format(Resources.Resources.String_Assembly_Error_Part2, referenceMethod.Reference), false, this));
                    break;
                }
            }
            
            return results;
        }
        
        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // Content saved without this key leaves the list as the constructor made it.
            if (content.HasProperty(_ExecutableMemberCalls))
            {
                content.GetListProperty(_ExecutableMemberCalls, ExecutableMemberCalls);
            }
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            if (_executableMemberCalls != null)
            {
                content.SetListProperty(_ExecutableMemberCalls, _executableMemberCalls);
            }
        }
    }
}
