// Stand-in for a PowerShell switch parameter: present or not.
namespace System.Management.Automation
{
    public struct SwitchParameter
    {
        public SwitchParameter(bool isPresent)
        {
            IsPresent = isPresent;
        }

        public bool IsPresent { get; }

        public bool ToBool()
        {
            return IsPresent;
        }

        public static implicit operator bool(SwitchParameter switchParameter)
        {
            return switchParameter.IsPresent;
        }

        public static implicit operator SwitchParameter(bool value)
        {
            return new SwitchParameter(value);
        }

        public override string ToString()
        {
            return IsPresent.ToString();
        }
    }
}
