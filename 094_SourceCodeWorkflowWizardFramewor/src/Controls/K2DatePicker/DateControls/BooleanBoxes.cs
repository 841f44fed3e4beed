/*
 * Keeps one boxed true and one boxed false, so each call to Box returns one of these instead of
 * allocating.
 */
namespace SourceCode.Workflow.WizardFramework.Controls.K2DatePicker.DateControls
{
	internal static class BooleanBoxes
	{
		internal static object Box(bool value) 
		{ 
			if (value) 
			{ 
				return TrueBox; 
			} 
			return FalseBox; 
		}
		
		internal static object TrueBox = true;
		internal static object FalseBox = false;
	} // BooleanBoxes
}
