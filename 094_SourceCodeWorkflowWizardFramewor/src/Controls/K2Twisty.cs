/*
 * Expander whose template supplies a Grid named PART_MainGrid and a body element named
 * PART_BodyContent, with the body's grid column set from HeaderAlignedContent. The placement runs
 * when the template is applied and again whenever that property changes. Until the body part has
 * been found it does nothing, so changes made before templating take effect when OnApplyTemplate
 * runs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System;
namespace SourceCode.Workflow.WizardFramework.Controls
{
	/// <summary>
	/// K2Twisty represents a user-controled twisty
	/// .
	/// </summary>
    [Localizability(LocalizationCategory.None, Readability = Readability.Unreadable)]
    [TemplatePart(Name = "PART_MainGrid", Type = typeof(System.Windows.Controls.Grid))]
    [TemplatePart(Name = "PART_BodyContent", Type = typeof(System.Windows.UIElement))]
    public class K2Twisty : Expander
    {
        private Grid PART_MainGrid;
        private UIElement PART_BodyContent;

        /// <summary>
        /// Defaults to true, which starts the body in column 1 of its grid rather than column 0.
        /// </summary>
        public static readonly DependencyProperty HeaderAlignedContentProperty =
            DependencyProperty.Register("HeaderAlignedContent", typeof(bool), typeof(K2Twisty),
                                        new UIPropertyMetadata((true)));

		/// <summary>
        /// Gets or sets a value indicating whether [header aligned control].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [header aligned control]; otherwise, <c>false</c>.
        /// </value>
        public bool HeaderAlignedContent
        {
            get { return (bool)GetValue(HeaderAlignedContentProperty); }
            set { SetValue(HeaderAlignedContentProperty, value); }
        }

		
        static K2Twisty()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(K2Twisty), new FrameworkPropertyMetadata(typeof(K2Twisty)));
        }

		/// <summary>
		/// Applies the template.
		/// </summary>
        public override void OnApplyTemplate()
        {
            // The cast throws if PART_MainGrid exists but is not a Grid; a missing part gives
            // null.
            PART_MainGrid = (Grid)GetTemplateChild("PART_MainGrid");
            PART_BodyContent = (UIElement)this.GetTemplateChild("PART_BodyContent");
            this.ApplyHeaderAlignedContent();
            base.OnApplyTemplate();
        }
        private void ApplyHeaderAlignedContent()
        {
            if ((PART_BodyContent != null))
            {
                // Both branches span two columns and differ only in the starting column: true
                // starts at 1, false at 0.
                if ((this.HeaderAlignedContent == true))
                {
                    // Header SPAN
                    Grid.SetColumnSpan(PART_BodyContent, 2);
                    Grid.SetColumn(PART_BodyContent, 1);
                }
                else
                {
                    //BODY SPAN
                    Grid.SetColumnSpan(PART_BodyContent, 2);
                    Grid.SetColumn(PART_BodyContent, 0);
                }
            }
        }
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if ((e.Property != null))
            {
                // Matched by the registered name string, so it must stay the same as the name
                // passed to Register.
                if ((e.Property.Name == "HeaderAlignedContent"))
                {
                    this.ApplyHeaderAlignedContent();
                }
            }
            base.OnPropertyChanged(e);
        }
    }
}
