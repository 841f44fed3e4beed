/*
 * Carries the text result of an expression builder's validation as read-only event data, set once
 * through the constructor and never changed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Browser;

namespace SourceCode.WebDesigner.DesignerPlugin.General.Expressions
{
    public class ExpressionBuilderValidationCompletedEventArgs : EventArgs
    {
        private string _result;
        public ExpressionBuilderValidationCompletedEventArgs(string result)
        {
            _result = result;
        }

        public string Result
        {
            get { return _result; }
        }
    }
}
