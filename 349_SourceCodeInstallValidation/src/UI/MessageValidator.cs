/*
 * Shows a validator's label, message and extra message in three fixed-size labels, with tooltips
 * repeating the message and extra text so wording cut off by the fixed sizes can still be read.
 * Content comes only from LoadValidator, which the validator-taking constructor calls after
 * InitializeComponent has created the labels.
 */
using System.Windows.Forms;

namespace SourceCode.Install.Validation.UI
{
    /// <summary>
    /// A message showing user control.
    /// </summary>
    public partial class MessageValidator : ValidatorControlBase
    {
        public IValidator Validator { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageValidator"/> class.
        /// </summary>
        public MessageValidator()
        {
            InitializeComponent();
        }

        public MessageValidator(IValidator validator) : this()
        {
            LoadValidator(validator);
        }

        /// <summary>
        /// The argument is dereferenced straight away, so a null validator throws here.
        /// </summary>
        public override void LoadValidator(IValidator validator)
        {
            Validator = validator;
            TitleLabel.Text = Validator.Label;
            MessageLabel.Text = Validator.Message;
            ToolTip.SetToolTip(MessageLabel, Validator.Message);
            BottomLabel.Text = Validator.ExtraMessage;
            ToolTip.SetToolTip(BottomLabel, Validator.ExtraMessage);
        }
    }
}
