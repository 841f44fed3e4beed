/*
 * Immutable record of a saved wizard template: a numeric id, a display heading, and the wizard
 * event XML kept as an unparsed string.
 */
namespace Sourcecode.WebDesigner.Designer.MVC
{
    public class FavoriteWizardTemplate
    {
        private int _id;
        private string _heading;
        private string _wizardEventXml;

        /// <summary>
        /// The values are stored as given, with no checks, so a null heading or null XML is kept as
        /// null.
        /// </summary>
        public FavoriteWizardTemplate(int id, string heading, string wizardEventXml)
        {
            _id = id;
            _heading = heading;
            _wizardEventXml = wizardEventXml;
        }

        public string Heading
        {
            get
            {
                return _heading;
            }
        }

        public string WizardEventXml
        {
            get
            {
                return _wizardEventXml;
            }
        }

        public int Id
        {
            get
            {
                return _id;
            }
        }
    }
}
