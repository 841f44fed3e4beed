/*
 * Supplies the associations wizard's icon, building the image from an embedded resource the first
 * time it is requested and caching it so later reads return the same instance.
 */
using SourceCode.Framework;

namespace SourceCode.SmartObjects.Wizards
{
    public class AssociationsWizardDefinition : WizardDefinition
    {
        private K2Image _image;

        public override K2Image Image
        {
            get
            {
                if (_image == null)
                {
                    _image = new K2Image(SourceCode.SmartObjects.Wizards.Associations.Resources.Resource.AssociationsWizardIcon);
                }

                return _image;
            }
        }
    }
}
