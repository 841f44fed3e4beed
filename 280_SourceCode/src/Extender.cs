using System;

/// <summary>
/// Serializable, so instances can be copied by value across remoting or serialization.
/// </summary>
[global::System.Serializable]
public class Extender
{
    public Extender()
    {
    }

    public string m_Name;

    public string m_Assembly;

    public string m_Type;

    public string m_Data;
}
