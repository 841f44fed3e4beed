/*
 * Keeps a catalog of named styling variables whose defaults are CSS color expressions, split into
 * a short main list and a long advanced list, and turns both into one JSON object. ToJson makes a
 * fresh StringBuilder and JsonWriter per call and hands the writer to WriteJson, which opens an
 * object, writes each list as a named array in list order, and closes it. Just before each
 * variable is written, WriteJson looks up text for the calling thread's UI culture and stores it
 * on that variable. The two static lists and their objects are therefore shared, mutable state
 * that every call reads and updates in place.
 */
namespace SourceCode.Forms.Theming
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Threading;

    using SourceCode.Json;

    /// <summary>
    /// Static holder with no instance state. Every caller works with the same two lists and the
    /// same variable objects. Text assigned to those objects by one WriteJson call is still on them
    /// when the next call starts, whichever thread or culture made the earlier call.
    /// </summary>
    public static class UserDefineableVariables
    {
        /// <summary>
        /// Returns the whole document as a string. The buffer and writer are created here on each
        /// call, so separate calls never share output text, though they do share the variable
        /// objects that WriteJson updates. The result contains exactly what WriteJson emits: one
        /// object whose keys are MainVariables and then AdvancedVariables. Call WriteJson directly
        /// when the object has to go into a writer the caller already owns, for example inside a
        /// larger JSON document.
        /// </summary>
        public static string ToJson()
        {
            // Buffer passed to the writer below. It is declared outside the using block so it
            // still exists, and can still be read, after the writer has been disposed.
            StringBuilder sb = new StringBuilder();
            // The using block disposes the writer as soon as WriteJson returns, and also when
            // WriteJson throws. If an exception escapes, the partly filled buffer is dropped,
            // because control never reaches the return below and the exception goes on to ToJson's
            // caller.
            using (JsonWriter jw = new JsonWriter(sb))
            {
                // ToJson adds no wrapping of its own. The string begins with the object that
                // WriteJson opens and ends with the object that WriteJson closes.
                WriteJson(jw);
            }

            // Read only after the using block has ended, so the string holds everything the writer
            // produced, including anything written while it was being disposed. The result has the
            // shape {"MainVariables":[...],"AdvancedVariables":[...]}: three elements in the first
            // array and one element per advanced entry in the second, each shaped by that
            // variable's own WriteJson.
            return sb.ToString();
        }

        /// <summary>
        /// Writes one complete JSON object into a writer supplied by the caller and leaves that
        /// writer open, so the caller stays responsible for disposing it. The method starts with
        /// WriteStartObject, so the writer must be at a point where a value is allowed.
        /// Localization is a side effect of writing. Each variable's text is set from resources for
        /// the thread's current UI culture just before that variable is written, so the output
        /// matches the culture at call time. The shared objects keep that text after the call
        /// returns.
        /// </summary>
        public static void WriteJson(JsonWriter writer)
        {
            // Opens the outer object, which the WriteEndObject at the end of the method closes.
            // Every start below must be closed in reverse order: an array before the object that
            // contains it. Otherwise the writer receives an unbalanced structure.
            writer.WriteStartObject();
            // First of two literal key names. They appear nowhere else in this class, so renaming
            // either one changes the shape of the JSON that every caller of ToJson or WriteJson
            // receives.
            writer.WriteName("MainVariables");

            // Read once, before either loop, so every lookup in this call uses the same culture,
            // even if the thread's culture changes partway through. It is the UI culture, which
            // ResourceManager uses to pick localized strings. When the specific culture has no
            // resource set, ResourceManager.GetString falls back through the parent cultures to
            // the neutral resources. For example, a lookup under fr-CA tries fr-CA, then fr, then
            // the neutral set.
            CultureInfo cultureInfo = Thread.CurrentThread.CurrentUICulture;
            // Opens the main array. Its elements follow the order of MainVariables exactly,
            // because the loop below walks the list from first to last.
            writer.WriteStartArray();
            // Enumerates the static list itself, not a copy. MainVariables must not gain or lose
            // entries while this loop runs, because List<T>'s enumerator throws
            // InvalidOperationException if the list changes during enumeration.
            foreach (UserDefineableVariable variable in MainVariables)
            {
                // The resource key is the variable name with every hyphen replaced by an
                // underscore. For example, "UD-Main-Accent-Color" becomes "UD_Main_Accent_Color"
                // and "UD-Panel-Background-Color" becomes "UD_Panel_Background_Color". The lookup
                // result replaces DisplayName outright, so what gets written is this call's result
                // and not any text set at construction. Adding a main variable therefore needs a
                // matching resource string under the derived key.
                variable.DisplayName = Properties.UserDefineableVariables.ResourceManager.GetString(variable.Name.Replace("-", "_"), cultureInfo);
                // Uses the same derived key with "_Description" appended. For example,
                // "UD-Content-Background-Color" looks up
                // "UD_Content_Background_Color_Description". Only main variables get a description
                // from resources; the advanced loop below leaves Description exactly as it finds
                // it.
                variable.Description = Properties.UserDefineableVariables.ResourceManager.GetString(variable.Name.Replace("-", "_") + "_Description", cultureInfo);
                // Called after both assignments, so the emitted element carries this call's text.
                // If it were moved above them, each element would carry whatever text a previous
                // call, possibly under another culture, had left on the shared object.
                variable.WriteJson(writer);
            }

            // Closes the main array before the next key is written. A key written while the array
            // is still open would end up inside an array, where JSON allows values only.
            writer.WriteEndArray();

            // Second key of the outer object. The advanced array always comes after the main array
            // in the output, because the two sections are written one after the other in this
            // fixed order.
            writer.WriteName("AdvancedVariables");
            // Opens the advanced array. Its elements follow the declaration order of
            // AdvancedVariables exactly, from the badge entries at the top to the worklist entry
            // at the bottom.
            writer.WriteStartArray();

            // Follows the same pattern as the main loop and has the same rule: AdvancedVariables
            // must not be modified while it is being enumerated. This list is far longer than the
            // main list, so this loop makes most of the resource lookups in a call.
            foreach (UserDefineableVariable variable in AdvancedVariables)
            {
                // Derives the key the same way, so "Button-Hover-Text-Color" looks up
                // "Button_Hover_Text_Color". GetString returns null when no culture in the
                // fallback chain has that key, and the ?? then keeps the DisplayName the object
                // already holds, so every advanced entry still carries a name. The kept value is
                // whatever is on the object at that moment. After an earlier call, that can be
                // text that call stored rather than what was given at construction.
                variable.DisplayName = Properties.UserDefineableVariables.ResourceManager.GetString(variable.Name.Replace("-", "_"), cultureInfo) ?? variable.DisplayName;
                // Only DisplayName has changed for this entry. Everything else the variable writes
                // comes from what it holds already, since this loop assigns nothing else to it.
                variable.WriteJson(writer);
            }

            // Closes the advanced array, matching the WriteStartArray above it, so the outer
            // object can be closed next.
            writer.WriteEndArray();

            // Closes the outer object opened at the top of the method. The writer is left open;
            // ToJson disposes it, and any other caller must do so itself.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Three entries, each built with four arguments: a name starting with "UD-", a literal CSS
        /// color such as "rgb(0,171,240)" or "rgb(255,255,255)", a readable label, and a further
        /// text. The field is readonly, but that only stops the reference from being replaced. The
        /// list itself is public and mutable, so other code can add or remove entries, and
        /// WriteJson emits whatever the list holds at call time. "UD-Main-Accent-Color" is also
        /// named as the fourth argument of the advanced "Icon-Accent-Color" entry, so renaming it
        /// affects that entry.
        /// </summary>
        public static readonly List<UserDefineableVariable> MainVariables = new List<UserDefineableVariable>()
        {
            new UserDefineableVariable("UD-Main-Accent-Color", "rgb(0,171,240)", "Main Accent Color", "Hyperlinks, Highlights and Main Buttons"),
            new UserDefineableVariable("UD-Content-Background-Color", "rgb(255,255,255)", "Content Background Color", "Form Background and Window Content"),
            new UserDefineableVariable("UD-Panel-Background-Color", "rgb(212, 212, 212)", "Panel Background Color", "Views, Popups and Panels"),
        };

        /// <summary>
        /// Each entry's second argument is a CSS var() reference to a custom property, usually the
        /// name in lowercase with "--" in front. For example, "Button-Border-Color" gives
        /// "var(--button-border-color)". Some entries pass a fourth argument that is another
        /// entry's name, and these links can chain: "Chart-Series-Labels-Color" names
        /// "Chart-Label-Text-Color", which names "Chart-Title-Text-Color", and "Icon-Accent-Color"
        /// points into MainVariables. Nothing in this class checks names for uniqueness, so a
        /// duplicate would be written twice and would use the same resource key both times.
        /// </summary>
        public static readonly List<UserDefineableVariable> AdvancedVariables = new List<UserDefineableVariable>()
        {
            new UserDefineableVariable("Badge-Error-Background-Color", "var(--badge-error-background-color)", "Badge Error Background Color"),
            new UserDefineableVariable("Badge-Warning-Background-Color", "var(--badge-warning-background-color)", "Badge Warning Background Color"),
            new UserDefineableVariable("Button-Background-Color", "var(--button-background-color)", "Button Background Color"),
            new UserDefineableVariable("Button-Border-Color", "var(--button-border-color)", "Button Border Color"),
            new UserDefineableVariable("Button-Text-Color", "var(--button-text-color)", "Button Text Color"),
            new UserDefineableVariable("Button-Shadow-Color", "var(--button-shadow-color)", "Button Shadow Color"),
            new UserDefineableVariable("Button-Disabled-Background-Color", "var(--button-disabled-background-color)", "Button Disabled Background Color"),
            new UserDefineableVariable("Button-Disabled-Border-Color", "var(--button-disabled-border-color)", "Button Disabled Border Color"),
            new UserDefineableVariable("Button-Disabled-Text-Color", "var(--button-disabled-text-color)", "Button Disabled Text Color"),
            new UserDefineableVariable("Button-Hover-Background-Color", "var(--button-hover-background-color)", "Button Hover Background Color"),
            new UserDefineableVariable("Button-Hover-Border-Color", "var(--button-hover-border-color)", "Button Hover Border Color"),
            new UserDefineableVariable("Button-Hover-Text-Color", "var(--button-hover-text-color)", "Button Hover Text Color"),
            new UserDefineableVariable("Button-Hover-Focus-Background-Color", "var(--button-hover-focus-background-color)", "Button Hover Focus Background Color"),
            new UserDefineableVariable("Button-Hover-Focus-Border-Color", "var(--button-hover-focus-border-color)", "Button Hover Focus Border Color"),
            new UserDefineableVariable("Button-Focus-Background-Color", "var(--button-focus-background-color)", "Button Focus Background Color"),
            new UserDefineableVariable("Button-Focus-Border-Color", "var(--button-focus-border-color)", "Button Focus Border Color"),
            new UserDefineableVariable("Button-Focus-Text-Color", "var(--button-focus-text-color)", "Button Focus Text Color"),
            new UserDefineableVariable("Button-Focus-Shadow-Color", "var(--button-focus-shadow-color)", "Button Focus Shadow Color"),
            new UserDefineableVariable("Calendar-Background-Color", "var(--calendar-background-color)", "Calendar Background Color"),
            new UserDefineableVariable("Calendar-Day-Header-Text-Color", "var(--calendar-day-header-text-color)", "Calendar Day Header Text Color"),
            new UserDefineableVariable("Calendar-Item-Background-Color", "var(--calendar-item-background-color)", "Calendar Item Background Color"),
            new UserDefineableVariable("Calendar-Item-Border-Color", "var(--calendar-item-border-color)", "Calendar Item Border Color"),
            new UserDefineableVariable("Calendar-Item-Text-Color", "var(--calendar-item-text-color)", "Calendar Item Text Color"),
            new UserDefineableVariable("Calendar-Item-Disabled-Text-Color", "var(--calendar-item-disabled-text-color)", "Calendar Item Disabled Text Color"),
            new UserDefineableVariable("Calendar-Item-Hover-Background-Color", "var(--calendar-item-hover-background-color)", "Calendar Item Hover Background Color"),
            new UserDefineableVariable("Calendar-Item-Hover-Border-Color", "var(--calendar-item-hover-border-color)", "Calendar Item Hover Border Color"),
            new UserDefineableVariable("Calendar-Item-Hover-Text-Color", "var(--calendar-item-hover-text-color)", "Calendar Item Hover Text Color"),
            new UserDefineableVariable("Calendar-Navigation-Button-Background-Color", "var(--calendar-navigation-button-background-color)", "Calendar Navigation Button Background Color"),
            new UserDefineableVariable("Calendar-Navigation-Button-Border-Color", "var(--calendar-navigation-button-border-color)", "Calendar Navigation Button Border Color"),
            new UserDefineableVariable("Calendar-Navigation-Button-Text-Color", "var(--calendar-navigation-button-text-color)", "Calendar Navigation Button Text Color"),
            new UserDefineableVariable("Calendar-Navigation-Button-Hover-Background-Color", "var(--calendar-navigation-button-hover-background-color)", "Calendar Navigation Button Hover Background Color"),
            new UserDefineableVariable("Calendar-Navigation-Button-Hover-Border-Color", "var(--calendar-navigation-button-hover-border-color)", "Calendar Navigation Button Hover Border Color"),
            new UserDefineableVariable("Calendar-Navigation-Button-Hover-Text-Color", "var(--calendar-navigation-button-hover-text-color)", "Calendar Navigation Button Hover Text Color"),
            new UserDefineableVariable("Calendar-Selected-Item-Background-Color", "var(--calendar-selected-item-background-color)", "Calendar Selected Item Background Color"),
            new UserDefineableVariable("Calendar-Selected-Item-Border-Color", "var(--calendar-selected-item-border-color)", "Calendar Selected Item Border Color"),
            new UserDefineableVariable("Calendar-Selected-Item-Text-Color", "var(--calendar-selected-item-text-color)", "Calendar Selected Item Text Color"),
            new UserDefineableVariable("Calendar-Separator-Line-Color", "var(--calendar-separator-line-color)", "Calendar Separator Line Color"),
            new UserDefineableVariable("Calendar-Text-Color", "var(--calendar-text-color)", "Calendar Text Color"),
            new UserDefineableVariable("Calendar-Today-Border-Color", "var(--calendar-today-border-color)", "Calendar Today Border Color"),
            new UserDefineableVariable("Calendar-Icon-Base-Color", "var(--calendar-icon-base-color)", "Calendar Icon Base Color", "Icon-Base-Color"),
            new UserDefineableVariable("Calendar-Icon-Base-Secondary-Color", "var(--calendar-icon-base-secondary-color)", "Calendar Icon Base Secondary Color", "Icon-Base-Secondary-Color"),
            new UserDefineableVariable("Calendar-Icon-Accent-Color", "var(--calendar-icon-accent-color)", "Calendar Icon Accent Color", "Icon-Accent-Color"),
            new UserDefineableVariable("Chart-Background-Color", "var(--chart-background-color)", "Chart Background Color"),
            new UserDefineableVariable("Chart-Border-Color", "var(--chart-border-color)", "Chart Border Color"),
            new UserDefineableVariable("Chart-Header-Background-Color", "var(--chart-header-background-color)", "Chart Header Background Color"),
            new UserDefineableVariable("Chart-Title-Text-Color", "var(--chart-title-text-color)", "Chart Title Text Color"),
            new UserDefineableVariable("Chart-Label-Text-Color", "var(--chart-label-text-color)", "Chart Label Text Color", "Chart-Title-Text-Color"),
            new UserDefineableVariable("Chart-Series-0", "var(--chart-series-0)", "Chart Series 0"),
            new UserDefineableVariable("Chart-Series-1", "var(--chart-series-1)", "Chart Series 1"),
            new UserDefineableVariable("Chart-Series-2", "var(--chart-series-2)", "Chart Series 2"),
            new UserDefineableVariable("Chart-Series-3", "var(--chart-series-3)", "Chart Series 3"),
            new UserDefineableVariable("Chart-Series-4", "var(--chart-series-4)", "Chart Series 4"),
            new UserDefineableVariable("Chart-Series-5", "var(--chart-series-5)", "Chart Series 5"),
            new UserDefineableVariable("Chart-Series-6", "var(--chart-series-6)", "Chart Series 6"),
            new UserDefineableVariable("Chart-Series-7", "var(--chart-series-7)", "Chart Series 7"),
            new UserDefineableVariable("Chart-Series-8", "var(--chart-series-8)", "Chart Series 8"),
            new UserDefineableVariable("Chart-Series-9", "var(--chart-series-9)", "Chart Series 9"),
            new UserDefineableVariable("Chart-Series-10", "var(--chart-series-10)", "Chart Series 10"),
            new UserDefineableVariable("Chart-Series-11", "var(--chart-series-11)", "Chart Series 11"),
            new UserDefineableVariable("Chart-Category-Axis-Title-Color", "var(--chart-category-axis-title-color)", "Chart Category Axis Title Color", "Chart-Title-Text-Color"),
            new UserDefineableVariable("Chart-Value-Axis-Title-Color", "var(--chart-value-axis-title-color)", "Chart Value Axis Title Color", "Chart-Title-Text-Color"),
            new UserDefineableVariable("Chart-Series-Labels-Color", "var(--chart-series-labels-color)", "Chart Series Labels Color", "Chart-Label-Text-Color"),
            new UserDefineableVariable("Chart-Category-Axis-Labels-Color", "var(--chart-category-axis-labels-color)", "Chart Category Axis Labels Color", "Chart-Label-Text-Color"),
            new UserDefineableVariable("Chart-Value-Axis-Labels-Color", "var(--chart-value-axis-labels-color)", "Chart Value Axis Labels Color", "Chart-Label-Text-Color"),
            new UserDefineableVariable("Chart-Legend-Title-Color", "var(--chart-legend-title-color)", "Chart Legend Title Color", "Chart-Title-Text-Color"),
            new UserDefineableVariable("Checkbox-Border-Color", "var(--checkbox-border-color)", "Checkbox Border Color"),
            new UserDefineableVariable("Checkbox-Background-Color", "var(--checkbox-background-color)", "Checkbox Background Color"),
            new UserDefineableVariable("Checkbox-Checked-Color", "var(--checkbox-checked-color)", "Checkbox Checked Color"),
            new UserDefineableVariable("Checkbox-Disabled-Border-Color", "var(--checkbox-disabled-border-color)", "Checkbox Disabled Border Color"),
            new UserDefineableVariable("Checkbox-Disabled-Background-Color", "var(--checkbox-disabled-background-color)", "Checkbox Disabled Background Color"),
            new UserDefineableVariable("Checkbox-Disabled-Checked-Color", "var(--checkbox-disabled-checked-color)", "Checkbox Disabled Checked Color"),
            new UserDefineableVariable("Checkbox-ReadOnly-Border-Color", "var(--checkbox-readonly-border-color)", "Checkbox Read-Only Border Color"),
            new UserDefineableVariable("Checkbox-ReadOnly-Background-Color", "var(--checkbox-readonly-background-color)", "Checkbox Read-Only Background Color"),
            new UserDefineableVariable("Checkbox-ReadOnly-Checked-Color", "var(--checkbox-readonly-checked-color)", "Checkbox Read-Only Checked Color"),
            new UserDefineableVariable("Description-Text-Color", "var(--description-text-color)", "Description Text Color"),
            new UserDefineableVariable("Disabled-Description-Text-Color", "var(--disabled-description-text-color)", "Disabled Description Text Color"),
            new UserDefineableVariable("Destructive-Button-Background-Color", "var(--destructive-button-background-color)", "Destructive Button Background Color"),
            new UserDefineableVariable("Destructive-Button-Border-Color", "var(--destructive-button-border-color)", "Destructive Button Border Color"),
            new UserDefineableVariable("Destructive-Button-Text-Color", "var(--destructive-button-text-color)", "Destructive Button Text Color"),
            new UserDefineableVariable("Destructive-Button-Hover-Background-Color", "var(--destructive-button-hover-background-color)", "Destructive Button Hover Background Color"),
            new UserDefineableVariable("Destructive-Button-Hover-Border-Color", "var(--destructive-button-hover-border-color)", "Destructive Button Hover Border Color"),
            new UserDefineableVariable("Destructive-Button-Hover-Text-Color", "var(--destructive-button-hover-text-color)", "Destructive Button Hover Text Color"),
            new UserDefineableVariable("Destructive-Button-Focus-Background-Color", "var(--destructive-button-focus-background-color)", "Destructive Button Focus Background Color"),
            new UserDefineableVariable("Destructive-Button-Focus-Border-Color", "var(--destructive-button-focus-border-color)", "Destructive Button Focus Border Color"),
            new UserDefineableVariable("Destructive-Button-Focus-Text-Color", "var(--destructive-button-focus-text-color)", "Destructive Button Focus Text Color"),
            new UserDefineableVariable("Dialog-Background-Color", "var(--dialog-background-color)", "Dialog Background Color"),
            new UserDefineableVariable("Dialog-Header-Text-Color", "var(--dialog-header-text-color)", "Dialog Header Text Color"),
            new UserDefineableVariable("Dialog-Separator-Line-Color", "var(--dialog-separator-line-color)", "Dialog Separator Line Color"),
            new UserDefineableVariable("Dialog-Icon-Base-Color", "var(--dialog-icon-base-color)", "Dialog Icon Base Color", "Icon-Base-Color"),
            new UserDefineableVariable("Dialog-Icon-Accent-Color", "var(--dialog-icon-accent-color)", "Dialog Icon Accent Color", "Icon-Accent-Color"),
            new UserDefineableVariable("Dropdown-Icon-Base-Color", "var(--dropdown-icon-base-color)", "Dropdown Icon Base Color", "Icon-Base-Color"),
            new UserDefineableVariable("Dropdown-Icon-Base-Secondary-Color", "var(--dropdown-icon-base-secondary-color)", "Dropdown Icon Base Secondary Color", "Icon-Base-Secondary-Color"),
            new UserDefineableVariable("Dropdown-Icon-Accent-Color", "var(--dropdown-icon-accent-color)", "Dropdown Icon Accent Color", "Icon-Accent-Color"),
            new UserDefineableVariable("Dropdown-Icon-Attention-Color", "var(--dropdown-icon-attention-color)", "Dropdown Icon Attention Color", "Icon-Attention-Color"),
            new UserDefineableVariable("Error-Text-Color", "var(--error-text-color)", "Error Text Color"),
            new UserDefineableVariable("File-Upload-Background-Color", "var(--file-upload-background-color)", "File Upload Background Color"),
            new UserDefineableVariable("File-Upload-Border-Color", "var(--file-upload-border-color)", "File Upload Border Color"),
            new UserDefineableVariable("File-Upload-Text-Color", "var(--file-upload-text-color)", "File Upload Text Color"),
            new UserDefineableVariable("File-Upload-Disabled-Background-Color", "var(--file-upload-disabled-background-color)", "File Upload Disabled Background Color"),
            new UserDefineableVariable("File-Upload-Disabled-Border-Color", "var(--file-upload-disabled-border-color)", "File Upload Disabled Border Color"),
            new UserDefineableVariable("File-Upload-Disabled-Text-Color", "var(--file-upload-disabled-text-color)", "File Upload Disabled Text Color"),
            new UserDefineableVariable("File-Upload-Empty-Background-Color", "var(--file-upload-empty-background-color)", "File Upload Empty Background Color"),
            new UserDefineableVariable("File-Upload-Empty-Border-Color", "var(--file-upload-empty-border-color)", "File Upload Empty Border Color"),
            new UserDefineableVariable("File-Upload-Empty-Text-Color", "var(--file-upload-empty-text-color)", "File Upload Empty Text Color"),
            new UserDefineableVariable("File-Upload-Empty-Hover-Background-Color", "var(--file-upload-empty-hover-background-color)", "File Upload Empty Hover Background Color"),
            new UserDefineableVariable("File-Upload-Hover-Background-Color", "var(--file-upload-hover-background-color)", "File Upload Hover Background Color"),
            new UserDefineableVariable("File-Upload-Hover-Border-Color", "var(--file-upload-hover-border-color)", "File Upload Hover Border Color"),
            new UserDefineableVariable("File-Upload-Hover-Text-Color", "var(--file-upload-hover-text-color)", "File Upload Hover Text Color"),
            new UserDefineableVariable("File-Upload-Focus-Border-Color", "var(--file-upload-focus-border-color)", "File Upload Focus Border Color"),
            new UserDefineableVariable("File-Upload-Watermark-Text-Color", "var(--file-upload-watermark-text-color)", "File Upload Watermark Text Color"),
            new UserDefineableVariable("Form-Background-Color", "var(--form-background-color)", "Form Background Color"),
            new UserDefineableVariable("Heading1-Text-Color", "var(--heading1-text-color)", "Heading 1 Text Color"),
            new UserDefineableVariable("Disabled-Heading1-Text-Color", "var(--disabled-heading1-text-color)", "Disabled Heading 1 Text Color"),
            new UserDefineableVariable("Heading2-Text-Color", "var(--heading2-text-color)", "Heading 2 Text Color"),
            new UserDefineableVariable("Disabled-Heading2-Text-Color", "var(--disabled-heading2-text-color)", "Disabled Heading 2 Text Color"),
            new UserDefineableVariable("Heading3-Text-Color", "var(--heading3-text-color)", "Heading 3 Text Color"),
            new UserDefineableVariable("Disabled-Heading3-Text-Color", "var(--disabled-heading3-text-color)", "Disabled Heading 3 Text Color"),
            new UserDefineableVariable("Heading4-Text-Color", "var(--heading4-text-color)", "Heading 4 Text Color"),
            new UserDefineableVariable("Disabled-Heading4-Text-Color", "var(--disabled-heading4-text-color)", "Disabled Heading 4 Text Color"),
            new UserDefineableVariable("Help-Button-Background-Color", "var(--help-button-background-color)", "Help Button Background Color"),
            new UserDefineableVariable("Help-Button-Border-Color", "var(--help-button-border-color)", "Help Button Border Color"),
            new UserDefineableVariable("Help-Button-Focus-Background-Color", "var(--help-button-focus-background-color)", "Help Button Focus Background Color"),
            new UserDefineableVariable("Help-Button-Focus-Border-Color", "var(--help-button-focus-border-color)", "Help Button Focus Border Color"),
            new UserDefineableVariable("Hyperlink-Text-Color", "var(--hyperlink-text-color)", "Hyperlink Text Color"),
            new UserDefineableVariable("Hyperlink-Disabled-Text-Color", "var(--hyperlink-disabled-text-color)", "Hyperlink Disabled Text Color"),
            new UserDefineableVariable("Hyperlink-Focus-Border-Color", "var(--hyperlink-focus-border-color)", "Hyperlink Focus Border Color"),
            new UserDefineableVariable("Icon-Base-Color", "var(--icon-base-color)", "Icon Base Color"),
            new UserDefineableVariable("Icon-Base-Secondary-Color", "var(--icon-base-secondary-color)", "Icon Base Secondary Color"),
            new UserDefineableVariable("Icon-Button-Hover-Background-Color", "var(--icon-button-hover-background-color)", "Icon Button Hover Background Color"),
            new UserDefineableVariable("Icon-Accent-Color", "var(--icon-accent-color)", "Icon Accent Color", "UD-Main-Accent-Color"),
            new UserDefineableVariable("Icon-Attention-Color", "var(--icon-attention-color)", "Icon Attention Color"),
            new UserDefineableVariable("Input-Background-Color", "var(--input-background-color)", "Input Background Color"),
            new UserDefineableVariable("Input-Border-Color", "var(--input-border-color)", "Input Border Color"),
            new UserDefineableVariable("Input-Disabled-Background-Color", "var(--input-disabled-background-color)", "Input Disabled Background Color"),
            new UserDefineableVariable("Input-Disabled-Border-Color", "var(--input-disabled-border-color)", "Input Disabled Border Color"),
            new UserDefineableVariable("Input-Disabled-Text-Color", "var(--input-disabled-text-color)", "Input Disabled Text Color"),
            new UserDefineableVariable("Input-Error-Background-Color", "var(--input-error-background-color)", "Input Error Background Color"),
            new UserDefineableVariable("Input-Error-Border-Color", "var(--input-error-border-color)", "Input Error Border Color"),
            new UserDefineableVariable("Input-Error-Text-Color", "var(--input-error-text-color)", "Input Error Text Color"),
            new UserDefineableVariable("Input-Focus-Border-Color", "var(--input-focus-border-color)", "Input Focus Border Color"),
            new UserDefineableVariable("Input-ReadOnly-Background-Color", "var(--input-readonly-background-color)", "Input Read-Only Background Color"),
            new UserDefineableVariable("Input-ReadOnly-Border-Color", "var(--input-readonly-border-color)", "Input Read-Only Border Color"),
            new UserDefineableVariable("Input-ReadOnly-Text-Color", "var(--input-readonly-text-color)", "Input Read-Only Text Color"),
            new UserDefineableVariable("Input-Button-Background-Color", "var(--input-button-background-color)", "Input Button Background Color"),
            new UserDefineableVariable("Input-Button-Border-Color", "var(--input-button-border-color)", "Input Button Border Color"),
            new UserDefineableVariable("Input-Button-Text-Color", "var(--input-button-text-color)", "Input Button Text Color"),
            new UserDefineableVariable("Input-Button-Hover-Background-Color", "var(--input-button-hover-background-color)", "Input Button Hover Background Color"),
            new UserDefineableVariable("Input-Button-Hover-Border-Color", "var(--input-button-hover-border-color)", "Input Button Hover Border Color"),
            new UserDefineableVariable("Input-Button-Hover-Text-Color", "var(--input-button-hover-text-color)", "Input Button Hover Text Color"),
            new UserDefineableVariable("Input-Button-Focus-Background-Color", "var(--input-button-focus-background-color)", "Input Button Focus Background Color"),
            new UserDefineableVariable("Input-Button-Focus-Border-Color", "var(--input-button-focus-border-color)", "Input Button Focus Border Color"),
            new UserDefineableVariable("Input-Button-Focus-Text-Color", "var(--input-button-focus-text-color)", "Input Button Focus Text Color"),
            new UserDefineableVariable("Input-Button-ToggleOn-Background-Color", "var(--input-button-toggleon-background-color)", "Input Button Toggle On Background Color"),
            new UserDefineableVariable("Input-Button-ToggleOn-Text-Color", "var(--input-button-toggleon-text-color)", "Input Button Toggle On Text Color"),
            new UserDefineableVariable("Input-Label-Text-Color", "var(--input-label-text-color)", "Input Label Text Color"),
            new UserDefineableVariable("Input-Label-Disabled-Text-Color", "var(--input-label-disabled-text-color)", "Input Label Disabled Text Color"),
            new UserDefineableVariable("Input-Text-Color", "var(--input-text-color)", "Input Text Color"),
            new UserDefineableVariable("Input-Text-Highlight-Background-Color", "var(--input-text-highlight-background-color)", "Input Text Highlight Background Color"),
            new UserDefineableVariable("Input-Text-Highlight-Text-Color", "var(--input-text-highlight-text-color)", "Input Text Highlight Text Color"),
            new UserDefineableVariable("Input-Watermark-Text-Color", "var(--input-watermark-text-color)", "Input Watermark Text Color"),
            new UserDefineableVariable("Input-Error-Watermark-Text-Color", "var(--input-error-watermark-text-color)", "Input Error Watermark Text Color"),
            new UserDefineableVariable("List-Action-Button-Background-Color", "var(--list-action-button-background-color)", "List Action Button Background Color"),
            new UserDefineableVariable("List-Action-Button-Text-Color", "var(--list-action-button-text-color)", "List Action Button Text Color"),
            new UserDefineableVariable("List-Action-Button-Hover-Background-Color", "var(--list-action-button-hover-background-color)", "List Action Button Hover Background Color"),
            new UserDefineableVariable("List-Action-Button-Hover-Text-Color", "var(--list-action-button-hover-text-color)", "List Action Button Hover Text Color"),
            new UserDefineableVariable("List-Add-Row-Background-Color", "var(--list-add-row-background-color)", "List Add Row Background Color"),
            new UserDefineableVariable("List-Background-Color", "var(--list-background-color)", "List Background Color"),
            new UserDefineableVariable("List-Border-Color", "var(--list-border-color)", "List Border Color"),
            new UserDefineableVariable("List-Error-Background-Color", "var(--list-error-background-color)", "List Error Background Color"),
            new UserDefineableVariable("List-Error-Border-Color", "var(--list-error-border-color)", "List Error Border Color"),
            new UserDefineableVariable("List-Error-Text-Color", "var(--list-error-text-color)", "List Error Text Color"),
            new UserDefineableVariable("List-ReadOnly-Background-Color", "var(--list-readonly-background-color)", "List Read-Only Background Color"),
            new UserDefineableVariable("List-ReadOnly-Border-Color", "var(--list-readonly-border-color)", "List Read-Only Border Color"),
            new UserDefineableVariable("List-ReadOnly-Text-Color", "var(--list-readonly-text-color)", "List Read-Only Text Color"),
            new UserDefineableVariable("List-Box-Header-Background-Color", "var(--list-box-header-background-color)", "List Box Header Background Color", "List-Column-Header-Background-Color"),
            new UserDefineableVariable("List-Box-Header-Text-Color", "var(--list-box-header-Text-color)", "List Box Header Text Color", "List-Column-Header-Text-Color"),
            new UserDefineableVariable("List-Column-Header-Background-Color", "var(--list-column-header-background-color)", "List Column Header Background Color"),
            new UserDefineableVariable("List-Column-Header-Border-Color", "var(--list-column-header-border-color)", "List Column Header Border Color"),
            new UserDefineableVariable("List-Column-Header-Focus-Border-Color", "var(--list-column-header-focus-border-color)", "List Column Header Focus Border Color"),
            new UserDefineableVariable("List-Column-Header-Divider-Color", "var(--list-column-header-divider-color)", "List Column Header Divider Color"),
            new UserDefineableVariable("List-Column-Header-Text-Color", "var(--list-column-header-text-color)", "List Column Header Text Color"),
            new UserDefineableVariable("List-Column-Header-Hover-Text-Color", "var(--list-column-header-hover-text-color)", "List Column Header Hover Text Color"),
            new UserDefineableVariable("List-Footer-Inset-Shadow-Color", "var(--list-footer-inset-shadow-color)", "List Footer Inset Shadow Color"),
            new UserDefineableVariable("List-Item-Background-Color", "var(--list-item-background-color)", "List Item Background Color"),
            new UserDefineableVariable("List-Item-Background-Color-Even-Zebra", "var(--list-item-background-color-even-zebra)", "List Item Background Color Even Zebra"),
            new UserDefineableVariable("List-Item-Background-Color-Odd-Zebra", "var(--list-item-background-color-odd-zebra)", "List Item Background Color Odd Zebra"),
            new UserDefineableVariable("List-Item-Error-Border-Color", "var(--list-item-error-border-color)", "List Item Error Border Color"),
            new UserDefineableVariable("List-Item-Hover-Background-Color", "var(--list-item-hover-background-color)", "List Item Hover Background Color"),
            new UserDefineableVariable("List-Item-Hover-Border-Color", "var(--list-item-hover-border-color)", "List Item Hover Border Color"),
            new UserDefineableVariable("List-Item-Hover-Text-Color", "var(--list-item-hover-text-color)", "List Item Hover Text Color"),
            new UserDefineableVariable("List-Item-Focus-Border-Color", "var(--list-item-focus-border-color)", "List Item Focus Border Color"),
            new UserDefineableVariable("List-Item-Description-Text-Color", "var(--list-item-description-text-color)", "List Item Description Text Color"),
            new UserDefineableVariable("List-Item-Selected-Background-Color", "var(--list-item-selected-background-color)", "List Item Selected Background Color"),
            new UserDefineableVariable("Disabled-List-Item-Selected-Background-Color", "var(--disabled-list-item-selected-background-color)", "Disabled List Item Selected Background Color"),
            new UserDefineableVariable("List-Item-Selected-Border-Color", "var(--list-item-selected-border-color)", "List Item Selected Border Color"),
            new UserDefineableVariable("List-Item-Selected-Text-Color", "var(--list-item-selected-text-color)", "List Item Selected Text Color"),
            new UserDefineableVariable("Disabled-List-Item-Selected-Text-Color", "var(--disabled-list-item-selected-text-color)", "Disabled List Item Selected Text Color"),
            new UserDefineableVariable("List-Item-Text-Color", "var(--list-item-text-color)", "List Item Text Color"),
            new UserDefineableVariable("Disabled-List-Item-Text-Color", "var(--disabled-list-item-text-color)", "Disabled List Item Text Color"),
            new UserDefineableVariable("ReadOnly-List-Item-Text-Color", "var(--readonly-list-item-text-color)", "Read-Only List Item Text Color"),
            new UserDefineableVariable("List-Summary-Background-Color", "var(--list-summary-background-color)", "List Summary Background Color"),
            new UserDefineableVariable("List-Summary-Separator-Line-Color", "var(--list-summary-separator-line-color)", "List Summary Separator Line Color"),
            new UserDefineableVariable("Loader-Progress-Background-Color", "var(--loader-progress-background-color)", "Loader Progress Background Color"),
            new UserDefineableVariable("Loader-Track-Background-Color", "var(--loader-track-background-color)", "Loader Track Background Color"),
            new UserDefineableVariable("Main-Tab-Selected-Background-Color", "var(--main-tab-selected-background-color)", "Main Tab Selected Background Color"),
            new UserDefineableVariable("Main-Tab-Selected-Text-Color", "var(--main-tab-selected-text-color)", "Main Tab Selected Text Color"),
            new UserDefineableVariable("Menu-Background-Color", "var(--menu-background-color)", "Menu Background Color"),
            new UserDefineableVariable("Menu-Border-Color", "var(--menu-border-color)", "Menu Border Color"),
            new UserDefineableVariable("Menu-Item-Selected-Background-Color", "var(--menu-item-selected-background-color)", "Menu Item Selected Background Color"),
            new UserDefineableVariable("Menu-Item-Selected-Text-Color", "var(--menu-item-selected-text-color)", "Menu Item Selected Text Color"),
            new UserDefineableVariable("Menu-Item-Hover-Background-Color", "var(--menu-item-hover-background-color)", "Menu Item Hover Background Color"),
            new UserDefineableVariable("Menu-Item-Hover-Text-Color", "var(--menu-item-hover-text-color)", "Menu Item Hover Text Color"),
            new UserDefineableVariable("Menu-Item-Focus-Background-Color", "var(--menu-item-focus-background-color)", "Menu Item Focus Background Color"),
            new UserDefineableVariable("Menu-Item-Focus-Border-Color", "var(--menu-item-focus-border-color)", "Menu Item Focus Border Color"),
            new UserDefineableVariable("Menu-Item-Focus-Text-Color", "var(--menu-item-focus-text-color)", "Menu Item Focus Text Color"),
            new UserDefineableVariable("Menu-Item-Disabled-Background-Color", "var(--menu-item-disabled-background-color)", "Menu Item Disabled Background Color"),
            new UserDefineableVariable("Menu-Item-Disabled-Text-Color", "var(--menu-item-disabled-text-color)", "Menu Item Disabled Text Color"),
            new UserDefineableVariable("Menu-Item-Separator-Line-Color", "var(--menu-item-separator-line-color)", "Menu Item Separator Line Color"),
            new UserDefineableVariable("Menu-Text-Color", "var(--menu-text-color)", "Menu Text Color"),
            new UserDefineableVariable("Multi-Select-Button-Icon-Base-Color", "var(--multi-select-button-icon-base-color)", "Multi-Select Arrow Buttons Color", "Icon-Base-Color"),
            new UserDefineableVariable("Multi-Select-Button-Icon-Disabled-Color", "var(--multi-select-button-icon-disabled-color)", "Multi-Select Disabled Arrow Buttons Color", "Icon-Disabled-Color"),
            new UserDefineableVariable("Multi-Select-Header-Background-Color", "var(--multi-select-header-background-color)", "Multi Select Header Background Color", "List-Column-Header-Background-Color"),
            new UserDefineableVariable("Multi-Select-Header-Text-Color", "var(--multi-select-header-Text-color)", "Multi Select Header Text Color", "List-Column-Header-Text-Color"),
            new UserDefineableVariable("Normal-Text-Color", "var(--normal-text-color)", "Normal Text Color"),
            new UserDefineableVariable("Disabled-Normal-Text-Color", "var(--disabled-normal-text-color)", "Disabled Normal Text Color"),
            new UserDefineableVariable("Page-Background-Color", "var(--page-background-color)", "Page Background Color"),
            new UserDefineableVariable("Page-Subtitle-Text-Color", "var(--page-subtitle-text-color)", "Page Subtitle Text Color"),
            new UserDefineableVariable("Disabled-Page-Subtitle-Text-Color", "var(--disabled-page-subtitle-text-color)", "Disabled Page Subtitle Text Color"),
            new UserDefineableVariable("Page-Title-Text-Color", "var(--page-title-text-color)", "Page Title Text Color"),
            new UserDefineableVariable("Disabled-Page-Title-Text-Color", "var(--disabled-page-title-text-color)", "Disabled Page Title Text Color"),
            new UserDefineableVariable("Panel-Background-Color", "var(--panel-background-color)", "Panel Background Color"),
            new UserDefineableVariable("Panel-Border-Color", "var(--panel-border-color)", "Panel Border Color"),
            new UserDefineableVariable("Paragraph-Text-Color", "var(--paragraph-text-color)", "Paragraph Text Color"),
            new UserDefineableVariable("Disabled-Paragraph-Text-Color", "var(--disabled-paragraph-text-color)", "Disabled Paragraph Text Color"),
            new UserDefineableVariable("Picker-Icon-Base-Color", "var(--picker-icon-base-color)", "Picker Icon Base Color", "Icon-Base-Color"),
            new UserDefineableVariable("Picker-Icon-Base-Secondary-Color", "var(--picker-icon-base-secondary-color)", "Picker Icon Base Secondary Color", "Icon-Base-Secondary-Color"),
            new UserDefineableVariable("Picker-Icon-Accent-Color", "var(--picker-icon-accent-color)", "Picker Icon Accent Color", "Icon-Accent-Color"),
            new UserDefineableVariable("Picker-Icon-Attention-Color", "var(--picker-icon-attention-color)", "Picker Icon Attention Color", "Icon-Attention-Color"),
            new UserDefineableVariable("Pill-Background-Color", "var(--pill-background-color)", "Pill Background Color"),
            new UserDefineableVariable("Pill-Error-Background-Color", "var(--pill-error-background-color)", "Pill Error Background Color"),
            new UserDefineableVariable("Pill-Disabled-Background-Color", "var(--pill-disabled-background-color)", "Pill Disabled Background Color"),
            new UserDefineableVariable("Pill-Selected-Background-Color", "var(--pill-selected-background-color)", "Pill Selected Background Color"),
            new UserDefineableVariable("Pill-Selected-Text-Color", "var(--pill-selected-text-color)", "Pill Selected Text Color"),
            new UserDefineableVariable("Pill-Text-Color", "var(--pill-text-color)", "Pill Text Color"),
            new UserDefineableVariable("Pill-Error-Text-Color", "var(--pill-error-text-color)", "Pill Error Text Color"),
            new UserDefineableVariable("Pill-Disabled-Text-Color", "var(--pill-disabled-text-color)", "Pill Disabled Text Color"),
            new UserDefineableVariable("Popover-Background-Color", "var(--popover-background-color)", "Popover Background Color"),
            new UserDefineableVariable("Primary-Button-Background-Color", "var(--primary-button-background-color)", "Primary Button Background Color"),
            new UserDefineableVariable("Primary-Button-Border-Color", "var(--primary-button-border-color)", "Primary Button Border Color"),
            new UserDefineableVariable("Primary-Button-Text-Color", "var(--primary-button-text-color)", "Primary Button Text Color"),
            new UserDefineableVariable("Primary-Button-Hover-Background-Color", "var(--primary-button-hover-background-color)", "Primary Button Hover Background Color"),
            new UserDefineableVariable("Primary-Button-Hover-Border-Color", "var(--primary-button-hover-border-color)", "Primary Button Hover Border Color"),
            new UserDefineableVariable("Primary-Button-Hover-Text-Color", "var(--primary-button-hover-text-color)", "Primary Button Hover Text Color"),
            new UserDefineableVariable("Primary-Button-Focus-Background-Color", "var(--primary-button-focus-background-color)", "Primary Button Focus Background Color"),
            new UserDefineableVariable("Primary-Button-Focus-Border-Color", "var(--primary-button-focus-border-color)", "Primary Button Focus Border Color"),
            new UserDefineableVariable("Primary-Button-Focus-Text-Color", "var(--primary-button-focus-text-color)", "Primary Button Focus Text Color"),
            new UserDefineableVariable("Progress-Text-Color", "var(--progress-text-color)", "Progress Text Color", "Normal-Text-Color"),
            new UserDefineableVariable("Progress-Disabled-Text-Color", "var(--progress-disabled-text-color)", "Progress Disabled Text Color"),
            new UserDefineableVariable("Progress-Rail-Color", "var(--progress-rail-color)", "Progress Rail Background Color", "Button-Background-Color"),
            new UserDefineableVariable("Progress-Rail-Completed-Color", "var(--progress-rail-completed-color)", "Progress Rail Completed Background Color", "Primary-Button-Background-Color"),
            new UserDefineableVariable("Progress-Step-Background-Color", "var(--progress-step-background-color)", "Progress Step Not Started Background Color", "Input-Background-Color"),
            new UserDefineableVariable("Progress-Step-Border-Color", "var(--progress-step-border-color)", "Progress Step Not Started Border Color"),
            new UserDefineableVariable("Progress-Step-Icon-Color", "var(--progress-step-icon-color)", "Progress Step Icon Base Color", "Primary-Button-Text-Color"),
            new UserDefineableVariable("Progress-Step-Selected-Icon-Color", "var(--progress-step-selected-icon-color)", "Progress Step Selected Icon Color"),
            new UserDefineableVariable("Progress-Step-Paused-Background-Color", "var(--progress-step-paused-background-color)", "Progress Step Paused Background Color", "Progress-Rail-Color"),
            new UserDefineableVariable("Progress-Step-Paused-Icon-Color", "var(--progress-step-paused-icon-color)", "Progress Step Paused Icon Color", "Progress-Step-Icon-Color"),
            new UserDefineableVariable("Progress-Step-In-Progress-Background-Color", "var(--progress-step-in-progress-background-color)", "Progress Step In Progress Background Color", "Progress-Rail-Completed-Color"),
            new UserDefineableVariable("Progress-Step-In-Progress-Icon-Color", "var(--progress-step-in-progress-icon-color)", "Progress Step In Progress Icon Color", "Progress-Step-Icon-Color"),
            new UserDefineableVariable("Progress-Step-Completed-Background-Color", "var(--progress-step-completed-background-color)", "Progress Step Completed Background Color", "Progress-Rail-Completed-Color"),
            new UserDefineableVariable("Progress-Step-Completed-Icon-Color", "var(--progress-step-completed-icon-color)", "Progress Step Completed Icon Color", "Progress-Step-Icon-Color"),
            new UserDefineableVariable("Progress-Step-In-Error-Background-Color", "var(--progress-step-in-error-background-color)", "Progress Step In Error Background Color"),
            new UserDefineableVariable("Progress-Step-In-Error-Icon-Color", "var(--progress-step-in-error-icon-color)", "Progress Step In Error Icon Color", "Progress-Step-Icon-Color"),
            new UserDefineableVariable("Progress-Step-Selected-Background-Color", "var(--progress-step-selected-background-color)", "Progress Step Selected Background Color", "Primary-Button-Background-Color"),
            new UserDefineableVariable("Progress-Step-Hover-Background-Color", "var(--progress-step-hover-background-color)", "Progress Step Hover Background Color"),
            new UserDefineableVariable("Progress-Step-Completed-Hover-Background-Color", "var(--progress-step-completed-hover-background-color)", "Progress Step Completed Hover Background Color"),
            new UserDefineableVariable("Progress-Step-Paused-Hover-Background-Color", "var(--progress-step-paused-hover-background-color)", "Progress Step Paused Hover Background Color"),
            new UserDefineableVariable("Progress-Step-In-Error-Hover-Background-Color", "var(--progress-step-in-error-hover-background-color)", "Progress Step In Error Hover Background Color"),
            new UserDefineableVariable("Progress-Step-In-Progress-Hover-Background-Color", "var(--progress-step-in-progress-hover-background-color)", "Progress Step In Progress Hover Background Color"),
            new UserDefineableVariable("Quiet-Button-Background-Color", "var(--quiet-button-background-color)", "Quiet Button Background Color"),
            new UserDefineableVariable("Quiet-Button-Border-Color", "var(--quiet-button-border-color)", "Quiet Button Border Color"),
            new UserDefineableVariable("Quiet-Button-Text-Color", "var(--quiet-button-text-color)", "Quiet Button Text Color"),
            new UserDefineableVariable("Quiet-Button-Disabled-Background-Color", "var(--quiet-button-disabled-background-color)", "Quiet Button Disabled Background Color"),
            new UserDefineableVariable("Quiet-Button-Disabled-Border-Color", "var(--quiet-button-disabled-border-color)", "Quiet Button Disabled Border Color"),
            new UserDefineableVariable("Quiet-Button-Disabled-Text-Color", "var(--quiet-button-disabled-text-color)", "Quiet Button Disabled Text Color"),
            new UserDefineableVariable("Quiet-Button-Hover-Background-Color", "var(--quiet-button-hover-background-color)", "Quiet Button Hover Background Color"),
            new UserDefineableVariable("Quiet-Button-Hover-Border-Color", "var(--quiet-button-hover-border-color)", "Quiet Button Hover Border Color"),
            new UserDefineableVariable("Quiet-Button-Hover-Text-Color", "var(--quiet-button-hover-text-color)", "Quiet Button Hover Text Color"),
            new UserDefineableVariable("Quiet-Button-Focus-Background-Color", "var(--quiet-button-focus-background-color)", "Quiet Button Focus Background Color"),
            new UserDefineableVariable("Quiet-Button-Focus-Border-Color", "var(--quiet-button-focus-border-color)", "Quiet Button Focus Border Color"),
            new UserDefineableVariable("Quiet-Button-Focus-Text-Color", "var(--quiet-button-focus-text-color)", "Quiet Button Focus Text Color"),
            new UserDefineableVariable("Radio-Border-Color", "var(--radio-border-color)", "Radio Button Border Color"),
            new UserDefineableVariable("Radio-Background-Color", "var(--radio-background-color)", "Radio Button Background Color"),
            new UserDefineableVariable("Radio-Checked-Color", "var(--radio-checked-color)", "Radio Button Checked Color"),
            new UserDefineableVariable("Radio-Disabled-Border-Color", "var(--radio-disabled-border-color)", "Radio Button Disabled Border Color"),
            new UserDefineableVariable("Radio-Disabled-Background-Color", "var(--radio-disabled-background-color)", "Radio Button Disabled Background Color"),
            new UserDefineableVariable("Radio-Disabled-Checked-Color", "var(--radio-disabled-checked-color)", "Radio Button Disabled Checked Color"),
            new UserDefineableVariable("Radio-ReadOnly-Border-Color", "var(--radio-readonly-border-color)", "Radio Button Read-Only Border Color"),
            new UserDefineableVariable("Radio-ReadOnly-Background-Color", "var(--radio-readonly-background-color)", "Radio Button Read-Only Background Color"),
            new UserDefineableVariable("Radio-ReadOnly-Checked-Color", "var(--radio-readonly-checked-color)", "Radio Button Read-Only Checked Color"),
            new UserDefineableVariable("Ratings-Border-Color", "var(--ratings-border-color)", "Ratings Border Color"),
            new UserDefineableVariable("Ratings-Checked-Color", "var(--ratings-checked-color)", "Ratings Checked Color"),
            new UserDefineableVariable("Ratings-Disabled-Border-Color", "var(--ratings-disabled-border-color)", "Ratings Disabled Border Color"),
            new UserDefineableVariable("Ratings-Disabled-Checked-Color", "var(--ratings-disabled-checked-color)", "Ratings Disabled Checked Color"),
            new UserDefineableVariable("Ratings-ReadOnly-Border-Color", "var(--ratings-readonly-border-color)", "Ratings Read-Only Border Color"),
            new UserDefineableVariable("Ratings-ReadOnly-Checked-Color", "var(--ratings-readonly-checked-color)", "Ratings Read-Only Checked Color"),
            new UserDefineableVariable("Required-Indicator-Background-Color", "var(--required-indicator-background-color)", "Required Indicator Background Color"),
            new UserDefineableVariable("Report-Header-Icon-Base-Color", "var(--report-header-icon-base-color)", "Report Header Icon Base Color", "Icon-Base-Color"),
            new UserDefineableVariable("Report-Header-Icon-Base-Secondary-Color", "var(--report-header-icon-base-secondary-color)", "Report Header Icon Base Secondary Color", "Icon-Base-Secondary-Color"),
            new UserDefineableVariable("Report-Header-Icon-Accent-Color", "var(--report-header-icon-accent-color)", "Report Header Icon Accent Color", "Icon-Accent-Color"),
            new UserDefineableVariable("Reporting-Icon-Base-Color", "var(--reporting-icon-base-color)", "Reporting Icon Base Color", "Icon-Base-Color"),
            new UserDefineableVariable("Reporting-Icon-Base-Secondary-Color", "var(--reporting-icon-base-secondary-color)", "Reporting Icon Base Secondary Color", "Icon-Base-Secondary-Color"),
            new UserDefineableVariable("Reporting-Icon-Accent-Color", "var(--reporting-icon-accent-color)", "Reporting Icon Accent Color", "Icon-Accent-Color"),
            new UserDefineableVariable("RichText-Icon-Base-Color", "var(--richtext-icon-base-color)", "Rich Text Icon Base Color", "Icon-Base-Color"),
            new UserDefineableVariable("RichText-Icon-Base-Secondary-Color", "var(--richtext-icon-base-secondary-color)", "Rich Text Icon Base Secondary Color", "Icon-Base-Secondary-Color"),
            new UserDefineableVariable("RichText-Icon-Accent-Color", "var(--richtext-icon-accent-color)", "Rich Text Icon Accent Color", "Icon-Accent-Color"),
            new UserDefineableVariable("Search-Highlight-Background-Color", "var(--search-highlight-background-color)", "Search Highlight Background Color"),
            new UserDefineableVariable("Search-Highlight-Text-Color", "var(--search-highlight-text-color)", "Search Highlight Text Color"),
            new UserDefineableVariable("Segmented-Tab-Background-Color", "var(--segmented-tab-background-color)", "Segmented Tab Background Color"),
            new UserDefineableVariable("Segmented-Tab-Bar-Background-Color", "var(--segmented-tab-bar-background-color)", "Segmented Tab Bar Background Color"),
            new UserDefineableVariable("Segmented-Tab-Bar-Border-Color", "var(--segmented-tab-bar-border-color)", "Segmented Tab Bar Border Color"),
            new UserDefineableVariable("Segmented-Tab-Disabled-Background-Color", "var(--segmented-tab-disabled-background-color)", "Segmented Tab Disabled Background Color"),
            new UserDefineableVariable("Segmented-Tab-Disabled-Text-Color", "var(--segmented-tab-disabled-text-color)", "Segmented Tab Disabled Text Color"),
            new UserDefineableVariable("Segmented-Tab-Selected-Background-Color", "var(--segmented-tab-selected-background-color)", "Segmented Tab Selected Background Color"),
            new UserDefineableVariable("Segmented-Tab-Selected-Border-Color", "var(--segmented-tab-selected-border-color)", "Segmented Tab Selected Border Color"),
            new UserDefineableVariable("Segmented-Tab-Selected-Text-Color", "var(--segmented-tab-selected-text-color)", "Segmented Tab Selected Text Color"),
            new UserDefineableVariable("Segmented-Tab-Text-Color", "var(--segmented-tab-text-color)", "Segmented Tab Text Color"),
            new UserDefineableVariable("Segmented-Tab-Hover-Background-Color", "var(--segmented-tab-hover-background-color)", "Segmented Tab Hover Background Color"),
            new UserDefineableVariable("Segmented-Tab-Hover-Text-Color", "var(--segmented-tab-hover-text-color)", "Segmented Tab Hover Text Color"),
            new UserDefineableVariable("Slider-Handle-Background-Color", "var(--slider-handle-background-color)", "Slider Handle Background Color"),
            new UserDefineableVariable("Slider-Handle-Border-Color", "var(--slider-handle-border-color)", "Slider Handle Border Color"),
            new UserDefineableVariable("Slider-Handle-Hover-Background-Color", "var(--slider-handle-hover-background-color)", "Slider Handle Hover Background Color"),
            new UserDefineableVariable("Slider-Handle-Hover-Border-Color", "var(--slider-handle-hover-border-color)", "Slider Handle Hover Border Color"),
            new UserDefineableVariable("Slider-Handle-Focus-Background-Color", "var(--slider-handle-focus-background-color)", "Slider Handle Focus Background Color"),
            new UserDefineableVariable("Slider-Handle-Focus-Border-Color", "var(--slider-handle-focus-border-color)", "Slider Handle Focus Border Color"),
            new UserDefineableVariable("Slider-Handle-Disabled-Background-Color", "var(--slider-handle-disabled-background-color)", "Slider Handle Disabled Background Color"),
            new UserDefineableVariable("Slider-Handle-Disabled-Border-Color", "var(--slider-handle-disabled-border-color)", "Slider Handle Disabled Border Color"),
            new UserDefineableVariable("Slider-Handle-ReadOnly-Background-Color", "var(--slider-handle-readonly-background-color)", "Slider Handle Read-Only Background Color"),
            new UserDefineableVariable("Slider-Handle-ReadOnly-Border-Color", "var(--slider-handle-readonly-border-color)", "Slider Handle Read-Only Border Color"),
            new UserDefineableVariable("Slider-Rail-Background-Color", "var(--slider-rail-background-color)", "Slider Rail Background Color"),
            new UserDefineableVariable("Slider-Rail-Border-Color", "var(--slider-rail-border-color)", "Slider Rail Border Color"),
            new UserDefineableVariable("SmartField-Background-Color", "var(--smartfield-background-color)", "Smartfield Background Color"),
            new UserDefineableVariable("SmartField-Text-Color", "var(--smartfield-text-color)", "Smartfield Text Color"),
            new UserDefineableVariable("Tab-Background-Color", "var(--tab-background-color)", "Tab Background Color"),
            new UserDefineableVariable("Tab-Body-Background-Color", "var(--tab-body-background-color)", "Tab Body Background Color"),
            new UserDefineableVariable("Tab-Disabled-Background-Color", "var(--tab-disabled-background-color)", "Tab Disabled Background Color"),
            new UserDefineableVariable("Tab-Disabled-Text-Color", "var(--tab-disabled-text-color)", "Tab Disabled Text Color"),
            new UserDefineableVariable("Tab-Focus-Border-Color", "var(--tab-focus-border-color)", "Tab Focus Border Color"),
            new UserDefineableVariable("Tab-Hover-Background-Color", "var(--tab-hover-background-color)", "Tab Hover Background Color"),
            new UserDefineableVariable("Tab-Hover-Text-Color", "var(--tab-hover-text-color)", "Tab Hover Text Color"),
            new UserDefineableVariable("Tab-Selected-Background-Color", "var(--tab-selected-background-color)", "Tab Selected Background Color"),
            new UserDefineableVariable("Tab-Selected-Text-Color", "var(--tab-selected-text-color)", "Tab Selected Text Color"),
            new UserDefineableVariable("Tab-Text-Color", "var(--tab-text-color)", "Tab Text Color"),
            new UserDefineableVariable("Toolbar-Background-Color", "var(--toolbar-background-color)", "Toolbar Background Color"),
            new UserDefineableVariable("Toolbar-Border-Color", "var(--toolbar-border-color)", "Toolbar Border Color"),
            new UserDefineableVariable("Toolbar-Button-Background-Color", "var(--toolbar-button-background-color)", "Toolbar Button Background Color"),
            new UserDefineableVariable("Toolbar-Button-Border-Color", "var(--toolbar-button-border-color)", "Toolbar Button Border Color"),
            new UserDefineableVariable("Toolbar-Button-Text-Color", "var(--toolbar-button-text-color)", "Toolbar Button Text Color"),
            new UserDefineableVariable("Toolbar-Button-Hover-Background-Color", "var(--toolbar-button-hover-background-color)", "Toolbar Button Hover Background Color"),
            new UserDefineableVariable("Toolbar-Button-Hover-Border-Color", "var(--toolbar-button-hover-border-color)", "Toolbar Button Hover Border Color"),
            new UserDefineableVariable("Toolbar-Button-Hover-Text-Color", "var(--toolbar-button-hover-text-color)", "Toolbar Button Hover Text Color"),
            new UserDefineableVariable("Toolbar-Button-Focus-Background-Color", "var(--toolbar-button-focus-background-color)", "Toolbar Button Focus Background Color"),
            new UserDefineableVariable("Toolbar-Button-Focus-Border-Color", "var(--toolbar-button-focus-border-color)", "Toolbar Button Focus Border Color"),
            new UserDefineableVariable("Toolbar-Button-Focus-Text-Color", "var(--toolbar-button-focus-text-color)", "Toolbar Button Focus Text Color"),
            new UserDefineableVariable("Toolbar-Button-Disabled-Background-Color", "var(--toolbar-button-disabled-background-color)", "Toolbar Button Disabled Background Color"),
            new UserDefineableVariable("Toolbar-Button-Disabled-Border-Color", "var(--toolbar-button-disabled-border-color)", "Toolbar Button Disabled Border Color"),
            new UserDefineableVariable("Toolbar-Button-Disabled-Text-Color", "var(--toolbar-button-disabled-text-color)", "Toolbar Button Disabled Text Color"),
            new UserDefineableVariable("Toolbar-Button-Toggle-Background-Color", "var(--toolbar-button-toggle-background-color)", "Toolbar Button Toggle Background Color"),
            new UserDefineableVariable("Toolbar-Button-Icon-Highlight-Color", "var(--toolbar-button-icon-highlight-color)", "Toolbar Button Icon Highlight Color", "Icon-Accent-Color"),
            new UserDefineableVariable("Toolbar-Button-Icon-Destructive-Color", "var(--toolbar-button-icon-destructive-color)", "Toolbar Button Icon Destructive Color", "Icon-Attention-Color"),
            new UserDefineableVariable("Toolbar-Button-Icon-Base-Color", "var(--toolbar-button-icon-base-color)", "Toolbar Button Icon Base Color", "Icon-Base-Color"),
            new UserDefineableVariable("Toolbar-Button-Icon-Base-Secondary-Color", "var(--toolbar-button-icon-base-secondary-color)", "Toolbar Button Icon Base Secondary Color", "Icon-Base-Secondary-Color"),
            new UserDefineableVariable("Toolbar-Separator-Line-Color", "var(--toolbar-separator-line-color)", "Toolbar Separator Line Color"),
            new UserDefineableVariable("Toolbar-Text-Color", "var(--toolbar-text-color)", "Toolbar Text Color"),
            new UserDefineableVariable("Lookup-Button-Icon-Color", "var(--lookup-button-icon-color)", "Lookup Button Icon Color", "Icon-Base-Color"),
            new UserDefineableVariable("Tooltip-Background-Color", "var(--tooltip-background-color)", "Tooltip Background Color"),
            new UserDefineableVariable("Tooltip-Border-Color", "var(--tooltip-border-color)", "Tooltip Border Color"),
            new UserDefineableVariable("Tooltip-Text-Color", "var(--tooltip-text-color)", "Tooltip Text Color"),
            new UserDefineableVariable("Tooltip-Error-Background-Color", "var(--tooltip-error-background-color)", "Tooltip Error Background Color"),
            new UserDefineableVariable("Tooltip-Error-Border-Color", "var(--tooltip-error-border-color)", "Tooltip Error Border Color"),
            new UserDefineableVariable("Tooltip-Error-Text-Color", "var(--tooltip-error-text-color)", "Tooltip Error Text Color"),
            new UserDefineableVariable("Tree-Icon-Base-Color", "var(--tree-icon-base-color)", "Tree Icon Base Color", "Icon-Base-Color"),
            new UserDefineableVariable("Tree-Icon-Base-Secondary-Color", "var(--tree-icon-base-secondary-color)", "Tree Icon Base Secondary Color", "Icon-Base-Secondary-Color"),
            new UserDefineableVariable("Tree-Icon-Accent-Color", "var(--tree-icon-accent-color)", "Tree Icon Accent Color", "Icon-Accent-Color"),
            new UserDefineableVariable("Tree-Icon-Attention-Color", "var(--tree-icon-attention-color)", "Tree Icon Attention Color", "Icon-Attention-Color"),
            new UserDefineableVariable("Tree-Item-Hover-Background-Color", "var(--tree-item-hover-background-color)", "Tree Item Hover Background Color"),
            new UserDefineableVariable("Tree-Item-Hover-Border-Color", "var(--tree-item-hover-border-color)", "Tree Item Hover Border Color"),
            new UserDefineableVariable("Tree-Item-Hover-Text-Color", "var(--tree-item-hover-text-color)", "Tree Item Hover Text Color"),
            new UserDefineableVariable("Tree-Item-Focus-Border-Color", "var(--tree-item-focus-border-color)", "Tree Item Focus Border Color"),
            new UserDefineableVariable("Tree-Item-Selected-Background-Color", "var(--tree-item-selected-background-color)", "Tree Item Selected Background Color"),
            new UserDefineableVariable("Tree-Item-Selected-Border-Color", "var(--tree-item-selected-border-color)", "Tree Item Selected Border Color"),
            new UserDefineableVariable("Tree-Item-Selected-Text-Color", "var(--tree-item-selected-text-color)", "Tree Item Selected Text Color"),
            new UserDefineableVariable("UD-Error-Color", "var(--ud-error-color)", "Error Color"),
            new UserDefineableVariable("View-Background-Color", "var(--view-background-color)", "View Background Color"),
            new UserDefineableVariable("View-Header-Background-Color", "var(--view-header-background-color)", "View Header Background Color"),
            new UserDefineableVariable("View-Header-Button-Background-Color", "var(--view-header-button-background-color)", "View Header Button Background Color"),
            new UserDefineableVariable("View-Header-Button-Border-Color", "var(--view-header-button-border-color)", "View Header Button Border Color"),
            new UserDefineableVariable("View-Header-Button-ToggleOn-Background-Color", "var(--view-header-button-toggleon-background-color)", "View Header Button Toggle On Background Color"),
            new UserDefineableVariable("View-Header-Button-ToggleOn-Border-Color", "var(--view-header-button-toggleon-border-color)", "View Header Button Toggle On Border Color"),
            new UserDefineableVariable("View-Header-Button-Hover-Background-Color", "var(--view-header-button-hover-background-color)", "View Header Button Hover Background Color"),
            new UserDefineableVariable("View-Header-Button-Hover-Border-Color", "var(--view-header-button-hover-border-color)", "View Header Button Hover Border Color"),
            new UserDefineableVariable("View-Header-Text-Color", "var(--view-header-text-color)", "View Header Text Color"),
            new UserDefineableVariable("View-Text-Color", "var(--view-text-color)", "View Text Color"),
            new UserDefineableVariable("View-Expansion-Icon-Base-Color", "var(--view-expansion-icon-base-color)", "View Expansion Icon Base Color", "Icon-Base-Color"),
            new UserDefineableVariable("Worklist-Icon-Base-Color", "var(--worklist-icon-base-color)", "Worklist Icon Base Color", "Icon-Base-Color"),
            new UserDefineableVariable("Worklist-Icon-Base-Secondary-Color", "var(--worklist-icon-base-secondary-color)", "Worklist Icon Base Secondary Color", "Icon-Base-Secondary-Color"),
            new UserDefineableVariable("Worklist-Icon-Accent-Color", "var(--worklist-icon-accent-color)", "Worklist Icon Accent Color", "Icon-Accent-Color"),
            new UserDefineableVariable("Worklist-Icon-Attention-Color", "var(--worklist-icon-attention-color)", "Worklist Icon Attention Color", "Icon-Attention-Color"),
            new UserDefineableVariable("Worklist-Header-Background-Color", "var(--worklist-header-background-color)", "Worklist Header Background Color"),
        };
    }
}
