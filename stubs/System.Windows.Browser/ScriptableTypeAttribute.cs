// Stand-in (see the project file): marks a type whose public members the page's script may call.
using System;

namespace System.Windows.Browser
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class ScriptableTypeAttribute : Attribute
    {
    }
}
