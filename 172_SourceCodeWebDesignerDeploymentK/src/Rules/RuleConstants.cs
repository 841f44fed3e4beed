/*
 * Holds string constants that name inline list and logical functions. The two assembly-qualified
 * names give the type and assembly that hold the list functions and the logic functions. Each
 * nested class describes one function: its method name, its default return type name, its display
 * signature, and the parameter labels shown inside that signature.
 */
using System;
using System.Collections.Generic;
using SourceCode.WebDesigner.Deployment.K2Process;
using SourceCode.Workflow.Design;

namespace SourceCode.WebDesigner.Deployment.K2Process.Rules
{
        public class RuleConstants
    {          
        public class InlineFunctionConstants
        {
            public const string FunctionFieldListAssemblyFullName = "SourceCode.Workflow.Functions.Lists, SourceCode.Workflow.Functions, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d";
            public const string FunctionFieldLogicalAssemblyFullName = "SourceCode.Workflow.Functions.Logic, SourceCode.Workflow.Functions, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d";

            /// <summary>
            /// MethodName repeats the labels of Values and its second parameter in display form, so
            /// renaming a parameter constant without changing MethodName makes them disagree.
            /// </summary>
            public class List
            {
                public class Last
                {
                    public const string Method = "Last";
                    /// <summary>
                    /// Both list functions declare System.Object as their default return type,
                    /// while True declares System.Boolean.
                    /// </summary>
                    public const string DefaultReturnType = "System.Object";
                    public const string MethodName = "Last Item(Values,Expected When Empty)";
                    public const string Values = "Values";
                    public const string ExpectedWhenEmpty = "Expected When Empty";
                }

                public class Contains
                {
                    public const string Method = "Contains";
                    public const string DefaultReturnType = "System.Object";
                    public const string MethodName = "Contains(Values,Value To Locate)";
                    public const string Values = "Values";
                    public const string ValueToLocate = "Value To Locate";
                }
            }

            public class Logical
            {
                public class True
                {
                    public const string Method = "True";
                    public const string DefaultReturnType = "System.Boolean";
                    public const string MethodName = "True";
                }
            }
        }
    }
}
