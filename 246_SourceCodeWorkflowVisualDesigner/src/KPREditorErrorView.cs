/*
 * Builds a read-only WPF grid that lists load failures: a bold title row, a wrapped explanatory
 * message, then one numbered row for every exception and for each of its inner exceptions. The
 * constructor lays out the fixed header rows first. It then walks the supplied collection, calling
 * AddError for each link of an exception chain. AddBlankRow, AddRow and AddError each append a new
 * RowDefinition and place their TextBlocks at the index that row receives, so rows stack in the
 * order the methods are called.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections;

namespace SourceCode.Workflow.VisualDesigners
{
    public sealed class KPREditorErrorView : Grid
    {
        public KPREditorErrorView(ICollection loadErrors)
        {
            this.Background = Brushes.White;

            // Column 0 is a fixed 50-pixel gutter for the error number; column 1 takes the
            // remaining width for the message text.
            ColumnDefinitions.Add(new ColumnDefinition { Width = new System.Windows.GridLength(50) });
            ColumnDefinitions.Add(new ColumnDefinition());
            // Header row sized to its content; the title placed in it spans both columns.
            RowDefinitions.Add(new RowDefinition { Height = new System.Windows.GridLength(40, System.Windows.GridUnitType.Auto) });


            TextBlock uiExceptionTitle = new TextBlock();
            uiExceptionTitle.FontFamily = new System.Windows.Media.FontFamily("Arial");
            uiExceptionTitle.FontSize = 18f;
            uiExceptionTitle.FontWeight = System.Windows.FontWeights.Bold;
            uiExceptionTitle.Text = VisualDesigners.Resources.ErrorViewHeader;
            Grid.SetRow(uiExceptionTitle, 0);
            Grid.SetColumnSpan(uiExceptionTitle, 2);
            Children.Add(uiExceptionTitle);

            AddBlankRow();
            AddRow(VisualDesigners.Resources.ErrorViewMessage);
            AddBlankRow();

            // Position of the item in loadErrors, shown one-based beside each of its rows.
            int count = 0;
            foreach (object error in loadErrors)
            {
                // Items that are not exceptions add no row but still advance count, so the
                // numbering can skip. For example, a list of [exception with one inner exception,
                // a string, exception] gives rows numbered 1, 1, 3.
                if (error is Exception)
                {
                    Exception ex = error as Exception;
                    // Each exception in a chain gets its own row under the same number. A null
                    // StackTrace concatenates as empty, leaving only the message and a line break.
                    AddError(ex.Message + "\r\n" + ex.StackTrace, count);
                    while (ex.InnerException != null)
                    {
                        ex = ex.InnerException;
                        AddError(ex.Message + "\r\n" + ex.StackTrace, count);
                    }
                }
                count++;
            }
        }

        private void AddBlankRow()
        {
            // Read before adding the definition, so it equals the zero-based index of the row
            // about to be appended.
            int row = this.RowDefinitions.Count;

            // Fixed 20-pixel spacer row; the single-space TextBlocks only occupy the cells.
            RowDefinitions.Add(new RowDefinition { Height = new System.Windows.GridLength(20) });

            TextBlock uiExceptionTitle = new TextBlock();
            uiExceptionTitle.FontFamily = new System.Windows.Media.FontFamily("Arial");
            uiExceptionTitle.FontSize = 10;
            uiExceptionTitle.FontWeight = System.Windows.FontWeights.Normal;
            uiExceptionTitle.TextWrapping = System.Windows.TextWrapping.Wrap;
            uiExceptionTitle.Text = " ";
            uiExceptionTitle.Background = new SolidColorBrush(Colors.White);

            Grid.SetRow(uiExceptionTitle, row);
            Grid.SetColumn(uiExceptionTitle, 1);
            Children.Add(uiExceptionTitle);


            uiExceptionTitle = new TextBlock();
            uiExceptionTitle.FontFamily = new System.Windows.Media.FontFamily("Arial");
            uiExceptionTitle.FontSize = 12;
            uiExceptionTitle.FontWeight = System.Windows.FontWeights.Normal;
            uiExceptionTitle.TextWrapping = System.Windows.TextWrapping.Wrap;
            uiExceptionTitle.Text = " ";

            Grid.SetRow(uiExceptionTitle, row);
            Grid.SetColumn(uiExceptionTitle, 0);
            Children.Add(uiExceptionTitle);
        }

        private void AddError(string text, int number)
        {
            int row = this.RowDefinitions.Count;

            RowDefinitions.Add(new RowDefinition { Height = new System.Windows.GridLength(20, System.Windows.GridUnitType.Auto) });

            TextBlock uiExceptionTitle = new TextBlock();
            uiExceptionTitle.Margin = new System.Windows.Thickness(3);
            uiExceptionTitle.FontFamily = new System.Windows.Media.FontFamily("Arial");
            uiExceptionTitle.FontSize = 12;
            uiExceptionTitle.FontWeight = System.Windows.FontWeights.Normal;
            uiExceptionTitle.TextWrapping = System.Windows.TextWrapping.Wrap;
            uiExceptionTitle.Text = text;
            // Alternates shading by grid row index rather than by error number. The first error
            // lands on row 4 (title, blank, message, blank come first), which is even, so it gets
            // WhiteSmoke and the next row gets White.
            if (row % 2 == 0)
            {
                uiExceptionTitle.Background = new SolidColorBrush(Colors.WhiteSmoke);
            }
            else
            {
                uiExceptionTitle.Background = new SolidColorBrush(Colors.White);
            }
            Grid.SetRow(uiExceptionTitle, row);
            Grid.SetColumn(uiExceptionTitle, 1);
            Children.Add(uiExceptionTitle);


            uiExceptionTitle = new TextBlock();
            uiExceptionTitle.Margin = new System.Windows.Thickness(3);
            uiExceptionTitle.FontFamily = new System.Windows.Media.FontFamily("Arial");
            uiExceptionTitle.FontSize = 10;
            uiExceptionTitle.FontWeight = System.Windows.FontWeights.Normal;
            uiExceptionTitle.TextWrapping = System.Windows.TextWrapping.Wrap;
            // Converts the zero-based position passed by the constructor to the one-based label in
            // the gutter column.
            uiExceptionTitle.Text = (number + 1).ToString();

            Grid.SetRow(uiExceptionTitle, row);
            Grid.SetColumn(uiExceptionTitle, 0);
            Children.Add(uiExceptionTitle);
        }

        private void AddRow(string text)
        {
            int row = this.RowDefinitions.Count;

            RowDefinitions.Add(new RowDefinition { Height = new System.Windows.GridLength(20, System.Windows.GridUnitType.Auto) });

            TextBlock uiExceptionTitle = new TextBlock();
            uiExceptionTitle.FontFamily = new System.Windows.Media.FontFamily("Arial");
            uiExceptionTitle.FontSize = 14;
            uiExceptionTitle.FontWeight = System.Windows.FontWeights.Normal;
            uiExceptionTitle.TextWrapping = System.Windows.TextWrapping.Wrap;
            uiExceptionTitle.Text = text;
            uiExceptionTitle.Background = new SolidColorBrush(Colors.White);


            Grid.SetRow(uiExceptionTitle, row);
            Grid.SetColumn(uiExceptionTitle, 0);
            // Full-width text row, used for the explanatory message under the title.
            Grid.SetColumnSpan(uiExceptionTitle, 2);
            Children.Add(uiExceptionTitle);
        }
    }
}
