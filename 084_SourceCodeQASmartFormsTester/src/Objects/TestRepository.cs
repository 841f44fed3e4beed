/*
 * Names the SmartObjects that hold the tester's stored data: repository tests, test suites, test
 * plans, test case suites and test cases. Each static class gives its SmartObject's display name,
 * the method names used to list, load, delete, create and save, the property names, and the
 * SmartObject GUID. The property names link the records. Repository tests and test cases point to
 * a Test_Suite, suites point to a Parent_ID, and test case suites and test cases point to a
 * Test_Plan.
 */
using System;

namespace SourceCode.QA.SmartFormsTester.Objects
{
    /// <summary>
    /// Constants for stored test entries: each has an ID, name, description, the test itself, a
    /// script and the suite it belongs to.
    /// </summary>
    public static class TestRepository
    {
        //SmartObject Constants
        public const string SmartObjectName = "SmartForms Tester - Test Repository";

        //Method Constants
        public const string ListMethod = "GetList";
        /// <summary>
        /// These are const, so their values are copied into referencing code at compile time, and
        /// changing one means rebuilding every assembly that uses it.
        /// </summary>
        public const string LoadMethod = "Load";
        public const string DeleteMethod = "Delete";
        public const string CreateMethod = "Create";
        /// <summary>
        /// In all five classes the edit operation maps to the method named Save.
        /// </summary>
        public const string EditMethod = "Save";

        //Property Constants
        public const string IDProperty = "ID";
        public const string NameProperty = "Name";
        public const string DescriptionProperty = "Description";
        public const string TestProperty = "Test";
        public const string ScriptProperty = "Script";
        public const string SuiteProperty = "Test_Suite";

        /// <summary>
        /// Unlike the const names, this GUID is a static field that can be reassigned at run time.
        /// It is parsed once, when the class is first used.
        /// </summary>
        public static Guid SmartObjectGuid = Guid.Parse("937db84e-8b0e-40f0-afc1-4679cdd8e421");
    }

    /// <summary>
    /// Suites form a hierarchy through Parent_ID, and the suite's own name is read through
    /// SuiteProperty, which maps to the property Name.
    /// </summary>
    public static class TestSuite
    {
        //SmartObject Constants
        public const string SmartObjectName = "SmartForms Tester - Test Suites";

        //Method Constants
        public const string ListMethod = "GetList";
        public const string LoadMethod = "Load";
        public const string DeleteMethod = "Delete";
        public const string CreateMethod = "Create";
        public const string EditMethod = "Save";

        //Property Constants
        public const string IDProperty = "ID";
        public const string SuiteProperty = "Name";
        public const string ParentProperty = "Parent_ID";

        public static Guid SmartObjectGuid = Guid.Parse("ab0bb502-06bb-47b0-ae4c-5b9c20adcef1");
    }

    /// <summary>
    /// Plans have only an ID, a Name and an Icon.
    /// </summary>
    public static class TestPlan
    {
        //SmartObject Constants
        public const string SmartObjectName = "SmartForms Tester - Test Plans";

        //Method Constants
        public const string ListMethod = "GetList";
        public const string LoadMethod = "Load";
        public const string DeleteMethod = "Delete";
        public const string CreateMethod = "Create";
        public const string EditMethod = "Save";

        //Property Constants
        public const string IDProperty = "ID";
        public const string NameProperty = "Name";
        public const string IconProperty = "Icon";

        public static Guid SmartObjectGuid = Guid.Parse("72d1098f-c902-40d5-af53-8a1277a1b1a3");
    }

    /// <summary>
    /// A test case suite has a Title rather than a Name and belongs to a plan through Test_Plan.
    /// </summary>
    public static class TestCaseSuite
    {
        //SmartObject Constants
        public const string SmartObjectName = "SmartForms Tester - Test Case Suites";

        //Method Constants
        public const string ListMethod = "GetList";
        public const string LoadMethod = "Load";
        public const string DeleteMethod = "Delete";
        public const string CreateMethod = "Create";
        public const string EditMethod = "Save";

        //Property Constants
        public const string IDProperty = "ID";
        public const string TitleProperty = "Title";
        public const string PlanProperty = "Test_Plan";
        public const string IconProperty = "Icon";

        public static Guid SmartObjectGuid = Guid.Parse("4278c4df-7bc3-40c9-a7e3-db2c940d9155");
    }

    /// <summary>
    /// A test case records its suite and plan, a state, the URL it tests, its last run date, and
    /// who created it and when.
    /// </summary>
    public static class TestCase
    {
        //SmartObject Constants
        public const string SmartObjectName = "SmartForms Tester - Test Cases";

        //Method Constants
        public const string ListMethod = "GetList";
        public const string LoadMethod = "Load";
        public const string DeleteMethod = "Delete";
        public const string CreateMethod = "Create";
        public const string EditMethod = "Save";

        //Property Constants
        public const string IDProperty = "ID";
        public const string TitleProperty = "Title";
        public const string LastRunProperty = "Last_Run_Date";
        public const string SuiteProperty = "Test_Suite";
        public const string StateProperty = "State";
        public const string PlanProperty = "Test_Plan";
        public const string URLProperty = "Test_URL";
        public const string CreatedByProperty = "Created_By";
        public const string CreatedDateProperty = "Created_Date";

        public static Guid SmartObjectGuid = Guid.Parse("c822b64a-51f4-402e-85cb-870f33ba1e28");
    }
}
