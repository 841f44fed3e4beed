/*
 * Plain data classes with public get/set properties and no behavior of their own. ActionRow ties
 * the pieces together: it holds one ActionInfo, an array of AssertionRow and one Variables object.
 * ActionInfo and AssertionRow each carry a FrameInfo. SegmenterDetails holds another ActionInfo.
 * Every property starts as null, false or zero until a caller sets it.
 */
using System;

namespace SourceCode.QA.SmartFormsTester.AJAX
{
    public class ActionRow
    {
        public string RowID { get; set; }
        public AssertionRow[] Assertions { get; set; }
        public string TestCase { get; set; }
        /// <summary>
        /// Delay is held as text, so any arithmetic on it needs a parse first.
        /// SegmenterDetails.cumulativeDelay, by contrast, is already an int.
        /// </summary>
        public string Delay { get; set; }
        public string TestID { get; set; }

        public ActionInfo actionInfo { get; set; }
        public Variables VariableObject { get; set; }
    }

    public class ActionInfo
    {
        public String controlID { get; set; }
        public string action { get; set; }
        public string actionFriendlyName { get; set; }
        public string[] events { get; set; }
        public string controlType { get; set; }
        public string controlName { get; set; }
        public FrameInfo frameInfo { get; set; }

        public string value { get; set; }
        public bool isSegmenter { get; set; }
    }

    public class FrameInfo
    {
        public string context { get; set; }
        public string guid { get; set; }
        public string instanceID { get; set; }
        public string subID { get; set; }
    }

    public class AssertionRow
    {
        public string operand { get; set; }
        public string type { get; set; }
        public string assertion { get; set; }
        public string comparer { get; set; }
        public string value { get; set; }
        public string subAssert { get; set; }
        public string controlName { get; set; }
        public String controlID { get; set; }
        public FrameInfo frameInfo { get; set; }

        /// <summary>
        /// usesVariable is a string rather than a bool. Code that reads it decides what value
        /// counts as set.
        /// </summary>
        public string usesVariable { get; set; }
    }

    public class TestCaseCell
    {
        public string display { get; set; }//label
        public string value { get; set; }//guid
    }

    public class TestCell
    {
        public string display { get; set; }//label
        public string value { get; set; }//guid
    }

    public class SegmenterDetails
    {
        public string rowID { get; set; }
        public string testCase { get; set; }
        /// <summary>
        /// An int, so it defaults to 0 when no value is assigned.
        /// </summary>
        public int cumulativeDelay { get; set; }
        public ActionInfo actionInfo { get; set; }
    }

    public class SmartFormInfo
    {
        public string type { get; set; }
        public bool hasSubviews { get; set; }
        public bool hasSubforms { get; set; }
        public string name { get; set; }
    }

    public class Variables
    {
        public AssertionRow[] assertClauses { get; set; }
        public string actionRow { get; set; }
        public string[] forms { get; set; }
        public string[] names { get; set; }
        /// <summary>
        /// selects is a jagged array, so each inner array can have its own length or be null.
        /// </summary>
        public string[][] selects { get; set; }
    }

    public class AssertOptions
    {
        public string options { get; set; }
        public bool loadFrame { get; set; }
    }
}
