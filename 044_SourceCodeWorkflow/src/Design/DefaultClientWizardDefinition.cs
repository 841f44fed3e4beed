/*
 * Wizard definition for client events that carries two flags, AppendSerialNo and
 * AppendSerialNoAdditional, both true after either constructor. Persistence records only a false
 * flag. OnSave writes it, and OnLoad restores it when present or otherwise keeps the true default.
 * Clone likewise copies only a false flag.
 */
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Images;

namespace SourceCode.Workflow.Design
{
    [K2ImageAttribute(typeof(DefaultClientEventImage))]
    public class DefaultClientWizardDefinition : WizardDefinition
    {
        private bool _appendSerialNo;
        private bool _appendSerialNoAdditional;

        public DefaultClientWizardDefinition()
            : base() 
        {
            _appendSerialNo = true;
            _appendSerialNoAdditional = true;
        }
        public DefaultClientWizardDefinition(WizardElement registeredWizard)
            : base(registeredWizard)
        {
            _appendSerialNo = true;
            _appendSerialNoAdditional = true;
        }

        public bool AppendSerialNo
        {
            get { return _appendSerialNo; }
            set { OnNotifyPropertyChanged<bool>("AppendSerialNo", ref _appendSerialNo, value); }
        }
        public bool AppendSerialNoAdditional
        {
            get { return _appendSerialNoAdditional; }
            set { OnNotifyPropertyChanged<bool>("AppendSerialNoAdditional", ref _appendSerialNoAdditional, value); }
        }

		/// <summary>
		/// A true flag is the constructor default, so only false is written; OnLoad then finds no
		/// key and keeps true.
		/// </summary>
		protected override void OnSave(ISerializationInfo content)
        {
			base.OnSave(content);

			if (!_appendSerialNo)
				content.SetProperty("AppendSerialNo", _appendSerialNo);
			if (!_appendSerialNoAdditional)
				content.SetProperty("AppendSerialNoAdditional", _appendSerialNoAdditional);
		}

		protected override void OnLoad(ISerializationInfo content)
        {
			base.OnLoad(content);

			// Values go through the setters, so a loaded false raises a change notification.
			if (content.HasProperty("AppendSerialNo"))
                AppendSerialNo = content.GetPropertyAsBoolean("AppendSerialNo");
			if (content.HasProperty("AppendSerialNoAdditional"))
                AppendSerialNoAdditional = content.GetPropertyAsBoolean("AppendSerialNoAdditional");
		}

        /// <summary>
        /// Only false values are copied; for a true value the clone keeps whatever base.Clone
        /// produced.
        /// </summary>
        public override T Clone<T>()
        {
            DefaultClientWizardDefinition clone = base.Clone<DefaultClientWizardDefinition>();

            if (!_appendSerialNo)
                clone._appendSerialNo = _appendSerialNo;
            if (!_appendSerialNoAdditional)
                clone._appendSerialNoAdditional = _appendSerialNoAdditional;

            return clone as T;
        }
    }
}
