namespace SourceCode.Workflow.Design.InfoPath.FormTemplate
{
    #region Using Directives

    using System;

    #endregion Using Directives

    /// <summary>
    /// Defines a Designer <see cref="DesignerNameObject"/> object that can be removed from the solution.
    /// </summary>
    public abstract class DesignerNameSetObject : DesignerNameObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SourceCode.Workflow.Design.InfoPath.FormTemplate.DesignerNameSetObject"/> class with the specified name.
        /// </summary>
        /// <param name="name"></param>
        public DesignerNameSetObject(string name)
            : base(name) { }

        /// <summary>
        /// Gets or sets the name of the <see cref="SourceCode.Workflow.Design.InfoPath.FormTemplate.DesignerNameSetObject"/> object.
        /// </summary>
        public new virtual string Name
        {
            get { return base.Name; }

            set
            {
                // Any rename of an object whose type does not support editing is refused.
                ValidateArgument("SupportEditing", "Name", this);
                base.SetName(value);
            }
        }

        #region Helpers

        /// <summary>
        /// Validates the specified input.
        /// </summary>
        /// <param name="key">The validation key.</param>
        /// <param name="name">The name of the validated argument.</param>
        /// <param name="value">The value of the validated argument.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <exception cref="System.ArgumentException"></exception>
        /// <exception cref="System.ArgumentOutOfRangeException"></exception>            
        protected override void ValidateArgument(string key, string name, object value)
        {
            if (key.CompareTo("SupportEditing") == 0)
            {
                // This exception carries no parameter name, unlike the other checks.
                if (!(value as DesignerNameSetObject).SupportEditing())
                    throw new ArgumentException("The item cannot be edited. The item type is not supported for editing.");
            }
            else
                base.ValidateArgument(key, name, value);
        }

        #endregion Helpers
    }
}
