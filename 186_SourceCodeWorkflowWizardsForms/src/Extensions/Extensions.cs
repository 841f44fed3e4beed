/*
 * Helpers that set up and check K2TextBox controls and search WPF trees. AddContextService hands a
 * wizard host's service provider and window handle to a text box, and the AddFieldPartFilter
 * overloads grow the box's FieldPartFilter array by type or by a registered name.
 * FindContextButton, FindChild and the GetLocigalChildElements walk find elements by name in the
 * logical tree. IsNotEmpty reports failures through the first IWizardHostService found among the
 * control's logical parents, located by GetParent.
 */
using SourceCode.Framework;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Functions.Design;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SourceCode.Workflow.Wizards.Forms.Extensions
{
	public static class K2TextBoxExtensions
	{
		#region Fields

		/// <summary>
		/// Maps the names accepted by AddFieldPartFilter(string) to field part types, with
		/// case-sensitive keys; it is filled once by the static constructor.
		/// </summary>
		private static System.Collections.Generic.Dictionary<string, System.Type> _fieldPartFilters;

		#endregion

		#region Construction

		static K2TextBoxExtensions()
		{
			 _fieldPartFilters = new System.Collections.Generic.Dictionary<string, System.Type>();
			_fieldPartFilters.Add("SmartObjectFieldPart", typeof(SmartObjectFieldPart));
			_fieldPartFilters.Add("UserFieldPart", typeof(UserFieldPart));
			_fieldPartFilters.Add("ValueTypePart", typeof(ValueTypePart));
			_fieldPartFilters.Add("DataFieldPart", typeof(DataFieldPart));
			_fieldPartFilters.Add("XmlFieldPart", typeof(XmlFieldPart));
			_fieldPartFilters.Add("FunctionFieldPart", typeof(FunctionFieldPart));
			_fieldPartFilters.Add("WorkflowContextFieldPart", typeof(WorkflowContextFieldPart));
			_fieldPartFilters.Add("ArtifactLibraryFieldPart", typeof(ArtifactLibraryFieldPart));
		}

		#endregion

        /// <summary>
        /// Adds the context service.
        /// </summary>
        /// <param name="baseWizard">The base wizard.</param>
        /// <param name="k2TextBox">The k2 text box.</param>
        public static void AddContextService(this K2TextBox k2TextBox, PropertyWizard baseWizard)
        {
            // A null wizard does nothing, as does a null host in the overload it calls.
            if (baseWizard == null) return;
            AddContextService(k2TextBox, baseWizard.Host);
        }

		/// <summary>
		/// Adds the context service.
		/// </summary>
		/// <param name="host">The host.</param>
		/// <param name="k2TextBox">The k2 text box.</param>
		public static void AddContextService(this K2TextBox k2TextBox, IWizardHostService host)
		{
			if (host == null) return;
			k2TextBox.PluginContext = host.ServiceProvider;
			// The host's window handle is used only when the text box has no ParentWindow.
			if (k2TextBox.ParentWindow == null) k2TextBox.ParentWindowHandle = host.WindowHandle;
		}

		/// <summary>
		/// Builds a new array rather than changing the old one, and does not check for duplicates:
		/// [DataFieldPart] plus XmlFieldPart gives [DataFieldPart, XmlFieldPart].
		/// </summary>
		public static void AddFieldPartFilter(this K2TextBox k2textBox, Type fieldPartFilter)
		{
			k2textBox.FieldPartFilter = k2textBox.FieldPartFilter != null ? new List<Type>(k2textBox.FieldPartFilter) { fieldPartFilter }.ToArray() : new[] { fieldPartFilter };
		}

        /// <summary>
        /// Filters are added in the given order, and each one copies the array again.
        /// </summary>
        public static void AddFieldPartFilters(this K2TextBox k2textBox, params Type[] fieldPartFilters)
        {
            foreach (var fieldPartFilter in fieldPartFilters)
            {
                K2TextBoxExtensions.AddFieldPartFilter(k2textBox, fieldPartFilter);
            }            
        }

		/// <summary>
		/// An unregistered name throws KeyNotFoundException from the dictionary lookup before
		/// FieldPartFilter is changed.
		/// </summary>
		public static void AddFieldPartFilter(this K2TextBox k2textBox, string fieldPartFilterName)
		{
            k2textBox.FieldPartFilter = k2textBox.FieldPartFilter != null ? new List<Type>(k2textBox.FieldPartFilter) { _fieldPartFilters[fieldPartFilterName] }.ToArray() : new[] { _fieldPartFilters[fieldPartFilterName] };
		}

		public static Button FindContextButton(this K2TextBox k2textBox, FrameworkElement on)
		{
			//get's the right context button based on convention of 'Name' the text box and 'NameContext' the button.
			var name = String.Format("{0}Context", k2textBox.Name.Replace("txt", "btn"));
			return on.FindChild<Button>(name);
		}

		#region Validation

		/// <summary>
		/// Returns false and shows the message when the text box reports IsEmpty.
		/// </summary>
		public static bool IsNotEmpty(this K2TextBox k2TextBox, string message)
		{
			return k2TextBox.ValidateControl(txt => !txt.IsEmpty, message);
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// The result depends only on the predicate; the error is shown only if some logical parent
		/// is an IWizardHostService.
		/// </summary>
		private static bool ValidateControl<TControl>(this TControl control, System.Predicate<TControl> validation, string message)
			where TControl : FrameworkElement
		{
			if (validation(control)) return true;
			var service = control.GetParent<IWizardHostService>();
			if (service != null) service.ShowK2Error(control, message);
			return false;
		}

		#endregion
	}

	public static class WpfExtensions
	{
		/// <summary>
		/// Searches depth-first, returning an item's matching descendants before the item itself.
		/// Only FrameworkElement children are searched further, while other logical children are
		/// just tested against T.
		/// </summary>
		public static IEnumerable<T> GetLocigalChildElements<T>(this FrameworkElement element) where T : class
		{
			var children = LogicalTreeHelper.GetChildren(element);
			foreach (var item in children)
			{
				var frameworkElements = item as FrameworkElement;
				if (frameworkElements != null)
					foreach (var child in GetLocigalChildElements<T>(frameworkElements))
					{
						if (child != null)
							yield return child;
					}

				var type = item as T;
				if (type != null)
					yield return type;
			}
		}

		/// <summary>
		/// Calls FindName on each logical descendant and returns the first non-null hit cast with
		/// as. If that hit is not a T, the result is null and no further search is made.
		/// </summary>
		public static T FindChild<T>(this FrameworkElement element, string name) where T : class
		{
			foreach (var child in element.GetLocigalChildElements<FrameworkElement>())
			{
				var x = child.FindName(name);
				if (x != null) return x as T;
			}
			return null;
		}

		/// <summary>
		/// Gets the parent.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="element">The element.</param>
		/// <returns></returns>
		public static T GetParent<T>(this FrameworkElement element) where T : class
		{
			// Walks up Parent from the element's parent, so the element itself is never returned.
			// The search stops with null at a parent that is null or is not a FrameworkElement.
			var parent = element.Parent;
			if (element.Parent is T)
				return element.Parent as T;
			if (parent is FrameworkElement)
				return (parent as FrameworkElement).GetParent<T>();

			return null;
		}

		/// <summary>
		/// Gets the visual child elements.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="dependencyObject">The dependency object.</param>
		/// <returns></returns>
		public static IEnumerable<T> GetVisualChildElements<T>(this DependencyObject dependencyObject) where T : DependencyObject
		{
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(dependencyObject); i++)
			{
				var child = VisualTreeHelper.GetChild(dependencyObject, i);
				// A match is returned without searching its own children; only children that are
				// not T are searched deeper.
				if (child != null && child is T) yield return child as T;
				else
					foreach (var childOfChild in child.GetVisualChildElements<T>())
					{
						if (childOfChild != null) yield return childOfChild;
					}
			}
		}
	}
}
