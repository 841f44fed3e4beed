/*
 * Pairs a plain UserControl image with a property wizard definition. The K2ImageAttribute on the
 * definition names the image type, and both definition constructors only defer to the base
 * PropertyWizardDefinition.
 */
using System.Windows.Controls;
using SourceCode.Configuration;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using System.Windows;

namespace SourceCode.Workflow.Design.GeneralProperties 
{
    public partial class GeneralPropertiesPropertyWizardImage : UserControl
    {
        public GeneralPropertiesPropertyWizardImage()
        {
            InitializeComponent();
        }
    }

	[K2ImageAttribute(typeof(GeneralPropertiesPropertyWizardImage))]
	public class GeneralPropertiesPropertyWizardDefinition : global::SourceCode.Framework.PropertyWizardDefinition
	{
		public GeneralPropertiesPropertyWizardDefinition()
		{}
		public GeneralPropertiesPropertyWizardDefinition(PropertyWizardElement element)
            : base(element)
		{}
	}
}
