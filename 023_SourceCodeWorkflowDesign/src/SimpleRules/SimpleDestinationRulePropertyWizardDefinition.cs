/*
 * Defines the property wizard definition for the destination rule. It accepts dragged persistable
 * objects and turns a dropped field part into a destination. The dropped data is deserialized from
 * a memory stream and may be configured by the part's own wizard. The result is then appended as a
 * "User" destination to the first set of the owning activity's SimpleDestinationRule, and a
 * default "Send To" set is created when there are none. A RunAdvancedMode flag is saved only when
 * true and copied on clone.
 */
using System;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Framework.ComponentModel;
using SourceCode.Framework.Data;


namespace SourceCode.Workflow.Design.SimpleRules
{
    /// <summary>
    /// Wizard definition shown with the destination rule wizard image; it adds drag-and-drop of
    /// field parts into the destination rule.
    /// </summary>
    [K2Image(typeof(DestinationRulePropertyWizardImage))]
    public class SimpleDestinationRulePropertyWizardDefinition : PropertyWizardDefinition
    {
        #region Fields
        private bool _runAdvancedMode = false;
        #endregion
        #region Constructors
        public SimpleDestinationRulePropertyWizardDefinition()
        {
        }
        public SimpleDestinationRulePropertyWizardDefinition(PropertyWizardElement registeredPropertyWizard)
            : base(registeredPropertyWizard)
        {
        }
        #endregion

        #region Public Methods    

        /// <summary>
        /// Checks only that the persistable-object format is present; the content itself is not
        /// inspected until the drop is handled.
        /// </summary>
        public override bool CanAcceptDataObject(WizardDataObject dataObject)
        {
            //this wizard definition should be able to accept any dragged in K2Field
            if (dataObject.HasData(ClipBoardFormats.CF_PersistableObjectFormat))
                return true;

            return false;
        }
        /// <summary>
        /// Adds a dropped field part as a destination of the activity's destination rule.
        /// </summary>
        /// <param name="dataObject">A WizardDataObject that contains the serialized field part.</param>
        public override bool DataObjectReceived(WizardDataObject dataObject)
        {
            // Returns false when the data is not a MemoryStream, when the container is not a
            // WizardDefinition, or when the field part's wizard run fails. Data that is not a
            // field part, and drops with no activity or no SimpleDestinationRule, fall through to
            // the base handling.
            object data = null;
            PersistableObject newData = null;
            try
            {
                data = dataObject.GetData(ClipBoardFormats.CF_PersistableObjectFormat);
                if (!(data is System.IO.MemoryStream))
                    return false;

                System.IO.MemoryStream ms = (System.IO.MemoryStream)data;
                using (SerializationInfoProvider provider = new SerializationInfoProvider())
                {
                    newData = provider.Load(ms);
                }
                //the K2Field can now only be a field
                if (newData is Authoring.K2FieldPart)
                {
                    Authoring.K2FieldPart newField = newData as Authoring.K2FieldPart;

                    if (!(this.Container is WizardDefinition))
                        return false;
                    WizardDefinition baseWizard = this.Container as WizardDefinition;
                    if (baseWizard == null)
                        return false;

                    //This should always be an Activity
                    Authoring.Activity activity = baseWizard.Parent as Authoring.Activity;

                    if (activity != null)
                    {
                        SimpleDestinationRule destinationRule = activity.DestinationRule as SimpleDestinationRule;
                        if (destinationRule != null)
                        {
                            if (newField is IWizardConfigurable)
                            {
                                IWizard fieldWizard = ((IWizardConfigurable)newField).WizardDefinition.CreateInstance();
                                if (fieldWizard is Authoring.IK2FieldPartWizard)
                                {
                                    //create the right field and call its wizard to configure itself
                                    Authoring.IK2FieldPartWizard fieldPartwizard = (Authoring.IK2FieldPartWizard)fieldWizard;
                                    fieldPartwizard.InitializeFieldPart(newField);
                                    // If the field part's own wizard does not complete, nothing is
                                    // added and the drop returns false.
                                    if (!fieldPartwizard.Run(activity.Process, activity, IntPtr.Zero))
                                        return false;

                                    // Replaces the dropped part with the one the wizard
                                    // configured, which may be a different instance.
                                    newField = fieldPartwizard.FieldPart;
                                }
                            }

                            // Creating a default set keeps the index 0 used below valid on a rule
                            // that has no sets yet.
                            if (destinationRule.DestinationSets.Count == 0)
                                destinationRule.DestinationSets.Add(new DestinationSet("Send To"));

                            // Each drop appends a new destination built with "User" to the first
                            // set only; the build code later labels a single UserFieldPart by its
                            // own part type.
                            Destination destination = new Destination("User");
                            destination.Value.Parts.Add(newField);
                            destinationRule.DestinationSets[0].Destinations.Add(destination);
                            return true;
                        }
                    }
                }
                //Perform Default Processing

                return base.DataObjectReceived(dataObject);
            }
            finally
            {
                // Clears the locals on every exit path, including the early returns inside the
                // try.
                data = null;
                newData = null;
            }
        }
        #endregion

        #region Properties
        public bool RunAdvanceMode
        {
            get { return _runAdvancedMode; }
            set { OnNotifyPropertyChanged<bool>("RunAdvancedMode", ref _runAdvancedMode, value); }
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Saved only when true; OnLoad leaves the default false when the property is absent.
        /// </summary>
        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            if (_runAdvancedMode)
                content.SetProperty("RunAdvancedMode", _runAdvancedMode);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            if (content.HasProperty("RunAdvancedMode"))
                RunAdvanceMode = content.GetPropertyAsBoolean("RunAdvancedMode");
        }

        /// <summary>
        /// Copies the flag through the property onto the base clone, which raises the change
        /// notification on the copy.
        /// </summary>
        public override T Clone<T>()
        {
            SimpleDestinationRulePropertyWizardDefinition clone = base.Clone<T>() as SimpleDestinationRulePropertyWizardDefinition;

            clone.RunAdvanceMode = _runAdvancedMode;

            return clone as T;
        }
        #endregion
    }
}
