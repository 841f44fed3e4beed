/*
 * Extension helpers for the reference event's wizard pages: type classification, sharing a list
 * view's width among flagged columns, collecting instance stores declared by earlier steps,
 * resource lookup through merged dictionaries, launching property wizards and modal mini-wizards,
 * dispatcher marshalling and flattening single-part fields. RunMiniWizard gives each page its
 * index and the page array, which GetLastPageResultStep later reads to reach the previous page.
 * The class holds no fields.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Threading;
using System.Windows.Threading;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.ReferenceEvent.Pages;
using SourceCode.Workflow.Wizards;
using SourceCode.Workflow.WizardFramework;

namespace SourceCode.Workflow.ReferenceEvent
{
    internal static class Helpers
    {
        /// <summary>
        /// Enums report their underlying integer code and count as primitive; Guid, TimeSpan,
        /// nullable and other struct types report Object and reach only the byte-array check.
        /// </summary>
        public static bool IsPrimitiveType(this Type type)
        {
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Empty:
                case TypeCode.DBNull:
                case TypeCode.Boolean:
                case TypeCode.Char:
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                case TypeCode.DateTime:
                case TypeCode.String:
                    return true;
            }

            return type == typeof(byte[]);
        }

        /// <summary>
        /// participants needs one flag per column, in column order. Example: ActualWidth 500, flags
        /// true, false, true, middle column 100 wide: 500 less the 20 margin less 100 is 380, and
        /// splitting that over 2 flagged columns gives 190 each.
        /// </summary>
        public static void ResizeColumns(this GridView gridView, ListView listView, params bool[] participants)
        {
            int index = 0;
            double width = listView.ActualWidth - 20;
            int count = 0;
            foreach (GridViewColumn column in gridView.Columns)
            {
                if (participants[index++]) count++;
                else width -= column.Width;
            }

            // Returning here avoids dividing by zero when no column is flagged.
            if (count == 0) return;

            width /= count;
            // A negative share means unflagged columns already exceed the space, so the columns
            // stay unchanged.
            if (width < 0) return;

            index = 0;
            foreach (GridViewColumn column in gridView.Columns)
            {
                if (participants[index++])
                {
                    // A FixedWidthColumn is compared by FixedWidth and gets both FixedWidth and
                    // Width, while other columns get only Width. Equal values are not reassigned.
                    Pages.CallEditor.FixedWidthColumn fixedColumn = column as Pages.CallEditor.FixedWidthColumn;
                    if (fixedColumn != null)
                    {
                        if (fixedColumn.FixedWidth != width) fixedColumn.Width = fixedColumn.FixedWidth = width;
                    }
                    else
                    {
                        if (column.Width != width) column.Width = width;
                    }
                }
            }
        }

        public static IEnumerable<InstanceStorageInfo> DiscoverInstances(this ReferenceEventStep eventStep, ReferenceEvent refEvent)
        {
            // A null or absent step gives -1, and then every step is scanned; otherwise only
            // earlier steps are, so steps A, B, C with eventStep B scan only A. As an iterator,
            // this runs only when the result is enumerated.
            int endStep = eventStep == null ? -1 : refEvent.EventItem.Steps.IndexOf(eventStep);
            if (endStep == -1) endStep = refEvent.EventItem.Steps.Count;

            // Holds the names seen so far, compared ordinally and case-sensitively, so the first
            // declaration of a name wins.
            HashSet<string> found = new HashSet<string>();

            // Read property parameters
            for (int index = 0; index < endStep; index++)
            {
                ReferenceEventStep step = refEvent.EventItem.Steps[index];

                foreach (ReferenceEventProperty property in step.BeforeProperties)
                {
                    // found.Add runs last, so a name is recorded only for an entry that allows
                    // storing; a name first met on a non-storable entry can still be yielded
                    // later.
                    if (property.AllowStore && !string.IsNullOrEmpty(property.StoreInstance) && found.Add(property.StoreInstance))
                        yield return new InstanceStorageInfo(property.StoreInstance, property.DeclarationType);
                }

                foreach (ReferenceEventParameter parameter in step.Parameters)
                {
                    if (parameter.AllowStore && !string.IsNullOrEmpty(parameter.StoreInstance) && found.Add(parameter.StoreInstance))
                        yield return new InstanceStorageInfo(parameter.StoreInstance, parameter.DeclarationType);
                }

                foreach (ReferenceEventProperty property in step.AfterProperties)
                {
                    if (property.AllowStore && !string.IsNullOrEmpty(property.StoreInstance) && found.Add(property.StoreInstance))
                        yield return new InstanceStorageInfo(property.StoreInstance, property.DeclarationType);
                }
            }
        }

        // Gets the first object found matching the specified key in this resourcedictionary or any its merged disctionaries.
        public static object SearchKey<T>(this ResourceDictionary dictionary, T key) where T : class, IComparable<T>
        {
            // A null key is treated as not found.
            if (key == null) return null;

            // Keys are matched by CompareTo in a linear scan that skips keys not of type T; a
            // match returns its value even if that value is null.
            foreach (object dictionaryKey in dictionary.Keys)
            {
                T tKey = dictionaryKey as T;
                if (tKey != null && key.CompareTo(tKey) == 0)
                    return dictionary[dictionaryKey];
            }

            // Key has not been found yet so recursively search in chidren
            foreach (ResourceDictionary subDictionary in dictionary.MergedDictionaries)
            {
                // Merged dictionaries are searched depth-first, in list order, after this
                // dictionary's own keys; a null from a child moves the search on to the next
                // child.
                object result = subDictionary.SearchKey(key);
                if (result != null)
                    return result;
            }

            return null;
        }

        public static void RunOtherPropertyWizard(Visual visual, Process process, string propwiz)
        {
            try
            {
                Process parent = process;
                PropertyWizardDefinition definition = null;

                // The process must implement IWizardConfigurable. The loop does not stop at a
                // match, so with duplicate names the last one is used.
                foreach (PropertyWizardDefinition propDef in ((IWizardConfigurable)parent).WizardDefinition.PropertyWizardDefinitions)
                {
                    if (propDef.RegisteredItem.Name == propwiz)
                    {
                        definition = (PropertyWizardDefinition)propDef;
                    }
                }

                IPropertyWizard wiz = definition.CreateInstance();

                WizardInitializeArgs e = new WizardInitializeArgs(process, false, 0);
                try
                {
                    // The visual must be attached to a window, whose handle parents the wizard.
                    SourceCode.Workflow.VisualDesigners.WizardHost.WizardHost.RunWizard((PresentationSource.FromVisual(visual) as HwndSource).Handle, wiz, e, process, process, null, true, true, true, true, true, true);
                }

                catch (Exception)
                {
                    throw;
                }
            }
            catch (Exception)
            {
                throw;
            }

        }

        public static DialogResult RunMiniWizard(IWizardHostService host, string title, Event targetEvent, bool useWizardBehavoir, bool showObjectBrowser, params IPageAwareWizardPage[] wizardPageCollection)
        {
            // A null or empty page array returns Cancel without opening a window.
            if (wizardPageCollection == null || wizardPageCollection.Length == 0) return DialogResult.Cancel;

            for (int index = 0; index < wizardPageCollection.Length; index++)
            {
                wizardPageCollection[index].Index = index;
                wizardPageCollection[index].WizardPages = wizardPageCollection;
                wizardPageCollection[index].WizardHost = host;
            }

            // Show finish
            IModalWindow modalWindow = host.ShowModalWindow(wizardPageCollection, new System.Drawing.Size(560, 380), false);

            // Starts as Cancel and is changed only through the handler closures below; Finish
            // counts as OK.
            DialogResult result = DialogResult.Cancel;
            EventHandler<ModalWindowButtonClickEventArgs> okClicked = delegate(object sender, ModalWindowButtonClickEventArgs e) { result = DialogResult.OK; };
            EventHandler<ModalWindowButtonClickEventArgs> cancelClicked = delegate(object sender, ModalWindowButtonClickEventArgs e) { result = DialogResult.Cancel; };
            modalWindow.SetTitle(title);
            modalWindow.OKClicked += okClicked;
            modalWindow.FinishClicked += okClicked;
            modalWindow.CancelClicked += cancelClicked;
            // targetEvent.Activity must be non-null, because the undo call below always reads its
            // process.
            if (showObjectBrowser) modalWindow.ShowObjectBrowser(targetEvent.Activity.Process, targetEvent.Activity.Process);
            modalWindow.EnabledUndoTransaction(targetEvent.Activity.Process);
            if (useWizardBehavoir)
            {
                modalWindow.EnableStandardWizardBehaviour();
            }
            else
            {
                modalWindow.HideButton(ModalWindowButtonTypes.Back);
                modalWindow.HideButton(ModalWindowButtonTypes.Next);
                modalWindow.HideButton(ModalWindowButtonTypes.Finish);
                modalWindow.ShowButton(ModalWindowButtonTypes.OK);
                modalWindow.ShowButton(ModalWindowButtonTypes.Cancel);
            }

            // result is read after Show returns, and the handlers are detached so the window does
            // not keep this call's delegates.
            modalWindow.Show();
            modalWindow.OKClicked -= okClicked;
            modalWindow.FinishClicked -= okClicked;
            modalWindow.CancelClicked -= cancelClicked;

            // Notify pages of wizard close.
            for (int index = 0; index < wizardPageCollection.Length; index++)
            {
                wizardPageCollection[index].OnWizardClosed();
            }

            return result;
        }

        public static ReferenceEventStep GetLastPageResultStep<T>(this T page) where T : WizardPage, Pages.CallEditor.IHasResultStep, IPageAwareWizardPage
        {
            // Example: a page at Index 2 returns WizardPages[1].ResultStep, while the first page
            // gets null. The previous page must implement IHasResultStep.
            int index = page.Index;
            if (index <= 0) return null;
            return ((Pages.CallEditor.IHasResultStep)page.WizardPages[index - 1]).ResultStep;
        }

        public static void Dispatch(this DispatcherObject dispatcherObject, Action function)
        {
            // Runs inline on the dispatcher's own thread; otherwise Dispatcher.Invoke runs it on
            // that thread and the caller waits for it.
            if (dispatcherObject.Dispatcher.Thread == Thread.CurrentThread)
                function();
            else
                dispatcherObject.Dispatcher.Invoke(function);
        }

        /// <summary>
        /// The priority only affects the cross-thread path.
        /// </summary>
        public static void Dispatch(this DispatcherObject dispatcherObject, Action function, DispatcherPriority priority)
        {
            if (dispatcherObject.Dispatcher.Thread == Thread.CurrentThread)
                function();
            else
                dispatcherObject.Dispatcher.Invoke(function, priority);
        }

        /// <summary>
        /// Dispatcher.Invoke returns object, hence the cast back to TResult.
        /// </summary>
        public static TResult Dispatch<TResult>(this DispatcherObject dispatcherObject, Func<TResult> function)
        {
            if (dispatcherObject.Dispatcher.Thread == Thread.CurrentThread)
                return function();
            else
                return (TResult)dispatcherObject.Dispatcher.Invoke(function);
        }

        /// <summary>
        /// Arguments go through Invoke's object array, so value types are boxed on the cross-thread
        /// path.
        /// </summary>
        public static TResult Dispatch<T, TResult>(this DispatcherObject dispatcherObject, Func<T, TResult> function, T arg)
        {
            if (dispatcherObject.Dispatcher.Thread == Thread.CurrentThread)
                return function(arg);
            else
                return (TResult)dispatcherObject.Dispatcher.Invoke(function, arg);
        }

        public static TResult Dispatch<T1, T2, TResult>(this DispatcherObject dispatcherObject, Func<T1, T2, TResult> function, T1 arg1, T2 arg2)
        {
            if (dispatcherObject.Dispatcher.Thread == Thread.CurrentThread)
                return function(arg1, arg2);
            else
                return (TResult)dispatcherObject.Dispatcher.Invoke(function, arg1, arg2);
        }

        public static TResult Dispatch<T1, T2, T3, TResult>(this DispatcherObject dispatcherObject, Func<T1, T2, T3, TResult> function, T1 arg1, T2 arg2, T3 arg3)
        {
            if (dispatcherObject.Dispatcher.Thread == Thread.CurrentThread)
                return function(arg1, arg2, arg3);
            else
                return (TResult)dispatcherObject.Dispatcher.Invoke(function, arg1, arg2, arg3);
        }

        public static bool HasAtLeastOneItem<T>(this IEnumerable<T> list)
        {
            // Only the first MoveNext runs, so a lazy sequence such as the one from
            // DiscoverInstances is evaluated only up to its first item.
            using (IEnumerator<T> enumerator = list.GetEnumerator())
            {
                return enumerator.MoveNext();
            }
        }

        public static void CorrectFieldPart(this K2FieldPart part)
        {
            K2Field field = part as K2Field;

            // Only a field with exactly one part changes. The child is corrected first, so in
            // nested single-part fields the innermost type settings are copied outward level by
            // level.
            if (field != null && field.Parts.Count == 1)
            {
                field.Parts[0].CorrectFieldPart();
                field.ValueType = field.Parts[0].ValueType;
                field.ListType = field.Parts[0].ListType;
                field.IsList = field.Parts[0].IsList;
            }
        }
    }
}
