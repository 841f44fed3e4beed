/*
 * Defines an abstract BasePage subclass that only derived types can instantiate.
 */
using SourceCode.Forms.AppFramework;

public abstract class WizardPage : BasePage
{
  protected WizardPage()
  {
  }
}
