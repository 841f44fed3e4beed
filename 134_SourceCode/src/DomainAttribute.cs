/// <summary>
/// Holds two strings, NetBiosName and Ldap, as plain read/write properties with no checks.
/// </summary>
public class DomainAttribute
{
    string netBiosName;
    string ldap;
        
    public string NetBiosName
    {
        get { return netBiosName; }
        set { netBiosName = value; }
    }
    public string Ldap
    {
        get { return ldap; }
        set { ldap = value; }
    }
}
