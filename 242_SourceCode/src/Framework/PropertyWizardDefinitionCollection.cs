/*
 * The list of property wizard definitions owned by one WizardDefinition, which keeps names unique
 * regardless of case.
 */
namespace SourceCode.Framework
{
    using System;

    public sealed class PropertyWizardDefinitionCollection : PersistableObjectCollectionBase<WizardDefinition, PropertyWizardDefinition>
    {
        #region Constructors
        
        internal PropertyWizardDefinitionCollection(WizardDefinition wizardDefinition) : base(wizardDefinition)
        {
        }

        #endregion

        #region Overrides
        /// <summary>
        /// Declared with new, so this check applies only when called through this type. An empty or
        /// null name is replaced with a braced GUID, and a name matching an existing item
        /// regardless of case throws DuplicateNameException.
        /// </summary>
        internal new int Add(PropertyWizardDefinition item)
        {
            if(string.IsNullOrEmpty(item.Name))
                item.Name = Guid.NewGuid().ToString("B");

            if(item.Name != null && GetItemIndexByName(item.Name) > -1)
                throw new DuplicateNameException(Resources.ErrorDuplicateNameExists);

            return base.Add(item);
        }

        /// <summary>
        /// Linear scan using ordinal case-insensitive comparison, so "{AB}" and "{ab}" count as the
        /// same name; -1 means no match.
        /// </summary>
        protected override int GetItemIndexByName(string name)
        {
            for(int counter = 0; counter < InnerList.Count; counter++)
            {
                if(string.Compare(((PropertyWizardDefinition) InnerList[counter]).Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                    return counter;
            }

            return -1;
        }
        #endregion
    }
}
