/*
 * Defines the states a component row can show and maps each state to a resource path for its icon
 * in the Update assembly.
 */
using System.Windows.Controls;
using System.Windows;
using SourceCode.Install.Package.Components;

namespace Update
{
    public class Status
    {
        /// <summary>
        /// Explicit values keep each state's number fixed if members are reordered.
        /// </summary>
        public enum Flag
        {
            NotStarted = 0,
            Busy = 1,
            Success = 2,
            Warning = 3,
            Error = 4,
            Info = 5,
            UnableToInstall = 6
        }

        /// <summary>
        /// Returns the resource path of the status icon that matches the provided status.
        /// </summary>
        /// <param name="status">The status to get the icon for.</param>
        public static string GetIconForStatus(Flag status)
        {
            // Error and UnableToInstall share one icon, and Warning uses an animated image. Any
            // value outside the enum, such as a cast integer, falls back to the waiting icon.
            switch (status)
            {
                case Flag.Info:
                    return "/Update;component/Resources/Info.png";
                case Flag.NotStarted:
                    return "/Update;component/Resources/Wait.png";
                case Flag.Busy:
                    return "/Update;component/Resources/Busy.png";
                case Flag.Success:
                    return "/Update;component/Resources/Success.png";
                case Flag.Warning:
                    return "/Update;component/Resources/Warning.gif";
                case Flag.Error:
                case Flag.UnableToInstall:
                    return "/Update;component/Resources/Error.png";
                default:
                    return "/Update;component/Resources/Wait.png";
            }
        }
    }
}
