/*
 * Describes a person taking part in an activity instance, with start, finish, status and final
 * action kept as strings.
 */
using System.Text.RegularExpressions;

namespace SourceCode.Viewflow.Controls
{
    public class Participant
    {
        public Participant() { }

        public string Name
        {
            get;
            set;
        }

        public string ShortName
        {
            get
            {
                return Regex.Replace(Name, @"(.*\\)(.*)", "$2");
            }
        }

        public string Started
        {
            get;
            set;
        }

        public string Finished
        {
            get;
            set;
        }

        public string Status
        {
            get;
            set;
        }

        public string FinalAction
        {
            get;
            set;
        }
    }
}
