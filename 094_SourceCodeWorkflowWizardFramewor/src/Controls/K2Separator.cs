/*
 * Declares a MenuItem whose appearance comes entirely from the theme style registered under its
 * own type key.
 */
using System.Windows;
using System.Windows.Controls;

namespace SourceCode.Workflow.WizardFramework.Controls
{
    public class K2Separator : MenuItem
    {
        static K2Separator()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(K2Separator),
                new FrameworkPropertyMetadata(typeof(K2Separator)));
        }
    }
}
