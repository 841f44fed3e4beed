/*
 * Event arguments that carry one K2FieldPart, given at construction or set later through the
 * property.
 */
#region Using directives

using System;
using SourceCode.Workflow.Authoring;

#endregion

namespace SourceCode.Workflow.WizardFramework.Controls
{
	public class K2FieldPartEventArgs : EventArgs
	{
		public K2FieldPart FieldPart { get; set; }

		#region Constructors

		/// <summary>
		/// FieldPart stays null until assigned.
		/// </summary>
		public K2FieldPartEventArgs()
		{
		}

		public K2FieldPartEventArgs(K2FieldPart fieldPart)
		{
			this.FieldPart = fieldPart;
		}

		#endregion
	}

}
